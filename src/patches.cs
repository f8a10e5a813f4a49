using System;
using System.Linq;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace HostTools
{
    // ---- max players ---------------------------------------------------------
    // whatever the game asks for, lobbies we host get the configured limit
    [HarmonyPatch(typeof(GameManager), "SetMaxPlayers")]
    static class MaxPlayersPatch
    {
        /// <summary>
        /// Replaces the game's argument. Actions.SetMaxPlayers stores n before its call, so its
        /// clamped value reaches the game, still capped by maxPlayersPhoton.
        /// </summary>
        static void Prefix(ref int _target) => _target = Plugin.EffectiveMaxPlayers;
    }

    // ---- lobby name style ----------------------------------------------------
    [HarmonyPatch(typeof(NetworkConnect), "OnConnectedToMaster")]
    static class LobbyCreatePatch
    {
        static string lastStyled;   // so a reconnect doesn't wrap the name in the style twice

        /// <summary>
        /// Runs after other prefixes, so the name it styles is the final one.
        /// </summary>
        [HarmonyPriority(Priority.Last)]
        static void Prefix()
        {
            if (GameManager.instance != null)
                GameManager.instance.SetMaxPlayers(Plugin.EffectiveMaxPlayers);

            var data = DataDirector.instance;
            bool creatingPublic = data != null && GameManager.instance != null
                                  && GameManager.instance.connectRandom && !string.IsNullOrEmpty(data.networkServerName);

            if (creatingPublic)
            {
                string cleaned = LobbyNameMemory.Clean(data.networkServerName);
                // An empty cleaned result is ignored, so a name is never blanked.
                if (cleaned.Length > 0 && cleaned != data.networkServerName)
                {
                    Plugin.Log.LogInfo("Lobby name: took the late-join tag off \"" + data.networkServerName + "\"");
                    data.networkServerName = cleaned;
                }
            }

            string style = Plugin.LobbyNameStyle.Value;
            // Example: style "[EN] {name}" with "Bob" gives "[EN] Bob". A style without {name}, or
            // exactly "{name}", leaves the name unchanged.
            if (creatingPublic && data.networkServerName != lastStyled && style.Contains("{name}") && style != "{name}")
            {
                data.networkServerName = style.Replace("{name}", data.networkServerName);
                lastStyled = data.networkServerName;
                Plugin.Log.LogInfo("Creating lobby as: " + data.networkServerName);
            }
        }
    }

    // ---- start on create -----------------------------------------------------
    [HarmonyPatch(typeof(NetworkConnect), "OnCreatedRoom")]
    static class StartOnCreatePatch
    {
        static void Postfix()
        {
            if (Plugin.StartOnCreate.Value)
                AutoStart.StartWhenReady();
        }
    }

    // ---- lobby greeter + join announce --------------------------------------
    [HarmonyPatch(typeof(PlayerAvatar), "AddToStatsManagerRPC")]
    static class PlayerJoinPatch
    {
        static void Postfix(PlayerAvatar __instance, string _playerName, string _steamID)
        {
            // Enemy state and greetings are handled only by the host.
            if (!Runner.IsHost)
                return;

            // The enemy director only knows the players present when its enemies were spawned,
            // so someone joining mid-round leaves them unable to see the newcomer. Tell every
            // live enemy a new player is around. Host only, since states live on it.
            if (EnemyDirector.instance != null)
                foreach (var parent in EnemyDirector.instance.enemiesSpawned)
                    if (parent != null && parent.Enemy != null)
                        parent.Enemy.PlayerAdded(__instance.photonView.ViewID);

            // The host's own avatar is still added to the enemies above, but it is not greeted.
            if (__instance.isLocal)
                return;

            // Add returns false for an actor number already present, so each player is greeted at
            // most once per room.
            if (Plugin.WelcomeEnabled.Value && Runner.Welcomed.Add(__instance.photonView.OwnerActorNr))
                Runner.Say(Plugin.WelcomeMessage.Value.Replace("{name}", _playerName));
        }
    }
}
