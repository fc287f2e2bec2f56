/*
 * Drives the menu scene end to end through World: each test resets the engine and data folder,
 * writes song folders or starts a loopback download server, starts the host, then advances frames
 * and issues host commands while asserting on found objects, their text and captured console
 * output. startWithSongs is the shared setup and waits until a song is selected and its preview is
 * playing before the test goes on. Tests run one at a time because they share World's static state
 * and singletons such as CrossSceneDataStorage, FileCache and SongScoreStorage.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The menu scene's jobs, run from the example host's start.</summary>
public class MenuTests
{
    /// <summary>
    /// Looks the list entry up again through Program.find on every call, so a test never keeps a
    /// stale reference across frames.
    /// </summary>
    static BeatSaverSongItemRenderer item(int index) { return World.find<BeatSaverSongItemRenderer>("SongItem", index); }

    /// <summary>
    /// Each name becomes a six-second local song with one note and three difficulties written out
    /// of rank order, which the sorting assertion relies on. Waiting for both the selected-song
    /// panel and a playing preview means later frame counts start from a settled menu.
    /// </summary>
    static void startWithSongs(params string[] names)
    {
        World.reset();
        foreach (var name in names) World.localSong(name, 6, World.chart(120, World.note(4, 1, 0, 1, 1)), "Hard", "Easy", "ExpertPlus");
        World.start();
        World.until(() => World.shown("SelectedSong") && World.find<AudioSource>("PreviewAudio").isPlaying);
    }

    [Fact]
    public void FirstRunDownloadsTheStarterPackOneAfterAnotherThenOpensTheMainMenu()
    {
        World.reset();
        // The template is one song folder on disk. Each request gets it zipped under a top folder
        // named after the request's last path segment, so every download extracts to its own
        // folder.
        var template = World.song(Path.Combine(World.dataDir, "template"), "Starter", 1, World.chart(120, ""), "Easy");
        // A concurrent queue, because the server enqueues from a thread per request while the test
        // reads it on the main thread.
        var requests = new System.Collections.Concurrent.ConcurrentQueue<string>();
        var server = World.serve(path => { requests.Enqueue(path); return World.zip(template, path.Split('/').Last()); });
        World.start(server);
        var progress = World.find<TMPro.TMP_Text>("ProgressText");
        var mainMenu = World.find<MenuNavigator>("MenuNavigator").mainMenuPanel;
        // Straight after start the first download is already under way, before the main menu
        // opens.
        Assert.Matches(@"^Song 1/22 - \d+% Complete$", progress.text);
        var seen = new System.Collections.Generic.HashSet<string>();
        // Every progress text seen while waiting is collected. The 3000-frame limit, stretched by
        // until's five-second rule, leaves room for all the downloads.
        World.until(() => { seen.Add(progress.text); return mainMenu.activeSelf; }, 3000);

        // The first and last Extracting messages, together with exactly 22 requests, show each
        // song is fetched and extracted in turn.
        Assert.Contains("Song 1/22 - Extracting", seen);
        Assert.Contains("Song 22/22 - Extracting", seen);
        Assert.Equal(22, requests.Count);
        Assert.Equal("/download/8250-8327", requests.First());
        // Every archive held an info.json, so 22 of them under savedsongs means each zip was
        // extracted to its own folder.
        Assert.Equal(22, Directory.GetFiles(Path.Combine(World.dataDir, "savedsongs"), "info.json", SearchOption.AllDirectories).Length);
        // Program.show lists active objects one per line. Counting the lines that begin with
        // SongItem checks that the list holds every downloaded song.
        World.until(() => Program.show("SongItem").Split('\n').Count(l => l.StartsWith("SongItem")) == 22);
    }

    [Fact]
    public void FirstRunStillOpensAnEmptyMainMenuWhenTheServerAnswersNotFound()
    {
        World.reset();
        // A respond that returns null makes every request a 404. The test checks that the failure
        // is logged, that no exception is printed, and that the main menu still opens with no
        // songs.
        World.start(World.serve(path => null));
        var mainMenu = World.find<MenuNavigator>("MenuNavigator").mainMenuPanel;
        // Thirty extra frames after the menu opens give any late failure time to print before the
        // log is read.
        var output = World.log(() => { World.until(() => mainMenu.activeSelf, 3000); World.frames(30); });
        Assert.Contains("HTTP/1.1 404 Not Found", output);
        Assert.DoesNotContain("EXCEPTION", output);
        Assert.False(World.shown("SongItem"));
    }

    [Fact]
    public void ScrollingHighlightsTheNeighboursThenSelectsTheCentredSongWithItsPreviewAndSortedDifficulties()
    {
        startWithSongs("a", "b", "c");
        // After a 0.3 scroll and one frame, item 1 gets the largest scale and item 2 a smaller
        // one, while item 0 stays at 1.
        World.run("scroll SongScroll 0.3", "frames 1");
        Assert.Equal(1.06f, item(1).transform.localScale.x, 3);
        Assert.Equal(1.04f, item(2).transform.localScale.x, 3);
        Assert.Equal(1f, item(0).transform.localScale.x, 3);

        World.until(() => World.text("SelectedName") == item(1).song.saberSongInfo.songName);
        var preview = World.find<AudioSource>("PreviewAudio");
        // The preview starts at previewStartTime, which World.song writes as 1.5, so shortly after
        // it starts its time lies between 1.5 and 1.6.
        World.until(() => preview.clip == item(1).clip && preview.isPlaying);
        Assert.InRange(preview.time, 1.5f, 1.6f);
        // The charts were written Hard, Easy, ExpertPlus; the list shows them in rank order
        // instead.
        Assert.Equal(new[] { "Easy", "Hard", "ExpertPlus" }, Enumerable.Range(0, 3).Select(i => World.text("DifficultyItem", i)));
    }

    [Fact]
    public void ReturningFromALevelScrollsBackToItsSong()
    {
        World.reset();
        foreach (var name in new[] { "a", "b", "c" }) World.localSong(name, 6, World.chart(120, ""), "Easy");
        // Setting songLocalPath before start stands in for coming back from a level with the third
        // song.
        CrossSceneDataStorage.instance.songLocalPath = FileCache.instance.getLocalSongs()[2].localPath;
        World.start();
        World.until(() => World.shown("SelectedSong"));
        // A vertical normalized position of 0 is the bottom of a ScrollRect, which here is the
        // last of the three songs.
        Assert.Equal(0f, World.find<ScrollRect>("SongScroll").verticalNormalizedPosition);
        Assert.Equal(FileCache.instance.getLocalSongs()[2].saberSongInfo.songName, World.text("SelectedName"));
    }

    [Fact]
    public void WithOneSongQuittingALevelSelectsItAgainAtTheTop()
    {
        startWithSongs("a");
        // Picks the only difficulty and plays it; Escape followed by Quit then leaves the level.
        World.run("click DifficultyItem 0", "click PlayLevel", "frames 2");
        World.until(() => World.find<SaberSongRenderer>("SongRenderer").audioSource.isPlaying);
        World.run("key Escape", "frames 1", "click Quit");
        World.until(() => World.shown("MenuNavigator"));
        // Sixty frames let the list settle before the test checks that it rests at the top,
        // position 1.
        World.frames(60);
        Assert.Equal(1f, World.find<ScrollRect>("SongScroll").verticalNormalizedPosition);
        World.until(() => World.shown("SelectedSong"));
        World.run("click DifficultyItem 0", "frames 1");
        // Bold marks the chosen difficulty, so selection still works after the return.
        Assert.Equal(TMPro.FontStyles.Bold, World.find<TMPro.TMP_Text>("DifficultyItem", 0).fontStyle);
    }

    [Fact]
    public void PickingADifficultyShowsItsBestScoreAndPlayHandsTheSongToTheGameScene()
    {
        startWithSongs("a");
        // The score key is the song's localPath plus the chart file name, the same string later
        // handed to the game as scorePath.
        var chartPath = item(0).song.localPath + "Easy.json";
        var chart = JsonUtility.FromJson<SaberSong>(File.ReadAllText(chartPath));
        // Stored together with the parsed chart, because getScoreData returns nothing once the
        // chart differs, as StorageTests shows.
        SongScoreStorage.instance.writeScoreData(chartPath, new ScoreDataEntry(chartPath, 1234, 5, "A", chart));
        World.run("click DifficultyItem 0", "frames 1");
        // SelectedScore shows the score and the rank letter of the stored entry.
        Assert.Equal("Best 1234 A", World.text("SelectedScore"));
        Assert.Equal(TMPro.FontStyles.Bold, World.find<TMPro.TMP_Text>("DifficultyItem", 0).fontStyle);

        var output = World.log(() => World.run("click PlayLevel", "frames 1"));
        Assert.Contains("Loading scene Game", output);
        Assert.Equal(chartPath, CrossSceneDataStorage.instance.scorePath);
        // The single note startWithSongs wrote shows that the chosen chart was parsed and passed
        // on.
        Assert.Single(CrossSceneDataStorage.instance.song._notes);
        Assert.NotNull(CrossSceneDataStorage.instance.clip);
        Assert.False(CrossSceneDataStorage.instance.isTutorial);
        Assert.NotNull(World.find<SaberSongRenderer>("SongRenderer"));
    }

    [Fact]
    public void PlayIsRefusedWithoutADifficultyOrALoadedClip()
    {
        World.reset();
        var folder = World.localSong("a", 6, World.chart(120, ""), "Easy");
        // Replacing the WAV with text means the clip cannot load, so the second Play click has a
        // difficulty but no clip.
        File.WriteAllText(Path.Combine(folder, "song.wav"), "not a wave file");
        World.start();
        World.until(() => World.shown("SelectedSong"));
        // The first click comes before any difficulty is chosen.
        Assert.DoesNotContain("Loading scene", World.log(() => World.run("click PlayLevel", "frames 1")));
        World.run("click DifficultyItem 0", "frames 1");
        Assert.DoesNotContain("Loading scene", World.log(() => World.run("click PlayLevel", "frames 1")));
    }

    [Fact]
    public void APreviewIsNotRestartedWithinTwoSecondsOfItsStart()
    {
        startWithSongs("a");
        var preview = World.find<AudioSource>("PreviewAudio");
        World.until(() => preview.isPlaying);
        var controller = World.find<SongSelectionController>("Songs");
        // The asserted ranges assume about sixty frames a second. After 60 frames the preview is
        // about one second past its 1.5 start, so a restart at 1.5 is ignored and the time reads
        // near 2.5.
        World.frames(60);
        controller.playPreview(preview.clip, 1.5f);
        World.frames(1);
        Assert.InRange(preview.time, 2.5f, 2.6f);
        // Sixty more frames take it past two seconds since the start, so this request does restart
        // at 1.5, and 60 frames later the time is still below 2.5.
        World.frames(60);
        controller.playPreview(preview.clip, 1.5f);
        World.frames(60);
        Assert.InRange(preview.time, 1.5f, 2.5f);
    }

    [Fact]
    public void SettingsStoreGraphicsVibrationAndOffsetAndRunTheRecalibrationLoop()
    {
        startWithSongs("a");
        // High graphics is stored in the shared settings, and the chosen button turns white while
        // the other becomes fully transparent.
        World.run("click SettingsTab", "click HighGraphics", "frames 1");
        var settings = CrossSceneDataStorage.instance.settings;
        Assert.Equal(GraphicSettings.HIGH, settings.graphics);
        Assert.Equal(Color.white, World.find<Image>("HighGraphics").color);
        Assert.Equal(new Color(0, 0, 0, 0), World.find<Image>("LowGraphics").color);

        // A slider value of 3.7 becomes a strength of 30, which also fires a 30 ms test vibration.
        // A value of 0 shows OFF.
        var output = World.log(() => World.run("slide VibrationSlider 3.7", "frames 1"));
        Assert.Equal(30, settings.vibrationStrength);
        Assert.Equal("30", World.text("VibrationText"));
        Assert.Contains("Device vibrates 30 ms", output);
        World.run("slide VibrationSlider 0");
        Assert.Equal("OFF", World.text("VibrationText"));

        // Eighty clicks reach the upper bound shown as 0.70s, and one step down shows 0.69s, so
        // each step is 0.01. Then 130 steps down stop at the lower bound of -0.5.
        for (int i = 0; i < 80; i++) World.run("click OffsetPlus");
        Assert.Equal("0.70s", World.text("OffsetText"));
        World.run("click OffsetMinus");
        Assert.Equal("0.69s", World.text("OffsetText"));
        for (int i = 0; i < 130; i++) World.run("click OffsetMinus");
        Assert.Equal(-0.5f, settings.offsetDelay);

        // After 240 frames the recalibration loop is running: the button reads Done, the panel is
        // open and the calibration audio plays. A second click undoes all three.
        World.run("click Recalibrate", "frames 240");
        Assert.Equal("Done", World.text("Recalibrate"));
        Assert.True(World.find<SettingController>("Settings").recalibratePanel.activeSelf);
        var calibrationAudio = World.find<AudioSource>("CalibrationAudio");
        World.until(() => calibrationAudio.isPlaying);
        World.run("click Recalibrate");
        Assert.Equal("Recalibrate", World.text("Recalibrate"));
        Assert.False(calibrationAudio.isPlaying);
        Assert.False(World.find<SettingController>("Settings").recalibratePanel.activeSelf);
    }

    [Fact]
    public void BottomTabsHighlightTheActiveTabAndSwitchPanelsAndTheStartButtonPulses()
    {
        startWithSongs("a");
        var play = World.find<TMPro.TMP_Text>("PlayLevel");
        // The Play text's alpha changes within 30 frames; that change is the pulse.
        var alpha = play.color.a;
        World.frames(30);
        Assert.NotEqual(alpha, play.color.a);

        // The active tab turns bold at size 40 and can't be clicked, the other tab stays clickable
        // at size 30, and the downloads panel shows while the songs panel hides.
        World.run("click DownloadsTab", "frames 1");
        var downloadsTab = World.find<TMPro.TMP_Text>("DownloadsTab");
        Assert.Equal(TMPro.FontStyles.Bold, downloadsTab.fontStyle);
        Assert.Equal(40, downloadsTab.fontSize);
        Assert.False(World.find<Button>("DownloadsTab").interactable);
        Assert.True(World.find<Button>("SongsTab").interactable);
        Assert.Equal(30, World.find<TMPro.TMP_Text>("SongsTab").fontSize);
        Assert.True(World.find<MenuNavigator>("MenuNavigator").downloadsPanel.activeSelf);
        Assert.False(World.find<MenuNavigator>("MenuNavigator").songsPanel.activeSelf);
    }
}
