using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The downloads tab's list: loads {"songs": [...]} of remote songs from listUrl (their download
/// and cover URLs may be relative to it) and shows each; a clicked one opens in
/// DownloadSongSelector.
/// </summary>
public class RemoteSongList : MonoBehaviour
{
    public string listUrl;
    public GameObject songItemPrefab;
    public GameObject songItemContainer;
    private bool hasLoaded;

    [Serializable]
    private class RemoteSongListFile
    {
        public List<BeatSaverSong> songs;
    }

    /// <summary>
    /// Loads the list once; a failed load is tried again on the next call.
    /// </summary>
    public void load()
    {
        if (!hasLoaded)
        {
            hasLoaded = true;
            StartCoroutine(loadCoroutine());
        }
    }

    IEnumerator loadCoroutine()
    {
        using (UnityWebRequest webRequest = UnityWebRequest.Get(listUrl))
        {
            yield return webRequest.SendWebRequest();
            if (webRequest.isNetworkError || webRequest.isHttpError)
            {
                Debug.Log(webRequest.error);
                hasLoaded = false;
                yield break;
            }
            var listFile = JsonUtility.FromJson<RemoteSongListFile>(webRequest.downloadHandler.text);
            foreach (BeatSaverSong remoteSong in listFile.songs)
            {
                remoteSong.downloadURL = new Uri(new Uri(listUrl), remoteSong.downloadURL).AbsoluteUri;
                remoteSong.coverURL = new Uri(new Uri(listUrl), remoteSong.coverURL).AbsoluteUri;
                var song = new SaberSongReference
                {
                    key = remoteSong.key,
                    downloadingUrl = remoteSong.downloadURL,
                    beatSaverSong = remoteSong
                };
                GameObject songItem = Instantiate(songItemPrefab, songItemContainer.transform);
                songItem.GetComponent<BeatSaverSongItemRenderer>().init(song, true, false);
                songItem.GetComponent<BeatSaverSongItemRenderer>().SetOnClickHandler(item => DownloadSongSelector.instance.selectBeatSaverSong(item));
            }
        }
    }
}
