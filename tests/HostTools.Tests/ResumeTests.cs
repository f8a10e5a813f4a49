/*
 * Tests [Lobby] ContinueLastPublicRun. A public run is saved to a fixed save folder as each level
 * is completed, and it can be continued or deleted from the panel's Continue section. The next
 * public lobby then picks up from it. Private runs, public runs loaded from the player's own save,
 * and runs with the setting off all leave that folder uncreated.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace HostTools.Tests
{
    public class ResumeTests
    {
        const string Resume = "[Lobby]\nContinueLastPublicRun = true\n";
        /// <summary>
        /// True when the fixed save folder named by ResumeRun.SaveName exists under userdata/saves.
        /// </summary>
        static bool FixedSave(Launch game) => Directory.Exists(Path.Combine(game.Folder, "userdata", "saves", ResumeRun.SaveName));

        [Fact]
        public void PublicRunIsSavedAndContinuedAfterLeaving()
        {
            using var game = new Launch(Resume);
            game.Do("create Bob");
            GreetingTests.StartRun(game);
            // Completing the first level saves the run as being on Level 2, with its bank balance.
            Assert.Contains("Resume: public run saved (Level 2, $10k in the bank)", game.Do("complete"));

            string menu = game.Do("disconnect", "key F8", "click + Continue", "screen");
            // After leaving, the panel's Continue section shows the saved run along with a Start
            // fresh button.
            Assert.Contains("label: Saved run: Level 2, $10k in the bank", menu);
            Assert.Contains("button: Start fresh", menu);
            // F8 closes the panel first, and then creating a public lobby continues the saved run.
            Assert.Contains("Continuing your last run: Level 2, $10k in the bank", game.Do("key F8", "create Bob"));
            GreetingTests.StartRun(game);
            string lobby = game.Do("key F8", "screen");
            // The new lobby's run is on Level 2, not Level 1.
            Assert.Contains("label: 1/10 players  |  Level 2", lobby);
            // Start fresh is disabled while you are in a lobby.
            Assert.Contains("button (disabled): Start fresh", lobby);
        }

        [Fact]
        public void StartFreshDeletesTheSavedRunAndTheNextServerStartsANewOne()
        {
            using var game = new Launch(Resume);
            game.Do("create Bob");
            GreetingTests.StartRun(game);
            game.Do("complete", "disconnect", "key F8", "click + Continue");
            Assert.Contains("Saved run deleted", game.Do("click Start fresh"));
            // Start fresh removes the fixed save folder itself.
            Assert.False(FixedSave(game));
            Assert.DoesNotContain("Continuing", game.Do("create Bob"));
        }

        [Fact]
        public void PrivateRunsOwnSavesAndTheSettingOffLeaveTheFixedSaveAlone()
        {
            using var game = new Launch(Resume);
            game.Do("host");
            GreetingTests.StartRun(game);
            // Completing a level in a private run prints no Resume line.
            Assert.DoesNotContain("Resume", game.Do("complete"));
            Assert.False(FixedSave(game));

            // a public server from the player's own save stays on that save
            game.Do("disconnect", "load " + Regex.Match(game.Printed, @"saved (\S+)").Groups[1].Value + " Bob");
            GreetingTests.StartRun(game);
            Assert.DoesNotContain("Resume", game.Do("complete"));
            Assert.False(FixedSave(game));

            // With the setting off, a fresh public run does not create the fixed save either.
            game.Do("set Lobby.ContinueLastPublicRun false", "disconnect", "create Bob");
            GreetingTests.StartRun(game);
            Assert.DoesNotContain("Resume", game.Do("complete"));
            Assert.False(FixedSave(game));
        }
    }
}
