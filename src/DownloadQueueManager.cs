/*
 * Downloads queued songs one at a time and installs each one into the app's saved-songs folder.
 * queueSong appends to downloadQueue and starts the single downloadSongCoroutine if none is
 * running. That loop always takes the entry at index 0, hands it to downloadOneSong and removes it
 * afterwards, so the head is both the current song and the entry that cancelSong handles
 * specially. currentWebRequest and downloadSongLoop are shared between the loop and the cancel
 * methods, which abort the request and stop the loop. A queue parked in CrossSceneDataStorage is
 * queued again when the singleton is next created.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using UnityEngine;
using UnityEngine.Networking;

public class DownloadQueueManager : MonoBehaviour
{
    /// <summary>
    /// Set by downloadOneSong for each request, and aborted and disposed by cancelSong and
    /// cancelAll.
    /// </summary>
    public UnityWebRequest currentWebRequest;
    /// <summary>
    /// Cleared when each song starts, and set once its bytes have arrived and the file work begins.
    /// </summary>
    public bool isExtracting;

    /// <summary>
    /// The running queue loop, or null when idle; queueSong starts a new loop only when this is
    /// null.
    /// </summary>
    private IEnumerator downloadSongLoop;
    private static DownloadQueueManager _instance;
    public List<SaberSongReference> downloadQueue = new List<SaberSongReference>();

    public SaberSongReference currentSong { get
        {
            // The head is the song being downloaded, because the loop only ever removes entries
            // from index 0.
            return this.downloadQueue.Count > 0 ? this.downloadQueue[0] : null;
        }
    }

    public static DownloadQueueManager instance {
        get
        {
            if (_instance == null)
            {
                // A manager already in the scene is used before a new one is created.
                _instance = (DownloadQueueManager)FindObjectOfType(typeof(DownloadQueueManager));

                if (_instance == null)
                {
                    var g = new GameObject();
                    _instance = g.AddComponent<DownloadQueueManager>();
                    // Songs parked by cancelAll go back through queueSong, which also starts the
                    // loop, and are then cleared so they are not queued twice.
                    if (CrossSceneDataStorage.instance.queuedSongs.Count > 0)
                    {
                        foreach (var song in CrossSceneDataStorage.instance.queuedSongs)
                        {
                            _instance.queueSong(song);
                        }
                        CrossSceneDataStorage.instance.queuedSongs.Clear();
                    }
                    g.name = "DownloadQueueManager (Singleton)";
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

    public void queueSong(SaberSongReference song)
    {
        // A song without a URL is rejected before it enters the queue.
        if (String.IsNullOrEmpty(song.downloadingUrl))
        {
            Debug.LogError("Cannot download song " + song.key + ", url is null.");
            return;
        }
        downloadQueue.Add(song);
        // Only one loop runs; a loop that is already running reaches the new entry on its own.
        if (downloadSongLoop == null)
        {
            this.downloadSongLoop = this.downloadSongCoroutine();
            StartCoroutine(this.downloadSongLoop);
        }
    }

    public bool isPending(SaberSongReference song)
    {
        return downloadQueue.Contains(song);
    }

    public void cancelSong(SaberSongReference song)
    {
        if (downloadQueue.Count > 0)
        {
            // The head is the song in flight, so its loop and request must be stopped rather than
            // just removing the entry.
            if (downloadQueue[0] == song)
            {

                // The loop is stopped before RemoveAt so it cannot also remove the next entry when
                // it would have resumed.
                StopCoroutine(this.downloadSongLoop);
                this.downloadSongLoop = null;
                downloadQueue.RemoveAt(0);
                currentWebRequest.Abort();
                currentWebRequest.Dispose();

                // The stopped loop never continues, so a fresh one is started for the remaining
                // songs.
                if (downloadQueue.Count > 0)
                {
                    
                    downloadSongLoop = this.downloadSongCoroutine();
                    StartCoroutine(this.downloadSongLoop);
                   
                }
                // Removes any files already installed for the song.
                FileCache.instance.deleteSong(song);
            }
            else 
            {
                // A waiting song is only dropped from the list; a song not in the queue leaves the
                // list unchanged.
                downloadQueue.Remove(song);
            }
        }
    }

    /// <summary>
    /// Moves the pending queue into CrossSceneDataStorage so the next instance can resume it. The
    /// current request is aborted and released; its song stays at the head of the moved queue.
    /// </summary>
    public void cancelAll()
    {
        // A non-null loop means a request is in flight and must be stopped.
        if (downloadSongLoop != null)
        {
            StopCoroutine(this.downloadSongLoop);
            this.downloadSongLoop = null;
            currentWebRequest.Abort();
            currentWebRequest.Dispose();
        }
        if (downloadQueue.Count > 0)
        {
            // Replaces any queue parked earlier rather than appending to it.
            CrossSceneDataStorage.instance.queuedSongs.Clear();
            CrossSceneDataStorage.instance.queuedSongs.AddRange(downloadQueue);
            this.downloadQueue.Clear();
        }
    }

    IEnumerator downloadSongCoroutine()
    {
        Debug.Log(downloadQueue.Count);
        // Runs until the queue is empty; entries added in the meantime are served by this same
        // loop.
        while (this.downloadQueue.Count > 0)
        {
            var song = this.downloadQueue[0];
            this.isExtracting = false;
            yield return downloadOneSong(song);
            // The entry is removed whether the download succeeded or failed, so a failed song is
            // not retried.
            this.downloadQueue.RemoveAt(0);
        }
        // Marks the loop idle so that the next queueSong call starts a fresh one.
        this.downloadSongLoop = null;

    }

    /// <summary>
    /// Downloads the zip to the temp cache, unzips it into savedsongs/&lt;key&gt;, then registers
    /// the first folder that holds an info.json. Network and HTTP errors are only logged.
    /// </summary>
    IEnumerator downloadOneSong(SaberSongReference song)
    {
        using (UnityWebRequest webRequest = UnityWebRequest.Get(song.downloadingUrl))
        {
            currentWebRequest = webRequest;
            yield return webRequest.SendWebRequest();
            if (webRequest.isNetworkError || webRequest.isHttpError)
            {
                Debug.Log(webRequest.error);
            }
            else
            {
                isExtracting = true;
                // Lets one frame pass with isExtracting set before the blocking write and unzip.
                yield return null;
                var bytes = webRequest.downloadHandler.data;

                string tempFile = Application.temporaryCachePath + "/" + song.key + ".zip";
                string songsFolder = Application.persistentDataPath + "/savedsongs";
                string unzippedPath = songsFolder + "/" + song.key;
                // The key becomes part of both paths, so each path is resolved and checked to stay
                // inside its folder; a key such as "../x" resolves outside savedsongs and the song
                // is refused.
                if (!isInsideFolder(Application.temporaryCachePath, tempFile) || !isInsideFolder(songsFolder, unzippedPath))
                {
                    Debug.LogError("Cannot install song " + song.key + ", invalid key.");
                    yield break;
                }
                // The whole zip is written to the temp cache before it is unzipped.
                using (var fs = new FileStream(tempFile, FileMode.Create, FileAccess.ReadWrite))
                {
                    fs.Write(bytes, 0, bytes.Length);
                }
                ZipUtil.Unzip(tempFile, unzippedPath);
                DirectoryInfo songDirectory = new DirectoryInfo(unzippedPath);
                // Searches the unzipped tree at any depth, because the archive may wrap its files
                // in a subfolder.
                var directories = (from fileInfo in songDirectory.GetFiles("info.json", SearchOption.AllDirectories)
                                  select fileInfo.DirectoryName).ToArray();

                if (directories.Length > 0)
                {

                    // When several folders hold an info.json, only the first one found is
                    // installed.
                    var folderName = directories[0] + "/";
                    // Stores the song's key in a file named key beside info.json.
                    File.WriteAllText(folderName + "key", song.key);
                    var theSong = JsonUtility.FromJson<SaberSongInfo>(File.ReadAllText(folderName + "info.json"));
                    // Fills in the queued reference itself, so that object becomes the local song
                    // that FileCache registers.
                    song.saberSongInfo = theSong;
                    song.localPath = folderName;
                    FileCache.instance.addLocalSong(song);
                }
                else
                {
                    Debug.LogError("installation failed");
                }
            }
        }
    }

    private static bool isInsideFolder(string baseFolder, string path)
    {
        // Example: the base "/data/savedsongs" becomes "/data/savedsongs/", and
        // "/data/savedsongs/../x" resolves to "/data/x" and fails. The added trailing separator
        // also stops "/data/savedsongsX" from passing. The comparison is ordinal and therefore
        // case-sensitive.
        string fullBase = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string fullPath = Path.GetFullPath(path);
        return fullPath.StartsWith(fullBase, StringComparison.Ordinal);
    }
}
