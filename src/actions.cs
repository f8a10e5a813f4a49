using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace HostTools
{
    // Max players: kept in the config and handed to the game right away when a lobby exists.
    static class Actions
    {
        public static void SetMaxPlayers(int n)
        {
            // For example, 0 becomes 1 and 25 becomes 20. The stored value is therefore never 0,
            // which EffectiveMaxPlayers would read as "follow MorePlayers".
            n = Mathf.Clamp(n, 1, 20);
            Plugin.MaxPlayers.Value = n;
            // With no GameManager, the value only waits in the config until OnConnectedToMaster
            // applies it.
            if (GameManager.instance != null)
                GameManager.instance.SetMaxPlayers(n);
        }
    }
}
