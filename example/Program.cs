// The host's part and no more: boots the game stand-in with BepInEx in this program's folder,
// then plays the commands read from standard input, one a line, until quit or the end of input.
using System;
using System.Globalization;
using System.Linq;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using UnityEngine;

// Booting the game and loading the plug-ins both happen here, before any line of input is read.
var game = new Commands(AppContext.BaseDirectory);
string line;
// Stops at the end of input, when ReadLine gives null, or when Run reports that the game has quit.
while ((line = Console.ReadLine()) != null && game.Run(line)) { }
// Quits the game when the input ended without a quit command. After a quit command, Run returns
// false at once and this call does nothing.
game.Run("quit");

/// <summary>The example's commands, one a line, as README.md lists them; each runs at least one frame.</summary>
public class Commands
{
    /// <summary>
    /// Set only by the quit command. From then on, every call to Run returns false without running
    /// a frame.
    /// </summary>
    bool quit;

    public Commands(string gameFolder)
    {
        // The game's managers must exist before Chainloader.Start adds the plug-ins. Initialize
        // must set the paths before that, since Start reads the plugins folder under them.
        Game.Boot(gameFolder);
        Chainloader.Initialize(gameFolder);
        Chainloader.Start();
        Engine.Frame();
    }

    /// <summary>Runs one command; false once the game has quit.</summary>
    public bool Run(string line)
    {
        if (quit) return false;
        // Splits into at most two parts, the command word and the rest of the line, so "type 0
        // hello world" gives "type" and "0 hello world".
        var words = line.Trim().Split(' ', 2);
        string rest = words.Length > 1 ? words[1].Trim() : "";
        switch (words[0])
        {
            // A blank line runs no frame.
            case "": return true;
            // Case is ignored, so "key f8" presses KeyCode.F8. A name that is not a KeyCode throws
            // out of Run.
            case "key": Engine.Press(Enum.Parse<KeyCode>(rest, true)); break;
            case "click": Engine.Click(rest); break;
            case "hover": Engine.Hover(rest); break;
            case "type":
                var field = rest.Split(' ', 2);
                Engine.Type(int.Parse(field[0]), field.Length > 1 ? field[1] : "");
                break;
            case "drag":
                // Needs at least four numbers, read in the invariant culture with a dot as the
                // decimal mark, as in "drag 0 0 1.5 2".
                var d = rest.Split(' ').Select(n => float.Parse(n, CultureInfo.InvariantCulture)).ToArray();
                Engine.Drag(d[0], d[1], d[2], d[3]);
                break;
            case "screen":
                // Runs its own frame and returns before the shared frame and input check below.
                Engine.Frame();
                foreach (var drawn in Engine.Drawn) Console.WriteLine("  " + drawn);
                return true;
            case "wait":
                // Converts seconds to frames at 60 a second, less the one frame that follows the
                // switch. "wait 0.5" gives 30, so this loop runs 29 frames; "wait 0" still runs
                // that one frame.
                for (int frames = (int)Math.Round(float.Parse(rest, CultureInfo.InvariantCulture) * 60f); frames > 1; frames--) Engine.Frame();
                break;
            case "set": Set(rest); break;
            case "create":
            case "load":
                var page = Game.OpenCreatePage();
                Engine.Frame();
                // "load SAVE_1 My lobby" sets the save file to SAVE_1 and leaves "My lobby" as the
                // server name.
                if (words[0] == "load") { var pick = rest.Split(' ', 2); page.saveFileName = pick[0]; rest = pick.Length > 1 ? pick[1] : ""; }
                // With no name given, the text input keeps its current text.
                if (rest.Length > 0) page.menuTextInput.textCurrent = rest;
                page.ButtonConfirm();
                break;
            case "host": Game.HostPrivate(); break;
            case "join": Game.Join(rest); break;
            case "leave": Game.Leave(rest); break;
            case "visit": Game.Visit(rest); break;
            case "complete": Game.Complete(); break;
            case "modmap": REPOLib.Modules.Levels.RegisterLevel(new Level { name = rest }); break;
            case "warn": Debug.LogWarning(rest); break;
            case "error": Debug.LogError(rest); break;
            case "disconnect": Game.Disconnect(); break;
            case "quit":
                Engine.Quit();
                Console.WriteLine("[game] quit");
                quit = true;
                return false;
            // Unknown commands, like blank lines, run no frame.
            default: Console.WriteLine("unknown command: " + words[0]); return true;
        }
        Engine.Frame();
        // Engine.InputUsed tells whether anything in that frame took the input. When nothing did,
        // the message repeats the command's argument text.
        if (!Engine.InputUsed) Console.WriteLine("nothing on screen took that: " + rest);
        return true;
    }

    // A configuration manager sets an entry from its text, as the user typed it.
    static void Set(string text)
    {
        var parts = text.Split(' ', 2);
        // The last dot splits the section from the key, so "UI.Scale 1.5" gives section UI, key
        // Scale and value text 1.5. With no dot, the section is empty and the whole word is the
        // key.
        int dot = parts[0].LastIndexOf('.');
        var key = new ConfigDefinition(parts[0].Substring(0, Math.Max(dot, 0)), parts[0].Substring(dot + 1));
        // Picks the first plug-in, in PluginInfos order, whose config already holds a bound entry
        // for that section and key. Plug-ins without an instance are skipped.
        var config = Chainloader.PluginInfos.Values.Select(p => p.Instance?.Config).FirstOrDefault(c => c != null && c.ContainsKey(key));
        if (config == null) { Console.WriteLine("unknown setting: " + parts[0]); return; }
        // A missing value is passed as empty text. Only the listed parse and cast failures are
        // reported; any other exception leaves Run.
        try { config[key].SetSerializedValue(parts.Length > 1 ? parts[1] : ""); }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException || e is OverflowException)
        { Console.WriteLine($"not a value for {parts[0]}: {e.Message}"); }
    }
}
