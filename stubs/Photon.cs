// Stand-in for Photon PUN 2, the game's network server: one room at a time, its players and
// their actor numbers, held in memory. The game stand-in creates, joins and leaves rooms.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object> { }
}

namespace Photon.Realtime
{
    public class Player
    {
        public int ActorNumber { get; }
        public string NickName { get; }
        internal Player(int actorNumber, string nickName) { ActorNumber = actorNumber; NickName = nickName; }
    }

    public class Room
    {
        int lastActor;
        internal readonly List<Player> Players = new List<Player>();
        internal int MasterClientId;
        public string Name { get; } = Guid.NewGuid().ToString("N");
        public int PlayerCount => Players.Count;
        public int MaxPlayers { get; set; }
        public ExitGames.Client.Photon.Hashtable CustomProperties { get; } = new ExitGames.Client.Photon.Hashtable();

        // Photon gives each player who joins a new actor number; the first one in is the master.
        internal Player Add(string nickName)
        {
            var player = new Player(++lastActor, nickName);
            Players.Add(player);
            if (MasterClientId == 0) MasterClientId = player.ActorNumber;
            return player;
        }
    }
}

namespace Photon.Pun
{
    using Photon.Realtime;

    public class PhotonView : MonoBehaviour
    {
        public int ViewID;
        public int OwnerActorNr;
    }

    public static class PhotonNetwork
    {
        public static Room CurrentRoom { get; private set; }
        public static Player LocalPlayer { get; private set; }
        public static bool InRoom => CurrentRoom != null;
        public static bool IsMasterClient => InRoom && CurrentRoom.MasterClientId == LocalPlayer.ActorNumber;
        public static Player[] PlayerListOthers => InRoom ? CurrentRoom.Players.Where(p => p != LocalPlayer).ToArray() : new Player[0];

        internal static void JoinRoom(Room room, string nickName)
        {
            CurrentRoom = room;
            LocalPlayer = room.Add(nickName);
        }

        internal static void LeaveRoom()
        {
            CurrentRoom = null;
            LocalPlayer = null;
        }
    }
}
