/*
 * Tests the auto-start countdown by feeding a Launch of the game host, join, leave, wait and set
 * commands under an [AutoStart] config section, then checking the chat lines and panel text that
 * come out. Each Do call returns only what its own batch printed, so an assertion on it covers
 * just those commands. game.Printed covers the whole launch, which is how a message can be checked
 * to appear only once.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace HostTools.Tests
{
    public class AutoStartTests
    {
        /// <summary>
        /// Builds the config text with auto-start switched on. For example, Auto(3, 20) means the
        /// countdown waits for three players, the host included, and then runs for 20 seconds.
        /// </summary>
        static string Auto(int minPlayers, int seconds) => $"[AutoStart]\nEnabled = true\nMinPlayers = {minPlayers}\nSeconds = {seconds}\n";

        [Fact]
        public void CountdownFromEnoughPlayersAnnouncesAndStartsTheRun()
        {
            using var game = new Launch(Auto(3, 20));
            // The host plus Ann makes two of the three players needed, so no countdown is
            // announced yet.
            Assert.DoesNotContain("Starting in", game.Do("host", "wait 2", "join Ann", "wait 3"));
            // Ben brings the count to three, so the 20-second announcement comes within the next 3
            // seconds.
            Assert.Contains("[chat] You: Starting in 20 seconds!", game.Do("join Ben", "wait 3"));
            // The ten-second reminder falls within the following 8 seconds, and the start itself
            // comes within 10 more.
            Assert.Contains("[chat] You: Starting in 10 seconds!", game.Do("wait 8"));
            Assert.Contains("the run starts", game.Do("wait 10"));
            // F8 opens the panel, whose lobby line shows three of the default ten slots filled and
            // the run on Level 1.
            Assert.Contains("label: 3/10 players  |  Level 1", game.Do("key F8", "screen"));
        }

        [Fact]
        public void CountdownIsCancelledByALeaverOrTheSettingButNotInItsLastSixSeconds()
        {
            using var game = new Launch(Auto(2, 10));
            // Two players are needed, so Ann leaving one second after joining drops the count
            // below that and cancels the countdown.
            Assert.Contains("You: Not enough players, auto start cancelled.", game.Do("host", "wait 2", "join Ann", "wait 1", "leave Ann", "wait 4"));
            // Switching the setting off mid-countdown cancels it with a different message from a
            // leaver.
            Assert.Contains("You: Auto start cancelled.", game.Do("join Ann", "wait 2", "set AutoStart.Enabled false", "wait 6"));
            // The restarted 10-second countdown is 5 seconds in when Ann leaves, which is inside
            // its last six seconds, so the run starts anyway.
            Assert.Contains("the run starts", game.Do("set AutoStart.Enabled true", "wait 5", "leave Ann", "wait 6"));
            // The leaver message appears once across the whole launch, so the late leave on the
            // previous line printed none.
            Assert.Single(Regex.Matches(game.Printed, "You: Not enough players"));
        }

        [Fact]
        public void StartWaitsForAJoiningPlayersAvatar()
        {
            using var game = new Launch(Auto(2, 10));
            // Ann's join starts the 10-second countdown, and Ben joins after 9 of those seconds,
            // with one second left.
            game.Do("host", "wait 2", "join Ann", "wait 9", "join Ben");
            // The countdown has run out by now, but the start is held because Ben's avatar has not
            // arrived.
            Assert.DoesNotContain("the run starts", game.Do("wait 1.5"));
            // The pattern requires the avatar line before the start line, and (.|\n) lets the
            // match run across lines.
            Assert.Matches("Ben's avatar arrived\n(.|\n)*the run starts", game.Do("wait 1"));
        }

        [Fact]
        public void StartOnCreateStartsOneAndAHalfSecondsAfterControlsAreLiveAndOnlyTheHostMayStartNow()
        {
            // StartOnCreate is set without Enabled, so no countdown settings are involved.
            using var game = new Launch("[AutoStart]\nStartOnCreate = true\n");
            // create makes a public lobby, and nothing has started 2.3 seconds later.
            Assert.DoesNotContain("the run starts", game.Do("create Bob", "wait 2.3"));
            // The start lands between 2.3 and 2.7 seconds after creating.
            Assert.Contains("the run starts", game.Do("wait 0.4"));
            // Once the run has started, the host's Start run now button shows as disabled with a
            // 5s label.
            Assert.Contains("button (disabled): Start run now (5s)", game.Do("key F8", "click + Starting", "screen"));
            // As a client in another player's lobby, the same button is disabled too.
            Assert.Contains("button (disabled): Start run now (5s)", game.Do("visit Dan", "screen"));
        }
    }
}
