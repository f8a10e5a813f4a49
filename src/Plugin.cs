/*
 * Entry point of the mod. Awake stores the logger, config folder and config file in statics that
 * the other classes read, then starts the diagnostic log and binds every setting with its default.
 * It then drops config lines that no setting claimed and hooks setting changes into the diagnostic
 * log. Finally it reloads patching in a fixed order: remove earlier patches under this ID, destroy
 * a leftover runner object, then apply every patch in the assembly. EffectiveMaxPlayers turns the
 * MaxPlayers setting, MorePlayers' setting or a default of 10 into the lobby size, capped by the
 * game's own limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace HostTools
{
    /// <summary>
    /// Guid doubles as the Harmony ID, so UnpatchID in Awake removes only the patches applied under
    /// this same ID.
    /// </summary>
    [BepInPlugin(Guid, "Obrira Mod Menu", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "repo.hosttools";

        /// <summary>
        /// Filled in by Awake; other classes read these statics, so they are null until the plugin
        /// has loaded.
        /// </summary>
        internal static ManualLogSource Log;
        internal static string ConfigDir;
        internal static ConfigFile Cfg;

        internal static ConfigEntry<bool> WelcomeEnabled, AutoStartEnabled, DiagnosticLogEnabled;
        internal static ConfigEntry<string> WelcomeMessage, LobbyNameStyle, LastLobbyName;
        internal static ConfigEntry<int> AutoStartMinPlayers, AutoStartSeconds, MaxPlayers;
        internal static ConfigEntry<bool> ResumePublicRun, PublicVanillaMaps;
        internal static ConfigEntry<KeyboardShortcut> PanelKey;
        /// <summary>
        /// PanelWindow holds the window rectangle as one comma-separated string; the default
        /// "40,80,460,560" is x 40, y 80, width 460 and height 560.
        /// </summary>
        internal static ConfigEntry<string> PanelWindow, PanelBackground, PanelBackgroundColor;
        internal static ConfigEntry<bool> StartOnCreate;

        void Awake()
        {
            Log = Logger;
            ConfigDir = Paths.ConfigPath;
            Cfg = Config;
            DiagnosticLog.Init();
            // Every setting is bound before the SettingChanged handler below is attached, so
            // binding these defaults never reaches DiagnosticLog.SettingChanged.
            WelcomeEnabled   = Config.Bind("Welcome", "Enabled", false, "Your character greets players in chat when they join.");
            WelcomeMessage   = Config.Bind("Welcome", "Message", "We have a new player that just joined, welcome {name}!", "What to say. {name} = the player's name.");
            LobbyNameStyle   = Config.Bind("LobbyName", "Style", "{name}", "Applied when you create a public lobby. {name} = what you typed, e.g. \"[EN] {name} | chill\". (The game's server doesn't allow renaming a lobby after it's created.)");
            LastLobbyName    = Config.Bind("LobbyName", "LastName", "", "The name you typed for your last public server. It's filled in for you next time (clear it to start empty).");
            AutoStartEnabled     = Config.Bind("AutoStart", "Enabled", false, "Start the run automatically from the lobby menu once enough players are in.");
            AutoStartMinPlayers  = Config.Bind("AutoStart", "MinPlayers", 4, "Players needed (including you) before the countdown starts.");
            AutoStartSeconds     = Config.Bind("AutoStart", "Seconds", 60, "Countdown length in seconds.");
            StartOnCreate        = Config.Bind("AutoStart", "StartOnCreate", false, "Start the run right away after you create a lobby (skips waiting on the lobby screen). People can still late-join.");
            PanelKey = Config.Bind("Panel", "Key", new KeyboardShortcut(KeyCode.F8), "Opens and closes the Obrira Mod Menu window.");
            PanelBackground = Config.Bind("Panel", "Background", "Classic",
                new BepInEx.Configuration.ConfigDescription("F8 window background: Classic (the game's), Color (PanelBackgroundColor) or Animated.",
                new BepInEx.Configuration.AcceptableValueList<string>("Classic", "Color", "Animated")));
            PanelBackgroundColor = Config.Bind("Panel", "BackgroundColor", "1C2340", "F8 window background colour (hex RGB) for the Color background.");
            PanelWindow = Config.Bind("Panel", "Window", "40,80,460,560", "Window position and size (x,y,width,height). Saved automatically.");
            // 0 is the fall-back value; EffectiveMaxPlayers then looks to MorePlayers, and finally
            // to 10.
            MaxPlayers = Config.Bind("Lobby", "MaxPlayers", 0, "Max players for lobbies you host, public ones included (game limit 20). 0 = use MorePlayers' setting, or 10 without it.");
            ResumePublicRun = Config.Bind("Lobby", "ContinueLastPublicRun", false, "Save your public runs (the game only saves private ones) and continue the last one when you create a public server: after quitting to the menu, closing the game or a crash. One save slot, so it never fills the game's 10-save limit. A run that ended in a wipe is deleted by the game and starts fresh.");
            PublicVanillaMaps = Config.Bind("Lobby", "PublicVanillaMapsOnly", false, "In public lobbies, only play the game's own maps. Modded maps (Backrooms, Minecraft, Wesley's...) need every player to have the mod; random players don't, and the loading screen hangs. Private/friends lobbies keep all maps.");
            DiagnosticLogEnabled = Config.Bind("Diagnostics", "Log", false, "Write a log of what Obrira Mod Menu does (loot top-ups, haul goal, errors) to BepInEx/ObriraModMenu-logs, for working out problems later. One file per game launch; the newest 8 are kept.");
            // Runs after every Bind on purpose: OrphanedEntries holds file entries that no Bind
            // has claimed yet, so clearing it earlier would also throw away the saved values of
            // current settings.
            RemoveOldSettings();
            Config.SettingChanged += (_, e) => DiagnosticLog.SettingChanged(e.ChangedSetting);
            // Undoing earlier patches first keeps a reloaded mod from running each prefix and
            // postfix twice. The old runner goes next and PatchAll last, because its
            // RunManager.Update postfix calls Runner.Get, which creates a fresh runner.
            Harmony.UnpatchID(Guid);
            Runner.DestroyOld();
            new Harmony(Guid).PatchAll();
            Log.LogInfo($"Loaded  -  {UiMetrics.Byline}  -  {UiMetrics.Label}");
        }

        void RemoveOldSettings()   // older versions' settings; drop the file lines so the config screen is tidy
        {
            try
            {
                // OrphanedEntries is not public, so it is read by reflection; any failure here
                // only logs a warning and leaves the file as it is.
                var orphaned = (System.Collections.IDictionary)AccessTools.Property(typeof(BepInEx.Configuration.ConfigFile), "OrphanedEntries").GetValue(Config);
                if (orphaned != null && orphaned.Count > 0)
                {
                    Log.LogInfo($"Removing {orphaned.Count} unused old setting(s) from the config file");
                    orphaned.Clear();
                    Config.Save();
                }
            }
            catch (Exception e) { Log.LogWarning("Couldn't tidy the config file: " + e.Message); }
        }

        /// <summary>
        /// Example: MaxPlayers 0 with MorePlayers loaded and set to 16 gives 16, and without
        /// MorePlayers it gives 10; MaxPlayers 25 with no GameManager yet gives min(25, 20) = 20.
        /// </summary>
        internal static int EffectiveMaxPlayers
        {
            get
            {
                // A positive own setting wins. Otherwise MorePlayers' General/MaxPlayers is used
                // only if that plugin is loaded, has an instance, and the entry exists and is
                // above 0.
                int wanted = MaxPlayers.Value > 0 ? MaxPlayers.Value
                    : (Chainloader.PluginInfos.TryGetValue("zelofi.MorePlayers", out var mp) && mp.Instance != null
                       && mp.Instance.Config.TryGetEntry<int>("General", "MaxPlayers", out var e) && e.Value > 0 ? e.Value : 10);
                // The result never exceeds the game's maxPlayersPhoton, or 20 while no GameManager
                // exists.
                return Mathf.Min(wanted, GameManager.instance != null ? GameManager.instance.maxPlayersPhoton : 20);
            }
        }
    }
}
