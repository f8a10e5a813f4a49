using System.IO;
using HarmonyLib;
using UnityEngine;

namespace HostTools
{
    // The game only saves private lobbies. Picking a fixed save name in the public
    // create-server menu reuses the same save flow, so a public run can be saved as well,
    // and the game will load and resume it.
    static class ResumeRun
    {
        internal const string SaveName = "REPO_SAVE_HOSTTOOLS_PUBLIC";

        /// <summary>
        /// Resolves to persistentDataPath/saves/&lt;SaveName&gt;/&lt;SaveName&gt;.es3.
        /// </summary>
        static string SaveFile => Path.Combine(Application.persistentDataPath, "saves", SaveName,
                                               SaveName + ".es3");

        internal static bool HasSave => File.Exists(SaveFile);

        // level number + banked money, from the save's own values, for the on-screen note
        internal static string Describe()
        {
            if (!HasSave || StatsManager.instance == null) return null;
            try
            {
                // A value that fails to parse stays 0 and reads as "Level 1, $0k".
                int.TryParse(StatsManager.instance.SaveFileGetRunLevel(SaveName), out int level);
                int.TryParse(StatsManager.instance.SaveFileGetRunCurrency(SaveName), out int bank);
                return $"Level {level + 1}, ${bank}k in the bank";
            }
            catch { return "saved run"; }
        }

        // nothing from the run is needed anymore, so the next public server starts fresh
        internal static void Forget()
        {
            if (!HasSave || StatsManager.instance == null) return;
            StatsManager.instance.SaveFileDelete(SaveName);
            Plugin.Log.LogInfo("Resume: saved public run deleted, the next public server starts fresh");
        }

        // continue the last public run: pick the save name before the game looks at it
        [HarmonyPatch(typeof(MenuPageServerListCreateNew), nameof(MenuPageServerListCreateNew.ButtonConfirm))]
        static class CreatePublicPatch
        {
            static void Prefix(MenuPageServerListCreateNew __instance, out bool __state)
            {
                __state = false;
                // A saveFileName the player already picked is left alone. __state tells the
                // Postfix whether the name was swapped here.
                if (!Plugin.ResumePublicRun.Value || __instance.saveFileName != null) return;
                if (HasSave)
                {
                    __instance.saveFileName = SaveName;
                    __state = true;
                    Plugin.Log.LogInfo($"Resume: continuing your last public run ({Describe()})");
                }
            }

            // the normal path: a fresh public server saves to the fixed name, so the next launch
            // can find the run
            static void Postfix(MenuPageServerListCreateNew __instance, bool __state)
            {
                if (!Plugin.ResumePublicRun.Value || StatsManager.instance == null) return;
                if (__state)
                {
                    Runner.Toast("Continuing your last run: " + Describe(), 5f);
                    // Cleared after ButtonConfirm has used it, so the menu no longer points at the
                    // fixed save.
                    __instance.saveFileName = null;   // once this lobby is built, back to the player's own name
                }
                else if (__instance.saveFileName == null && !string.IsNullOrEmpty(__instance.menuTextInput?.textCurrent))
                    StatsManager.instance.saveFileCurrent = SaveName;
            }
        }

        // when the game saves, a public run hosted by us is written to the fixed save as well
        [HarmonyPatch(typeof(StatsManager), nameof(StatsManager.SaveFileSave))]
        static class SavePublicPatch
        {
            static void Postfix(StatsManager __instance)
            {
                if (!Plugin.ResumePublicRun.Value || GameManager.instance == null) return;
                // Only a public run hosted here and already on the fixed save is written; every
                // other save passes through untouched.
                if (GameManager.instance.lobbyType != GameManager.LobbyTypes.Public || !SemiFunc.IsMasterClientOrSingleplayer()
                    || __instance.saveFileCurrent != SaveName)
                    return;
                __instance.SaveGame(SaveName);
                Plugin.Log.LogInfo("Resume: public run saved (" + Describe() + ")");
            }
        }

    }
}
