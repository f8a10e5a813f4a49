/*
 * Runs a lobby countdown that presses the lobby's start button when it expires, and announces it
 * in chat. Tick is meant to be called repeatedly: outside the lobby menu it drops any countdown,
 * otherwise it starts, cancels, announces or finishes one. A countdown comes from the autostart
 * settings once enough players are in, from Force, or from StartWhenReady. All of these share the
 * static fields, and startAt being negative means that no countdown is running.
 */
namespace HostTools
{
    using ExitGames.Client.Photon;
    using Photon.Pun;
    using UnityEngine;
    internal static class AutoStart
    {
        /// <summary>
        /// Game time (Time.time) at which to press start, or -1 when idle.
        /// </summary>
        static float startAt = -1f;
        static float nextAnnounce;
        static bool forPlayers;
        static bool restartPending;
        static bool startWhenReady;
        public static void Reset ()
        {
            startAt = -1f;
            restartPending = false;
        }

        public static void StartWhenReady ()
        {
            startWhenReady = true;
        }

        public static void Force (int seconds)
        {
            Begin(seconds, false);
        }

        static void Begin (int seconds, bool becauseOfPlayers)
        {
            startAt = Time.time + seconds;
            // With seconds=30 the second announcement comes at startAt-10. With 15 or less it is
            // 0, so the "10 seconds" line never fires.
            nextAnnounce = seconds > 15 ? startAt - 10f : 0f;
            forPlayers = becauseOfPlayers;
            Runner.Say(string.Format("Starting in {0} seconds!", seconds));
        }

        public static void Tick ()
        {
            bool inLobby = SemiFunc.RunIsLobbyMenu() && MenuPageLobby.instance != null;
            if (!inLobby)
            {
                startAt = -1f;
                return;
            }
            // The flag stays set until these conditions hold. The countdown it starts leaves
            // forPlayers false, so the player check below can't cancel it.
            if (startWhenReady && Runner.InGameplay && PlayerAvatar.instance != null)
            {
                startWhenReady = false;
                startAt = Time.time + 1.5f;
                nextAnnounce = 0f;
                forPlayers = false;
                Plugin.Log.LogInfo("New lobby: starting the run right away");
                return;
            }
            bool enough = PhotonNetwork.CurrentRoom.PlayerCount >= Plugin.AutoStartMinPlayers.Value;
            if (startAt < 0f)
            {
                if (Plugin.AutoStartEnabled.Value && enough)
                {
                    Begin(Plugin.AutoStartSeconds.Value, true);
                }
                return;
            }
            // A countdown the autostart began is cancelled when the autostart is
            // turned off or the lobby no longer has the players, unless it is
            // nearly done.
            if (forPlayers && (!enough || !Plugin.AutoStartEnabled.Value) && startAt - Time.time > 6f)
            {
                startAt = -1f;
                Runner.Say(enough ? "Auto start cancelled." : "Not enough players, auto start cancelled.");
                return;
            }
            if (nextAnnounce > 0f && Time.time >= nextAnnounce)
            {
                nextAnnounce = 0f;
                Runner.Say("Starting in 10 seconds!");
            }
            // While a player is joining, the start is put off, not cancelled. Tick presses it on a
            // later call.
            if (Time.time >= startAt && !MenuPageLobby.instance.joiningPlayer)
            {
                startAt = -1f;
                MenuPageLobby.instance.ButtonStart();
            }
        }
    }
}
