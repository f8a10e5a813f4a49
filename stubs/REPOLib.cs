// Stand-in for REPOLib, the map mods' registry: the levels that map mods register, which it
// also hands to the game's RunManager as a map mod does.
using System.Collections.Generic;

namespace REPOLib.Modules
{
    public static class Levels
    {
        static readonly List<Level> registered = new List<Level>();
        public static IReadOnlyList<Level> RegisteredLevels => registered;

        public static void RegisterLevel(Level level)
        {
            registered.Add(level);
            RunManager.instance.levels.Add(level);
            Game.Print("map mod registered level " + level.name);
        }

        internal static void Clear() => registered.Clear();
    }
}
