/*
 * Keeps each song's best score in memory and in scores.json under the persistent data path, keyed
 * by path. The singleton getter loads the file the first time it finds no cached instance.
 * writeScoreData stores an entry only when it beats the held score and then rewrites the file.
 * getScoreData returns an entry only while a hash of the song's JSON still matches, so an edited
 * chart's old score is not returned.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;

[Serializable]
public class ScoreDataEntry
{
    public string path;
    public int score;
    public int hitCount;
    public string rank;
    public int hashCode;

    public ScoreDataEntry(string path, int score, int hitCount, string rank, SaberSong song) {
        this.path = path;
        this.score = score;
        this.hitCount = hitCount;
        this.rank = rank;
        // Saved so getScoreData can compare it with a hash of the song passed in at read time.
        this.hashCode = JsonUtility.ToJson(song).GetHashCode();
    }
}

[Serializable]
public class ScoreDataFile {
    public List<ScoreDataEntry> data;
    public ScoreDataFile(List<ScoreDataEntry> d) {
        data = d;
    }
}

public class SongScoreStorage : MonoBehaviour
{
    string filePath;

    private static SongScoreStorage _instance;
    private Dictionary<string, ScoreDataEntry> scoreData = new Dictionary<string, ScoreDataEntry>();
    public static SongScoreStorage instance
    {
        get
        {
            if (_instance == null)
            {
                // Reuses a component already in the scene before creating one that survives scene
                // loads.
                _instance = FindObjectOfType(typeof(SongScoreStorage)) as SongScoreStorage;
                if (_instance == null)
                {
                    GameObject container = new GameObject();
                    _instance = container.AddComponent<SongScoreStorage>();
                    container.name = "Song score storage (Singleton)";
                    DontDestroyOnLoad(container);
                }
                _instance.filePath = Application.persistentDataPath + "/scores.json";
                if (File.Exists(_instance.filePath)) {
                    string json = File.ReadAllText(_instance.filePath);
                    ScoreDataFile file = JsonUtility.FromJson<ScoreDataFile>(json);
                    // A later entry with the same path overwrites an earlier one.
                    foreach (ScoreDataEntry entry in file.data) {
                        _instance.scoreData[entry.path] = entry;
                    }
                }
            }
            return _instance;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public ScoreDataEntry getScoreData(string path, SaberSong song) {
        if (scoreData.ContainsKey(path)) {
            ScoreDataEntry entry = scoreData[path];
            if(entry.hashCode == JsonUtility.ToJson(song).GetHashCode()) {
                return entry;
            }
        }
        return null;
    }

    public void writeScoreData(string path, ScoreDataEntry data) {
        filePath = Application.persistentDataPath + "/scores.json";
        // A score that is equal or lower is dropped without touching the file; e.g. with 900
        // stored, 850 changes nothing.
        if (!scoreData.ContainsKey(path) || scoreData[path].score < data.score) {
            scoreData[path] = data;
            ScoreDataFile file = new ScoreDataFile(new List<ScoreDataEntry>(scoreData.Values));
            // The whole dictionary is written each time, not only the changed entry.
            if (File.Exists(filePath))
                File.Delete(filePath);
            File.WriteAllText(filePath, JsonUtility.ToJson(file));
        }
    }
}
