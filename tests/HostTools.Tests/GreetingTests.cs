/*
 * Tests the welcome greeting sent in chat for each joiner, under a [Welcome] section whose Message
 * holds a {name} placeholder. It covers repeat joins, level loads, a new room, a queue of many
 * joiners, and a client's lobby. StartRun is shared with the map and resume tests as the standard
 * way to begin a run from the panel.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace HostTools.Tests
{
    public class GreetingTests
    {
        /// <summary>
        /// {name} in Message is replaced with the joiner's name, as the "Hi Ann" checks show.
        /// </summary>
        const string Welcome = "[Welcome]\nEnabled = true\nMessage = Hi {name}\n";

        /// <summary>
        /// Opens the panel and expands Starting, then clicks Start run now. It then closes the
        /// panel with F8 and waits 7 seconds, long enough for the first level to load.
        /// </summary>
        internal static string StartRun(Launch game) => game.Do("key F8", "click + Starting", "click Start run now", "key F8", "wait 7");

        [Fact]
        public void JoinerIsGreetedOnceAcrossALevelLoadAndAgainInANewRoom()
        {
            using var game = new Launch(Welcome);
            // The greeting arrives within 3 seconds of the join.
            Assert.Contains("[chat] You: Hi Ann", game.Do("host", "join Ann", "wait 3"));
            Assert.Contains("level loaded: ", StartRun(game));
            // Ann is greeted once over the whole launch, even with the level load in between.
            Assert.Single(Regex.Matches(game.Printed, "You: Hi Ann"));
            // The host, printed as You, is never greeted.
            Assert.DoesNotContain("Hi You", game.Printed);
            // A disconnect followed by a new room clears who was greeted, so Ann is greeted again.
            Assert.Contains("[chat] You: Hi Ann", game.Do("disconnect", "host", "join Ann", "wait 3"));
        }

        [Fact]
        public void QueueDropsRepeatsKeepsFourAndHoldsThemWhileALevelLoads()
        {
            using var game = new Launch(Welcome + "[Lobby]\nMaxPlayers = 20\n");
            // Each first greeting opens a gap, and the others arrive inside it.
            game.Do("host", "join Zed", "join Ben", "join Ben", "wait 10");
            // Ben's second join adds no second greeting.
            Assert.Single(Regex.Matches(game.Printed, "You: Hi Ben"));
            game.Do("join Yan", "join Ann", "join Cid", "join Dee", "join Eve", "join Fay", "wait 20");
            // Ann, one of the early names among these six joiners, is dropped from the queue
            // without a greeting.
            Assert.DoesNotContain("You: Hi Ann", game.Printed);
            // The four newest joiners are each greeted.
            foreach (var name in new[] { "Cid", "Dee", "Eve", "Fay" }) Assert.Contains("You: Hi " + name, game.Printed);

            StartRun(game);
            // complete loads the next level, and no greeting for Gus is sent half a second into
            // the load.
            Assert.DoesNotContain("Hi Gus", game.Do("join Gus", "complete", "wait 0.5"));
            // The held greeting goes out within the following second, once the load is over.
            Assert.Contains("[chat] You: Hi Gus", game.Do("wait 1"));
        }

        [Fact]
        public void EnemiesLearnOfAMidLevelJoinerAndAClientGreetsNobody()
        {
            using var game = new Launch(Welcome);
            game.Do("host");
            // With only the host present, starting the run prints no enemy-knowledge lines.
            Assert.DoesNotContain("now knows", StartRun(game));
            string joined = game.Do("join Dee", "wait 3");
            // Dee joins mid-level as player 2001, and each of the two enemies reports knowing that
            // player.
            Assert.Contains("Enemy 1 now knows player 2001", joined);
            Assert.Contains("Enemy 2 now knows player 2001", joined);

            // Eve joins while you are a client in Dan's lobby, and no greeting is sent.
            string visited = game.Do("visit Dan", "join Eve", "wait 5");
            Assert.DoesNotContain("Hi ", visited);
            // The panel tells a client that it is not the host.
            Assert.Contains("you're not the host", game.Do("key F8", "screen"));
        }
    }
}
