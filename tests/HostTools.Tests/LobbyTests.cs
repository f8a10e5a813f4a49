/*
 * Tests how lobbies are named and sized. A [LobbyName] Style with {name} wraps the player's lobby
 * name, late-join tags are stripped, and the cleaned name is remembered in the config for the next
 * create. It also checks the panel's max-players control within its 1 to 20 bounds. A setting of 0
 * follows another plugin's MaxPlayers, capped by the game's Photon limit.
 */
using System.IO;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using Xunit;

namespace HostTools.Tests
{
    public class LobbyTests
    {
        [Fact]
        public void PublicLobbyIsStyledFromATaggedNameAndCreatedAgainFromTheRememberedName()
        {
            using var game = new Launch("[LobbyName]\nStyle = [EN] {name}\n");
            // The "[late join]" tag is stripped before styling, and the room is created with the
            // default of 10 players.
            Assert.Contains("server_name \"[EN] Bob\", MaxPlayers 10", game.Do("create [late join] Bob"));
            // The cleaned name, without the tag or the style, is written to the config as
            // LastName.
            Assert.Contains("LastName = Bob", File.ReadAllText(game.Cfg));
            // create with no name falls back to the remembered LastName.
            Assert.Contains("server_name \"[EN] Bob\"", game.Do("disconnect", "create"));
            string hosted = game.Do("disconnect", "host");
            Assert.Contains("private lobby created", hosted);
            // host makes a private lobby, which skips the public naming step entirely.
            Assert.DoesNotContain("Creating lobby as", hosted);

            game.Do("disconnect", "set LobbyName.LastName A lobby name longer than the field");
            // An over-long remembered name is cut, so here the server name ends after "than", 29
            // characters in all with the prefix.
            Assert.Contains("server_name \"[EN] A lobby name longer than\"", game.Do("create"));
        }

        [Fact]
        public void LateJoinTagsComeOffInEachForm()
        {
            // Strips tags whatever their case, hyphen or player count.
            Assert.Equal("Bob", LobbyNameMemory.Clean("[Late-Join 2/6] Bob"));
            // Also strips a late-join tag written in Chinese, along with the padding spaces inside
            // and after the brackets.
            Assert.Equal("Bob", LobbyNameMemory.Clean("[ 中途加入 ]  Bob"));
            // A bracket tag that is not a late-join tag is kept.
            Assert.Equal("[EN] Bob", LobbyNameMemory.Clean("[EN] Bob"));
            // null gives an empty string rather than throwing.
            Assert.Equal("", LobbyNameMemory.Clean(null));
        }

        [Fact]
        public void StyleNeedsItsPlaceholderAndAReconnectStylesTheNameOnce()
        {
            using var game = new Launch("[LobbyName]\nStyle = [EN] lobby\n");
            // The style has no {name}, so it is ignored and the name goes out bare.
            Assert.Contains("server_name \"Bob\"", game.Do("create Bob"));
            // type 0 writes into the first text field of the expanded Lobby name section.
            game.Do("key F8", "click + Lobby name", "type 0 [EU] lobby");
            // Save stays disabled while the text lacks {name}.
            Assert.Contains("button (disabled): Save", game.Screen);
            Assert.Contains("Saved. It's used for the next public lobby you create.", game.Do("type 0 [EU] {name}", "click Save"));

            game.Do("disconnect", "create Bob");
            // Calling OnConnectedToMaster again, as a reconnect would, creates the room a second
            // time.
            NetworkConnect.instance.OnConnectedToMaster();
            // Exactly two exact matches prove that each creation styled the name once, since a
            // double style would read "[EU] [EU] Bob".
            Assert.Equal(2, Regex.Matches(game.Printed, Regex.Escape("server_name \"[EU] Bob\"")).Count);
        }

        [Fact]
        public void MaxPlayersChangesTheRoomStaysBetweenOneAndTwentyAndFollowsMorePlayersAndThePhotonCap()
        {
            using var game = new Launch();
            game.Do("create Bob", "key F8", "click + Players");
            // + raises the default 10 to 11, applies it to the lobby, and writes it to the config.
            Assert.Contains("lobby max players: 11", game.Do("click +"));
            Assert.Contains("MaxPlayers = 11", File.ReadAllText(game.Cfg));
            game.Do("set Lobby.MaxPlayers 20");
            // At the upper bound of 20, + is disabled.
            Assert.Contains("button (disabled): +", game.Screen);
            game.Do("set Lobby.MaxPlayers 1");
            // At the lower bound of 1, - is disabled.
            Assert.Contains("button (disabled): -", game.Screen);

            game.Do("set Lobby.MaxPlayers 0");
            // With MaxPlayers 0, a plugin registered under the MorePlayers GUID is added to the
            // chainloader, so its setting is picked up.
            Chainloader.PluginInfos["zelofi.MorePlayers"] = new GameObject("MorePlayers").AddComponent<MorePlayers>().Info;
            Assert.Contains("label: Max players: 14", game.Screen);
            GameManager.instance.maxPlayersPhoton = 8;
            // The game's Photon cap of 8 lowers the shown maximum below that plugin's 14.
            Assert.Contains("label: Max players: 8", game.Screen);
        }

        /// <summary>
        /// A minimal plugin under the MorePlayers GUID whose only setting is General.MaxPlayers,
        /// bound to 14.
        /// </summary>
        [BepInPlugin("zelofi.MorePlayers", "MorePlayers", "1.0")]
        public class MorePlayers : BaseUnityPlugin
        {
            void Awake() => Config.Bind("General", "MaxPlayers", 14, "Max players");
        }
    }
}
