/*
 * Turns each line of standard input into simulated player input or a screen dump, and returns
 * false only for "quit". Gestures become queued touch frames on Input: a finger down, evenly
 * spaced moves, then up. Press, type and slide look up a shown control by its GameObject name and
 * report when it is missing or refuses. Malformed commands print the help line instead of
 * throwing.
 */
using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The commands of standard input, one a line: what a player does on the device, and "screen",
/// which prints what the screen shows.
/// </summary>
public static class Commands
{
    public const string Help =
        "tap X Y | drag X1 Y1 X2 Y2 | pinch X Y FROM TO | key K | press CONTROL | type \"FIELD\" TEXT | slide \"SLIDER\" VALUE | gps LAT LNG | screen | quit";

    /// <summary>Runs one command; false when it asks to quit.</summary>
    public static bool Run(string line)
    {
        // Runs of spaces count as one separator, so a blank or all-space line has no words and is
        // skipped.
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return true;
        }
        try
        {
            switch (words[0])
            {
                // A tap is a drag of zero steps: the move loop never runs, so only Began and Ended
                // are queued and there is no division by zero.
                case "tap": Drag(Point(words, 1), Point(words, 1), 0); break;
                case "drag": Drag(Point(words, 1), Point(words, 3), 10); break;
                case "pinch": Pinch(Point(words, 1), Number(words[3]), Number(words[4])); break;
                case "key": Input.QueueKey(words[1]); break;
                // These take the raw text after the first word, so control names keep their inner
                // spaces.
                case "press": Press(Rest(line, 1)); break;
                case "type": Type(Rest(line, 1)); break;
                case "slide": Slide(Rest(line, 1)); break;
                case "gps": Input.location.SetPosition(Number(words[1]), Number(words[2]), 0f, 10f); break;
                case "screen": Console.Write(Screen()); break;
                case "quit": return false;
                default: Console.WriteLine("commands: " + Help); break;
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
        {
            // A missing word raises IndexOutOfRangeException and a bad number raises
            // FormatException. An unquoted name with nothing after it makes Name call
            // Substring(-1), which raises an ArgumentException. Any other exception is not caught
            // here.
            Console.WriteLine("commands: " + Help);
        }
        return true;
    }

    /// <summary>
    /// The invariant culture makes "0.8" parse the same under any system locale.
    /// </summary>
    static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }
    static Vector2 Point(string[] words, int i) { return new Vector2(Number(words[i]), Number(words[i + 1])); }

    /// <summary>The words from the n-th on, spaces kept (control names hold spaces).</summary>
    static string Rest(string line, int n)
    {
        string rest = line.Trim();
        for (int i = 0; i < n; i++)
        {
            // When no space is left, IndexOf gives -1, so Substring(0) leaves the text unchanged.
            rest = rest.Substring(rest.IndexOf(' ') + 1).TrimStart();
        }
        return rest;
    }

    static Touch Finger(int finger, Vector2 at, Vector2 delta, TouchPhase phase)
    {
        return new Touch { fingerId = finger, position = at, deltaPosition = delta, phase = phase };
    }

    /// <summary>A finger down at <paramref name="from"/>, moved to <paramref name="to"/> over some frames, and up.</summary>
    static void Drag(Vector2 from, Vector2 to, int steps)
    {
        Input.QueueTouches(Finger(0, from, Vector2.zero, TouchPhase.Began));
        Vector2 at = from;
        for (int i = 1; i <= steps; i++)
        {
            // For "drag 0 0 100 0" the ten moves land at x = 10, 20, … 100, each with delta (10,
            // 0).
            Vector2 next = from + (to - from) * ((float)i / steps);
            Input.QueueTouches(Finger(0, next, next - at, TouchPhase.Moved));
            at = next;
        }
        Input.QueueTouches(Finger(0, to, Vector2.zero, TouchPhase.Ended));
    }

    /// <summary>Two fingers either side of <paramref name="centre"/>, their distance going from one width to another.</summary>
    static void Pinch(Vector2 centre, float from, float to)
    {
        const int steps = 10;
        Vector2 half = new Vector2(from / 2f, 0f);
        Input.QueueTouches(Finger(0, centre - half, Vector2.zero, TouchPhase.Began), Finger(1, centre + half, Vector2.zero, TouchPhase.Began));
        for (int i = 1; i <= steps; i++)
        {
            // Each step passes the new half-distance between the fingers. For FROM 100 and TO 200,
            // the half-distance goes from 50 to 55 on step one. Finger 0 then gets delta (-5, 0)
            // and finger 1 gets (5, 0).
            Vector2 next = new Vector2((from + (to - from) * i / steps) / 2f, 0f);
            Input.QueueTouches(Finger(0, centre - next, half - next, TouchPhase.Moved), Finger(1, centre + next, next - half, TouchPhase.Moved));
            half = next;
        }
        Input.QueueTouches(Finger(0, centre - half, Vector2.zero, TouchPhase.Ended), Finger(1, centre + half, Vector2.zero, TouchPhase.Ended));
    }

    static T Find<T>(string name) where T : Component
    {
        GameObject go = GameObject.Find(name);
        // A missing object and an object without the component both give null and the same
        // message, and callers then do nothing.
        T found = go == null ? null : go.GetComponent<T>();
        if (found == null)
        {
            Console.WriteLine("no " + typeof(T).Name + " named " + name + " is shown");
        }
        return found;
    }

    static void Press(string name)
    {
        AutoSpriteControlBase control = Find<AutoSpriteControlBase>(name);
        if (control != null && !control.Press())
        {
            Console.WriteLine(name + " takes no press now");
        }
    }

    /// <summary>Splits "NAME REST", the name in quotes when it holds spaces, into the name and the rest.</summary>
    static string Name(string args, out string rest)
    {
        int split = args.StartsWith("\"") ? args.IndexOf('"', 1) + 1 : args.IndexOf(' ');
        rest = args.Substring(split).Trim();
        return args.Substring(0, split).Trim('"');
    }

    /// <summary>"type NAME TEXT": type "Email Field" me@example.com</summary>
    static void Type(string args)
    {
        string name = Name(args, out string text);
        UITextField field = Find<UITextField>(name);
        if (field != null && !field.Type(text))
        {
            Console.WriteLine(name + " takes no typing now");
        }
    }

    /// <summary>"slide NAME VALUE", the value from 0 to 1: slide "Camera Sensitivity Slider" 0.8</summary>
    static void Slide(string args)
    {
        string name = Name(args, out string value);
        UISlider slider = Find<UISlider>(name);
        if (slider != null && !slider.Slide(Number(value)))
        {
            Console.WriteLine(name + " takes no slide now");
        }
    }

    /// <summary>The shown panels, then the texts of the shown labels, buttons and fields, as the enabled cameras show them.</summary>
    public static string Screen()
    {
        System.Text.StringBuilder text = new System.Text.StringBuilder();
        foreach (UIPanelBase panel in UnityEngine.Object.FindObjectsOfType(typeof(UIPanelBase)))
        {
            // Every panel passes or fails on the same test, the UI camera's enabled flag, not on
            // anything of its own.
            if (Ui.camera.enabled)
            {
                text.AppendLine("panel: " + panel.name);
            }
        }
        foreach (SpriteRoot element in UnityEngine.Object.FindObjectsOfType(typeof(SpriteRoot)))
        {
            Transform parent = element.transform.parent;
            // Text sprites parented to a control are skipped, because the control's own line
            // already carries that text.
            bool isControlText = element is SpriteText && parent != null && parent.GetComponent<AutoSpriteControlBase>() != null;
            if (!element.IsShown || isControlText || !(element is SpriteText || element is AutoSpriteControlBase) || element.RenderCameraOrMain == null || !element.RenderCameraOrMain.enabled)
            {
                continue;
            }
            // UITextField is tested before SpriteText, so a field is never reported as a label.
            string kind = element is UITextField ? "field" : element is SpriteText ? "label" : element is UIProgressBar ? "bar" : "button";
            // Bars print their value with two decimals, so 0.5 prints as "0.50".
            string value = element is UIProgressBar ? ((UIProgressBar)element).Value.ToString("0.00", CultureInfo.InvariantCulture) : element.Text;
            // Labels with empty text are left out, while controls are listed even when their text
            // is empty.
            if (!string.IsNullOrEmpty(value) || !(element is SpriteText))
            {
                text.AppendLine(kind + " " + element.name + ": " + value);
            }
        }
        return text.ToString();
    }
}
