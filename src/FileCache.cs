/*
 * Keeps the in-memory index of installed songs and caches audio clips and sprites loaded by URL.
 * The song index is built lazily from the savedsongs folder on first use and held in two views, a
 * list and a map by key, which addLocalSong and deleteSong keep in step. Audio loads and sprite
 * loads each go through their own queue, served by one coroutine that fetches the entry at index 0
 * and stores the result in a static dictionary keyed by source. The singleton is kept across scene
 * loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class FileCache : MonoBehaviour
{
    IEnumerator loadAudioCoroutine;
    IEnumerator loadSpriteCoroutine;
    UnityWebRequest spriteRequest;
    private static FileCache _instance;
    /// <summary>
    /// Static, so loaded clips stay available even if the instance is replaced.
    /// </summary>
    public static Dictionary<string, AudioClip> audioClipCache = new Dictionary<string, AudioClip>();
    public static Dictionary<string, Sprite> spriteCache = new Dictionary<string, Sprite>();
    /// <summary>
    /// Both views hold the same objects, except that songs whose key is null appear only in the
    /// list.
    /// </summary>
    private List<SaberSongReference> localSongs = new List<SaberSongReference>();
    private Dictionary<string, SaberSongReference> localSongsByKey = new Dictionary<string, SaberSongReference>();
    private List<string> audioQueue = new List<string>();
    private List<string> spriteQueue = new List<string>();

    public static FileCache instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = (FileCache)FindObjectOfType(typeof(FileCache));

                if (_instance == null)
                {
                    var g = new GameObject();
                    _instance = g.AddComponent<FileCache>();
                    g.name = "File Cache (Singleton)";
                    // Kept across scene loads so the song index and the load queues are not lost.
                    DontDestroyOnLoad(g);
                }
            }

            return _instance;
        }
    }
    void Start()
    {

    }

    void Update()
    {

    }

    public List<SaberSongReference> getLocalSongs()
    {
        // The disk is scanned only while the list is empty; once any song is loaded the list is
        // returned as it is, and emptying it triggers a fresh scan.
        if (localSongs.Count == 0 && Directory.Exists(Application.persistentDataPath + "/savedsongs"))
        {
            DirectoryInfo songDirectory = new DirectoryInfo(Application.persistentDataPath + "/savedsongs");
            // Every folder, at any depth, that holds an info.json counts as one song.
            var directories = (from fileInfo in songDirectory.GetFiles("info.json", SearchOption.AllDirectories)
                              select fileInfo.DirectoryName).ToArray();
            for (int i = 0; i < directories.Length; i++)
            {
                var folderName = directories[i] + "/";
                var saberSongInfo = JsonUtility.FromJson<SaberSongInfo>(File.ReadAllText(folderName + "info.json"));
                var reference = new SaberSongReference(folderName, saberSongInfo);
                if (reference.key != null)
                {
                    localSongsByKey[reference.key] = reference;
                }
                // addLocalSong receives its own reference built from the same folder and info, and
                // its key entry replaces the one set just above, so both views end up holding that
                // object.
                addLocalSong(new SaberSongReference(folderName, saberSongInfo));
            }
        }
        return localSongs;
    }

    public SaberSongReference getLocalSongByKey(string key)
    {
        if (key == null)
        {
            return null;
        }
        // Fills the index first, so a lookup works before any listing has been requested.
        getLocalSongs();
        return localSongsByKey.ContainsKey(key) ? localSongsByKey[key] : null;
    }

    public void addLocalSong(SaberSongReference reference)
    {
        // An object that is already listed is skipped, so a second call neither adds it again nor
        // redoes its ranks.
        if (localSongs.Contains(reference))
        {
            return;
        }

        foreach (SaberDifficultyLevel difficultyLevel in reference.saberSongInfo.difficultyLevels)
        {
            // Names map to ranks 1 to 5, from Easy to ExpertPlus; any other name keeps its
            // existing rank.
            switch (difficultyLevel.difficulty){
                case "Easy":
                    difficultyLevel.difficultyRank = 1;
                    break;
                case "Normal":
                    difficultyLevel.difficultyRank = 2;
                    break;
                case "Hard":
                    difficultyLevel.difficultyRank = 3;
                    break;
                case "Expert":
                    difficultyLevel.difficultyRank = 4;
                    break;
                case "ExpertPlus":
                    difficultyLevel.difficultyRank = 5;
                    break;
            }
        }
        // Sorts with the default comparer of SaberDifficultyLevel.
        reference.saberSongInfo.difficultyLevels.Sort();
        localSongs.Add(reference);
        if (reference.key != null)
        {
            localSongsByKey[reference.key] = reference;
        }

    }

    public void deleteSong(SaberSongReference song)
    {
        var folderName = song.localPath;
        // The folder of the given object is removed first.
        if (Directory.Exists(folderName))
        {
            Directory.Delete(folderName, true);
        }
        this.localSongs.Remove(song);
        // The key entry may be a different object for the same song with its own folder, so that
        // folder and that entry are removed as well.
        if (song.key != null && localSongsByKey.ContainsKey(song.key))
        {
            var songOnDisk = localSongsByKey[song.key];
            folderName = songOnDisk.localPath;
            if (Directory.Exists(folderName))
            {
                Directory.Delete(folderName, true);
            }
            this.localSongs.Remove(songOnDisk);
            localSongsByKey.Remove(song.key);
        }
        // Clearing the path marks the object as not installed.
        song.localPath = null;
    }

    public void loadAudio(string source)
    {
        // An already loaded source returns at once; callers read the static cache.
        if (audioClipCache.ContainsKey(source))
        {
            return;
        }
        this.audioQueue.Add(source);
        // The loader is started only when idle; a running loader reaches the new entry later.
        if (loadAudioCoroutine == null)
        {
            this.loadAudioCoroutine = this.loadAllAudioCoroutine();
            StartCoroutine(this.loadAudioCoroutine);
        }
    }

    public void loadSprite(string source)
    {

        if (spriteCache.ContainsKey(source))
        {
            return;
        }
        this.spriteQueue.Add(source);
        if (loadSpriteCoroutine == null)
        {
            this.loadSpriteCoroutine = this.loadAllSpriteCoroutine();
            StartCoroutine(this.loadSpriteCoroutine);
        }
    }

    /// <summary>
    /// Stops the loader once nothing is left; the request in flight is then released without caching
    /// its sprite.
    /// </summary>
    public void cancelLoadSprite(string source)
    {
        if (this.spriteQueue.Contains(source))
        {
            this.spriteQueue.Remove(source);

        }
        if (this.spriteQueue.Count == 0 && this.loadSpriteCoroutine != null)
        {
            StopCoroutine(this.loadSpriteCoroutine);
            this.loadSpriteCoroutine = null;
            // Disposes the request that the stopped loader left open.
            spriteRequest.Dispose();
        }
    }

    IEnumerator loadAllAudioCoroutine()
    {
        while (this.audioQueue.Count > 0){
            var source = this.audioQueue[0];

            // Requests the audio as WAV and streams it instead of waiting for the whole file.
            using (var www = UnityWebRequestMultimedia.GetAudioClip(source, AudioType.WAV))
            {
                ((DownloadHandlerAudioClip)www.downloadHandler).streamAudio = true;
                yield return www.Send();

                // A failed load is only logged and nothing is cached, so a later loadAudio call
                // queues the source again.
                if (www.isNetworkError || www.isHttpError)
                {
                    Debug.Log(www.error);
                }
                else
                {
                    var audioClip = DownloadHandlerAudioClip.GetContent(www);
                    audioClipCache[source] = audioClip;

                }
            }
            if (this.audioQueue[0] == source)
            {
                this.audioQueue.RemoveAt(0);
            }
            // Waits one frame between loads.
            yield return null;
        }
        loadAudioCoroutine = null;
    }
    IEnumerator loadAllSpriteCoroutine()
    {
        while (this.spriteQueue.Count > 0)
        {
            var source = this.spriteQueue[0];
            using (var uwr = UnityWebRequestTexture.GetTexture(source))
            {
                // Stored so that cancelLoadSprite can dispose it.
                spriteRequest = uwr;
                yield return uwr.SendWebRequest();

                if (uwr.isNetworkError || uwr.isHttpError)
                {
                    Debug.Log(uwr.error);
                }
                else
                {
                    var texture = DownloadHandlerTexture.GetContent(uwr);
                    // The sprite covers the whole texture, with its pivot at the centre.
                    spriteCache[source] = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                    // Yielding the sprite only waits one frame.
                    yield return spriteCache[source];
                }
            }
            // The head is removed only if it is still this source, so an entry cancelled during
            // the load does not cause the next entry to be dropped.
            if (this.spriteQueue[0] == source)
            {
                this.spriteQueue.RemoveAt(0);
            }
            yield return null;
        }
        // Marks the loader idle so that loadSprite starts a new one.
        loadSpriteCoroutine = null;
    }
}
