// The example host's command loop: it plays the Unity player's part around the stand-in engine.
// It runs frames in real time (~60 fps) on the main thread, takes typed commands (one a line, read
// on a background thread), and prints what the screen shows: scenes, toasts, native calls, URLs,
// movies and quitting. Find, Show and Toasts are small helpers tests may use too.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.Driver;
using UnityEngine.UI;

public static class Host
{
    const double FrameSeconds = 1.0 / 60;
    static readonly HashSet<GameObject> seenToasts = new HashSet<GameObject>(ReferenceEqualityComparer.Instance);

    /// <summary>Builds the scenes, opens the first one and runs frames and commands until "quit",
    /// the app quitting, or the end of input (after a pending wait).</summary>
    public static void Run(TextReader input, TextWriter output, string firstScene = "LogoScene")
    {
        ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        bool ended = false, quit = false;
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = input.ReadLine()) != null) lines.Enqueue(line);
            Volatile.Write(ref ended, true);
        }) { IsBackground = true };
        Action<string> report = what =>
        {
            output.WriteLine(what);
            if (what == "quit") quit = true;
        };
        Engine.Reported += report;
        try
        {
            Scenes.Register();
            Engine.LoadScene(firstScene);
            NoteToasts(output);
            output.Flush();
            reader.Start();
            Stopwatch clock = Stopwatch.StartNew();
            double waitUntil = 0, next = 0;
            while (!quit)
            {
                if (clock.Elapsed.TotalSeconds >= waitUntil)
                {
                    bool done = Volatile.Read(ref ended);
                    string line;
                    if (lines.TryDequeue(out line))
                    {
                        double wait;
                        if (!Execute(line, output, out wait)) break;
                        waitUntil = clock.Elapsed.TotalSeconds + wait;
                        NoteToasts(output);
                    }
                    else if (done) break;
                }
                Engine.Frame((float)FrameSeconds);
                NoteToasts(output);
                output.Flush();
                next += FrameSeconds;
                double ahead = next - clock.Elapsed.TotalSeconds;
                if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
                else next = clock.Elapsed.TotalSeconds;
            }
        }
        finally
        {
            Engine.Reported -= report;
            output.Flush();
        }
    }

    /// <summary>Runs one command line; false for "quit". wait: seconds to keep running frames.</summary>
    static bool Execute(string line, TextWriter output, out double wait)
    {
        wait = 0;
        line = line.Trim();
        if (line.Length == 0 || line.StartsWith("#")) return true;
        string[] p = line.Split(' ', 2);
        string cmd = p[0], rest = p.Length > 1 ? p[1].Trim() : string.Empty;
        switch (cmd)
        {
            case "click":
                GameObject target = Find(rest);
                if (target == null) output.WriteLine("nothing happened: no " + rest + " on screen");
                else if (!Engine.Click(target)) output.WriteLine("nothing happened: " + rest + " is not an enabled, interactable button");
                break;
            case "type":
                string[] q = rest.Split(' ', 2);
                GameObject field = Find(q[0]);
                InputField input = field == null ? null : field.GetComponent<InputField>();
                if (input == null) output.WriteLine("nothing happened: no input field " + q[0] + " on screen");
                else input.text = q.Length > 1 ? q[1] : string.Empty;
                break;
            case "native":
                string[] m = rest.Split(' ', 2);
                GameObject info = GameObject.Find("CommonInformation");
                if (info == null) output.WriteLine("nothing happened: no CommonInformation object yet");
                else if (m[0].Length == 0 || typeof(CommonInformation).GetMethod(m[0]) == null) output.WriteLine("nothing happened: CommonInformation has no method " + m[0]);
                else info.SendMessage(m[0], m.Length > 1 ? m[1] : string.Empty);
                break;
            case "back":
                Engine.PressKey(KeyCode.Escape);
                break;
            case "load":
                if (Engine.HasScene(rest)) Engine.LoadScene(rest);
                else output.WriteLine("nothing happened: no scene " + rest);
                break;
            case "show":
                output.Write(Show());
                break;
            case "wait":
                if (!double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out wait) || wait < 0)
                {
                    wait = 0;
                    output.WriteLine("usage: wait SECONDS");
                }
                break;
            case "quit":
                return false;
            default:
                output.WriteLine("commands: click NAME | type NAME TEXT | native METHOD [ARG] | back | load SCENE | show | wait SECONDS | quit");
                break;
        }
        return true;
    }

    /// <summary>An active object of the scene by name, or by a path ending in its name where a name
    /// repeats ("LoginPanl/CodeBtn"), and "#N" after it for the Nth of equal ones ("Button#2");
    /// null when there is none on screen.</summary>
    public static GameObject Find(string nameOrPath)
    {
        int hash = nameOrPath.LastIndexOf('#'), nth = 1;
        bool counted = hash >= 0 && int.TryParse(nameOrPath.Substring(hash + 1), out nth);
        if (counted) nameOrPath = nameOrPath.Substring(0, hash);
        string[] parts = nameOrPath.Split('/');
        GameObject canvas = GameObject.Find("Canvas");
        GameObject hit = canvas == null ? null : Search(canvas.transform, parts, ref nth);
        if (hit != null || counted) return hit;
        // Objects outside the Canvas (the scripts' singletons): first name, then the path below it.
        GameObject root = GameObject.Find(parts[0]);
        if (root == null || parts.Length == 1) return root;
        Transform t = root.transform.Find(string.Join("/", parts, 1, parts.Length - 1));
        return t != null && t.gameObject.activeInHierarchy ? t.gameObject : null;
    }

    static GameObject Search(Transform t, string[] parts, ref int nth)
    {
        if (!t.gameObject.activeInHierarchy) return null;
        Transform a = t;
        int i = parts.Length - 1;
        while (i >= 0 && a != null && a.name == parts[i])
        {
            a = a.parent;
            i--;
        }
        if (i < 0 && --nth == 0) return t.gameObject;
        foreach (Transform child in t)
        {
            GameObject hit = Search(child, parts, ref nth);
            if (hit != null) return hit;
        }
        return null;
    }

    /// <summary>The scene's name and its active objects under the Canvas, with their texts, input
    /// texts, image fills and sprites, and button and toggle states.</summary>
    public static string Show()
    {
        StringBuilder sb = new StringBuilder("== " + Engine.SceneName + "\n");
        GameObject canvas = GameObject.Find("Canvas");
        if (canvas != null) sb.Append(Describe(canvas.transform, 0));
        return sb.ToString();
    }

    /// <summary>One object and its active children, a line each; equal siblings (the note marks)
    /// are shown once with their count.</summary>
    static string Describe(Transform t, int depth)
    {
        if (!t.gameObject.activeSelf) return string.Empty;
        StringBuilder sb = new StringBuilder().Append(' ', depth * 2).Append(t.name);
        Graphic graphic = t.GetComponent<Graphic>();
        Text text = graphic as Text;
        if (text != null) sb.Append("  \"").Append(text.text.Replace("\n", "\\n")).Append('"');
        if (graphic != null && graphic.color != Color.white) sb.Append("  color ").Append(ColorName(graphic.color));
        InputField input = t.GetComponent<InputField>();
        if (input != null) sb.Append("  input \"").Append(input.text).Append('"');
        Image image = graphic as Image;
        if (image != null && image.fillAmount != 1f) sb.Append("  fill ").Append(image.fillAmount.ToString("0.00", CultureInfo.InvariantCulture));
        if (image != null && image.sprite != null) sb.Append("  sprite ").Append(image.sprite.name);
        RawImage raw = graphic as RawImage;
        if (raw != null && raw.texture != null) sb.Append("  texture ").Append(raw.texture.width).Append('x').Append(raw.texture.height);
        Selectable s = t.GetComponent<Selectable>();
        if (s is Button || s is Toggle)
        {
            Toggle toggle = s as Toggle;
            sb.Append("  [").Append(toggle == null ? "button" : toggle.isOn ? "toggle on" : "toggle off");
            if (!s.enabled) sb.Append(" disabled");
            if (!s.interactable) sb.Append(", not interactable");
            sb.Append(']');
        }
        sb.Append('\n');
        string last = null;
        int count = 0;
        foreach (Transform child in t)
        {
            string d = Describe(child, depth + 1);
            if (d == last) { count++; continue; }
            Append(sb, last, count);
            last = d;
            count = 1;
        }
        Append(sb, last, count);
        return sb.ToString();
    }

    static void Append(StringBuilder sb, string block, int count)
    {
        if (string.IsNullOrEmpty(block)) return;
        int eol = block.IndexOf('\n');
        sb.Append(count > 1 ? block.Substring(0, eol) + "  x" + count + block.Substring(eol) : block);
    }

    static string ColorName(Color c)
    {
        if (c == Color.green) return "green";
        if (c == Color.red) return "red";
        if (c.a == 0f) return "clear";
        return c.ToString();
    }

    /// <summary>The texts of the toasts now on screen (the "Toast" children of the Canvas).</summary>
    public static List<string> Toasts()
    {
        List<string> texts = new List<string>();
        foreach (GameObject toast in ToastObjects()) texts.Add(toast.GetComponent<Text>().text);
        return texts;
    }

    static List<GameObject> ToastObjects()
    {
        List<GameObject> toasts = new List<GameObject>();
        GameObject canvas = GameObject.Find("Canvas");
        if (canvas == null) return toasts;
        foreach (Transform t in canvas.transform)
        {
            if (t.name == "Toast" && t.GetComponent<Text>() != null) toasts.Add(t.gameObject);
        }
        return toasts;
    }

    static void NoteToasts(TextWriter output)
    {
        seenToasts.RemoveWhere(g => g == null);
        foreach (GameObject toast in ToastObjects())
        {
            if (seenToasts.Add(toast)) output.WriteLine("toast " + toast.GetComponent<Text>().text);
        }
    }
}
