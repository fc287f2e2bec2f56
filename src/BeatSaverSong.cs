using System;

/// <summary>
/// A song on the song server, as its remote list describes it. A difficulty it lacks has a null
/// difficulty name.
/// </summary>
[Serializable]
public class BeatSaverSong
{
    public string key;
    public string name;
    public string authorName;
    public float bpm;
    public BeatSaverDifficulties difficulties;
    public string uploader;
    public int downloadCount;
    public int upVotes;
    public int downVotes;
    public string downloadURL;
    public string coverURL;
}

[Serializable]
public class BeatSaverDifficulties
{
    public BeatSaverDifficulty Easy;
    public BeatSaverDifficulty Normal;
    public BeatSaverDifficulty Hard;
    public BeatSaverDifficulty Expert;
    public BeatSaverDifficulty ExpertPlus;
}

[Serializable]
public class BeatSaverDifficulty
{
    public string difficulty;
}
