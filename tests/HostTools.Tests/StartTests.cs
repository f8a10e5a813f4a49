/*
 * Tests plugin startup and the config file. The first launch must write every setting and start
 * exactly one runner object, and a second Awake, as a mod reload causes, must add neither a runner
 * nor a Harmony patch. Settings written to the file before launch are used, entries the plugin no
 * longer defines are removed, and changes made in play are saved back.
 */
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace HostTools.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Substrings that must all be present in the config file, with a few defaults spelled out,
        /// such as a classic background, MaxPlayers 0 and the log off.
        /// </summary>
        internal static readonly string[] Settings = { "[Welcome]", "Enabled =", "Message =", "[LobbyName]", "Style =", "LastName =",
            "[AutoStart]", "MinPlayers =", "Seconds =", "StartOnCreate =", "[Panel]", "Key =", "Background = Classic",
            "BackgroundColor =", "Window =", "[Lobby]", "MaxPlayers = 0", "ContinueLastPublicRun =", "PublicVanillaMapsOnly =",
            "[Diagnostics]", "Log = false" };

        /// <summary>
        /// FindObjectsOfTypeAll also finds inactive objects, so every runner counts.
        /// </summary>
        static int Runners => Resources.FindObjectsOfTypeAll<GameObject>().Count(g => g.name == "HostToolsRunner");

        [Fact]
        public void PluginLoadsOnceWithEverySettingAndOneRunner()
        {
            using var game = new Launch();
            // A short wait gives the runner time to start and print its line.
            game.Do("wait 0.1");
            string said = game.Printed;
            Assert.Contains($"Loaded  -  {UiMetrics.Byline}  -  {UiMetrics.Label}", said);
            Assert.Contains("Runner started", said);
            string cfg = File.ReadAllText(game.Cfg);
            foreach (var setting in Settings) Assert.Contains(setting, cfg);
            Assert.Contains("Key = F8", cfg);
            Assert.Equal(1, Runners);

            // Awake again, as a reload of the mod does.
            var plugin = Chainloader.PluginInfos[Plugin.Guid].Instance;
            // Adding a second component of the plugin's type runs its Awake again.
            plugin.gameObject.AddComponent(plugin.GetType());
            game.Do("wait 0.1");
            Assert.Equal(1, Runners);
            // RunManager.Update still carries exactly one postfix from the plugin after the second
            // Awake.
            Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(RunManager), "Update")).Postfixes);
        }

        [Fact]
        public void SettingsWrittenBeforeStartAreUsedAndOldOnesTidiedAway()
        {
            // The pre-written config sets the panel key to F9 and includes a Welcome.Greeting
            // entry that is not among the plugin's settings.
            using var game = new Launch("[Panel]\nKey = F9\n\n[Welcome]\nGreeting = hi\n");
            // F8 no longer opens the window.
            Assert.DoesNotContain("window:", game.Do("key F8", "screen"));
            Assert.Contains("(F9 to close)", game.Do("key F9", "screen"));
            string cfg = File.ReadAllText(game.Cfg);
            // The unknown Greeting entry is dropped from the file.
            Assert.DoesNotContain("Greeting", cfg);
            foreach (var setting in Settings) Assert.Contains(setting, cfg);
            Assert.Contains("Key = F9", cfg);

            game.Do("set AutoStart.Seconds 30");
            // A change made during play is written back to the file.
            Assert.Contains("Seconds = 30", File.ReadAllText(game.Cfg));
        }
    }
}
