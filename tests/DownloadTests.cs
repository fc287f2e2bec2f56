/*
 * Every test starts from openDownloads, which gives a local song tagged k2 and a server offering
 * five remote entries with different fates. Each test picks an entry with select and clicks
 * buttons through World.run. It then reads the Download and SecondaryAction labels together
 * through button(). Downloads run alongside the frames, so wherever the server is involved the
 * tests wait with World.until rather than a fixed number of frames.
 */
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The downloads tab: remote list, details, queue, cancel and delete, against a loopback
/// song server.</summary>
public class DownloadTests
{
    /// <summary>
    /// Key, name and url are pasted into the JSON without escaping, so they must not hold quotes or
    /// backslashes. The 120 up and 20 down votes show as 100 in the details, and only Easy and
    /// Expert are listed.
    /// </summary>
    static string remote(string key, string name, string url)
    {
        return "{\"key\":\"" + key + "\",\"name\":\"" + name + "\",\"authorName\":\"Rae\",\"bpm\":128,\"uploader\":\"up\",\"downloadCount\":7,\"upVotes\":120,\"downVotes\":20,"
            + "\"downloadURL\":\"" + url + "\",\"coverURL\":\"cover.png\",\"difficulties\":{\"Easy\":{\"difficulty\":\"Easy\"},\"Expert\":{\"difficulty\":\"Expert\"}}}";
    }

    /// <summary>A menu with one local song of key k2, on the downloads tab of a server listing k1,
    /// k2, a download that never answers, an unsafe key and a download that is not found.</summary>
    static void openDownloads()
    {
        World.reset();
        File.WriteAllText(Path.Combine(World.localSong("local", 6, World.chart(120, ""), "Easy"), "key"), "k2");
        // The template song is never installed as such. The server hands out its cover, and a zip
        // of its folder under the name inner for every /download/ path, so k1 and ../evil receive
        // the same archive.
        var template = World.song(Path.Combine(World.dataDir, "template"), "Remote One", 1, World.chart(120, ""), "Easy");
        var list = "{\"songs\":[" + remote("k1", "Remote One", "download/k1") + "," + remote("k2", "Remote Two", "download/k2") + ","
             + remote("slow", "Slow", "hang/slow") + "," + remote("../evil", "Evil", "download/evil") + "," + remote("k3", "Gone", "gone/k3") + "]}";
        var server = World.serve(path =>
        {
            // This request blocks forever, so the Slow entry stays downloading until it is
            // cancelled, holding the queue behind it.
            if (path.StartsWith("/hang")) Thread.Sleep(Timeout.Infinite);
            if (path == "/songs.json") return System.Text.Encoding.UTF8.GetBytes(list);
            if (path == "/cover.png") return File.ReadAllBytes(Path.Combine(template, "cover.png"));
            // Any other path, such as gone/k3, gets null, which the not-found test expects to
            // surface in the log as 404 Not Found.
            return path.StartsWith("/download/") ? World.zip(template, "inner") : null;
        });
        World.start(server);
        World.until(() => World.shown("SelectedSong"));
        World.run("click DownloadsTab");
        World.until(() => Program.show("RemoteSongItem").Split('\n').Count(l => l.StartsWith("RemoteSongItem")) == 5);
    }

    static void select(int index) { World.run("click RemoteSongItem " + index, "frames 1"); }

    /// <summary>
    /// Gives for example "Queued/Cancel", or only the main label when the secondary button is
    /// hidden.
    /// </summary>
    static string button() { return World.text("Download") + (World.shown("SecondaryAction") ? "/" + World.text("SecondaryAction") : ""); }

    [Fact]
    public void ASelectedRemoteSongShowsItsDetailsAndAnInstalledOneIsMarkedDownloaded()
    {
        openDownloads();
        Assert.Equal("Remote Two", World.text("Name", 1));
        World.until(() => World.find<Image>("Cover", 1).sprite != null);
        select(0);
        Assert.True(World.shown("SongDetails"));
        Assert.Equal(new[] { "Rae", "128", "up", "7", "100" }, new[] { "Author", "Bpm", "Uploader", "DownloadCount", "Votes" }.Select(n => World.text(n)));
        Assert.Equal(Color.white, World.find<Image>("Easy").color);
        Assert.Equal(Color.white, World.find<Image>("Expert").color);
        Assert.Equal(new Color(0, 0, 0, 0), World.find<Image>("Hard").color);
        Assert.Equal("Download", button());
        select(1);
        Assert.Equal("Downloaded/Delete", button());
    }

    [Fact]
    public void DownloadQueuesTheSongThenInstallsItWithItsKeyIntoTheSongList()
    {
        openDownloads();
        // Slow's download never finishes, so it holds the queue while k1 is queued, cancelled and
        // queued again behind it.
        select(2);
        World.run("click Download", "frames 1");
        Assert.Equal("Downloading/Cancel", button());
        select(0);
        World.run("click Download", "frames 1");
        Assert.Equal("Queued/Cancel", button());
        World.run("click SecondaryAction", "frames 1");
        Assert.Equal("Download", button());
        World.run("click Download", "frames 1");
        Assert.Equal("Queued/Cancel", button());

        select(2);
        // Cancelling the running Slow download frees the queue, and k1 then downloads and installs
        // on its own.
        World.run("click SecondaryAction", "frames 1");
        Assert.Equal("Download", button());
        select(0);
        World.until(() => button() == "Downloaded/Delete");
        // The zip's top folder inner lands under savedsongs/k1 with the key written into it, and
        // the cached local path carries a trailing slash.
        var folder = Path.Combine(World.dataDir, "savedsongs", "k1", "inner");
        Assert.Equal("k1", File.ReadAllText(Path.Combine(folder, "key")));
        Assert.Equal(folder + "/", FileCache.instance.getLocalSongByKey("k1").localPath);
        World.run("click SongsTab");
        World.until(() => Program.show("SongItem").Contains("\"Remote One\""));

        World.run("click DownloadsTab", "frames 1");
        select(0);
        World.run("click SecondaryAction", "frames 1");
        Assert.False(Directory.Exists(folder));
        Assert.False(World.shown("SongDetails"));
    }

    [Fact]
    public void AnUnsafeKeyOrASongWithoutUrlIsRefusedAndANotFoundDownloadIsSkipped()
    {
        openDownloads();
        select(3);
        var output = World.log(() => { World.run("click Download"); World.until(() => DownloadQueueManager.instance.downloadQueue.Count == 0); });
        Assert.Contains("Cannot install song ../evil, invalid key.", output);
        // Path.Combine of savedsongs and ../evil leads to dataDir itself, so neither a zip nor a
        // folder named evil may appear there.
        Assert.False(File.Exists(Path.Combine(World.dataDir, "evil.zip")));
        Assert.False(Directory.Exists(Path.Combine(World.dataDir, "evil")));

        // A reference with a key but no download URL is refused at queueSong and never enters the
        // queue.
        output = World.log(() => DownloadQueueManager.instance.queueSong(new SaberSongReference { key = "x" }));
        Assert.Contains("Cannot download song x, url is null.", output);
        Assert.Empty(DownloadQueueManager.instance.downloadQueue);

        select(4);
        output = World.log(() => { World.run("click Download"); World.until(() => DownloadQueueManager.instance.downloadQueue.Count == 0); });
        Assert.Contains("HTTP/1.1 404 Not Found", output);
        Assert.DoesNotContain("EXCEPTION", output);
        World.frames(1);
        Assert.Equal("Download", button());
    }

    [Fact]
    public void PlayingParksTheQueueAndTheNextMenuTakesItUpAgain()
    {
        openDownloads();
        select(2);
        World.run("click Download", "click SongsTab");
        World.until(() => World.find<AudioSource>("PreviewAudio").isPlaying);
        World.run("click DifficultyItem 0", "click PlayLevel", "frames 2");
        // While the level plays, the unfinished queue waits in CrossSceneDataStorage.queuedSongs
        // with Slow as its only song.
        Assert.Equal("Slow", CrossSceneDataStorage.instance.queuedSongs.Single().beatSaverSong.name);
        World.run("frames 5", "click PauseButton", "click Quit");
        World.until(() => Program.show("SongItem").Contains("\"Slow\""));
        Assert.Equal("slow", DownloadQueueManager.instance.currentSong.key);
        Assert.Empty(CrossSceneDataStorage.instance.queuedSongs);
    }
}
