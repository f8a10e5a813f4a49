namespace HostTools
{
    using BepInEx;
    using BepInEx.Configuration;
    using BepInEx.Logging;
    using System.Collections.Generic;
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;
    using UnityEngine;
    // Diagnostic log. Off by default; while it's on every mod line goes into
    // BepInEx/ObriraModMenu-logs/*.log next to LogOutput.log, together with the
    // game's Error/Warning lines. Repeated game lines are throttled: the first
    // line of a flood goes through with an "(xN in the last while)" count, the
    // rest collapse until a period with no traffic. Files are capped and the 8
    // newest are kept.
    internal static class DiagnosticLog
    {
        const int KeepFiles = 8;
        // One file never grows past this: when it gets that big the file is
        // closed and a new part is opened.
        const long MaxFileBytes = 200L * 1024 * 1024;
        const string FilePrefix = "hosttools-"; // + yyyy-MM-dd_HH-mm-ss[-partN].log
        static System.IO.StreamWriter writer;
        static string stamp;       // timestamp shared by every part of this session
        static int part = 1;
        static long bytes;
        static float nextFlush;
        static bool broken;
        static readonly StringBuilder line = new StringBuilder(512); // one line, filled & cleared per write - no garbage per line
        static Listener listener;
        static bool quiet;
        internal static string Level = "-";
        static int mainThread = -1;
        static readonly Dictionary<string, Repeat> repeats = new Dictionary<string, Repeat>();

        internal static string Folder { get { return Path.Combine(Paths.BepInExRootPath, "ObriraModMenu-logs"); } }

        internal static bool On
        {
            get { return !broken && Plugin.DiagnosticLogEnabled != null && Plugin.DiagnosticLogEnabled.Value; }
        }

        // One line from anywhere in the mod, under the given kind.
        public static void World(string kind, string text)
        {
            Write("*", kind, text);
        }

        internal static void Init()
        {
            mainThread = System.Threading.Thread.CurrentThread.ManagedThreadId;
            Listen();
        }
        // --- writing

        static void Write(string who, string kind, string text)
        {
            // Lines from other threads are dropped, and so is everything before Init records the
            // main thread.
            if (!On || System.Threading.Thread.CurrentThread.ManagedThreadId != mainThread) return;
            try
            {
                if (writer == null) Open();
                line.Clear();
                line.Append(DateTime.Now.ToString("HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture))
                    .Append(" t=").Append(Time.time.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture))
                    .Append(" | ").Append(Level)
                    .Append(" | ").Append((who ?? "?").PadRight(8))
                    .Append(" | ").Append(kind.PadRight(8))
                    .Append(" | ").Append(text);
                string formatted = line.ToString();
                writer.WriteLine(formatted);
                // The count uses string length plus two for the line ending, so it tracks
                // characters, not exact UTF-8 bytes. Multi-byte text makes the file larger than
                // counted.
                bytes += formatted.Length + 2;
                if (bytes > MaxFileBytes)
                {
                    // part is raised before closing, so the next Write opens "-partN" with the
                    // same session stamp.
                    part++;
                    CloseFile();
                }
            }
            catch (Exception e)
            {
                broken = true;
                CloseFile();
                Plugin.Log.LogWarning(UiMetrics.ModName + " log stopped: " + e.Message);
            }
        }

        static void Open()
        {
            Directory.CreateDirectory(Folder);
            // The stamp is fixed on the first open, so every part of the session shares one name.
            if (stamp == null) stamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss", System.Globalization.CultureInfo.InvariantCulture);
            string path = Path.Combine(Folder, part == 1
                ? FilePrefix + stamp + ".log"
                : FilePrefix + stamp + "-part" + part + ".log");
            writer = new StreamWriter(path, true, new UTF8Encoding(false), 64 * 1024);
            bytes = writer.BaseStream.Length;
            writer.WriteLine("# " + UiMetrics.ModName + " log, " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ". Game " + Application.version + ", Unity " + Application.unityVersion + ".");
            writer.WriteLine("# " + UiMetrics.Byline + "  -  " + UiMetrics.Label);
            writer.WriteLine("# real time | t=game seconds | level | * | kind | details");
            writer.WriteLine("# Kinds: LEVEL LOOT HT (mod log line) WARN ERROR UNITY (game warnings/errors)");
            Cleanup(path);
            Listen();
        }

        // The mod's and the game's lines are listened for from the start, so the first of them
        // opens the file.
        static void Listen()
        {
            // Removing before adding keeps the handler attached once, however many times a part is
            // reopened.
            Application.logMessageReceived -= OnUnityLog;
            Application.logMessageReceived += OnUnityLog;
            if (listener == null)
            {
                listener = new Listener();
                BepInEx.Logging.Logger.Listeners.Add(listener);
            }
        }

        static void Cleanup(string current)
        {
            foreach (var f in new DirectoryInfo(Folder).GetFiles(FilePrefix + "*.log")
                .Where(f => f.FullName != current)
                .OrderByDescending(f => f.LastWriteTimeUtc)
                .Skip(KeepFiles - 1))
            {
                // A file that can't be deleted, for example one still open, is left for a later
                // cleanup.
                try { f.Delete(); } catch { }
            }
        }
        public static void Tick()
        {
            if (!On)
            {
                if (writer != null || listener != null)
                {
                    // This line is written before Close, but Write checks On, so it is dropped
                    // while the log is switched off.
                    World("LOG", "diagnostic log switched off");
                    Close();
                }
                return;
            }
            if (writer == null) return; // nothing written yet - the file only appears on the first line
            // A flush runs at most every 2 real seconds, and the 64 KB writer buffer holds lines
            // in between.
            if (Time.realtimeSinceStartup >= nextFlush)
            {
                nextFlush = Time.realtimeSinceStartup + 2f;
                Flush();
            }
        }
        public static void Flush()
        {
            try { if (writer != null) writer.Flush(); } catch { }
        }
        public static void Close()
        {
            Application.logMessageReceived -= OnUnityLog;
            if (listener != null) { BepInEx.Logging.Logger.Listeners.Remove(listener); listener = null; }
            CloseFile();
        }
        static void CloseFile()
        {
            try { if (writer != null) { writer.Flush(); writer.Dispose(); } } catch { }
            writer = null;
        }

        // --- throttling: the first line of a flood goes through, the rest are
        // counted until there's a quiet period

        sealed class Repeat { public int Count; public float Last = -999f; }
        // true = log the line now (with skipped = how many just before were dropped)
        static bool Throttle(string key, float window, out int skipped)
        {
            Repeat entry;
            if (!repeats.TryGetValue(key, out entry))
            {
                repeats[key] = entry = new Repeat();
                // The table is capped by clearing it completely once it passes 2000 keys, which
                // also resets the counts of every other key.
                if (repeats.Count > 2000) { repeats.Clear(); repeats[key] = entry; }
            }
            float now = Time.realtimeSinceStartup;
            // A hit inside the window is counted and pushes nothing forward. Last only moves when
            // a line goes through, so the window is counted from the last printed line.
            if (now - entry.Last < window) { entry.Count++; skipped = 0; return false; }
            skipped = entry.Count; entry.Count = 0; entry.Last = now;
            return true;
        }
        sealed class Listener : ILogListener
        {
            public void LogEvent(object sender, LogEventArgs e)
            {
                // Only this plugin's own log source is copied in; quiet mutes it.
                if (quiet || e.Source != Plugin.Log || e.Data == null) return;
                string text = e.Data.ToString();
                // LogLevel values are lower for more severe levels, so <= Error also covers Fatal.
                Write("*", e.Level <= LogLevel.Error ? "ERROR" : e.Level <= LogLevel.Warning ? "WARN" : "HT", text);
            }
            public void Dispose() { }
        }

        // --- formatting helpers

        public static string V(Vector3 v) { return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.0},{1:0.0},{2:0.0})", v.x, v.y, v.z); }
        public static string F(float f) { return f.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture); }
        // "(Clone)" strip + trim every name prints as
        public static string Name(UnityEngine.Object o) { return o == null ? "-" : o.name.Replace("(Clone)", "").Trim(); }
        static void OnUnityLog(string message, string stack, LogType type)
        {
            if (type == LogType.Log || message == null) return;
            int skipped;
            // Messages are keyed by type plus their first 120 characters, so messages that differ
            // only after that are throttled together.
            if (!Throttle("unity|" + type + "|" + (message.Length > 120 ? message.Substring(0, 120) : message), 10f, out skipped)) return;
            // skipped + 1 includes the line being printed. Example: 4 dropped lines give "(x5
            // ...)".
            string count = skipped > 0 ? " (x" + (skipped + 1) + " in the last while)" : "";
            bool isError = type == LogType.Error || type == LogType.Exception || type == LogType.Assert;
            Write("*", "UNITY", type + ": " + message + count + (isError && !string.IsNullOrEmpty(stack) ? "\n" + Indent(stack, 8) : ""));
        }

        // line for a setting that just changed; the Panel section is not worth logging
        public static void SettingChanged(ConfigEntryBase entry)
        {
            if (entry == null || entry.Definition.Section == "Panel") return;
            string value = entry.BoxedValue == null ? null : entry.BoxedValue.ToString();
            World("SETTING", entry.Definition.Section + "." + entry.Definition.Key + " = " + value);
        }

        static string Indent(string text, int maxLines)
        {
            // Stack traces keep at most maxLines non-blank lines, each indented 8 spaces.
            return string.Join("\n", (text ?? "").Split('\n').Where(l => l.Trim().Length > 0).Take(maxLines).Select(l => new string(' ', 8) + l.TrimEnd()).ToArray());
        }
    }
}
