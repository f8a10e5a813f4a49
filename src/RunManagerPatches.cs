using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace HostTools
{
    // ---- always-on ---------------------------------------------------------
    [HarmonyPatch(typeof(RunManager), "Update")]
    static class KeepRunnerAlivePatch
    {
        /// <summary>
        /// Runs every frame, so Get recreates the runner whenever it has been destroyed.
        /// </summary>
        static void Postfix() => Runner.Get();
    }

    // ---- vanilla maps in public lobbies ------------------------------------
    // Modded maps registered through REPOLib can be picked like any other, so a public run
    // could start on a modded map no joiner has. This only ever redirects the host's own
    // "pick the next level" step in public (random-join) lobbies, so singleplayer, friend
    // servers and private lobbies are untouched.
    [HarmonyPatch(typeof(RunManager), "SetRunLevel")]
    static class VanillaMapsPatch
    {
        static bool listLogged;

        /// <summary>
        /// Runs after other postfixes, so it sees the level they finally chose.
        /// </summary>
        [HarmonyPriority(Priority.Last)]
        static void Postfix(RunManager __instance)
        {
            if (!Plugin.PublicVanillaMaps.Value
                || !SemiFunc.IsMultiplayer()
                || !SemiFunc.IsMasterClient()
                || GameManager.instance == null || !GameManager.instance.connectRandom)
                return;

            var modded = ModdedLevels();
            // The flag is static, so the list is logged once per game session.
            if (!listLogged && modded.Count > 0)
            {
                listLogged = true;
                Plugin.Log.LogInfo("Modded maps (skipped in public lobbies): " + string.Join(", ", modded.Select(l => l.name)));
            }

            var chosen = __instance.levelCurrent;
            if (chosen == null || !modded.Contains(chosen))
                return;

            // vanilla maps only, preferring one other than the level just played
            var vanilla = __instance.levels.Where(l => l != null && !modded.Contains(l)).ToList();   // a level asset may have been unloaded
            // Example: vanilla {A, B} with A just played gives candidates {B}. If vanilla is only
            // {A}, it falls back to {A}. If there are no vanilla maps, the modded pick stays.
            var candidates = vanilla.Where(l => l != __instance.previousRunLevel).ToList();
            if (candidates.Count == 0) candidates = vanilla;
            if (candidates.Count == 0) return;

            // The int overload of Range excludes its upper bound, so every index is valid.
            __instance.levelCurrent = candidates[UnityEngine.Random.Range(0, candidates.Count)];
            Plugin.Log.LogInfo("Public lobby: skipped modded map " + chosen.name + ", going to " + __instance.levelCurrent.name + " instead");
        }

        // every level registered through REPOLib, instead of a hand-kept list of map mods;
        // reflection keeps the mod working without REPOLib too (empty list, flag has no effect)
        static HashSet<Level> ModdedLevels()
        {
            var set = new HashSet<Level>();
            var prop = AccessTools.TypeByName("REPOLib.Modules.Levels")?.GetProperty("RegisteredLevels");
            if (prop?.GetValue(null) is System.Collections.IEnumerable modLevels)
                foreach (var l in modLevels) if (l is Level lv && lv != null) set.Add(lv);
            return set;
        }
    }
}
