/*
 * Gives each test a repeatable engine world. reset tears down every scene object, clears input,
 * fixes the screen at 1280x720 and points the persistent and cache paths at a fresh temporary
 * folder, and start then runs the host on that folder. Song folders with chart JSON, a silent WAV
 * and a small PNG are written straight to disk, and serve starts a loopback HTTP server for
 * download tests. frames, run and until advance the host one frame at a time, and log swaps
 * Console.Out to read what the game prints. Because dataDir and the engine are static, parallel
 * test runs are turned off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Test helpers: a fresh engine world, song folders on disk, and the example host's commands.
/// </summary>
static class World
{
    /// <summary>
    /// The current test's data folder. reset sets it; start and localSong read it.
    /// </summary>
    public static string dataDir;

    /// <summary>Destroys every object, clears input and, unless keepData, makes a new empty data
    /// folder.</summary>
    public static string reset(bool keepData = false)
    {
        // Two passes of destroy-then-tick, so roots that appear during the first teardown are
        // destroyed too.
        for (int i = 0; i < 2; i++)
        {
            foreach (var root in PlayerLoop.roots()) UnityEngine.Object.Destroy(root);
            PlayerLoop.tick();
        }
        Input.mouseHeld = false;
        Input.touches.Clear();
        Screen.width = 1280;
        Screen.height = 720;
        // keepData leaves dataDir and the application paths as they are, so a restarted host sees
        // the same files.
        if (keepData) return dataDir;
        // A new GUID-named folder per test keeps songs and scores from carrying over between
        // tests.
        dataDir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dataDir);
        Application.persistentDataPath = dataDir;
        Application.temporaryCachePath = Path.Combine(dataDir, "cache");
        Directory.CreateDirectory(Application.temporaryCachePath);
        return dataDir;
    }

    /// <summary>Starts the example host on the current data folder.</summary>
    public static void start(string server = "http://localhost:1/")
    {
        // One tick after starting, so the first frame's setup has run before the caller looks.
        Program.start(dataDir, server);
        frames(1);
    }

    public static void frames(int count)
    {
        for (int i = 0; i < count; i++) Program.tick();
    }

    public static void run(params string[] commands)
    {
        // Program.run returns how many frames a command needs, and those frames run before the
        // next command.
        foreach (var command in commands) frames(Program.run(command));
    }

    /// <summary>Whether an active object's name starts with prefix.</summary>
    public static bool shown(string prefix) { return Program.show(prefix).Length > 0; }

    public static T find<T>(string name, int index = 0) { return Program.find<T>(name, index); }

    /// <summary>
    /// The named object must carry a TMP_Text.
    /// </summary>
    public static string text(string name, int index = 0) { return find<TMPro.TMP_Text>(name, index).text; }

    /// <summary>Frames until the condition holds: at most limit, or for what waits on the network,
    /// as many as five seconds take.</summary>
    public static void until(Func<bool> condition, int limit = 600)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        // Keeps ticking while the condition fails and either fewer than limit frames have passed
        // or less than five seconds have. Past limit it sleeps 1 ms per frame so network threads
        // get time. With the default 600, a fast condition stops early, while a download may keep
        // ticking past 600 frames until five seconds are up.
        for (int i = 0; !condition() && (i < limit || clock.ElapsedMilliseconds < 5000); i++)
        {
            Program.tick();
            if (i >= limit) Thread.Sleep(1);
        }
        // Checked once more, so a timeout fails the test with the frame limit in the message.
        Assert.True(condition(), "condition not reached in " + limit + " frames");
    }

    /// <summary>Captures what the game prints while action runs.</summary>
    public static string log(Action action)
    {
        var previous = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        // finally restores the previous writer even when action throws.
        try { action(); }
        finally { Console.SetOut(previous); }
        return output.ToString();
    }

    /// <summary>A loopback HTTP server answering GET path with respond(path): null is a 404, and a
    /// respond that blocks keeps the request hanging.</summary>
    public static string serve(Func<string, byte[]> respond)
    {
        // Port 0 lets the system pick a free port, which is read back for the returned URL.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // The accept loop and each connection run on background threads, so they never keep the
        // process alive; the listener is never stopped.
        new Thread(() =>
        {
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() =>
                {
                    using (client)
                    {
                        var stream = client.GetStream();
                        var reader = new StreamReader(stream);
                        // Only the request line is parsed, and its second space-separated token is
                        // the path. Header lines are then skipped up to the blank line.
                        var path = reader.ReadLine().Split(' ')[1];
                        while (reader.ReadLine() != "") { }
                        var body = respond(path);
                        // Connection: close, together with the using block, ends each exchange
                        // after one response, so every request uses a new connection.
                        var head = body == null ? "HTTP/1.1 404 Not Found\r\nContent-Length: 0" : "HTTP/1.1 200 OK\r\nContent-Length: " + body.Length;
                        var bytes = Encoding.ASCII.GetBytes(head + "\r\nConnection: close\r\n\r\n").Concat(body ?? new byte[0]).ToArray();
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }) { IsBackground = true }.Start();
            }
        }) { IsBackground = true }.Start();
        return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
    }

    /// <summary>A zip of the folder's files under a top folder named top.</summary>
    public static byte[] zip(string folder, string top)
    {
        using (var memory = new MemoryStream())
        {
            // The archive has to be disposed before ToArray so its central directory is written
            // into the stream.
            using (var archive = new System.IO.Compression.ZipArchive(memory, System.IO.Compression.ZipArchiveMode.Create))
            {
                // Only top-level files are added, each under top/.
                foreach (var file in Directory.GetFiles(folder))
                {
                    System.IO.Compression.ZipFileExtensions.CreateEntryFromFile(archive, file, top + "/" + Path.GetFileName(file));
                }
            }
            return memory.ToArray();
        }
    }

    /// <summary>
    /// notes, events and obstacles are pasted in as raw JSON array bodies; chart(120, "") gives an
    /// empty note list.
    /// </summary>
    public static string chart(float bpm, string notes, string events = "", string obstacles = "")
    {
        return "{\"_beatsPerMinute\":" + bpm + ",\"_noteJumpSpeed\":10,\"_notes\":[" + notes + "],\"_events\":[" + events + "],\"_obstacles\":[" + obstacles + "]}";
    }

    /// <summary>
    /// A single note object in chart JSON; callers join several with commas.
    /// </summary>
    public static string note(float time, int lane, int layer, int type, int direction)
    {
        return "{\"_time\":" + time + ",\"_lineIndex\":" + lane + ",\"_lineLayer\":" + layer + ",\"_type\":" + type + ",\"_cutDirection\":" + direction + "}";
    }

    /// <summary>A song folder: info.json, one chart per difficulty, a silent WAV and a PNG cover.</summary>
    public static string song(string folder, string name, float seconds, string chartJson, params string[] difficulties)
    {
        // Every difficulty shares song.wav and the same chart text. info.json always states a bpm
        // of 120 and a previewStartTime of 1.5, whatever the chart says.
        Directory.CreateDirectory(folder);
        File.WriteAllBytes(Path.Combine(folder, "song.wav"), wav(seconds));
        File.WriteAllBytes(Path.Combine(folder, "cover.png"), png(64, 48));
        var levels = difficulties.Select(d => "{\"difficulty\":\"" + d + "\",\"audioPath\":\"song.wav\",\"jsonPath\":\"" + d + ".json\"}");
        foreach (var d in difficulties) File.WriteAllText(Path.Combine(folder, d + ".json"), chartJson);
        File.WriteAllText(Path.Combine(folder, "info.json"), "{\"songName\":\"" + name + "\",\"authorName\":\"Ann\",\"beatsPerMinute\":120,\"previewStartTime\":1.5,\"coverImagePath\":\"cover.png\",\"difficultyLevels\":[" + string.Join(",", levels) + "]}");
        return folder;
    }

    public static string localSong(string name, float seconds, string chartJson, params string[] difficulties)
    {
        return song(Path.Combine(dataDir, "savedsongs", name), name, seconds, chartJson, difficulties);
    }

    static byte[] wav(float seconds)
    {
        // 8000 samples a second at two bytes each: a six-second song has 96000 data bytes and a
        // RIFF size of 96036.
        int dataSize = (int)(8000 * seconds) * 2;
        var bytes = new List<byte>();
        bytes.AddRange(Encoding.ASCII.GetBytes("RIFF")); bytes.AddRange(BitConverter.GetBytes(36 + dataSize));
        bytes.AddRange(Encoding.ASCII.GetBytes("WAVEfmt ")); bytes.AddRange(BitConverter.GetBytes(16));
        // PCM format, one channel, 8000 Hz, 16000 bytes a second, 2-byte blocks, 16 bits; the data
        // bytes are all zero, which is silence.
        bytes.AddRange(BitConverter.GetBytes((short)1)); bytes.AddRange(BitConverter.GetBytes((short)1));
        bytes.AddRange(BitConverter.GetBytes(8000)); bytes.AddRange(BitConverter.GetBytes(16000));
        bytes.AddRange(BitConverter.GetBytes((short)2)); bytes.AddRange(BitConverter.GetBytes((short)16));
        bytes.AddRange(Encoding.ASCII.GetBytes("data")); bytes.AddRange(BitConverter.GetBytes(dataSize));
        bytes.AddRange(new byte[dataSize]);
        return bytes.ToArray();
    }

    static byte[] png(int width, int height)
    {
        // Only a header carrying the dimensions is written. Reverse puts width and height
        // most-significant byte first on a little-endian host.
        var bytes = new List<byte> { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13 };
        bytes.AddRange(Encoding.ASCII.GetBytes("IHDR"));
        bytes.AddRange(BitConverter.GetBytes(width).Reverse()); bytes.AddRange(BitConverter.GetBytes(height).Reverse());
        bytes.AddRange(new byte[] { 8, 2, 0, 0, 0, 0, 0, 0, 0 });
        return bytes.ToArray();
    }
}
