using System.IO;

/// <summary>
/// A song, local (localPath and saberSongInfo), remote (beatSaverSong and downloadingUrl) or both
/// once downloaded.
/// </summary>
public class SaberSongReference
{
    public string key;
    public string downloadingUrl;
    public string localPath;
    public SaberSongInfo saberSongInfo;
    public BeatSaverSong beatSaverSong;

    public SaberSongReference()
    {
    }

    /// <summary>
    /// folderName ends with a separator; the key file written beside info.json, if any, gives the
    /// key.
    /// </summary>
    public SaberSongReference(string folderName, SaberSongInfo saberSongInfo)
    {
        this.localPath = folderName;
        this.saberSongInfo = saberSongInfo;
        if (File.Exists(folderName + "key"))
        {
            this.key = File.ReadAllText(folderName + "key").Trim();
        }
    }
}
