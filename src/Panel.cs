/*
 * Draws a draggable, resizable in-game settings window with Unity's immediate-mode GUI and keeps
 * its rectangle and options in BepInEx config entries. Update runs each frame: the configured key
 * toggles the window, and while it is open the cursor is freed and game input is suspended. Draw
 * loads the saved rectangle on first use, scales everything by Scale, fits the height to the
 * content measured on the last repaint, and hands DrawWindow to GUI.Window. DrawWindow briefly
 * overrides the shared skin's font sizes and text colours, then draws the tab strip, the selected
 * tab inside a scroll view, a tooltip line and the resize corner. Clicks on buttons, toggles and
 * tabs queue a short highlight (a pop), which is drawn over the controls on Repaint and dropped
 * once it expires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using Photon.Pun;
using UnityEngine;

namespace HostTools
{
    internal static class Panel
    {
        /// <summary>
        /// Flipped by Update and cleared by Close; Draw does nothing while this is false.
        /// </summary>
        public static bool Open;
        /// <summary>
        /// Index into TabList; it is clamped wherever it is read.
        /// </summary>
        private static int tab;
        /// <summary>
        /// Position and size in unscaled GUI units, because Draw divides the screen size by Scale
        /// before clamping against it.
        /// </summary>
        private static Rect window;
        /// <summary>
        /// Stays false until Load runs, so Save never writes the built-in default over a stored
        /// rectangle before it has been read.
        /// </summary>
        private static bool windowLoaded;
        /// <summary>
        /// Height cap set by dragging the corner; window.height shrinks to fit the content but
        /// never goes above this, and this is the height that gets saved.
        /// </summary>
        private static float maxHeight;
        /// <summary>
        /// Height of the current tab's content, measured on Repaint; while it is 0, Draw uses
        /// maxHeight as the fitted height.
        /// </summary>
        private static float contentHeight;
        private static bool resizing;
        private static Vector2 scroll;
        /// <summary>
        /// Key of the ConfirmButton that is waiting for its second click, and the time at which
        /// that wait ends.
        /// </summary>
        private static string pendingKey;
        private static float pendingUntil;
        private static GUIStyle header;
        /// <summary>
        /// A null buffer is refilled from its config entry on the next draw; Update sets the
        /// buffers to null each time the panel opens.
        /// </summary>
        private static string welcomeBuffer;
        private static string styleBuffer;
        private static string keyBuffer;
        private static GUIStyle tipStyle;
        private static GUIStyle sectionStyle;
        /// <summary>
        /// Open state of each Section, keyed by the title text before any '('; a missing key counts
        /// as collapsed.
        /// </summary>
        private static readonly Dictionary<string, bool> openSections = new Dictionary<string, bool>();
        private static readonly Color LockedYellow = new Color(1f, 0.84f, 0.12f);
        private const int FontSize = 15;
        /// <summary>
        /// Parallel to the list from AllStyles: FontsOn stores each style's size at the same index,
        /// and FontsOff restores by that index.
        /// </summary>
        private static readonly List<int> savedSizes = new List<int>();
        private struct TabDef { public string Name; public string Tip; public Color Color; public Action Draw; public bool Locked; }
        private static TabDef[] tabs;
        private static GUIStyle tabStyle;
        private static Color savedLabel, savedToggle, savedToggleOn, savedToggleHover, savedToggleOnHover;
        private static GUIStyle windowStyle;
        /// <summary>
        /// An 8x64 texture holding a vertical gradient that is stretched over the window
        /// background; bgPixels is the buffer reused to fill it.
        /// </summary>
        private static Texture2D bgTex;
        private static Color[] bgPixels;
        private const int BgW = 8, BgH = 64;
        /// <summary>
        /// True while the scroll view's contents are being laid out, so that Pop can record which
        /// coordinate space its rectangle belongs to.
        /// </summary>
        private static bool drawingScroll;
        private static Texture2D white;
        private static readonly (string, string)[] Swatches =
        {
            ("Midnight", "1C2340"), ("Purple", "35204F"), ("Crimson", "4A1820"), ("Forest", "17392A"),
            ("Ocean", "103A4A"), ("Charcoal", "232428"), ("Gold", "4A3A12"), ("Rose", "4A1E3A"),
        };
        /// <summary>
        /// One click highlight: the control's rectangle, its start time, whether it sits inside the
        /// scroll view, and its colour.
        /// </summary>
        private struct PopFx { public Rect Rect; public float Start; public bool InScroll; public Color Color; }
        private static readonly List<PopFx> pops = new List<PopFx>();

        /// <summary>
        /// Runs once per frame and handles the open/close key and input capture.
        /// </summary>
        public static void Update()
        {
            if (Plugin.PanelKey.Value.IsDown())
            {
                Open = !Open;
                if (Open)
                {
                    // Clearing the buffers makes the text fields show the current config values
                    // again rather than unsaved text from an earlier session.
                    styleBuffer = null;
                    welcomeBuffer = null;    // refresh the text fields from saved config
                    keyBuffer = "";
                }
                else Close();
            }
            // Nothing below runs while the panel is closed, so the cursor and input overrides stop
            // being applied as soon as it closes.
            if (!Open) return;
            // Let the mouse reach the UI.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            if (InputManager.instance != null)
            {
                // These calls repeat every frame while the panel is open, each with a 0.2
                // duration, and the exception list passed is empty.
                InputManager.instance.DisableMovement(0.2f);
                InputManager.instance.DisableAiming(0.2f);
                InputManager.instance.DisableControlsExcept(0.2f, new System.Collections.Generic.List<InputKey>());
            }
        }

        /// <summary>Close the panel and give the mouse back.</summary>
        internal static void Close()
        {
            // Persists the window rectangle and then hands the cursor back through the game's
            // cursor manager, if one exists.
            Open = false;
            Save();
            if (CursorManager.instance != null) CursorManager.instance.Unlock(0.05f);
        }

        // ---------- window position/size, persisted in config ----------

        private static void Load()
        {
            // Set first so that Save works later even when the stored value could not be parsed.
            windowLoaded = true;
            // The stored form is "x,y,width,height"; any field that fails to parse becomes -1, so
            // the check below rejects it. For example, "40,80,460,abc" falls back to the default
            // rectangle.
            var parts = Plugin.PanelWindow.Value.Split(',')
                .Select(s => float.TryParse(s, System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out float f) ? f : -1f)
                .ToArray();
            // The stored value is accepted only when it has exactly four fields and none of them
            // is negative.
            window = (parts.Length == 4 && parts.All(f => f >= 0f))
                ? new Rect(parts[0], parts[1], parts[2], parts[3])
                : new Rect(40f, 80f, 460f, 560f);
            // The stored height is treated as the drag cap, and Draw fits the real height beneath
            // it.
            maxHeight = window.height;
        }

        public static void Save()
        {
            if (!windowLoaded) return;
            // Saves maxHeight rather than the fitted height, with every field rounded and written
            // in the invariant culture. For example, x 40.4, y 80.6, width 460, fitted height 300
            // and maxHeight 560 are saved as "40,81,460,560".
            var s = string.Join(",", new[] { window.x, window.y, window.width, maxHeight }
                .Select(f => Mathf.Round(f).ToString(System.Globalization.CultureInfo.InvariantCulture)));
            // The entry is only assigned when the text actually differs, so repeated saves with no
            // change leave it untouched.
            if (s != Plugin.PanelWindow.Value) Plugin.PanelWindow.Value = s;
        }

        /// <summary>
        /// GUI scale factor that grows with screen height and never drops below 1. For example,
        /// 1080 rows give 1.2, and 720 rows give 1.
        /// </summary>
        internal static float Scale => Mathf.Max(1f, Screen.height / 900f);
        /// <summary>
        /// Starts as a guess and is measured again on every Repaint in DrawWindowContent.
        /// </summary>
        private static float chromeHeight = 130f;   // window height minus the scrolling part

        public static void Draw()
        {
            if (!Open) return;
            if (!windowLoaded) Load();
            float s = Scale;
            Matrix4x4 oldMatrix = GUI.matrix;
            // From here on all GUI rectangles are in unscaled units, which is why w and h below
            // are the screen size divided by s.
            GUI.matrix = Matrix4x4.Scale(new Vector3(s, s, 1f));
            if (header == null)
                header = new GUIStyle(GUI.skin.label) { fontStyle = FontStyle.Bold, fontSize = FontSize };
            float w = Screen.width / s, h = Screen.height / s;
            // fit the window to its content, never taller than how far you dragged it
            window.width = Mathf.Clamp(window.width, 360f, w);
            maxHeight = Mathf.Clamp(maxHeight, 260f, h);
            // Fitted height is the chrome, plus the content, plus a 6-unit margin, kept between
            // 200 and the cap. For example, 130 + 300 + 6 = 436 with a cap of 560 gives 436.
            float fit = Mathf.Clamp(contentHeight > 0f ? chromeHeight + contentHeight + 6f : maxHeight, 200f, maxHeight);
            // The 3-unit tolerance stops the height from being reset over tiny changes in
            // measurement from one frame to the next.
            if (Mathf.Abs(fit - window.height) > 3f) window.height = fit;
            // Width has already been clamped to the screen, so w - window.width is never negative
            // here and the window stays fully on screen.
            window.x = Mathf.Clamp(window.x, 0f, w - window.width);
            window.y = Mathf.Clamp(window.y, 0f, h - window.height);
            // DrawWindow applies the same overrides again inside its own try/finally, so both the
            // title and the contents use them.
            FontsOn();
            header.normal.textColor = Color.Lerp(Accent, Color.white, 0.12f);    // headers light up in the tab's colour
            // GUI.Window returns the rectangle after any drag, which is how moving the window
            // sticks.
            window = GUI.Window(16471, window, DrawWindow,
                $"{UiMetrics.ModName}  -  {UiMetrics.Label}  ({(Plugin.PanelKey.Value)} to close)", WindowStyle());
            FontsOff();
            GUI.matrix = oldMatrix;
        }

        /// <summary>
        /// Window callback. The finally block puts the shared skin back even if a tab throws, so no
        /// other GUI keeps the panel's sizes and colours.
        /// </summary>
        private static void DrawWindow(int id)
        {
            FontsOn();
            header.normal.textColor = Color.Lerp(Accent, Color.white, 0.12f);
            try
            {
                DrawWindowContent();
            }
            finally { FontsOff(); }
        }

        private static void DrawWindowContent()
        {
            // Once the 3-second arming time has passed, the next click on a ConfirmButton only
            // arms it again.
            if (Time.time > pendingUntil) pendingKey = null;    // confirmation times out
            GUILayout.Space(4f);
            var defs = TabList;
            // ColorTabs returns the clicked index, or the current one when nothing was clicked;
            // the tab list has 74 units per button, with 16 units of window padding taken off the
            // width.
            tab = ColorTabs(Mathf.Clamp(tab, 0, defs.Length - 1), defs.Select(t => t.Name).ToArray(),
                defs.Select(t => t.Color).ToArray(), window.width - 16f, defs.Select(t => t.Tip).ToArray());
            GUILayout.Space(4f);
            // The vertical scrollbar is always shown, and the view itself has no background style.
            scroll = GUILayout.BeginScrollView(scroll, false, true, GUIStyle.none, GUI.skin.verticalScrollbar);
            drawingScroll = true;
            GUILayout.BeginVertical();
            defs[tab].Draw();
            GUILayout.EndVertical();
            // Layout rectangles are only valid on Repaint, so the content height is taken then and
            // Draw uses it on the next frame.
            if (Event.current.type == EventType.Repaint) contentHeight = GUILayoutUtility.GetLastRect().height;
            // Pops queued inside the scroll view are drawn here so that they move with the
            // scrolled content.
            DrawPops(true);
            drawingScroll = false;
            GUILayout.EndScrollView();
            if (Event.current.type == EventType.Repaint)
                chromeHeight = window.height - GUILayoutUtility.GetLastRect().height;
            if (tipStyle == null)
                tipStyle = new GUIStyle(GUI.skin.label) { wordWrap = true, fontSize = FontSize };
            tipStyle.normal.textColor = new Color(0.85f, 0.85f, 0.85f);
            // The fixed 40-unit height keeps the layout from jumping as tooltips of different
            // lengths appear.
            GUILayout.Label(string.IsNullOrEmpty(GUI.tooltip) ? "Hover a setting for details." : GUI.tooltip, tipStyle, GUILayout.Height(40f));
            GUILayout.Space(8f);
            DrawPops(false);
            ResizeHandle();
            // Only the top 20-unit strip drags the window, so clicks elsewhere still reach the
            // controls.
            GUI.DragWindow(new Rect(0f, 0f, window.width, 20f));
        }

        /// <summary>Bottom-right corner: drag to resize, the window keeps the size when reopened.</summary>
        private static void ResizeHandle()
        {
            // The handle rectangle is in window-local coordinates, which is how GUI.Window
            // callbacks lay things out.
            Rect handle = new Rect(window.width - 20f, window.height - 20f, 20f, 20f);
            GUI.Label(handle, "//"); // lines in the corner
            Event e = Event.current;
            // Using the event stops the press from also reaching the drag strip or any control
            // underneath.
            if (e.type == EventType.MouseDown && handle.Contains(e.mousePosition)) { resizing = true; e.Use(); }
            else if (resizing && e.type == EventType.MouseDrag)
            {
                window.width += e.delta.x;
                // The drag moves the cap itself, so the new size becomes the limit Draw fits to
                // and the value that Save writes.
                maxHeight = window.height + e.delta.y;
                window.height = maxHeight;
                e.Use();
            }
            else if (resizing && e.rawType == EventType.MouseUp) { resizing = false; Save(); }
        }

        // ---------- Lobby ----------
        private static void LobbyTab()
        {
            // Builds the Lobby tab. Most of its controls still draw when you are not the host; the
            // header and the enabled states reflect that.
            bool host = Runner.IsHost;
            string status = PhotonNetwork.InRoom
                ? $"{PhotonNetwork.CurrentRoom.PlayerCount}/{PhotonNetwork.CurrentRoom.MaxPlayers} players  |  {Runner.Phase()}"
                : "Not in a lobby";
            GUILayout.Label(host ? status : $"{status}  |  you're not the host", header);

            if (Section("Lobby name", Plugin.LobbyNameStyle.Value))
            {
                // Shows the live room name only to the host, and only when the room carries a
                // string "server_name" property.
                if (host && PhotonNetwork.InRoom &&
                    PhotonNetwork.CurrentRoom.CustomProperties.TryGetValue("server_name", out object n) && n is string nm)
                    GUILayout.Label("This lobby: " + nm);
                if (styleBuffer == null) styleBuffer = Plugin.LobbyNameStyle.Value;
                GUILayout.BeginHorizontal();
                styleBuffer = GUILayout.TextField(styleBuffer, 150);
                // Saving is allowed only when the text differs from the stored value and still
                // contains the {name} placeholder.
                GUI.enabled = styleBuffer != Plugin.LobbyNameStyle.Value && styleBuffer.Contains("{name}");
                if (Btn(new GUIContent("Save", "{name} = what you type when creating the lobby, e.g. \"[EN] {name} | chill\". "
                    + "Used for the next public lobby: the game's server locks a lobby's name once it exists."), GUILayout.Width(70f)))
                {
                    Plugin.LobbyNameStyle.Value = styleBuffer;
                    Runner.Toast("Saved. It's used for the next public lobby you create.", 5f);
                }
                GUI.enabled = true;
                GUILayout.EndHorizontal();
            }

            if (Section("Players and maps",
                    $"max {Plugin.EffectiveMaxPlayers}" + (Plugin.PublicVanillaMaps.Value ? ", game maps only" : "")))
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label(new GUIContent($"Max players: {Plugin.EffectiveMaxPlayers}",
                    "Changes this lobby right away (if you're the host) and the next one you create. 20 is the most the game allows."),
                    GUILayout.Width(150f));
                // Enabling the buttons keeps the requested count between 1 and 20; SetMaxPlayers
                // is given the current value plus or minus one.
                GUI.enabled = Plugin.EffectiveMaxPlayers > 1;
                if (Btn("-", GUILayout.Width(30f))) Actions.SetMaxPlayers(Plugin.EffectiveMaxPlayers - 1);
                GUI.enabled = Plugin.EffectiveMaxPlayers < 20;
                if (Btn("+", GUILayout.Width(30f))) Actions.SetMaxPlayers(Plugin.EffectiveMaxPlayers + 1);
                GUI.enabled = true;
                GUILayout.EndHorizontal();
                Toggle(Plugin.PublicVanillaMaps, "Public lobbies: game's own maps only",
                    "Modded maps hang loading for players who don't have the map mod.");
            }

            if (Section("Welcome message", Plugin.WelcomeEnabled.Value ? "on" : "off"))
            {
                Toggle(Plugin.WelcomeEnabled, "Greet players when they join", "{name} in the message = the player's name.");
                // Works the same way as styleBuffer, but without the placeholder rule: Save is
                // enabled whenever the text differs from the stored value.
                if (welcomeBuffer == null) welcomeBuffer = Plugin.WelcomeMessage.Value;
                GUILayout.BeginHorizontal();
                welcomeBuffer = GUILayout.TextField(welcomeBuffer, 120);
                GUI.enabled = welcomeBuffer != Plugin.WelcomeMessage.Value;
                if (Btn("Save", GUILayout.Width(70f)))
                {
                    Plugin.WelcomeMessage.Value = welcomeBuffer;
                    Runner.Toast("Welcome message saved", 5f);
                }
                GUI.enabled = true;
                GUILayout.EndHorizontal();
            }

            // A null result means no run is saved; the summary then reads "no saved run", or "off"
            // when the feature is disabled.
            string run = ResumeRun.Describe();
            if (Section("Continue last run", Plugin.ResumePublicRun.Value ? run ?? "no saved run" : "off"))
            {
                Toggle(Plugin.ResumePublicRun, "Save public runs and continue the last one",
                    "When you create a public server, it picks up the last public run (the game only saves private ones).");
                GUILayout.BeginHorizontal();
                GUILayout.Label(run != null ? "Saved run: " + run : "No saved run yet");
                // Deleting is allowed only when a run exists and you are not in a room.
                GUI.enabled = run != null && !PhotonNetwork.InRoom;
                if (Btn(new GUIContent("Start fresh", "Deletes the saved run: your next public server starts a new one."), GUILayout.Width(100f)))
                {
                    ResumeRun.Forget();
                    Runner.Toast("Saved run deleted: your next public server starts a new run", 5f);
                }
                GUI.enabled = true;
                GUILayout.EndHorizontal();
            }

            // When auto-start is off, the summary is null, so the header shows only the title.
            if (Section("Starting the run", Plugin.AutoStartEnabled.Value
                    ? $"auto at {Plugin.AutoStartMinPlayers.Value}+ players" : null))
            {
                Toggle(Plugin.StartOnCreate, "Start right away after creating a lobby");
                Toggle(Plugin.AutoStartEnabled, $"Auto-start at {Plugin.AutoStartMinPlayers.Value}+ players",
                    $"{Plugin.AutoStartSeconds.Value}s countdown once enough players are in.");
                // Forcing a start needs you to be the host and the game to be in its lobby menu.
                GUI.enabled = host && SemiFunc.RunIsLobbyMenu();
                if (Btn("Start run now (5s)")) AutoStart.Force(5);
                GUI.enabled = true;
            }
        }

        /// <summary>Collapsible option group.</summary>
        private static bool Section(string title, string summary = null)
        {
            // The style is created once, but its size and clipping are set again on every call.
            if (sectionStyle == null)
                sectionStyle = new GUIStyle(GUI.skin.button) { alignment = TextAnchor.MiddleLeft, fontStyle = FontStyle.Bold };
            sectionStyle.fontSize = FontSize;
            sectionStyle.clipping = TextClipping.Clip;
            // The key drops everything from the first '(' onward, so a title with a changing count
            // keeps its state. For example, "Bots (3)" and "Bots (4)" both map to "Bots".
            string key = title.Split('(')[0].Trim();
            openSections.TryGetValue(key, out bool open);
            GUILayout.Space(3f);
            // The summary is shown only while the section is collapsed; once it is open, its
            // contents show the same information.
            string label = (open ? "-  " : "+  ") + title + (!open && !string.IsNullOrEmpty(summary) ? "    " + summary : "");
            Color oldTint = GUI.backgroundColor;
            GUI.backgroundColor = Accent * (open ? 1.5f : 1.1f);
            // The button is never narrower than 100 units; a click flips the state and stores it
            // under the key.
            if (Btn(label, sectionStyle, GUILayout.Width(Mathf.Max(100f, window.width - 46f)))) { open = !open; openSections[key] = open; }
            GUI.backgroundColor = oldTint;
            return open;
        }

        /// <summary>
        /// Formats seconds as m:ss from 60 upward and as whole seconds below that. For example, 75
        /// gives "1:15", and 59.6 gives "60s" because the format rounds.
        /// </summary>
        private static string Secs(float s) => s >= 60f ? $"{Mathf.FloorToInt(s / 60f)}:{Mathf.FloorToInt(s % 60f):00}" : $"{s:0}s";

        /// <summary>Checkbox with a wait time whose step grows with its size (5s, 15s, then a minute).</summary>
        private static void WaitRow(ConfigEntry<bool> on, ConfigEntry<float> wait, string label, float min, float max, string tip)
        {
            GUILayout.BeginHorizontal();
            Toggle(on, label, tip);
            // The wait controls are disabled while the checkbox is off.
            GUI.enabled = on.Value;
            GUILayout.Label(new GUIContent("wait " + Secs(wait.Value), tip), GUILayout.Width(80f));
            float v = wait.Value;
            if (Btn("-", GUILayout.Width(30f)))
            {
                // Decreasing uses strict comparisons and increasing uses inclusive ones, so both
                // step along the same grid. At 120, minus gives 105 and plus gives 180; at 30,
                // minus gives 25 and plus gives 45. Results are clamped to min and max.
                float step = v > 120 ? 60f : v > 30 ? 15f : 5f;
                wait.Value = Mathf.Max(min, v - step);
            }
            if (Btn("+", GUILayout.Width(30f)))
            {
                float step = v >= 120 ? 60f : v >= 30 ? 15f : 5f;
                wait.Value = Mathf.Min(max, v + step);
            }
            GUI.enabled = true;
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Config checkbox: the entry is written, and a pop is queued, only when the click actually
        /// changes the value.
        /// </summary>
        private static void Toggle(ConfigEntry<bool> entry, string label, string tip = null)
        {
            bool changed = GUILayout.Toggle(entry.Value, new GUIContent(" " + label, tip));
            if (changed != entry.Value) { entry.Value = changed; Pop(GUILayoutUtility.GetLastRect()); }
        }

        /// <summary>Two-click confirmation for server-wide / destructive actions.</summary>
        private static void ConfirmButton(string key, string label, Action action, float width = 70f)
        {
            // The first click arms this key for 3 seconds, and a second click within that time
            // runs the action. Arming another button replaces this one, because only one key is
            // kept. A positive width shows a short "Sure?" that fits the button; otherwise the
            // full prompt is shown at its natural width.
            bool armed = pendingKey == key;
            string text = armed ? "Sure? Click again" : label;
            bool clicked = width > 0 ? Btn(armed ? "Sure?" : label, GUILayout.Width(width)) : Btn(text);
            if (!clicked) return;
            if (armed) { pendingKey = null; action(); }
            else { pendingKey = key; pendingUntil = Time.time + 3f; }
        }

        // ---------- tabs ----------
        private static TabDef T(string name, string hex, Action draw) => new TabDef { Name = name, Color = Hex(hex), Draw = draw };
        /// <summary>
        /// Locked tab: yellow, with a tip, and drawn by LockedTab. Tabs made by T have no tip, so
        /// ColorTabs shows their unselected label in grey rather than in the tab's colour.
        /// </summary>
        private static TabDef L(string name, string features) => new TabDef
        {
            Name = name, Color = LockedYellow, Locked = true,
            Tip = "Not in this version. Get it on my Patreon: " + UiMetrics.Label,
            Draw = () => LockedTab(name, features),
        };
        /// <summary>
        /// Built once and cached; the order of this array defines the tab indices stored in tab.
        /// </summary>
        private static TabDef[] TabList => tabs ?? (tabs = new[]
        {
            T("Lobby", "3D8BFF", LobbyTab),
            L("Players", "Kick and ban players, a ban list, auto-kick AFK players."),
            L("Run", "Difficulty presets, haul goal that keeps growing, random events, loot respawn, team map upgrade, quick revive, catching players who fall off the map, skip the Arena."),
            L("Bots", "AI bot teammates that explore, carry loot, open extractions and revive each other, plus the rainbow Reviver: no game over while anyone's dead."),
            L("Watch", "Watch any bot, and a cinematic camera that films whoever has the most going on."),
            L("You", "Autopilot, field of view, third person, noclip, lights on, monster dots on the map, monster respawn timers, hear your own mic, mute everyone."),
            L("Control", "God mode and more per player, set upgrades, pick maps, rules (no traps, weak monsters...), spawn items and monsters, kill monsters, bring everyone to you."),
            L("Stats", "Session stats: who joined, played, got kicked."),
            L("Menu", "Window colours and animated backgrounds."),
        });

        /// <summary>A locked tab: features described, Patreon in yellow.</summary>
        private static void LockedTab(string name, string features)
        {
            // Placeholder body for a tab: the header line, the feature text, and a closing line
            // tinted yellow.
            GUILayout.Label(name + " isn't in this version", header);
            GUILayout.Label(features);
            GUILayout.Space(6f);
            Color oldColor = GUI.contentColor;
            GUI.contentColor = LockedYellow;
            GUILayout.Label("Get it on my Patreon: " + UiMetrics.Label, header);
            GUI.contentColor = oldColor;
        }

        // ---------- colour styling ----------
        private static Color Accent => TabList[Mathf.Clamp(tab, 0, TabList.Length - 1)].Color;

        private static int ColorTabs(int current, string[] names, Color[] colors, float width, string[] tips = null)
        {
            // Tabs per row is width / 74, rounded down and kept between 1 and the tab count. For
            // example, 444 units gives 6, so nine tabs sit in rows of 6 and 3.
            int perRow = Mathf.Max(1, Mathf.Min(names.Length, Mathf.FloorToInt(width / 74f)));
            if (tabStyle == null) tabStyle = new GUIStyle(GUI.skin.button);
            tabStyle.fontSize = FontSize;
            Color oldBg = GUI.backgroundColor, oldContent = GUI.contentColor;
            for (int i = 0; i < names.Length; i++)
            {
                // Each row starts a new horizontal group and closes the previous one; the
                // EndHorizontal after the loop closes the last row.
                if (i % perRow == 0) { if (i > 0) GUILayout.EndHorizontal(); GUILayout.BeginHorizontal(); }
                bool selected = i == current;
                tabStyle.fontStyle = selected ? FontStyle.Bold : FontStyle.Normal;
                // Unselected tabs use 45% of their colour with alpha forced back to 1, so the
                // dimmed background never turns transparent.
                Color faint = colors[i] * 0.45f;
                faint.a = 1f;
                GUI.backgroundColor = selected ? colors[i] * 2.2f : faint;
                string tip = tips != null && i < tips.Length ? tips[i] : null;
                // Label colour: white when selected, the tab's own colour when it has a tip, and
                // grey otherwise.
                GUI.contentColor = selected ? Color.white : tip != null ? colors[i] : new Color(0.62f, 0.62f, 0.62f);
                if (GUILayout.Button(new GUIContent(names[i], tip), tabStyle))
                {
                    current = i;
                    Pop(GUILayoutUtility.GetLastRect(), colors[i]);
                }
                // The overlay is painted only on Repaint, so it uses the rectangle the button was
                // just laid out in.
                if (selected && Event.current.type == EventType.Repaint)
                {
                    // Selected tab: an underline in the button's colour and a thin light border.
                    Rect b = GUILayoutUtility.GetLastRect();
                    Color oldC = GUI.color;
                    GUI.color = Color.Lerp(colors[i], Color.white, 0.2f);
                    GUI.DrawTexture(new Rect(b.x + 2f, b.yMax - 5f, b.width - 4f, 4f), Texture2D.whiteTexture);
                    GUI.color = new Color(1f, 1f, 1f, 0.8f);
                    GUI.DrawTexture(new Rect(b.x, b.y, b.width, 1.5f), Texture2D.whiteTexture);
                    GUI.DrawTexture(new Rect(b.x, b.y, 1.5f, b.height), Texture2D.whiteTexture);
                    GUI.DrawTexture(new Rect(b.xMax - 1.5f, b.y, 1.5f, b.height), Texture2D.whiteTexture);
                    GUI.color = oldC;
                }
            }
            GUILayout.EndHorizontal();
            GUI.backgroundColor = oldBg;
            GUI.contentColor = oldContent;
            return current;
        }

        /// <summary>
        /// The order here is fixed, because savedSizes is matched to this list by index; null
        /// custom styles are still included.
        /// </summary>
        private static List<GUIStyle> AllStyles()
        {
            GUISkin sk = GUI.skin;
            List<GUIStyle> all = new List<GUIStyle> { sk.label, sk.button, sk.toggle, sk.textField, sk.textArea, sk.box, sk.window, sk.horizontalSlider, sk.verticalSlider, sk.scrollView };
            if (sk.customStyles != null) all.AddRange(sk.customStyles);
            return all;
        }

        private static void FontsOn()
        {
            savedSizes.Clear();
            // Null styles store 0 so that the indices stay aligned for FontsOff.
            foreach (GUIStyle st in AllStyles()) { savedSizes.Add(st != null ? st.fontSize : 0); if (st != null) st.fontSize = FontSize; }
            savedLabel = GUI.skin.label.normal.textColor;
            savedToggle = GUI.skin.toggle.normal.textColor;
            savedToggleOn = GUI.skin.toggle.onNormal.textColor;
            savedToggleHover = GUI.skin.toggle.hover.textColor;
            savedToggleOnHover = GUI.skin.toggle.onHover.textColor;
            // Label text uses the accent mixed halfway toward white; checked toggles are a little
            // darker, and unchecked ones are mixed toward grey.
            Color majorC = Color.Lerp(Accent, Color.white, 0.5f);
            Color minorC = Color.Lerp(Accent, Color.white, 0.35f);
            Color baseC = Color.Lerp(Accent, new Color(0.6f, 0.6f, 0.6f), 0.55f);
            GUI.skin.label.normal.textColor = majorC;
            GUI.skin.toggle.normal.textColor = GUI.skin.toggle.hover.textColor = baseC;
            GUI.skin.toggle.onNormal.textColor = GUI.skin.toggle.onHover.textColor = minorC;
            if (header != null) header.normal.textColor = Color.Lerp(Accent, Color.white, 0.12f);
        }

        private static void FontsOff()
        {
            List<GUIStyle> all = AllStyles();
            // Restores by index, stopping at the shorter of the two lists so a changed skin cannot
            // overrun savedSizes.
            for (int i = 0; i < all.Count && i < savedSizes.Count; i++) if (all[i] != null) all[i].fontSize = savedSizes[i];
            GUI.skin.label.normal.textColor = savedLabel;
            GUI.skin.toggle.normal.textColor = savedToggle;
            GUI.skin.toggle.onNormal.textColor = savedToggleOn;
            GUI.skin.toggle.hover.textColor = savedToggleHover;
            GUI.skin.toggle.onHover.textColor = savedToggleOnHover;
        }

        /// <summary>The game's grey window, or a colour you picked instead, optionally with colours that shift.</summary>
        private static GUIStyle WindowStyle()
        {
            // Any mode other than "Color" or "Animated" gets the skin's own window style.
            string mode = Plugin.PanelBackground.Value;
            if (mode != "Color" && mode != "Animated") return GUI.skin.window;
            if (windowStyle == null)
            {
                // The zero border makes the gradient texture stretch over the whole window instead
                // of being sliced at the edges.
                windowStyle = new GUIStyle(GUI.skin.window) { border = new RectOffset() };
                bgTex = new Texture2D(BgW, BgH, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
                bgPixels = new Color[BgW * BgH];
            }
            windowStyle.fontSize = FontSize;
            windowStyle.normal.textColor = windowStyle.onNormal.textColor = Color.white;
            // The gradient is rebuilt only on Repaint, once per drawn frame.
            if (Event.current.type == EventType.Repaint)    // refresh the vertical gradient
            {
                Color top, bottom;
                if (mode == "Animated")
                {
                    // Hue advances 0.016 per second, so a full cycle takes 62.5 seconds; the
                    // bottom colour is 0.18 further round the hue circle and darker.
                    float hue = (Time.realtimeSinceStartup * 0.016f) % 1f;    // a full colour cycle ~ every minute; top and bottom a bit apart
                    top = Color.HSVToRGB(hue, 0.6f, 0.42f);
                    bottom = Color.HSVToRGB((hue + 0.18f) % 1f, 0.7f, 0.2f);
                }
                else
                {
                    // An unreadable stored colour falls back to the default that Hex returns.
                    Color basec = Hex(Plugin.PanelBackgroundColor.Value);
                    top = Color.Lerp(basec, Color.white, 0.08f);
                    bottom = basec * 0.7f;
                }
                // row 0 is the bottom of the texture
                for (int y = 0; y < BgH; y++)
                {
                    // Row y goes from the bottom colour at 0 to the top colour at 63, and every
                    // pixel uses alpha 0.95.
                    Color c = Color.Lerp(bottom, top, y / (float)(BgH - 1));
                    c.a = 0.95f;
                    for (int x = 0; x < BgW; x++) bgPixels[y * BgW + x] = c;
                }
                bgTex.SetPixels(bgPixels);
                // Apply uploads the changed pixels so that the next draw uses the new gradient.
                bgTex.Apply();
            }
            windowStyle.normal.background = windowStyle.onNormal.background = bgTex;
            return windowStyle;
        }

        /// <summary>Pop around a control that was just clicked: a growing rim and a faded fill.</summary>
        private static void Pop(Rect r, Color? color = null) => pops.Add(new PopFx { Rect = r, Start = Time.realtimeSinceStartup, InScroll = drawingScroll, Color = color ?? Accent });

        /// <summary>Redraw the live pops on top of everything (keeps their scroll mode) and drop expired ones.</summary>
        private static void DrawPops(bool inScroll)
        {
            // Drawing happens only on Repaint. The loop runs backwards so that RemoveAt does not
            // skip entries, and whichever call runs first drops expired pops of both kinds.
            if (pops.Count == 0 || Event.current.type != EventType.Repaint) return;
            if (white == null) white = Texture2D.whiteTexture;
            float now = Time.realtimeSinceStartup;
            const float life = 0.3f;
            Color oldColor = GUI.color;
            for (int i = pops.Count - 1; i >= 0; i--)
            {
                PopFx p = pops[i];
                // t goes from 0 to 1 over 0.3 seconds. At 0.15 seconds, t is 0.5, the rim grows by
                // 5.5 units, the rim alpha is 0.275 and the fill alpha is 0.09.
                float t = (now - p.Start) / life;
                if (t >= 1f) { pops.RemoveAt(i); continue; }
                // Pops from the other coordinate space are left for the other DrawPops call.
                if (p.InScroll != inScroll) continue;
                float grow = 2f + 7f * t;
                Rect r = new Rect(p.Rect.x - grow, p.Rect.y - grow, p.Rect.width + grow * 2f, p.Rect.height + grow * 2f);
                Color c = Color.Lerp(p.Color, Color.white, 0.4f);
                c.a = (1f - t) * 0.55f;
                GUI.color = c;
                const float b = 2f;
                GUI.DrawTexture(new Rect(r.x, r.y, r.width, b), white);
                GUI.DrawTexture(new Rect(r.x, r.yMax - b, r.width, b), white);
                GUI.DrawTexture(new Rect(r.x, r.y, b, r.height), white);
                GUI.DrawTexture(new Rect(r.xMax - b, r.y, b, r.height), white);
                c.a = (1f - t) * 0.18f;
                GUI.color = c;
                GUI.DrawTexture(p.Rect, white);
            }
            GUI.color = oldColor;
        }

        /// <summary>
        /// Button wrappers: a click queues a pop on the rectangle of the button that was just laid
        /// out.
        /// </summary>
        private static bool Btn(string text, params GUILayoutOption[] options) => Popped(GUILayout.Button(text, options));
        private static bool Btn(GUIContent content, params GUILayoutOption[] options) => Popped(GUILayout.Button(content, options));
        private static bool Btn(string text, GUIStyle style, params GUILayoutOption[] options) => Popped(GUILayout.Button(text, style, options));
        private static bool Popped(bool clicked)
        {
            if (clicked) Pop(GUILayoutUtility.GetLastRect());
            return clicked;
        }

        /// <summary>
        /// Picks the window background mode; the button for the current mode is disabled.
        /// </summary>
        private static void MenuTab()
        {
            GUILayout.Label("Background", header);
            GUILayout.BeginHorizontal();
            (string, string)[] options =
            {
                ("Classic", "The game's own grey window."),
                ("Color", "A colour you pick below."),
                ("Animated", "Slowly shifting colours."),
            };
            foreach (var opt in options)
            {
                GUI.enabled = Plugin.PanelBackground.Value != opt.Item1;
                if (Btn(new GUIContent(opt.Item1 == "Color" ? "Solid color" : opt.Item1, opt.Item2))) Plugin.PanelBackground.Value = opt.Item1;
            }
            GUI.enabled = true;
            GUILayout.EndHorizontal();
            if (Plugin.PanelBackground.Value == "Color")
            {
                GUILayout.Space(6f);
                GUILayout.Label("Pick a colour", header);
                Color oldTint = GUI.backgroundColor;
                // Swatches are laid out four per row and tinted at 2.2 times their colour so they
                // read as bright buttons.
                for (int i = 0; i < Swatches.Length; i++)
                {
                    if (i % 4 == 0) { if (i > 0) GUILayout.EndHorizontal(); GUILayout.BeginHorizontal(); }
                    GUI.backgroundColor = Hex(Swatches[i].Item2) * 2.2f;
                    if (Btn(Swatches[i].Item1)) Plugin.PanelBackgroundColor.Value = Swatches[i].Item2;
                }
                GUILayout.EndHorizontal();
                GUI.backgroundColor = oldTint;
                Color c = Hex(Plugin.PanelBackgroundColor.Value);
                // Each slider covers 0 to 0.6 of a channel, which keeps the picked background
                // dark.
                float r = Channel("Red", c.r), g = Channel("Green", c.g), b = Channel("Blue", c.b);

                string picked = ColorUtility.ToHtmlStringRGB(new Color(r, g, b));
                // The stored value is uppercased before comparing, so a lowercase entry with the
                // same colour is not rewritten on every draw.
                if (picked != Plugin.PanelBackgroundColor.Value.ToUpperInvariant()) Plugin.PanelBackgroundColor.Value = picked;
            }
        }

        /// <summary>
        /// Slider row; the percentage is relative to the 0.6 maximum. For example, 0.3 shows as
        /// 50%.
        /// </summary>
        private static float Channel(string name, float value)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(name, GUILayout.Width(55f));
            value = GUILayout.HorizontalSlider(value, 0f, 0.6f);
            GUILayout.Label(Mathf.RoundToInt(value / 0.6f * 100f) + "%", GUILayout.Width(45f));
            GUILayout.EndHorizontal();
            return value;
        }

        private static Color Hex(string hex)
        {
            // Only the first six characters are read, so anything after them is ignored. Null,
            // short or non-hex input, including a leading '#', returns the fallback colour.
            if (hex == null || hex.Length < 6 || !uint.TryParse(hex.Substring(0, 6),
                    System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out uint v))
                return new Color(0.11f, 0.14f, 0.25f);
            // Splits the value into bytes of red, green and blue. For example, "FF8000" gives
            // about (1, 0.502, 0).
            return new Color(((v >> 16) & 0xFF) / 255f, ((v >> 8) & 0xFF) / 255f, (v & 0xFF) / 255f);
        }
    }
}
