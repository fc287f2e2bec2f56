/*
 * Keeps one component alive for the app's whole run that carries data between scenes. It holds the
 * player's settings and the song picked for the next run. It also holds the state, score, hits and
 * rank of the run just ended, which the menu reads on start and, on SUCCESS, saves under
 * scorePath.
 */
using System.Collections.Generic;
using UnityEngine;

public enum GraphicSettings
{
    LOW = 0,
    MEDIUM = 1,
    HIGH = 2
}

public enum SongState
{
    NONE,
    SUCCESS,
    FAILURE,
    ERROR
}

/// <summary>
/// What one scene hands to the next: the settings, the song to play and the result of the last
/// run. One instance lives for the app's life.
/// </summary>
public class CrossSceneDataStorage : MonoBehaviour
{
    public class Settings
    {
        public GraphicSettings graphics = GraphicSettings.MEDIUM;
        public int vibrationStrength = 10;
        public float offsetDelay;
    }

    public Settings settings = new Settings();
    public Settings settingReadOnly
    {
        get
        {
            return settings;
        }
    }

    public List<SaberSongReference> queuedSongs = new List<SaberSongReference>();
    public bool isTutorial;
    public SaberSong song;
    public AudioClip clip;
    public SaberSongInfo info;
    public string scorePath;
    public string songLocalPath;

    /// <summary>
    /// Starts as NONE; the menu shows and saves the result fields only when this is SUCCESS.
    /// </summary>
    public SongState state;
    public int score;
    public int numHits;
    public int numTotalHits;
    public string rank;
    public Resolution? initialScreenSize;

    private static CrossSceneDataStorage _instance;
    public static CrossSceneDataStorage instance
    {
        get
        {
            if (_instance == null)
            {
                // An instance already in the scene is reused as it is; only one made here gets the
                // fixed name and is kept across scene loads.
                _instance = FindObjectOfType(typeof(CrossSceneDataStorage)) as CrossSceneDataStorage;
                if (_instance == null)
                {
                    GameObject container = new GameObject();
                    _instance = container.AddComponent<CrossSceneDataStorage>();
                    container.name = "CrossSceneDataStorage (Singleton)";
                    DontDestroyOnLoad(container);
                }
            }
            return _instance;
        }
    }
}
