/*
 * Downloads a fixed set of song archives and unpacks them into the saved-songs folder while
 * showing progress. init starts downloadAllSongs, which fetches the songs strictly one after
 * another through downloadOneSong. Each frame, Update reads the shared currentWebRequest, the
 * counters and isExtracting to drive the slider and the label. When the last song is done, the
 * object hides itself and navigation moves to the main menu.
 */
using System.Collections;
using System.IO;

using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;

public class initialDownloadController : MonoBehaviour
{
    public GameObject songSelectionPanel;
    public TextMeshProUGUI progressText;
    public Slider progressSlider;
    /// <summary>
    /// Each id is appended to this base to form the request URL.
    /// </summary>
    public string downloadUrl = "https://beatsaver.com/download/";
    UnityWebRequest currentWebRequest;
    int currentSongCount;
    int totalSongCount;
    bool isExtracting;

    // Use this for initialization
    void Start()
    {

    }

    public void init()
    {
        // Each id is used only as a URL suffix and as a temp file name.
        var songUrls = new string[] {"8250-8327", "8119-8175", "8116-8172", "8124-8180", "8118-8174", "8114-8170", "8194-8261", "8138-8196", "8126-8182", "8129-8185", "8112-8167", "8117-8173", "8115-8171", "8120-8176", "8122-8178", "8134-8190", "8135-8191", "8139-8197", "8133-8189", "8109-8162", "8113-8169", "8111-8165" };
        this.totalSongCount = songUrls.Length;
        // Counting starts at 1 so the label names the song in progress, for example "Song 1/22"
        // during the first one.
        this.currentSongCount = 1;
        StartCoroutine(this.downloadAllSongs(songUrls));
    }

    void Update()
    {
        float downloadPercent = 0;
        if (this.currentWebRequest != null){
            downloadPercent = this.currentWebRequest.downloadProgress;
        }
        this.progressSlider.value = downloadPercent;
        if (!this.isExtracting)
        {
            // Example: a downloadProgress of 0.437 rounds to 44, giving "Song 3/22 - 44%
            // Complete".
            this.progressText.text = "Song " + this.currentSongCount + "/" + this.totalSongCount + " - " + Mathf.Round(downloadPercent * 100).ToString() + "% Complete";
        }else
        {
            this.progressText.text = "Song " + this.currentSongCount + "/" + this.totalSongCount + " - Extracting";
        }
    }

    IEnumerator downloadAllSongs(string[] songUrls)
    {
        foreach (string url in songUrls)
        {
            yield return this.downloadOneSong(url);
            // The counter advances even after a failed download, which is only logged.
            this.currentSongCount++;
            this.isExtracting = false;
        }
        this.gameObject.SetActive(false);
        MenuNavigator.instance.navigateToMainMenu();
    }

    IEnumerator downloadOneSong(string songUrl)
    {
        string actualUrl = downloadUrl + songUrl;
        using (UnityWebRequest webRequest = UnityWebRequest.Get(actualUrl))
        {
            this.currentWebRequest = webRequest;
            yield return webRequest.SendWebRequest();
            if (webRequest.isNetworkError || webRequest.isHttpError)
            {
                Debug.Log(webRequest.error);
            }
            else
            {
                this.isExtracting = true;
                // Lets a frame show the Extracting label before the blocking write and unzip.
                yield return null;

                var bytes = webRequest.downloadHandler.data;
                string tempFile = Application.temporaryCachePath + "/" + songUrl + ".zip";
                using (var fs = new FileStream(tempFile, FileMode.Create, FileAccess.ReadWrite))
                {
                    fs.Write(bytes, 0, bytes.Length);
                }
                // Unpacks straight into savedsongs rather than into a per-key folder as
                // DownloadQueueManager does, so the archive's own folders decide the layout;
                // FileCache later finds them by their info.json.
                ZipUtil.Unzip(tempFile, Application.persistentDataPath + "/savedsongs");
            }

            // Cleared so that Update shows 0% until the next request starts.
            this.currentWebRequest = null;
        }
    }
}
