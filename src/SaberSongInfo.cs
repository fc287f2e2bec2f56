using System;
using System.Collections.Generic;

/// <summary>
/// A song folder's info.json.
/// </summary>
[Serializable]
public class SaberSongInfo
{
    public string songName;
    public string authorName;
    public float beatsPerMinute;
    public float previewStartTime;
    public string coverImagePath;
    public List<SaberDifficultyLevel> difficultyLevels;
}

/// <summary>
/// One chart of a song; paths are relative to the song folder. Sorts by difficultyRank.
/// </summary>
[Serializable]
public class SaberDifficultyLevel : IComparable<SaberDifficultyLevel>
{
    public string difficulty;
    public int difficultyRank;
    public string audioPath;
    public string jsonPath;

    public int CompareTo(SaberDifficultyLevel other)
    {
        return difficultyRank.CompareTo(other.difficultyRank);
    }
}
