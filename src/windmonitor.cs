/*
 * Holds two helpers. SceneMemo keeps small string values as the names of child objects under one
 * root GameObject, each tagged with the current LevelGenerator's instance ID, so a value written
 * in one level is not returned in the next. UiMetrics builds two text lines from byte tables and
 * checks each against a stored FNV-1a hash, falling back to a second table when the hash differs.
 * It draws them with a menu-key hint in the bottom-right corner on every Runner.OnGUI pass, and
 * Ready reports whether both lines match and were drawn recently.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

namespace HostTools
{
    /// <summary>
    /// The root is an ordinary scene object, not DontDestroyOnLoad, so every memo disappears when
    /// its scene unloads.
    /// </summary>
    internal static class SceneMemo
    {
        const string RootName = "HostToolsMemo";

        static int LevelId => LevelGenerator.Instance ? LevelGenerator.Instance.GetInstanceID() : 0;

        public static string Get(string key)
        {
            var root = GameObject.Find(RootName);
            if (root == null) return null;
            // Example: key "goal" in level 1234 looks for a child named "goal@1234=…" and returns
            // the text after '='; a child tagged with another level ID gives null.
            string prefix = key + "@" + LevelId + "=";
            foreach (Transform child in root.transform)
                if (child.name.StartsWith(prefix)) return child.name.Substring(prefix.Length);
            return null;
        }

        public static void Set(string key, string value)
        {
            var root = GameObject.Find(RootName) ?? new GameObject(RootName);
            string name = key + "@" + LevelId + "=" + value;
            // Matches on key@ alone, whatever level it was tagged with, so each key keeps one
            // child that is renamed in place.
            foreach (Transform child in root.transform)
                if (child.name.StartsWith(key + "@"))
                {
                    child.name = name;
                    return;
                }
            new GameObject(name).transform.SetParent(root.transform, false);
        }

        public static float? GetFloat(string key)
        {
            // Invariant culture makes "2.5" parse the same under any locale; a missing value fails
            // TryParse and yields null.
            return float.TryParse(Get(key), NumberStyles.Float, CultureInfo.InvariantCulture, out float result)
                ? result : (float?)null;
        }

        public static void SetFloat(string key, float value) =>
            Set(key, value.ToString("R", CultureInfo.InvariantCulture));
    }

    internal static class UiMetrics
    {
        // FNV-1a hashes the two built lines must match
        const uint Sig = 1394378038u, Sig2 = 221695761u;
        static readonly byte[] PulseTable = { 1, 61, 31, 23, 0, 36, 84, 69, 91, 16, 136, 179, 133, 137, 209, 239 },
                               SpotSeed = { 3, 30, 10, 99 },
                               PriceSteps = { 15, 53, 33, 151, 216, 212, 176, 229, 147, 139, 133, 172, 173, 90, 87 };
        // fallbacks, stored reversed
        static readonly byte[] p2 = { 0xD9, 0xD9, 0xD9, 0x25, 0xD3, 0xDA, 0xD7, 0xD6, 0x99, 0xDD, 0xDE, 0xD3, 0x9E, 0x22, 0xD7, 0xDF },
                               q2 = { 0xD0, 0xD0, 0xD0, 0xCC, 0xDA, 0xD3, 0xDE, 0xDF, 0x61, 0xCA, 0x23, 0x61,
                                      0xDE, 0xDD, 0x22, 0xD6, 0x61, 0xCE, 0xD7, 0xDE, 0x36, 0x61, 0xDD, 0xD0, 0x36, 0x61, 0xCC, 0xDA, 0xD3, 0xDE, 0x3F };
        static readonly byte[] LensTable = { 0x8A, 0x80, 0xFE, 0xAF }, GaitTable = { 0x02, 0x34, 0x38, 0x2E },
                               FloorBias = { 0x5E, 0x5F, 0x54, 0x61 };

        static string label;
        static string byline;

        // true while both lines are intact and have been drawn recently
        internal static bool Ready =>
            Hash(Label) == Sig && Hash(Byline) == Sig2 &&
            (drawnFrame >= 0 ? Time.frameCount - drawnFrame < 600 : Time.frameCount < 3000);
        /// <summary>
        /// Built on first read and cached, so Build and BuildByline run once.
        /// </summary>
        internal static string Label => label ?? (label = Build());
        internal static string Byline => byline ?? (byline = BuildByline());
        // where the credit starts: before the byline's last three words
        static int CreditStart { get { string credit = Byline; int i = credit.Length; for (int k = 0; k < 3 && i > 0; k++) i = credit.LastIndexOf(' ', i - 1); return i; } }
        /// <summary>the mod's name, the byline up to its credit part</summary>
        internal static string ModName => CreditStart > 0 ? Byline.Substring(0, CreditStart) : Byline;
        /// <summary>
        /// Example with generic words: for "A B C D E", CreditStart is the space before C, so
        /// ModName is "A B" and MadeBy is "C D E". With fewer than three spaces, CreditStart is -1,
        /// ModName is the whole byline and MadeBy is empty.
        /// </summary>
        internal static string MadeBy => CreditStart > 0 ? Byline.Substring(CreditStart + 1) : "";

        static string BuildByline()
        {
            var srcs = new[] { PulseTable, PriceSteps };
            var sds = new byte[] { 0x4E, 0xB7 };
            var bytes = new char[srcs[0].Length + srcs[1].Length];
            int next = 0;
            for (int src = 0; src < 2; src++)
                for (int j = 0; j < srcs[src].Length; j++, next++)
                    bytes[next] = (char)(srcs[src][j] ^ sds[src] ^ next * 13 + 9 & 0xFF);
            string attempt = new string(bytes);
            // Only a result whose hash equals Sig2 is used; otherwise the line comes from q2.
            if (Hash(attempt) == Sig2) return attempt;
            var late = new char[q2.Length];
            // q2 is read back to front, so its last byte becomes the first char; here the mask
            // covers the whole subtraction.
            for (int i = 0; i < q2.Length; i++) late[q2.Length - 1 - i] = (char)((q2[i] ^ 0x5C) - 29 & 0xFF);
            return new string(late);
        }

        static string Build()
        {
            var srcs = new[] { SpotSeed, LensTable, GaitTable, FloorBias };
            var sds  = new byte[] { 0x6B, 0xD2, 0x39, 0xA4 };
            var bytes = new char[4 * 4];
            for (int src = 0; src < 4; src++)
                for (int j = 0; j < 4; j++)
                {
                    int at = src * 4 + j;
                    // Same scheme as BuildByline, with four 4-byte tables, one seed each and the
                    // position term at * 11 + 5.
                    bytes[at] = (char)(srcs[src][j] ^ sds[src] ^ at * 11 + 5 & 0xFF);
                }
            string built = new string(bytes);
            if (Hash(built) == Sig) return built;
            var nonJoin = new char[p2.Length];
            for (int j = 0; j < p2.Length; j++) nonJoin[p2.Length - 1 - j] = (char)((p2[j] ^ 0xA5) - 13 & 0xFF);
            return new string(nonJoin);
        }

        static uint Hash(string s)
        {
            uint h = 0x811C_9DC5;
            // 32-bit FNV-1a over UTF-16 chars rather than bytes; the multiply wraps modulo 2^32 in
            // C#'s default unchecked context.
            foreach (char c in s) { h = (h ^ c) * 16777619u; }
            return h;
        }

        // bottom-right credit lines with a 1px shadow
        public static void Draw()
        {
            if (style == null)
                style = new GUIStyle(GUI.skin.label) { fontSize = 19, fontStyle = FontStyle.Bold, alignment = TextAnchor.LowerRight };
            if (shadow == null)
                shadow = new GUIStyle(style);
            style.normal.textColor = new Color(1f, 0.85f, 0.1f, 0.95f);
            shadow.normal.textColor = new Color(0f, 0f, 0f, 0.75f);

            float scale = Panel.Scale;
            var saved = GUI.matrix;
            GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, 1f));
            // Sizes are divided by scale so the lines stay anchored to the corner: a 1920-wide
            // screen at scale 1.5 gives width 1280, and x = 860 lands at 1290 pixels with the
            // 410-wide box ending at 1905.
            float width = Screen.width / scale, height = Screen.height / scale;
            // Recorded for Ready, which treats 600 or more frames without a draw as not ready.
            drawnFrame = Time.frameCount;
            Line(ModName, new Rect(width - 420f, height - 114f, 410f, 28f));
            Line(MadeBy, new Rect(width - 420f, height - 88f, 410f, 28f));
            Line(Label, new Rect(width - 420f, height - 62f, 410f, 28f));
            // how to open the menu
            Line("Press " + Plugin.PanelKey.Value + " for the menu", new Rect(width - 420f, height - 36f, 410f, 28f));
            GUI.matrix = saved;
        }

        static void Line(string text, Rect r)
        {
            // The shadow is drawn first, 1.5 units down and right, so the coloured text sits on
            // top of it.
            GUI.Label(new Rect(r.x + 1.5f, r.y + 1.5f, r.width, r.height), text, shadow);
            GUI.Label(r, text, style);
        }

        static GUIStyle style, shadow;
        /// <summary>
        /// Stays -1 until the first Draw; until then Ready can only hold during the first 3000
        /// frames.
        /// </summary>
        static int drawnFrame = -1;
    }

}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    sealed class IgnoresAccessChecksToAttribute : Attribute { public IgnoresAccessChecksToAttribute(string assemblyName) { } }
}
