// Stand-in for the Unity engine (UnityEngine.dll), which cannot run here: objects and
// components, the frame loop, time, input, the log, and a plain IMGUI whose Repaint pass is
// recorded as the "screen". Only what the plug-in, the game stand-in and the example use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public class Object
    {
        static int nextId;
        internal static readonly List<Object> Live = new List<Object>();
        readonly int id = ++nextId;
        string ownName;
        internal bool destroyed, kept;
        public HideFlags hideFlags;

        public Object() { Live.Add(this); }
        public virtual string name { get => ownName; set => ownName = value; }
        public int GetInstanceID() => id;

        /// <summary>
        /// Destroy here removes the object at once, so it compares equal to null on the very next
        /// line, unlike Unity, which defers destruction until the end of the current frame.
        /// </summary>
        public static void Destroy(Object obj) { if (obj != null) obj.DestroyNow(); }
        internal virtual void DestroyNow() { destroyed = true; Live.Remove(this); }
        public static void DontDestroyOnLoad(Object target) => ((target as Component)?.gameObject ?? target).kept = true;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;
        public override int GetHashCode() => id;
    }

    public sealed class GameObject : Object
    {
        readonly List<Component> components = new List<Component>();
        public Transform transform { get; }

        public GameObject(string name) { this.name = name; transform = AddComponent<Transform>(); }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            Engine.Send(component, "Awake");
            Engine.Send(component, "OnEnable");
            return component;
        }

        /// <summary>
        /// Find here matches only an object's exact name, unlike Unity, which also reads a name
        /// containing '/' as a path through the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => Live.OfType<GameObject>().FirstOrDefault(g => g.name == name);

        internal override void DestroyNow()
        {
            if (destroyed) return;
            base.DestroyNow();
            foreach (var child in transform.ToList()) Destroy(child.gameObject);
            foreach (var component in components.ToList()) component.DestroyNow();
            transform.SetParent(null, false);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        internal override void DestroyNow()
        {
            if (destroyed) return;
            base.DestroyNow();
            Engine.Send(this, "OnDestroy");
        }
    }

    public class MonoBehaviour : Component { }
    public class ScriptableObject : Object { }

    public class Transform : Component, IEnumerable<Transform>
    {
        Transform parent;
        readonly List<Transform> children = new List<Transform>();
        public void SetParent(Transform p, bool worldPositionStays)
        {
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
        }
        public IEnumerator<Transform> GetEnumerator() => children.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();
    }

    /// <summary>The engine's player loop, driven by the host: one call of Frame runs a frame.</summary>
    public static class Engine
    {
        internal static readonly List<Event> Pending = new List<Event>();
        /// <summary>What the last Repaint pass drew, a line a control.</summary>
        public static IReadOnlyList<string> Drawn { get; private set; } = new List<string>();
        /// <summary>False when the last frame's click or typed text reached no control.</summary>
        public static bool InputUsed { get; private set; } = true;

        public static void Frame()
        {
            Time.frameCount++;
            // Each frame advances time and realtimeSinceStartup by a fixed 1/60 second, unlike
            // Unity, where realtimeSinceStartup follows the wall clock and time follows each
            // frame's actual duration.
            Time.time += 1f / 60f;
            Time.realtimeSinceStartup += 1f / 60f;
            var behaviours = Object.Live.OfType<MonoBehaviour>().ToList();
            foreach (var b in behaviours) if (!b.destroyed) Send(b, "Update");
            // Clearing the keys after Update means a key from Press counts as down for one frame
            // only. GetKey then gives the same as GetKeyDown, unlike Unity, where GetKey stays
            // true while the key is held.
            Input.down.Clear();
            InputUsed = true;
            var events = Pending.ToList();
            Pending.Clear();
            GUI.hoverExact = GUI.hover != null && Whole(GUI.hover);
            events.Add(new Event { type = EventType.Repaint });
            foreach (var e in events)
            {
                GUI.Pass(new Event { type = EventType.Layout }, behaviours);
                GUI.Pass(e, behaviours);
                if (e.click != null || e.field >= 0) InputUsed &= e.type == EventType.Used;
            }
            Drawn = GUI.record;
        }

        public static void Press(KeyCode key) => Input.down.Add(key);
        // A control drawn last frame whose whole text is the clicked text comes before one whose text starts with it.
        public static void Click(string text) => Pending.Add(new Event
        {
            type = EventType.MouseUp, click = text, mousePosition = new Vector2(-1f, -1f), exact = Whole(text),
        });
        static bool Whole(string text) => Drawn.Any(d => GUI.Words(d.Substring(d.IndexOf(": ") + 2)) == GUI.Words(text));
        /// <summary>The mouse rests on the control matched as Click matches it, or on none for an empty text.</summary>
        public static void Hover(string text) => GUI.hover = string.IsNullOrWhiteSpace(text) ? null : text;
        public static void Type(int field, string text) => Pending.Add(new Event { type = EventType.KeyDown, field = field, text = text });
        public static void Drag(float x, float y, float dx, float dy)
        {
            Pending.Add(new Event { type = EventType.MouseDown, mousePosition = new Vector2(x, y) });
            Pending.Add(new Event { type = EventType.MouseDrag, mousePosition = new Vector2(x + dx, y + dy), delta = new Vector2(dx, dy) });
            Pending.Add(new Event { type = EventType.MouseUp, mousePosition = new Vector2(x + dx, y + dy) });
        }

        /// <summary>Quitting destroys every object, so each gets its OnDestroy.</summary>
        public static void Quit()
        {
            foreach (var go in Object.Live.OfType<GameObject>().ToList()) Object.Destroy(go);
        }

        /// <summary>A fresh start of the engine, as a new launch of the game.</summary>
        public static void Reset()
        {
            Quit();
            Object.Live.Clear();
            Time.time = Time.realtimeSinceStartup = 0f;
            Time.frameCount = 0;
            Pending.Clear();
            Input.down.Clear();
            Drawn = GUI.record = new List<string>();
            GUI.Reset();
        }

        // Unity calls its messages (Awake, Update, OnGUI...) by name, whatever their access.
        internal static void Send(object target, string message)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
                if (m == null) continue;
                try { m.Invoke(target, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                return;
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static string persistentDataPath { get; set; }
        public static string version => "1.0 (stand-in)";
        public static string unityVersion => "2022.3 (stand-in)";
        internal static void Log(string message, string stack, LogType type) => logMessageReceived?.Invoke(message, stack, type);
    }

    public static class Debug
    {
        /// <summary>
        /// Debug.Log here only raises logMessageReceived and prints nothing to the console, unlike
        /// LogWarning and LogError here and unlike Unity, which writes every level to the player
        /// log.
        /// </summary>
        public static void Log(object message) => Application.Log(message?.ToString(), "", LogType.Log);
        public static void LogWarning(object message) => Write("Warning", message?.ToString(), "", LogType.Warning);
        public static void LogError(object message) => Write("Error", message?.ToString(), new System.Diagnostics.StackTrace(1).ToString(), LogType.Error);
        public static void LogException(Exception e) => Write("Error", e.GetType().Name + ": " + e.Message, e.StackTrace, LogType.Exception);
        static void Write(string level, string message, string stack, LogType type)
        {
            Console.WriteLine($"[{level,-7}:  Unity Log] {message}");
            Application.Log(message, stack, type);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed at 1920x1080, unlike Unity, which reports the actual window or screen
        /// resolution.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible;
    }

    public enum KeyCode
    {
        None, Escape, Return, Space, Tab, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKey(KeyCode key) => down.Contains(key);
    }

    public static class Mathf
    {
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Abs(float f) => Math.Abs(f);
        public static float Round(float f) => (float)Math.Round(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static float Clamp01(float f) => Clamp(f, 0f, 1f);
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public static Color white => new Color(1f, 1f, 1f);
        public static Color yellow => new Color(1f, 0.92f, 0.016f);
        public static Color operator *(Color c, float f) => new Color(c.r * f, c.g * f, c.b * f, c.a * f);
        public static Color Lerp(Color from, Color to, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t, from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
        }
        public static Color HSVToRGB(float H, float S, float V)
        {
            float h = H * 6f % 6f, c = V * S, x = c * (1f - Math.Abs(h % 2f - 1f)), m = V - c;
            var (r, g, b) = h < 1 ? (c, x, 0f) : h < 2 ? (x, c, 0f) : h < 3 ? (0f, c, x) : h < 4 ? (0f, x, c) : h < 5 ? (x, 0f, c) : (c, 0f, x);
            return new Color(r + m, g + m, b + m);
        }
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color c) => $"{Byte(c.r):X2}{Byte(c.g):X2}{Byte(c.b):X2}";
        static int Byte(float f) => Mathf.RoundToInt(Mathf.Clamp01(f) * 255f);
    }

    public struct Matrix4x4
    {
        public Vector3 scale;
        public static Matrix4x4 Scale(Vector3 v) => new Matrix4x4 { scale = v };
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float xMax => x + width;
        public float yMax => y + height;
        public bool Contains(Vector2 p) => p.x >= x && p.x < xMax && p.y >= y && p.y < yMax;
    }

    public class RectOffset { }

    public enum TextureFormat { RGBA32 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = Enumerable.Repeat(Color.white, width * height).ToArray();
        }
        public static Texture2D whiteTexture { get; } = new Texture2D(4, 4, TextureFormat.RGBA32, false);
        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();
        /// <summary>
        /// Apply does nothing here, unlike Unity, which uploads the pixels to the GPU. GetPixel
        /// here reads the stored array directly, so it sees SetPixels without Apply.
        /// </summary>
        public void Apply() { }
        /// <summary>
        /// A coordinate outside the texture throws here or reads another row, unlike Unity, which
        /// clamps or repeats it according to wrapMode.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[y * width + x];
    }
}

namespace UnityEngine
{
    // ---- IMGUI: a plain top-to-bottom flow with a fixed row height ----
    public enum EventType { MouseDown, MouseUp, MouseDrag, KeyDown, Repaint, Layout, Used }
    public enum FontStyle { Normal, Bold }
    public enum TextAnchor { UpperLeft, MiddleLeft, LowerRight }
    public enum TextClipping { Overflow, Clip }

    public class Event
    {
        bool used;
        internal string click, text;
        internal bool exact;
        internal int field = -1;
        public static Event current { get; internal set; }
        public EventType rawType { get; internal set; }
        public EventType type { get => used ? EventType.Used : rawType; internal set => rawType = value; }
        public Vector2 mousePosition, delta;
        public void Use() => used = true;
    }

    public class GUIContent
    {
        public string text, tooltip;
        public GUIContent(string text) : this(text, null) { }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
    }

    public class GUIStyleState
    {
        public Color textColor;
        public Texture2D background;
    }

    public class GUIStyle
    {
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap;
        public TextClipping clipping;
        public RectOffset border = new RectOffset();
        public GUIStyleState normal = new GUIStyleState(), onNormal = new GUIStyleState(), hover = new GUIStyleState(), onHover = new GUIStyleState();
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment;
            wordWrap = other.wordWrap; clipping = other.clipping; border = other.border;
            normal = Copy(other.normal); onNormal = Copy(other.onNormal); hover = Copy(other.hover); onHover = Copy(other.onHover);
        }
        static GUIStyleState Copy(GUIStyleState s) => new GUIStyleState { textColor = s.textColor, background = s.background };
        public static GUIStyle none { get; } = new GUIStyle();
        /// <summary>
        /// Height is estimated as 22 pixels a line at 8 pixels a character, unlike Unity, which
        /// measures the text with the style's font. For example, 50 characters wrapped at width 200
        /// give ceil(400 / 200) = 2 lines, so 44.
        /// </summary>
        public float CalcHeight(GUIContent content, float width) =>
            22f * Math.Max(1, wordWrap ? (int)Math.Ceiling((content.text ?? "").Length * 8f / width) : 1);
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle(), button = new GUIStyle(), toggle = new GUIStyle(), textField = new GUIStyle(),
            textArea = new GUIStyle(), box = new GUIStyle(), window = new GUIStyle(), horizontalSlider = new GUIStyle(),
            verticalSlider = new GUIStyle(), scrollView = new GUIStyle(), verticalScrollbar = new GUIStyle();
        public GUIStyle[] customStyles = new GUIStyle[0];
    }

    public sealed class GUILayoutOption
    {
        internal bool height;
        internal float value;
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);
        public static GUISkin skin { get; } = new GUISkin();
        public static Matrix4x4 matrix;
        public static bool enabled = true;
        public static string tooltip;
        public static Color color, backgroundColor, contentColor;

        internal static List<string> record = new List<string>();
        static readonly List<(int id, Rect rect, WindowFunction func, string title, GUIStyle style)> windows = new List<(int, Rect, WindowFunction, string, GUIStyle)>();
        static readonly Dictionary<int, Vector2> moved = new Dictionary<int, Vector2>();
        internal static readonly Dictionary<int, float> fill = new Dictionary<int, float>();   // a window's scroll view height, measured in Layout
        internal static int window = -1, fields;
        static int dragging = -1;
        internal static string hover;   // the text of the control under the mouse, null when it is on none
        internal static bool hoverExact, hoverTaken;

        internal static void Reset() { moved.Clear(); fill.Clear(); dragging = -1; hover = null; }

        // One pass: every behaviour's OnGUI, each followed by the windows it opened, as Unity runs them.
        internal static void Pass(Event e, List<MonoBehaviour> behaviours)
        {
            Event.current = e;
            fields = 0;
            hoverTaken = false;
            if (e.type == EventType.Repaint) record = new List<string>();
            foreach (var b in behaviours)
            {
                if (b.destroyed) continue;
                enabled = true;
                color = backgroundColor = contentColor = Color.white;
                GUILayout.Begin(0f, 0f, Screen.width);
                tooltip = null;
                Engine.Send(b, "OnGUI");
                var opened = windows.ToList();
                windows.Clear();
                foreach (var w in opened)
                {
                    window = w.id;
                    string bg = w.style?.normal.background is Texture2D t ? $"  [background #{ColorUtility.ToHtmlStringRGB(t.GetPixel(0, t.height - 1))}]" : "";
                    Draw("window", $"at {w.rect.x:0},{w.rect.y:0} size {w.rect.width:0}x{w.rect.height:0}: {w.title}{bg}");
                    GUILayout.Begin(6f, 20f, w.rect.width - 12f);
                    tooltip = null;
                    w.func(w.id);
                    if (e.rawType == EventType.Layout) fill[w.id] = Math.Max(0f, w.rect.height - 20f - (GUILayout.Used - GUILayout.scrollUsed));
                    window = -1;
                }
            }
        }

        internal static void Draw(string kind, string text)
        {
            if (Event.current.rawType == EventType.Repaint) record.Add(kind + ": " + (text ?? "").Trim());
        }

        // A pending click reaches the first enabled control whose text starts with the clicked text.
        internal static bool Clicked(string kind, string text)
        {
            Draw(enabled ? kind : kind + " (disabled)", text);
            var e = Event.current;
            if (!enabled || e.type != EventType.MouseUp || e.click == null || !Matches(text, e.click, e.exact)) return false;
            e.Use();
            return true;
        }
        static bool Matches(string text, string wanted, bool exact) =>
            exact ? Words(text) == Words(wanted) : Words(text).StartsWith(Words(wanted), StringComparison.Ordinal);

        // The first control the mouse is on sets GUI.tooltip to its tip as it is drawn, as in Unity.
        internal static void Hovered(GUIContent content)
        {
            if (hover == null || hoverTaken || !Matches(content.text, hover, hoverExact)) return;
            hoverTaken = true;
            if (!string.IsNullOrEmpty(content.tooltip)) tooltip = content.tooltip;
        }
        internal static string Words(string s) => string.Join(" ", (s ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries));

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
        {
            if (moved.Remove(id, out var m)) { clientRect.x += m.x; clientRect.y += m.y; }
            windows.Add((id, clientRect, func, text, style));
            return clientRect;
        }

        public static void DragWindow(Rect position)
        {
            var e = Event.current;
            if (e.type == EventType.MouseDown && position.Contains(e.mousePosition)) { dragging = window; e.Use(); }
            else if (e.type == EventType.MouseDrag && dragging == window)
            {
                moved.TryGetValue(window, out var m);
                moved[window] = new Vector2(m.x + e.delta.x, m.y + e.delta.y);
                e.Use();
            }
            else if (e.rawType == EventType.MouseUp) dragging = -1;
        }

        /// <summary>
        /// This Label ignores its position and style and only records the text, unlike Unity, which
        /// draws it in the given rectangle.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style = null) => Draw("label", text);
        public static void Box(Rect position, GUIContent content, GUIStyle style) => Draw("box", content.text);
        /// <summary>
        /// DrawTexture draws and records nothing here, unlike Unity, which draws the image in the
        /// given rectangle.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image) { }
    }

    public static class GUILayout
    {
        const float Row = 22f;
        sealed class Group { public float x, y, width, cursor, extent; public bool horizontal; }
        static readonly Stack<Group> groups = new Stack<Group>();
        internal static Rect last;
        internal static float scrollUsed;
        internal static float Used => groups.Last().cursor;

        internal static void Begin(float x, float y, float width)
        {
            groups.Clear();
            groups.Push(new Group { x = x, y = y, width = width });
            scrollUsed = 0f;
        }

        static Rect Next(float width, float height)
        {
            var g = groups.Peek();
            var r = g.horizontal ? new Rect(g.x + g.cursor, g.y, width, height) : new Rect(g.x, g.y + g.cursor, width, height);
            g.cursor += g.horizontal ? width : height;
            g.extent = Math.Max(g.extent, g.horizontal ? height : width);
            return last = r;
        }

        static void Place(string text, GUILayoutOption[] options)
        {
            var g = groups.Peek();
            Next(options.FirstOrDefault(o => !o.height)?.value ?? (g.horizontal ? Math.Max(30f, (text ?? "").Length * 8f + 12f) : g.width),
                 options.FirstOrDefault(o => o.height)?.value ?? Row);
        }

        static void Open(bool horizontal)
        {
            var g = groups.Peek();
            groups.Push(new Group { x = g.horizontal ? g.x + g.cursor : g.x, y = g.horizontal ? g.y : g.y + g.cursor, width = g.width, horizontal = horizontal });
        }

        static void Close()
        {
            var g = groups.Pop();
            if (g.horizontal) Next(g.cursor, g.extent); else Next(g.width, g.cursor);
        }

        public static GUILayoutOption Width(float width) => new GUILayoutOption { value = width };
        public static GUILayoutOption Height(float height) => new GUILayoutOption { height = true, value = height };
        public static void Space(float pixels) => groups.Peek().cursor += pixels;
        /// <summary>
        /// The layout options passed to BeginHorizontal and BeginVertical are ignored here, unlike
        /// Unity, which applies them to the group's size.
        /// </summary>
        public static void BeginHorizontal(params GUILayoutOption[] options) => Open(true);
        public static void EndHorizontal() => Close();
        public static void BeginVertical(params GUILayoutOption[] options) => Open(false);
        public static void EndVertical() => Close();

        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical,
            GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar, params GUILayoutOption[] options)
        {
            // The scroll position is returned unchanged and the options are ignored, so the view
            // never scrolls here, unlike Unity, where the user can scroll it.
            Open(false);
            return scrollPosition;
        }

        // The scroll view fills the window's height left by the other controls.
        public static void EndScrollView()
        {
            var g = groups.Pop();
            scrollUsed = GUI.fill.TryGetValue(GUI.window, out float h) ? h : g.cursor;
            Next(g.width, scrollUsed);
        }

        public static void Label(string text, params GUILayoutOption[] options) => Label(new GUIContent(text), null, options);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => Label(new GUIContent(text), style, options);
        public static void Label(GUIContent content, params GUILayoutOption[] options) => Label(content, null, options);
        public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            Place(content.text, options);
            GUI.Hovered(content);
            GUI.Draw("label", content.text);
        }

        public static bool Button(string text, params GUILayoutOption[] options) => Button(new GUIContent(text), null, options);
        public static bool Button(GUIContent content, params GUILayoutOption[] options) => Button(content, null, options);
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => Button(new GUIContent(text), style, options);
        public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            Place(content.text, options);
            GUI.Hovered(content);
            return GUI.Clicked("button", content.text);
        }

        public static bool Toggle(bool value, GUIContent content, params GUILayoutOption[] options)
        {
            Place(content.text, options);
            GUI.Hovered(content);
            return GUI.Clicked(value ? "toggle [x]" : "toggle [ ]", content.text) ? !value : value;
        }

        public static string TextField(string text, int maxLength, params GUILayoutOption[] options)
        {
            Place(text + "    ", options);
            int index = GUI.fields++;
            GUI.Draw("field " + index, text);
            var e = Event.current;
            if (e.type != EventType.KeyDown || e.field != index) return text;
            e.Use();
            // A KeyDown event for this field replaces its whole text with the typed text, cut to
            // maxLength. Unity instead edits the text at the cursor one keystroke at a time.
            return e.text.Length > maxLength ? e.text.Substring(0, maxLength) : e.text;
        }

        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            // The slider always returns the value it was given, and nothing is recorded for it,
            // unlike Unity, where the user can drag the slider to change the value.
            Place(null, options);
            return value;
        }
    }

    public static class GUILayoutUtility
    {
        public static Rect GetLastRect() => GUILayout.last;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Loading a scene destroys every object not kept with DontDestroyOnLoad.</summary>
        public static void LoadScene(string sceneName)
        {
            // The scene name is ignored and no scene is loaded. Objects that were not kept are
            // destroyed at once, unlike Unity, which finishes the load in the next frame.
            foreach (var go in Object.Live.OfType<GameObject>().Where(g => !g.kept).ToList()) Object.Destroy(go);
        }
    }
}
