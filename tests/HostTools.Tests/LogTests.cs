/*
 * Tests the diagnostics log file that is written when [Diagnostics] Log is on. It checks the
 * header, the mod's own lines, setting changes, Unity errors with their stack traces, and the
 * closing line on quit. It also checks that repeated warnings are folded into a count, that
 * nothing more is written once the log is switched off, and that old log files are pruned to the
 * eight newest.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace HostTools.Tests
{
    public class LogTests
    {
        const string LogOn = "[Diagnostics]\nLog = true\n";
        /// <summary>
        /// Log files live in their own folder under BepInEx.
        /// </summary>
        static string Logs(Launch game) => Path.Combine(game.Folder, "BepInEx", "ObriraModMenu-logs");
        /// <summary>
        /// Single fails the test unless exactly one log file exists.
        /// </summary>
        static string ReadLog(Launch game) => File.ReadAllText(Directory.GetFiles(Logs(game)).Single());

        [Fact]
        public void LaunchWithTheLogOnWritesModLinesSettingsAndGameErrorsUntilQuit()
        {
            using var game = new Launch(LogOn + "[Welcome]\nEnabled = true\n");
            // Changing Panel.Key shows that some settings stay out of the log. error injects a
            // Unity error, and quit closes the log.
            game.Do("set LobbyName.Style [EN] {name}", "set Panel.Key F9", "error Something broke", "host", "join Ann", "wait 3", "quit");
            string log = ReadLog(game);
            Assert.StartsWith($"# {UiMetrics.ModName} log, ", log);
            Assert.Contains($"| HT       | Loaded  -  {UiMetrics.Byline}", log);
            Assert.Contains("| SETTING  | LobbyName.Style = [EN] {name}", log);
            Assert.DoesNotContain("Panel.Key", log);
            // The error line is followed by stack-trace lines indented by at least eight spaces.
            Assert.Matches(@"\| UNITY    \| Error: Something broke\n {8,}at ", log);
            Assert.Contains("| HT       | Say: We have a new player that just joined, welcome Ann!", log);
            // The closing line is the last thing written to the file.
            Assert.EndsWith("| LOG      | closing (game quitting or mod reloaded)" + Environment.NewLine, log);
        }

        [Fact]
        public void RepeatedWarningsAreCountedAndTheLogSwitchedOffWritesNothing()
        {
            using var game = new Launch(LogOn);
            // Three identical warnings, then a fourth after 11 seconds, are written as two lines
            // in total.
            game.Do("warn Texture missing", "warn Texture missing", "warn Texture missing", "wait 11", "warn Texture missing");
            // Once Log is false, nothing more is written: not the later warning, the setting
            // change, or the closing line.
            game.Do("set Diagnostics.Log false", "warn After", "set Welcome.Enabled true", "quit");
            string log = ReadLog(game);
            Assert.Equal(2, Regex.Matches(log, "Texture missing").Count);
            // One of those lines carries the x3 repeat count.
            Assert.Contains("Warning: Texture missing (x3 in the last while)", log);
            Assert.DoesNotContain("After", log);
            Assert.DoesNotContain("Welcome", log);
            Assert.DoesNotContain("closing", log);
        }

        [Fact]
        public void OnlyTheEightNewestLogsAreKept()
        {
            using var game = new Launch(LogOn);
            // Deletes this launch's own log so that only the nine old files below are left.
            File.Delete(Directory.GetFiles(Logs(game)).Single());
            for (int day = 1; day <= 9; day++)
            {
                string old = Path.Combine(Logs(game), $"hosttools-2020-01-0{day}_00-00-00.log");
                File.WriteAllText(old, "old");
                // Write times from the 1st to the 9th of the month give the files a clear age
                // order.
                File.SetLastWriteTimeUtc(old, new DateTime(2020, 1, day));
            }
            // The restart adds a new log, making ten files, and the two oldest are pruned to leave
            // eight.
            game.Restart();
            var kept = Directory.GetFiles(Logs(game)).Select(Path.GetFileName).ToArray();
            Assert.Equal(8, kept.Length);
            // The file from the 2nd is among those pruned, while the file from the 3rd, the oldest
            // survivor, is kept.
            Assert.DoesNotContain("hosttools-2020-01-02_00-00-00.log", kept);
            Assert.Contains("hosttools-2020-01-03_00-00-00.log", kept);
        }
    }
}
