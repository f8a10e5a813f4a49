/*
 * Tests the panel window: opening and closing it with its key, expanding and collapsing sections,
 * and the locked tab. It also checks hover help, the toast shown after saving, and how the
 * window's position and size are saved to Panel.Window in the config. The window comes back at its
 * saved size after a restart, and a malformed value falls back to the default rectangle.
 */
using System.IO;
using Xunit;

namespace HostTools.Tests
{
    public class WindowTests
    {
        [Fact]
        public void WindowOpensSectionsShowsLockedTabsAndSavesItsPlaceOnClose()
        {
            using var game = new Launch();
            // With no config written, F8 is the default key.
            string screen = game.Do("key F8", "screen");
            Assert.Contains($"{UiMetrics.ModName}  -  {UiMetrics.Label}  (F8 to close)", screen);
            Assert.Contains("label: Not in a lobby", screen);
            Assert.Contains("label: " + UiMetrics.MadeBy, screen);
            Assert.Contains("label: Press F8 for the menu", screen);
            Assert.Contains("field 0: {name}", game.Do("click + Lobby name", "screen"));
            // + expands a section to show its field, and - hides it again.
            Assert.DoesNotContain("field 0", game.Do("click - Lobby name", "screen"));

            string locked = game.Do("click Bots", "screen");
            // Clicking the locked Bots tab shows a notice instead of any settings.
            Assert.Contains("label: Bots isn't in this version", locked);
            Assert.Contains("label: Get it on my Patreon: " + UiMetrics.Label, locked);
            // Hovering the tab shows the same notice on a single line.
            Assert.Contains("label: Not in this version. Get it on my Patreon: " + UiMetrics.Label, game.Do("hover Bots", "screen"));
            // Hovering a setting shows its help text.
            Assert.Contains("label: 60s countdown once enough players are in.", game.Do("click Lobby", "click + Starting", "hover Auto-start", "screen"));
            // Hovering nothing brings back the default hint.
            Assert.Contains("label: Hover a setting for details.", game.Do("hover", "click - Starting", "screen"));

            game.Do("click + Welcome", "type 0 Hi {name}", "click Save");
            // Saving the welcome message shows a toast box.
            Assert.Contains("box: [" + UiMetrics.ModName + "] Welcome message saved", game.Screen);
            // The toast is gone within 5 seconds.
            Assert.DoesNotContain("box:", game.Do("wait 5", "screen"));

            game.Do("drag 100 10 50 30", "key F8");
            // Closing saves the position, where the default 40,80 dragged by 50,30 becomes 90,110.
            Assert.Contains("Window = 90,110,460,560", File.ReadAllText(game.Cfg));
            Assert.DoesNotContain("window:", game.Screen);
        }

        [Fact]
        public void ResizeEndSavesTheDraggedHeightWhichTheNextStartKeeps()
        {
            using var game = new Launch();
            // By default the window sits at 40,80 with all sections collapsed.
            Assert.Contains("window: at 40,80 size 460x273:", game.Do("key F8", "screen"));
            // Dragging from 450,260, near the bottom-right corner, by 40,100 resizes the window to
            // 460+40 by 273+100, which is 500x373, and saves that size.
            game.Do("drag 450 260 40 100");
            Assert.Contains("Window = 40,80,500,373", File.ReadAllText(game.Cfg));

            game.Restart();
            game.Do("key F8", "click + Lobby name", "click + Players", "click + Welcome", "click + Continue", "click + Starting");
            // After a restart, expanding every section keeps the height that was dragged rather
            // than growing the window.
            Assert.Contains("window: at 40,80 size 500x373:", game.Screen);
        }

        [Fact]
        public void BadWindowSettingFallsBackToTheDefaultRectangle()
        {
            using var game = new Launch("[Panel]\nWindow = 10,oops,300\n");
            // A value with only three parts, one of them not a number, falls back to the default
            // position 40,80 and width 460.
            Assert.Contains("window: at 40,80 size 460x", game.Do("key F8", "screen"));
        }
    }
}
