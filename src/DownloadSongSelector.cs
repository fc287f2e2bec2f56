/*
 * Drives the song detail panel of the download browser. selectBeatSaverSong moves the highlight
 * between list items and shows the locally installed copy of a song when FileCache knows its key.
 * It fills the detail texts from the online metadata, or otherwise from the local info file.
 * updateUi derives the button labels from DownloadQueueManager and FileCache, and Update calls it
 * every frame so the labels follow the queue as it advances. download and OnSecondaryAction act on
 * the selected song and then refresh the labels.
 */
using System;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using TMPro;
public class DownloadSongSelector : MonoBehaviour
{
    private static DownloadSongSelector _instance;
    public TextMeshProUGUI authorNameText;
    public TextMeshProUGUI bpmText;
    public TextMeshProUGUI downloadButtonText;
    public TextMeshProUGUI uploaderText;
    public TextMeshProUGUI downloadText;
    public TextMeshProUGUI upvoteText;
    public TextMeshProUGUI secondaryActionButtonText;
    public GameObject secondaryActionButton;
    public GameObject panelObject;
    public DownloadSongDifficultyRenderer easy;
    public DownloadSongDifficultyRenderer normal;
    public DownloadSongDifficultyRenderer hard;
    public DownloadSongDifficultyRenderer expert;
    public DownloadSongDifficultyRenderer expertPlus;
    public BeatSaverSongItemRenderer selectedSong;

    /// <summary>
    /// Uses a selector already in the scene, or creates one on a new object.
    /// </summary>
    public static DownloadSongSelector instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = (DownloadSongSelector)FindObjectOfType(typeof(DownloadSongSelector));

                if (_instance == null)
                {
                    var g = new GameObject();
                    _instance = g.AddComponent<DownloadSongSelector>();
                    g.name = "DownloadSongSelector (Singleton)";
                }
            }

            return _instance;
        }
    }
    public void selectBeatSaverSong(BeatSaverSongItemRenderer song)
    {
        // The slide-in plays only when the panel is hidden, so switching between songs does not
        // replay the animation.
        if (!panelObject.activeSelf)
        {
            panelObject.SetActive(true);
            panelObject.GetComponent<SlideIn>().runSlideIn(null);
        }
        if (selectedSong != null)
        {
            this.selectedSong.deSelect();
        }
        this.selectedSong = song;
        this.selectedSong.select();
        var theSong = song.song;
        // The installed copy wins so that its local path and info are shown; it borrows the online
        // metadata when it has none of its own.
        if (FileCache.instance.getLocalSongByKey(song.song.key) != null)
        {
            theSong = FileCache.instance.getLocalSongByKey(song.song.key);
            if (theSong.beatSaverSong == null && song.song.beatSaverSong != null)
            {
                theSong.beatSaverSong = song.song.beatSaverSong;
            }
        }

        if (theSong.beatSaverSong != null)
        {
            var beatSaverSong = theSong.beatSaverSong;
            authorNameText.text = beatSaverSong.authorName;
            bpmText.text = beatSaverSong.bpm.ToString();
            // A difficulty is lit when the metadata holds a non-null entry for it.
            this.easy.setHighlighted(beatSaverSong.difficulties.Easy.difficulty != null);
            this.normal.setHighlighted(beatSaverSong.difficulties.Normal.difficulty != null);
            this.hard.setHighlighted(beatSaverSong.difficulties.Hard.difficulty != null);
            this.expert.setHighlighted(beatSaverSong.difficulties.Expert.difficulty != null);
            this.expertPlus.setHighlighted(beatSaverSong.difficulties.ExpertPlus.difficulty != null);
            uploaderText.text = beatSaverSong.uploader;
            downloadText.text = beatSaverSong.downloadCount.ToString();
            // Shows net votes; for example, 120 up and 15 down shows 105.
            upvoteText.text = (beatSaverSong.upVotes - beatSaverSong.downVotes).ToString();
        }
        else if (theSong.saberSongInfo != null)
        {
            // Without online metadata, the local info file supplies the author, tempo and
            // difficulties, matched by name; uploader, downloads and votes show a dash.
            var saberSongInfo = theSong.saberSongInfo;
            authorNameText.text = saberSongInfo.authorName;
            bpmText.text = saberSongInfo.beatsPerMinute.ToString();
            this.easy.setHighlighted(saberSongInfo.difficultyLevels.Where(item => item.difficulty == "Easy").ToArray().Length > 0);
            this.normal.setHighlighted(saberSongInfo.difficultyLevels.Where(item => item.difficulty == "Normal").ToArray().Length > 0);
            this.hard.setHighlighted(saberSongInfo.difficultyLevels.Where(item => item.difficulty == "Hard").ToArray().Length > 0);
            this.expert.setHighlighted(saberSongInfo.difficultyLevels.Where(item => item.difficulty == "Expert").ToArray().Length > 0);
            this.expertPlus.setHighlighted(saberSongInfo.difficultyLevels.Where(item => item.difficulty == "ExpertPlus").ToArray().Length > 0);
            uploaderText.text = "-";
            downloadText.text = "-";
            upvoteText.text = "-";
        }
        updateUi();
    }

    public void deSelect()
    {
        if (selectedSong != null)
        {
            selectedSong.deSelect();
        }
        panelObject.SetActive(false);
    }

    void updateUi()
    {
        // The checks run in priority order: downloading, then queued, then installed, then not
        // present.
        if (DownloadQueueManager.instance.currentSong == this.selectedSong.song)
        {
            downloadButtonText.text = "Downloading";
            secondaryActionButtonText.text = "Cancel";
            secondaryActionButton.SetActive(true);

        }
        else if (DownloadQueueManager.instance.downloadQueue.Contains(this.selectedSong.song))
        {
            downloadButtonText.text = "Queued";
            secondaryActionButtonText.text = "Cancel";
            secondaryActionButton.SetActive(true);
        }
        else if (FileCache.instance.getLocalSongByKey(this.selectedSong.song.key) != null
            || FileCache.instance.getLocalSongs().Contains(this.selectedSong.song))
        {
            // A song counts as installed if it is found by key or if the object is in the local
            // list, which covers local songs whose key is null.
            downloadButtonText.text = "Downloaded";
            secondaryActionButtonText.text = "Delete";
            secondaryActionButton.SetActive(true);
        }
        else
        {
            downloadButtonText.text = "Download";
            // A song that is not present has no secondary action.
            secondaryActionButton.SetActive(false);
        }
    }

    public void download()
    {
        // Only online songs that are neither pending nor installed are queued; deleteSong clears
        // localPath, so a deleted song can be downloaded again.
        if (!DownloadQueueManager.instance.isPending(this.selectedSong.song) && this.selectedSong.song.beatSaverSong != null && this.selectedSong.song.localPath == null
            && FileCache.instance.getLocalSongByKey(this.selectedSong.song.key) == null)
        {
            DownloadQueueManager.instance.queueSong(this.selectedSong.song);
        }
        updateUi();
    }

    public void OnSecondaryAction()
    {
        // Cancelling comes first and covers both the song in flight and a waiting one.
        if (DownloadQueueManager.instance.downloadQueue.Contains(this.selectedSong.song))
        {
            DownloadQueueManager.instance.cancelSong(this.selectedSong.song);
        }
        else if (FileCache.instance.getLocalSongByKey(this.selectedSong.song.key) != null)
        {
            // Deletes the copy found by key, which may be a different object from the list item,
            // then closes the panel.
            FileCache.instance.deleteSong(FileCache.instance.getLocalSongByKey(this.selectedSong.song.key));
            deSelect();
        }
        else if (FileCache.instance.getLocalSongs().Contains(this.selectedSong.song))
        {
            FileCache.instance.deleteSong(this.selectedSong.song);
            deSelect();
        }
        updateUi();
    }

    void Start()
    {
        
    }

    void Update()
    {
        // Polling keeps the labels current as the queue changes, without callbacks from
        // DownloadQueueManager.
        if (this.selectedSong != null)
        {
            this.updateUi();
        }
    }
}
