/*
 * Runs the game headless from a script read on standard input. `Main` checks its arguments and
 * calls `start`, which sets the data paths, registers both scene builders and loads "Menu". A
 * background thread then queues input lines while the main loop runs frames at a fixed 60 per
 * second. `run` turns each line into changes to the shared `Input` state, or into clicks, slides,
 * broadcasts or a dump of the scene. `tick` advances one frame, then ages that input so one-shot
 * events last one frame. `find` and `show` see only active objects.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using Debug = UnityEngine.Debug;

/// <summary>
/// The host's part: registers the two scenes' builders, loads "Menu" and runs the player loop at 60
/// frames a second of real time, taking commands from standard input (EOF quits).
/// Usage: Example DATA_DIR [SONG_SERVER_URL]
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: Example DATA_DIR [SONG_SERVER_URL]");
            // A missing data folder ends the run with exit code 2.
            return 2;
        }
        start(args[0], args.Length > 1 ? args[1] : "http://localhost:8000/");
        var commands = new BlockingCollection<string>();
        // The reader is a background thread, so it never keeps the process alive. `CompleteAdding`
        // at end of input is what lets the loop below stop.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) commands.Add(line);
            commands.CompleteAdding();
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        long frame = 0;
        int framesLeft = 0;
        while (true)
        {
            string command;
            // New commands are taken only when no frames are pending. Most commands return 0, so
            // several can run before one tick. For example, "click Play", then "frames 30", then
            // "show": the click and "frames 30" run at once, 30 ticks pass, and only then does
            // "show" run. With nothing queued, frames keep ticking.
            while (framesLeft == 0 && commands.TryTake(out command))
            {
                if (command.Trim() == "quit") return 0;
                framesLeft = run(command);
            }
            // Quitting on end of input waits until every frame requested by a "frames" command has
            // run.
            if (framesLeft == 0 && commands.IsCompleted) return 0;
            tick();
            if (framesLeft > 0) framesLeft--;
            frame++;
            // Each frame is due at frame * 1000 / 60 ms from the start, so frame 1 is due at 16 ms
            // and frame 60 at 1000 ms. A loop running behind skips the sleep until it catches up.
            var wait = frame * 1000 / 60 - clock.ElapsedMilliseconds;
            if (wait > 0) Thread.Sleep((int)wait);
        }
    }

    /// <summary>Sets the data folders, registers the scenes and loads "Menu".</summary>
    public static void start(string dataDir, string server)
    {
        Application.persistentDataPath = Path.GetFullPath(dataDir);
        // The cache folder lives inside the data folder and is created if missing.
        Application.temporaryCachePath = Path.Combine(Application.persistentDataPath, "cache");
        Directory.CreateDirectory(Application.temporaryCachePath);
        if (!server.EndsWith("/")) server += "/";
        // The lambda captures the slash-terminated `server`, so every load of "Menu" builds with
        // the same URL.
        SceneManager.registerScene("Menu", () => MenuScene.build(server));
        SceneManager.registerScene("Game", GameScene.build);
        SceneManager.LoadScene("Menu");
        PlayerLoop.tick();
    }

    /// <summary>One frame; touches that ended are dropped after it and keys come up once.</summary>
    public static void tick()
    {
        PlayerLoop.tick();
        // Keys released by a "key" command count for exactly one frame.
        Input.keysUp.Clear();
        Input.touches.RemoveAll(t => t.phase == TouchPhase.Ended);
        for (int i = 0; i < Input.touches.Count; i++)
        {
            var touch = Input.touches[i];
            // Touches that remain are marked Stationary, so Began and Moved each last a single
            // frame unless another "touch" command arrives.
            touch.phase = TouchPhase.Stationary;
            Input.touches[i] = touch;
        }
    }

    /// <summary>Runs one command; returns how many frames to run before the next.</summary>
    public static int run(string line)
    {
        // Runs of spaces are ignored. A blank line does nothing and lets the next command run.
        var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return 0;
        try
        {
            switch (words[0])
            {
                case "frames":
                    // A missing or non-numeric count throws. The exception is caught below,
                    // logged, and 0 is returned.
                    return int.Parse(words[1]);
                case "mouse":
                    Input.mousePosition = new Vector3(number(words[1]), number(words[2]), 0);
                    // The mouse stays held at its last position until a "release" command.
                    Input.mouseHeld = true;
                    break;
                case "release":
                    Input.mouseHeld = false;
                    break;
                case "touch":
                    setTouch(int.Parse(words[1]), new Vector2(number(words[2]), number(words[3])));
                    break;
                case "lift":
                    var index = Input.touches.FindIndex(t => t.fingerId == int.Parse(words[1]));
                    // A lifted finger is kept as Ended for one frame; `tick` then removes it. An
                    // unknown id is ignored.
                    if (index >= 0) Input.touches[index] = new Touch { fingerId = Input.touches[index].fingerId, position = Input.touches[index].position, phase = TouchPhase.Ended };
                    break;
                case "key":
                    // The key is named as a `KeyCode` member and must match its spelling exactly.
                    Input.keysUp.Add((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
                    break;
                case "click":
                    // The optional second word picks the N-th active match, counting from 0.
                    var button = find<Button>(words[1], words.Length > 2 ? int.Parse(words[2]) : 0);
                    if (button.interactable) button.onClick.Invoke();
                    else Debug.Log(words[1] + " is not interactable");
                    break;
                case "slide":
                    find<Slider>(words[1], 0).value = number(words[2]);
                    break;
                case "scroll":
                    find<ScrollRect>(words[1], 0).verticalNormalizedPosition = number(words[2]);
                    break;
                case "focus":
                    PlayerLoop.broadcast("OnApplicationFocus", bool.Parse(words[1]));
                    break;
                case "pause":
                    PlayerLoop.broadcast("OnApplicationPause", bool.Parse(words[1]));
                    break;
                case "show":
                    // With no prefix every name matches, because every string starts with "".
                    Console.Write(show(words.Length > 1 ? words[1] : ""));
                    break;
                default:
                    Debug.LogError("Unknown command: " + line);
                    break;
            }
        }
        catch (Exception e)
        {
            Debug.LogError(line + ": " + e.Message);
        }
        // Every command except "frames" asks for zero frames, including commands that failed.
        return 0;
    }

    static float number(string word)
    {
        // The invariant culture keeps "0.5" parsing the same whatever the machine's locale.
        return float.Parse(word, CultureInfo.InvariantCulture);
    }

    static void setTouch(int id, Vector2 position)
    {
        var index = Input.touches.FindIndex(t => t.fingerId == id);
        // An unknown finger id starts a new touch in the Began phase. A known id is replaced with
        // the new position in the Moved phase.
        var touch = new Touch { fingerId = id, position = position, phase = index < 0 ? TouchPhase.Began : TouchPhase.Moved };
        if (index < 0) Input.touches.Add(touch);
        else Input.touches[index] = touch;
    }

    static IEnumerable<GameObject> activeObjects(GameObject go)
    {
        // An inactive object cuts off its whole subtree. Active objects come out parent first,
        // depth-first.
        if (!go.activeInHierarchy) yield break;
        yield return go;
        foreach (Transform child in go.transform)
            foreach (var descendant in activeObjects(child.gameObject)) yield return descendant;
    }

    /// <summary>The I-th active object of that name with the component.</summary>
    public static T find<T>(string name, int index)
    {
        // The index counts only active objects with that name that also carry the component.
        // Asking beyond them throws, and `run` logs the error.
        var found = PlayerLoop.roots().SelectMany(activeObjects).Where(g => g.name == name).Select(g => g.GetComponent<T>()).Where(c => c != null).ToList();
        if (index >= found.Count) throw new ArgumentException("no active " + typeof(T).Name + " named " + name + (index > 0 ? " #" + index : ""));
        return found[index];
    }

    /// <summary>Each active object in hierarchy order, indented, with its position and its text,
    /// slider value, sprite, material or highlight.</summary>
    public static string show(string prefix)
    {
        var output = new StringBuilder();
        foreach (var root in PlayerLoop.roots()) show(root, prefix, 0, output);
        return output.ToString();
    }

    static void show(GameObject go, string prefix, int depth, StringBuilder output)
    {
        if (!go.activeInHierarchy) return;
        bool match = go.name.StartsWith(prefix);
        if (match)
        {
            // World position follows the name. Component details are appended only when that
            // component is present.
            var line = new StringBuilder(new string(' ', depth * 2) + go.name + " " + go.transform.position);
            var label = go.GetComponent<TMP_Text>();
            if (label != null) line.Append(" \"" + label.text + "\"" + (label.fontStyle == FontStyles.Bold ? " bold" : "") + " size " + label.fontSize + " alpha " + label.color.a.ToString("F2"));
            var slider = go.GetComponent<Slider>();
            if (slider != null) line.Append(" = " + slider.value.ToString("F2"));
            var image = go.GetComponent<Image>();
            if (image != null && image.sprite != null) line.Append(" sprite " + image.sprite.name);
            var renderer = go.GetComponent<Renderer>();
            if (renderer != null && renderer.sharedMaterial != null) line.Append(" [" + renderer.sharedMaterial.name + " alpha " + renderer.sharedMaterial.color.a.ToString("F2") + "]");
            var audio = go.GetComponent<AudioSource>();
            if (audio != null && audio.clip != null) line.Append(" audio " + audio.clip.name + " at " + audio.time.ToString("F2") + "s" + (audio.isPlaying ? " playing" : "") + " volume " + audio.volume.ToString("F2"));
            var button = go.GetComponent<Button>();
            if (button != null && !button.interactable) line.Append(" (not interactable)");
            if (go.transform.localScale != Vector3.one) line.Append(" scale " + go.transform.localScale);
            output.AppendLine(line.ToString());
        }
        // Once an object matches, its whole active subtree is printed with the prefix cleared,
        // each level indented one step deeper. Objects that do not match add no indent. For
        // example, "show Pause" prints PauseButton and PauseMenu at depth 0, with their children
        // below them.
        foreach (Transform child in go.transform) show(child.gameObject, match ? "" : prefix, match ? depth + 1 : depth, output);
    }
}
