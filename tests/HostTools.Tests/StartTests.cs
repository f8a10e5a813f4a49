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
        static int Runners => Resources.FindObjectsOfTypeAll<GameObject>().Count(g => g.name == "HostToolsRunner");

        [Fact]
        public void PluginLoadsOnceWithEverySettingAndOneRunner()
        {
            using var game = new Launch();
            game.Do("wait 0.1");
            string said = game.Printed;
            Assert.Contains($"Loaded  -  {UiMetrics.Byline}  -  {UiMetrics.Label}", said);
            Assert.Contains("Runner started", said);
            string cfg = File.ReadAllText(game.Cfg);
            foreach (var setting in new[] { "[Welcome]", "Enabled =", "Message =", "[LobbyName]", "Style =", "LastName =",
                "[AutoStart]", "MinPlayers =", "Seconds =", "StartOnCreate =", "[Panel]", "Key = F8", "Background = Classic",
                "BackgroundColor =", "Window =", "[Lobby]", "MaxPlayers = 0", "ContinueLastPublicRun =", "PublicVanillaMapsOnly =",
                "[Diagnostics]", "Log = false" })
                Assert.Contains(setting, cfg);
            Assert.Equal(1, Runners);

            // Awake again, as a reload of the mod does.
            var plugin = Chainloader.PluginInfos[Plugin.Guid].Instance;
            plugin.gameObject.AddComponent(plugin.GetType());
            game.Do("wait 0.1");
            Assert.Equal(1, Runners);
            Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(RunManager), "Update")).Postfixes);
        }
    }
}
