/*
 * Remembers the lobby name given when creating a lobby and fills it in the next time the create
 * page opens. Clean strips bracketed late-join tags, so a tag is neither saved nor prefilled.
 * PrefillPatch runs before every Update of the create page but acts once per page instance.
 * RememberPatch cleans the name on confirm and stores it in the LastLobbyName setting.
 */
namespace HostTools
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using HarmonyLib;

    internal static class LobbyNameMemory
    {
        /// <summary>
        /// For example, "[Late Join] Fun room" becomes "Fun room". A null name becomes "".
        /// </summary>
        internal static string Clean(string name) { return string.IsNullOrEmpty(name) ? (name ?? "") : LateJoinTag.Replace(name, "").Trim(); }
        /// <summary>
        /// Case-insensitive, it matches "[" and either "late join" (spaces and hyphen optional) or
        /// the other listed phrase. It continues through any text up to "]", plus trailing
        /// whitespace.
        /// </summary>
        static readonly Regex LateJoinTag = new Regex(@"\[\s*(late\s*-?\s*join|中途加入)[^\]]*\]\s*", RegexOptions.IgnoreCase);
        static readonly HashSet<int> filled = new HashSet<int>();

        [HarmonyPatch(typeof(MenuPageServerListCreateNew), "Update")]
        internal static class PrefillPatch
        {
            static void Prefix(MenuPageServerListCreateNew __instance)
            {
                // Add fails for an ID already seen, so each instance is handled once even when it
                // returns early below. IDs are never removed.
                if (__instance == null || !filled.Add(__instance.GetInstanceID())) return;
                MenuTextInput input = __instance.menuTextInput;
                string saved = Clean(Plugin.LastLobbyName.Value);
                // Text already typed is never overwritten.
                if (input == null || string.IsNullOrEmpty(saved) || !string.IsNullOrEmpty(input.textCurrent)) return;
                if (saved.Length > input.maxLength) saved = saved.Substring(0, input.maxLength);
                input.textCurrent = saved; input.textPrevious = saved;
            }
        }

        [HarmonyPatch(typeof(MenuPageServerListCreateNew), "ButtonConfirm")]
        internal static class RememberPatch
        {
            [HarmonyPriority(Priority.First)] // first prefix: nothing reads the name before us
            static void Prefix(MenuPageServerListCreateNew __instance)
            {
                MenuTextInput input = __instance != null ? __instance.menuTextInput : null;
                if (input == null || string.IsNullOrWhiteSpace(input.textCurrent)) return;
                string cleaned = Clean(input.textCurrent);
                if (cleaned.Length == 0) return;
                // The original ButtonConfirm then runs with the cleaned name.
                input.textCurrent = cleaned;
                if (Plugin.LastLobbyName.Value == cleaned) return;
                Plugin.LastLobbyName.Value = cleaned;
                Plugin.Log.LogInfo("Lobby name: remembered \"" + cleaned + "\" for next time");
            }
        }
    }
}
