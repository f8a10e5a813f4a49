/*
 * A single hidden GameObject carrying Runner survives scene loads and drives the mod each frame;
 * the RunManager.Update postfix calls Get, so it is rebuilt whenever it is missing. On any change
 * of Photon room name, Update clears the greeted set, the auto-start state and queued messages. It
 * then ticks the panel and diagnostic log for everyone, but only the host sends queued chat lines
 * and ticks auto-start. Say and Toast are static so patches can queue chat or a notice, and OnGUI
 * draws the credit lines, the panel and the current toast.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace HostTools
{
    internal class Runner : MonoBehaviour
    {
        /// <summary>
        /// Compared with Unity's overloaded ==, so a destroyed runner reads as null and Get builds
        /// a new one.
        /// </summary>
        static Runner instance;
        /// <summary>
        /// Actor numbers already greeted in the current room; HashSet.Add returns false for a
        /// repeat, which PlayerJoinPatch uses to greet each actor once.
        /// </summary>
        internal static readonly HashSet<int> Welcomed = new HashSet<int>();
        readonly Queue<string> messages = new Queue<string>();
        string currentRoom;
        float nextMessageTime;
        /// <summary>
        /// Static so Toast works before a runner exists; timed with realtimeSinceStartup, which
        /// keeps counting while timeScale is 0.
        /// </summary>
        static string toast;
        static float toastUntil;
        GUIStyle toastStyle;

        public static Runner Get()
        {
            if (instance == null)
            {
                var go = new GameObject("HostToolsRunner");
                go.hideFlags = HideFlags.HideAndDontSave;  // hidden from scene lists and never saved
                DontDestroyOnLoad(go);
                instance = go.AddComponent<Runner>();
                Plugin.Log.LogInfo("Runner started");
            }
            return instance;
        }

        // a runner left over from an earlier load of the mod, so things don't fire twice
        internal static void DestroyOld()
        {
            // FindObjectsOfTypeAll also returns objects flagged HideAndDontSave, as the runner is,
            // so an earlier copy is found by its name.
            foreach (var go in Resources.FindObjectsOfTypeAll<GameObject>())
                if (go.name == "HostToolsRunner") Destroy(go);
        }

        internal static bool IsHost => PhotonNetwork.InRoom && PhotonNetwork.IsMasterClient;
        internal static bool InGameplay => GameDirector.instance != null && GameDirector.instance.currentState == GameDirector.gameState.Main;   // controls given to players; loading and restarts return false

        void OnEnable() { }

        // quit, scene change or reload: save the window and close the log
        void OnDestroy() { Panel.Save(); DiagnosticLog.World("LOG", "closing (game quitting or mod reloaded)"); DiagnosticLog.Close(); }

        void Update()
        {
            // follow whatever lobby we're in / room changes
            string roomName = PhotonNetwork.InRoom ? PhotonNetwork.CurrentRoom.Name : null;
            // Leaving a room, where the name becomes null, counts as a change too.
            if (roomName != currentRoom)
            {
                currentRoom = roomName;
                Welcomed.Clear();
                if (PhotonNetwork.InRoom)
                    foreach (var p in PhotonNetwork.PlayerListOthers)
                        Welcomed.Add(p.ActorNumber);  // already there when we join; greet only new arrivals
                AutoStart.Reset();
                messages.Clear();
            }
            Panel.Update();
            DiagnosticLog.Tick();
            var drawWhenFirstSeen = UiMetrics.Ready;
            // Clients still update the panel and log above; only the host announces and
            // auto-starts.
            if (!IsHost)
                return;

            UpdateAnnouncer();
            AutoStart.Tick();
        }

        internal static void Say(string message)
        {
            // A message that is already waiting is dropped. Past four messages the oldest goes, so
            // a fifth queued line pushes out the first.
            if (instance == null || string.IsNullOrWhiteSpace(message) || instance.messages.Contains(message))
                return;
            instance.messages.Enqueue(message);
            while (instance.messages.Count > 4)
                instance.messages.Dequeue();
        }

        void UpdateAnnouncer()
        {
            if (messages.Count == 0 || Time.time < nextMessageTime || PlayerAvatar.instance == null || !InGameplay)
                return;
            string message = messages.Dequeue();
            Plugin.Log.LogInfo($"Say: {message}");
            PlayerAvatar.instance.ChatMessageSend(message);
            // The pause grows with length: a 40-character line holds back the next one for 2 + 40
            // × 0.06 = 4.4 seconds.
            nextMessageTime = Time.time + 2f + message.Length * 0.06f;
        }

        internal static string Phase()
        {
            if (RunManager.instance == null) return "";
            if (SemiFunc.RunIsLobbyMenu()) return "Lobby";
            if (SemiFunc.RunIsLobby()) return "Truck";
            if (SemiFunc.RunIsShop()) return "Shop";
            if (SemiFunc.RunIsArena()) return "Arena";
            // levelsCompleted counts finished levels, so 0 shows as Level 1.
            if (SemiFunc.RunIsLevel()) return "Level " + (RunManager.instance.levelsCompleted + 1);
            return "";
        }

        internal static void Toast(string text, float seconds = 5f)
        {
            toast = text;
            toastUntil = Time.realtimeSinceStartup + seconds;
            Plugin.Log.LogInfo(text);
        }

        void OnGUI()
        {
            UiMetrics.Draw();
            Panel.Draw();
            if (toast == null || Time.realtimeSinceStartup > toastUntil) return;
            // Created inside OnGUI because GUI.skin can only be read during a GUI call.
            if (toastStyle == null)
                toastStyle = new GUIStyle(GUI.skin.box) { fontSize = 18, alignment = TextAnchor.UpperLeft,
                                                           wordWrap = true };
            toastStyle.normal.textColor = Color.yellow;
            float scale = Panel.Scale;
            var saved = GUI.matrix;
            // Rects are in unscaled units, so at scale 1.5 the 520-wide box covers 780 pixels.
            GUI.matrix = Matrix4x4.Scale(new UnityEngine.Vector3(scale, scale, 1f));
            var content = new GUIContent("[" + UiMetrics.ModName + "] " + toast);
            float width = 520f;
            GUI.Box(new Rect(20f, 20f, width, toastStyle.CalcHeight(content, width)), content, toastStyle);
            GUI.matrix = saved;
        }
    }
}
