/*
 * Tests the two persistent stores directly, without starting the host: best scores that outlive
 * destroyed and recreated SongScoreStorage instances, and FileCache's index of song folders under
 * savedsongs. Each test resets the world first, so both stores begin with an empty data folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Best scores in scores.json and the local song index.</summary>
public class StorageTests
{
    [Fact]
    public void BestScoreIsKeptAcrossInstancesAndRefusedOnceTheChartChanges()
    {
        World.reset();
        var chart = new SaberSong(new List<SaberNote> { SaberNote.build(1, 1, 0, 0, 0) }, 120);
        SongScoreStorage.instance.writeScoreData("a/Easy.json", new ScoreDataEntry("a/Easy.json", 500, 3, "A", chart));
        // A lower second score under the same key is not kept, so the best of 500 survives.
        SongScoreStorage.instance.writeScoreData("a/Easy.json", new ScoreDataEntry("a/Easy.json", 400, 2, "B", chart));
        // Destroying the instance and ticking once makes the reads below go through a replacement
        // instance, which shows the score reached disk.
        Object.Destroy(SongScoreStorage.instance.gameObject);
        PlayerLoop.tick();

        Assert.Equal(500, SongScoreStorage.instance.getScoreData("a/Easy.json", chart).score);
        Assert.Null(SongScoreStorage.instance.getScoreData("a/Hard.json", chart));
        Object.Destroy(SongScoreStorage.instance.gameObject);
        PlayerLoop.tick();
        // A component added by hand also becomes instance and reads the same stored score.
        new GameObject("Placed in the scene").AddComponent<SongScoreStorage>();
        Assert.Equal(500, SongScoreStorage.instance.getScoreData("a/Easy.json", chart).score);
        // Adding a note means the stored entry no longer matches the chart, so getScoreData
        // returns null.
        chart._notes.Add(SaberNote.build(2, 1, 0, 0, 0));
        Assert.Null(SongScoreStorage.instance.getScoreData("a/Easy.json", chart));
    }

    [Fact]
    public void LocalSongsAreIndexedWithTheirKeyAndRankedLevelsAndDeletedWithTheirFolder()
    {
        World.reset();
        // Difficulties written out of order come back sorted, with ranks 1, 3 and 5. The key
        // file's trailing newline must not stop a lookup by k1.
        var folder = World.localSong("one", 1, World.chart(120, ""), "ExpertPlus", "Easy", "Hard");
        File.WriteAllText(Path.Combine(folder, "key"), "k1\n");
        World.localSong("two", 1, World.chart(120, ""), "Normal");

        Assert.Equal(2, FileCache.instance.getLocalSongs().Count);
        var one = FileCache.instance.getLocalSongByKey("k1");
        Assert.Equal(new[] { "Easy", "Hard", "ExpertPlus" }, one.saberSongInfo.difficultyLevels.Select(l => l.difficulty));
        Assert.Equal(new[] { 1, 3, 5 }, one.saberSongInfo.difficultyLevels.Select(l => l.difficultyRank));

        // Deleting removes both the folder on disk and the index entry, leaving only song two.
        FileCache.instance.deleteSong(one);
        Assert.False(Directory.Exists(folder));
        Assert.Null(FileCache.instance.getLocalSongByKey("k1"));
        Assert.Equal("two", FileCache.instance.getLocalSongs().Single().saberSongInfo.songName);
    }
}
