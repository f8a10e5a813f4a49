/*
 * Tests map choice when [Lobby] PublicVanillaMapsOnly is set. Thirty modded maps are registered, a
 * run is played through five levels, and the names of the levels loaded are collected. Public runs
 * must load only the game's own maps, private runs keep the modded ones, and a single remaining
 * vanilla map is simply repeated.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace HostTools.Tests
{
    public class MapTests
    {
        const string VanillaOnly = "[Lobby]\nPublicVanillaMapsOnly = true\n";
        /// <summary>
        /// Thirty modmap commands, which register Mod1 through Mod30.
        /// </summary>
        static readonly string[] ModMaps = Enumerable.Range(1, 30).Select(i => "modmap Mod" + i).ToArray();

        // The levels a run of five loads, after the lobby menu.
        static string[] PlayFiveLevels(Launch game)
        {
            // StartRun loads the first level, and each of the four completes loads one more,
            // giving five.
            string run = GreetingTests.StartRun(game) + game.Do("complete", "complete", "complete", "complete");
            // Picks the map name out of each "level loaded:" line.
            return Regex.Matches(run, @"level loaded: (\w+)").Select(m => m.Groups[1].Value).ToArray();
        }

        [Fact]
        public void PublicRunPlaysOnlyTheGamesOwnMaps()
        {
            using var game = new Launch(VanillaOnly);
            game.Do(ModMaps);
            game.Do("create Bob");
            var levels = PlayFiveLevels(game);
            Assert.Equal(5, levels.Length);
            // Every level loaded is one of the three vanilla maps.
            Assert.All(levels, l => Assert.Contains(l, new[] { "Manor", "Station", "Academy" }));
            // The list of skipped modded maps is printed once, beginning with Mod1 and Mod2.
            Assert.Single(Regex.Matches(game.Printed, "Modded maps \\(skipped in public lobbies\\): Mod1, Mod2"));
            Assert.Contains("Public lobby: skipped modded map Mod", game.Printed);
        }

        [Fact]
        public void PrivateRunKeepsModdedMaps()
        {
            using var game = new Launch(VanillaOnly);
            game.Do(ModMaps);
            game.Do("host");
            // At least one of the five levels is a modded map.
            Assert.Contains(PlayFiveLevels(game), l => l.StartsWith("Mod"));
            Assert.DoesNotContain("skipped", game.Printed);
        }

        [Fact]
        public void OnlyVanillaMapJustPlayedIsPlayedAgain()
        {
            using var game = new Launch(VanillaOnly);
            // Removes the entries at indexes 1 and 2 of the level list, leaving Manor as the only
            // vanilla map.
            RunManager.instance.levels.RemoveRange(1, 2);
            game.Do(ModMaps);
            game.Do("create Bob");
            // With a single vanilla map, every one of the five levels is Manor.
            Assert.All(PlayFiveLevels(game), l => Assert.Equal("Manor", l));
        }
    }
}
