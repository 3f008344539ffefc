// The start: opens the Title scene and reads commands from standard input, one a line, until end of
// input or Application.Quit, printing what the screen shows after each one.
//   KEY                 a key (up, down, left, right, z, x, a, d, c, escape, enter, space, ...):
//                       pressed for one frame, released, then 1 s of frames
//   hold KEY SECONDS    KEY held for SECONDS, then released
//   pad CONTROL         a gamepad control (buttonSouth, start, dpad/up, leftStick/left, ...), like a key
//   gamepad KIND        connects a gamepad: dualshock, xinput or switch (none disconnects)
//   wait SECONDS        frames for SECONDS
// A KEY or CONTROL written as a full path ("<Keyboard>/f1") is taken as it is.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.InputSystem;

public static class Program
{
    private static readonly Dictionary<string, string> keyNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        { "up", "upArrow" },
        { "down", "downArrow" },
        { "left", "leftArrow" },
        { "right", "rightArrow" },
        { "esc", "escape" },
        { "return", "enter" },
        { "shift", "leftShift" },
        { "ctrl", "leftCtrl" },
        { "alt", "leftAlt" },
    };

    public static int Main()
    {
        Scenes.RegisterAll();
        StandInHost.LoadScene("Title");
        StandInHost.Seconds(1f);
        Console.Write(ScreenPrinter.Describe());

        string line;
        while (!StandInHost.QuitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            Console.WriteLine("> " + line);
            string error = Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            if (error != null)
            {
                Console.WriteLine(error);
                continue;
            }
            Console.Write(ScreenPrinter.Describe());
        }
        if (StandInHost.QuitRequested)
        {
            Console.WriteLine("quit");
        }
        return 0;
    }

    /// <summary>Runs one command; answers an error message, or null when it ran.</summary>
    private static string Run(string[] words)
    {
        float seconds;
        switch (words[0].ToLowerInvariant())
        {
            case "hold":
                if (words.Length != 3 || !TryParse(words[2], out seconds))
                {
                    return "usage: hold KEY SECONDS";
                }
                Hold(KeyPath(words[1]), seconds);
                return null;
            case "pad":
                if (words.Length != 2)
                {
                    return "usage: pad CONTROL";
                }
                if (Gamepad.current == null)
                {
                    return "no gamepad: connect one first (gamepad dualshock|xinput|switch)";
                }
                Press(PadPath(words[1]));
                return null;
            case "gamepad":
                if (words.Length != 2 || Array.IndexOf(new[] { "dualshock", "xinput", "switch", "none" }, words[1]) < 0)
                {
                    return "usage: gamepad dualshock|xinput|switch|none";
                }
                StandInHost.ConnectGamepad(words[1] == "none" ? null : words[1]);
                return null;
            case "wait":
                if (words.Length != 2 || !TryParse(words[1], out seconds))
                {
                    return "usage: wait SECONDS";
                }
                StandInHost.Seconds(seconds);
                return null;
            default:
                if (words.Length != 1)
                {
                    return "unknown command: " + string.Join(" ", words);
                }
                Press(KeyPath(words[0]));
                return null;
        }
    }

    private static void Press(string path)
    {
        StandInHost.SetControl(path, 1f);
        StandInHost.Frame();
        StandInHost.SetControl(path, 0f);
        StandInHost.Seconds(1f);
    }

    private static void Hold(string path, float seconds)
    {
        StandInHost.SetControl(path, 1f);
        StandInHost.Seconds(seconds);
        StandInHost.SetControl(path, 0f);
        StandInHost.Frame();
    }

    private static string KeyPath(string key)
    {
        if (key.StartsWith("<"))
        {
            return key;
        }
        return "<Keyboard>/" + (keyNames.TryGetValue(key, out string name) ? name : key);
    }

    private static string PadPath(string control)
    {
        return control.StartsWith("<") ? control : "<Gamepad>/" + control;
    }

    private static bool TryParse(string text, out float value)
    {
        return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }
}
