using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HostTools.Tests
{
    /// <summary>
    /// One launch of the game stand-in with the plug-in in a fresh game folder, played through
    /// the example's commands; what they print is kept.
    /// </summary>
    sealed class Launch : IDisposable
    {
        readonly StringWriter output = new StringWriter();
        readonly TextWriter console = Console.Out;
        Commands game;
        public string Folder { get; } = Directory.CreateTempSubdirectory("hosttools-").FullName;
        public string Cfg => Path.Combine(Folder, "BepInEx", "config", "repo.hosttools.cfg");

        public Launch(string cfg = null)
        {
            var plugins = Directory.CreateDirectory(Path.Combine(Folder, "BepInEx", "plugins")).FullName;
            File.Copy(typeof(Plugin).Assembly.Location, Path.Combine(plugins, "HostTools.dll"));
            if (cfg != null) File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.GetDirectoryName(Cfg)).FullName, "repo.hosttools.cfg"), cfg);
            Console.SetOut(output);
            game = new Commands(Folder);
        }

        /// <summary>Runs the commands, one a line, and returns what they printed.</summary>
        public string Do(params string[] commands)
        {
            int from = output.GetStringBuilder().Length;
            foreach (var command in commands) game.Run(command);
            return output.ToString().Substring(from);
        }

        /// <summary>All that this launch has printed so far.</summary>
        public string Printed => output.ToString();

        /// <summary>What the next frame draws, a line a control.</summary>
        public string Screen => Do("screen");

        /// <summary>Quits the game and starts it again in the same folder.</summary>
        public void Restart()
        {
            game.Run("quit");
            game = new Commands(Folder);
        }

        public void Dispose()
        {
            game.Run("quit");
            Console.SetOut(console);
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
