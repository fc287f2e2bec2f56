/*
 * Each test loads a local song through the menu and plays it in the game scene. It then either
 * drives mouse and touches through World.run or calls ScoreManager directly. play stores the
 * scene's SaberSongRenderer in the static renderer field, which at() polls, so play must come
 * before at or any audio check.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The game scene's jobs, reached through the menu's Play.</summary>
public class GameTests
{
    static SaberSongRenderer renderer;

    /// <summary>Plays the chart's Easy level from the menu, graphics as given.</summary>
    static void play(string chart, float seconds = 6, GraphicSettings graphics = GraphicSettings.MEDIUM)
    {
        World.reset();
        World.localSong("song", seconds, chart, "Easy");
        World.start();
        World.until(() => World.shown("SelectedSong") && World.find<AudioSource>("PreviewAudio").isPlaying);
        // The setting is written before Play so that the game scene reads it when it loads.
        CrossSceneDataStorage.instance.settings.graphics = graphics;
        World.run("click DifficultyItem 0", "click PlayLevel", "frames 2");
        renderer = World.find<SaberSongRenderer>("SongRenderer");
        World.until(() => renderer.audioSource.isPlaying);
    }

    static void at(float songTime) { World.until(() => renderer.getTime() >= songTime); }

    /// <summary>
    /// Maps world units to pixels around (640, 360) at 124.7 pixels a unit, in invariant culture so
    /// the decimal point is always a dot. For example, screen(-0.5, 0.2) gives about 577.65 and
    /// 384.94.
    /// </summary>
    static string screen(float x, float y) { return (640 + 124.7f * x).ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + (360 + 124.7f * y).ToString(System.Globalization.CultureInfo.InvariantCulture); }

    /// <summary>Moves the mouse (or a finger) from (x, y) by (dx, dy) world units a frame.</summary>
    static void swipe(string input, float x, float y, float dx, float dy, int frames)
    {
        // Position i is the start plus i steps, so 13 frames of dy -0.16 move y from 0.2 down to
        // -1.72.
        for (int i = 0; i < frames; i++) World.run(input + " " + screen(x + dx * i, y + dy * i), "frames 1");
    }

    static ScoreManager score { get { return World.find<ScoreManager>("ScoreManager"); } }

    /// <summary>A full-speed cut along the arrow, secondsOff late.</summary>
    static void cut(float secondsOff = 0)
    {
        // Calls goodCut without input; these arguments give the full 110 points when secondsOff is
        // 0.
        score.goodCut(new Vector3(0, -18, 0), Vector3.down, 1, 1 + secondsOff, Vector3.zero);
    }

    [Fact]
    public void NotesTravelToThePlayerAMissedNoteBreaksTheComboAndTheFinishedSongIsRankedBackInTheMenu()
    {
        play(World.chart(60, World.note(2, 1, 0, 1, 1)), 4);
        at(0.8f);
        var z = World.find<Transform>("Note").position.z;
        // At 0.8 s the note is between 5 and 30 units ahead, and ten frames later nearer.
        Assert.InRange(z, 5f, 30f);
        World.frames(10);
        Assert.True(World.find<Transform>("Note").position.z < z);
        at(2.4f);
        Assert.Equal("miss", World.text("MissPopup"));
        Assert.Equal("0", World.text("ComboText"));
        // The miss takes 5/30 from the 0.5 a song starts with, leaving 10/30.
        Assert.Equal(10f / 30, World.find<Slider>("HealthSlider").value, 3);
        World.until(() => World.shown("MenuNavigator"));
        World.frames(1);
        Assert.Equal("C", World.text("Rank"));
        Assert.Equal("0/1", World.text("Hits"));
    }

    [Fact]
    public void ASwipeThroughANoteInItsDirectionScoresWithEffectsAndVibration()
    {
        play(World.chart(60, World.note(2, 1, 0, 1, 1) + "," + World.note(3, 2, 0, 1, 8)), 4, GraphicSettings.HIGH);
        at(1.85f);
        // The swipe runs straight down at x -0.5 through the note at 1.85 s, and the log must show
        // a 10 ms vibration.
        var output = World.log(() => swipe("mouse", -0.5f, 0.2f, 0, -0.16f, 13));
        var points = int.Parse(World.text("ScoreText"));
        Assert.InRange(points, 1, 110);
        Assert.Equal("1", World.text("ComboText"));
        Assert.Equal(points.ToString(), World.text("CutScorePopup"));
        Assert.True(World.shown("CutBlue") && World.shown("BlueHit"));
        Assert.Equal("blue blade", World.find<TrailRenderer>("Blade1").material.name);
        Assert.Contains("Device vibrates 10 ms", output);
        World.run("release");
        at(2.8f);
        Assert.DoesNotContain("EXCEPTION", World.log(() => swipe("mouse", -0.2f, -0.8f, 0.1f, 0, 13)));
        Assert.Equal("2", World.text("ComboText"));
    }

    [Fact]
    public void TheFirstColouredCutGivesTheOtherFingerTheOtherColour()
    {
        play(World.chart(60, World.note(2, 1, 0, 1, 1)), 4);
        // Finger 1 touches down first, away from the note, so it holds a blade that cuts nothing
        // before finger 0 swipes.
        World.run("touch 1 " + screen(1.5f, 1.5f), "frames 1");
        at(1.85f);
        swipe("touch 0", -0.5f, 0.2f, 0, -0.16f, 13);
        Assert.Equal("1", World.text("ComboText"));
        Assert.Equal("red blade", World.find<TrailRenderer>("Blade1").material.name);
        Assert.Equal("blue blade", World.find<TrailRenderer>("Blade2").material.name);
    }

    [Fact]
    public void ASwipeAgainstTheArrowOrThroughABombIsABadCut()
    {
        play(World.chart(60, World.note(2, 1, 0, 1, 1) + "," + World.note(3, 2, 0, 3, 0)), 5);
        at(1.95f);
        // This swipe runs upward from y -1.1 to -0.56 through the note, and the bad cut costs 5/30
        // of health, as a miss does.
        swipe("mouse", -0.5f, -1.1f, 0, 0.06f, 10);
        World.run("release", "frames 1");
        Assert.True(World.shown("BadCutEffect"));
        Assert.Equal(10f / 30, World.find<Slider>("HealthSlider").value, 3);
        at(2.95f);
        // The second swipe goes down through the bomb, taking another 5/30 while the score stays
        // 0.
        swipe("mouse", 0.5f, -0.5f, 0, -0.06f, 10);
        Assert.Equal(5f / 30, World.find<Slider>("HealthSlider").value, 3);
        Assert.Equal("0", World.text("ScoreText"));
    }

    [Fact]
    public void CutScoresAddDirectionSpeedAndTimingAndTheMultiplierStepsUpAndHalves()
    {
        play(World.chart(60, ""), 10);
        cut();
        Assert.Equal("110", World.text("CutScore"));
        score.goodCut(new Vector3(0, -9, 0), Vector3.down, 1, 1, Vector3.zero);
        Assert.Equal("90", World.text("CutScore"));
        // A full cut gives 110, half its vector gives 90, and a sideways vector 0.075 late gives
        // 60. After these three cuts the multiplier already reads 2x.
        score.goodCut(new Vector3(18, 0, 0), Vector3.down, 1, 1.075f, Vector3.zero);
        Assert.Equal("60", World.text("CutScore"));
        Assert.Equal("2x", World.text("MultiplierText"));
        // Six cuts in all reach 4x, and fourteen reach 8x, where the multiplier slider is full.
        for (int i = 0; i < 3; i++) cut();
        Assert.Equal("4x", World.text("MultiplierText"));
        for (int i = 0; i < 8; i++) cut();
        Assert.Equal("8x", World.text("MultiplierText"));
        Assert.Equal(1f, World.find<Slider>("MultiplierSlider").value);
        // A miss halves 8x to 4x and resets the combo.
        score.miss(Vector3.zero);
        Assert.Equal("4x", World.text("MultiplierText"));
        Assert.Equal("0", World.text("ComboText"));
        World.frames(50);
        score.miss(Vector3.right);
        Assert.Equal(1f, World.find<Transform>("MissPopup").position.x);
    }

    [Fact]
    public void RanksFollowTheShareOfTheHighestScore()
    {
        play(World.chart(60, ""), 10);
        // Ends the song with the given note count and reads the rank stored for the menu;
        // score.init() resets between cases.
        Func<int, string> rank = notes => { score.onSongFinish(notes); return CrossSceneDataStorage.instance.rank; };
        for (int i = 0; i < 20; i++) cut();
        // Twenty full cuts are 2 at 1x, 4 at 2x, 8 at 4x and 6 at 8x, so 220 + 880 + 3520 + 5280 =
        // 9900.
        Assert.Equal("9900", World.text("ScoreText"));
        Assert.Equal("SS", rank(20));
        score.init(); cut(0.0375f);
        Assert.Equal("S", rank(1));
        score.init(); cut(0.1125f);
        Assert.Equal("A", rank(1));
        score.init(); cut(0.15f);
        Assert.Equal("B", rank(1));
        score.init(); cut();
        Assert.Equal("C", rank(2));
    }

    [Fact]
    public void AtZeroHealthTheFailMenuOpensAndTheSongSlowsToAStopUnlessNoFail()
    {
        play(World.chart(60, ""), 10);
        // With noFail set, three misses take health from 0.5 to 0 without failing, and one more
        // with noFail off fails.
        score.noFail = true;
        for (int i = 0; i < 3; i++) score.miss(Vector3.zero);
        Assert.False(World.shown("FailMenu"));
        score.noFail = false;
        score.miss(Vector3.zero);
        Assert.True(World.shown("FailMenu"));
        World.frames(30);
        // After failing, the pitch falls: after 30 frames it is between 0.2 and 0.9, and after 100
        // the audio has stopped.
        Assert.InRange(renderer.audioSource.pitch, 0.2f, 0.9f);
        World.frames(70);
        Assert.False(renderer.audioSource.isPlaying);
        World.run("key Escape", "frames 1");
        Assert.False(World.shown("PauseMenu"));
        World.run("click Restart", "frames 1");
        Assert.False(World.shown("FailMenu"));
        Assert.Equal(0.5f, World.find<Slider>("HealthSlider").value);
    }

    [Fact]
    public void PauseRewindsOnceOnResumeAndRestartAndQuitLeaveThePause()
    {
        play(World.chart(60, World.note(20, 1, 0, 1, 1)), 10);
        at(3);
        World.run("key Escape", "frames 30");
        Assert.True(World.shown("PauseMenu"));
        Assert.False(renderer.audioSource.isPlaying);
        var paused = renderer.getTime();
        var audioPaused = renderer.audioSource.time;
        World.run("key Escape", "frames 1");
        Assert.False(World.shown("PauseMenu"));
        // Resuming from Escape rewinds the audio by 0.95 to 1 s and the song time by roughly as
        // much.
        Assert.InRange(renderer.audioSource.time, audioPaused - 1, audioPaused - 0.95f);
        Assert.InRange(renderer.getTime(), paused - 1.15f, paused - 0.9f);

        World.run("focus false", "frames 1");
        Assert.True(World.shown("PauseMenu"));
        var pausedAgain = renderer.audioSource.time;
        World.run("click Resume", "frames 1");
        // A second pause, from lost focus, resumes without a further rewind.
        Assert.InRange(renderer.audioSource.time, pausedAgain, pausedAgain + 0.1f);

        cut();
        World.run("click PauseButton", "click Restart", "frames 1");
        Assert.Equal("0", World.text("ScoreText"));
        Assert.False(World.shown("PauseMenu"));
        // Restart puts the audio back at 0, and quitting from the pause menu then records FAILURE.
        Assert.Equal(0, renderer.audioSource.time);
        World.run("click PauseButton", "click Quit");
        World.until(() => World.shown("MenuNavigator"));
        Assert.Equal(SongState.FAILURE, CrossSceneDataStorage.instance.state);
    }

    [Fact]
    public void LightsFollowTheChartsEvents()
    {
        var events = "{\"_time\":1,\"_type\":0,\"_value\":1},{\"_time\":1,\"_type\":4,\"_value\":5},{\"_time\":2,\"_type\":0,\"_value\":0},"
            + "{\"_time\":2,\"_type\":1,\"_value\":2},{\"_time\":2,\"_type\":8,\"_value\":0},{\"_time\":2,\"_type\":9,\"_value\":0},{\"_time\":2,\"_type\":12,\"_value\":4}";
        play(World.chart(60, "", events), 4);
        at(1.5f);
        var back = World.find<Renderer>("BackBar1");
        Assert.Equal("blue light", back.material.name);
        Assert.Equal(1f, back.material.color.a);
        Assert.Equal("red light", World.find<Renderer>("CentralBar1").material.name);
        at(2);
        // Thirty frames after the events at 2 s, the back bar's alpha is 0 and the ring bars show
        // blue at about a quarter alpha.
        World.frames(30);
        Assert.Equal(0f, back.material.color.a);
        var ring = World.find<Renderer>("RingsBar1").material;
        Assert.Equal("blue light", ring.name);
        Assert.InRange(ring.color.a, 0.2f, 0.3f);
        Assert.InRange(World.find<Transform>("RingsRing1").localEulerAngles.z, 30f, 90f);
        Assert.True(World.find<RingLightBars>("SmallRings").isZoomed);
        var rings = World.find<RingLightBars>("Rings");
        rings.rotate();
        rings.rotate();
        // The rings are set to 270, 275, 280 and 285 degrees before a third rotate, and nine
        // frames later the fourth has turned to 286 to 300.
        for (int i = 0; i < 4; i++) rings.rings[i].transform.localRotation = Quaternion.Euler(0, 0, 270 + 5 * i);
        rings.rotate();
        World.frames(9);
        Assert.InRange(World.find<Transform>("RingsRing4").localEulerAngles.z, 286f, 300f);
        var bar = World.find<Transform>("LeftRotatingBarsFront1");
        var angle = bar.localEulerAngles.x;
        World.frames(20);
        Assert.Equal(angle + 10, bar.localEulerAngles.x, 1);
    }

    [Fact]
    public void WallsMoveTheCameraAsideOrDown()
    {
        var walls = "{\"_time\":2,\"_lineIndex\":0,\"_type\":0,\"_duration\":1,\"_width\":1},{\"_time\":4,\"_lineIndex\":1,\"_type\":1,\"_duration\":1,\"_width\":2},"
            + "{\"_time\":6,\"_lineIndex\":0,\"_type\":0,\"_duration\":1,\"_width\":3}";
        play(World.chart(60, "", "", walls), 8);
        var mover = World.find<CameraMover>("Main Camera");
        at(2.2f);
        // The first wall moves the camera's target to x 0.5, the type 1 wall to y -1.2, and the
        // width-3 wall to x 1.5.
        Assert.Equal(new Vector3(0.5f, 0), mover.currentTargetPosition);
        Assert.Equal(new Vector3(1, 4, 25 / 1.5f), World.find<Transform>("Wall").localScale);
        at(4.2f);
        Assert.Equal(new Vector3(0, -1.2f), mover.currentTargetPosition);
        at(6.2f);
        Assert.Equal(new Vector3(1.5f, 0), mover.currentTargetPosition);
        Assert.True(mover.transform.position.x > 0.1f);
    }

    [Fact]
    public void LowGraphicsHalvesTheResolutionAndWidensLightsAndTrailsUntilLeaving()
    {
        play(World.chart(60, ""), 10, GraphicSettings.LOW);
        // LOW halves the 1280-pixel width to 640 for the level, and quitting restores it.
        Assert.Equal(640, Screen.width);
        Assert.Equal(0.36f, World.find<Transform>("CentralBar1").localScale.x, 3);
        Assert.Equal(1.5f, World.find<TrailRenderer>("Blade1").widthMultiplier);
        World.run("click PauseButton", "click Quit");
        World.until(() => World.shown("MenuNavigator"));
        Assert.Equal(1280, Screen.width);
    }

    [Fact]
    public void TheTutorialPlaysItsChartAndStartsAgainWhenItEnds()
    {
        World.reset();
        World.localSong("song", 6, World.chart(60, ""), "Easy");
        World.start();
        World.run("frames 2", "click Tutorial", "frames 2");
        Assert.True(CrossSceneDataStorage.instance.isTutorial);
        renderer = World.find<SaberSongRenderer>("SongRenderer");
        score.noFail = true;
        at(2);
        Assert.True(World.shown("Note"));
        // The time must pass 11.5 s within 1200 frames and then fall under 1 s within 300, showing
        // the tutorial started over.
        World.until(() => renderer.getTime() > 11.5f, 1200);
        World.until(() => renderer.getTime() < 1, 300);
        World.frames(150);
        Assert.True(renderer.audioSource.isPlaying);
        Assert.True(World.shown("SongRenderer"));
    }

    [Fact]
    public void AFinishedSongsBestScoreIsStoredAndShownAfterTheProgramStartsAgain()
    {
        play(World.chart(60, World.note(2, 1, 0, 1, 1)), 3);
        at(1.85f);
        swipe("mouse", -0.5f, 0.2f, 0, -0.16f, 13);
        var points = World.text("ScoreText");
        World.until(() => World.shown("MenuNavigator"));
        World.frames(1);
        Assert.Equal(points, World.text("Score"));
        Assert.Equal("1/1", World.text("Hits"));
        var rank = World.text("Rank");

        // The best score must survive World.reset(true) and a new start, which the last assert
        // reads from the selected difficulty.
        World.reset(true);
        World.start();
        World.until(() => World.shown("SelectedSong"));
        World.run("click DifficultyItem 0", "frames 1");
        Assert.Equal("Best " + points + " " + rank, World.text("SelectedScore"));
    }
}
