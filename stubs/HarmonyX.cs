// Stand-in for the one call of HarmonyX, BepInEx's fork of Harmony, that Lib.Harmony lacks:
// Harmony.UnpatchID(id) removes every patch made under that id.
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        extension(Harmony)
        {
            public static void UnpatchID(string harmonyID) => new Harmony(harmonyID).UnpatchAll(harmonyID);
        }
    }
}
