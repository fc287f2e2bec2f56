using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// One song in a list: its name, its cover and, for local songs, its audio, both loaded through
/// FileCache.
/// </summary>
public class BeatSaverSongItemRenderer : MonoBehaviour
{
    public TextMeshProUGUI nameText;
    public Image image;
    public Image highlight;
    public Color highlightColor = Color.white;
    public SaberSongReference song;
    public AudioClip clip;

    private string coverUrl;
    private string audioUrl;
    private bool isSelected;
    private bool hasReportedLoaded;
    private float selectedPercentage;
    private Action<BeatSaverSongItemRenderer> onClickHandler;
    private Action<BeatSaverSongItemRenderer> onSelectedAndLoadedCallback;

    /// <summary>
    /// Local songs load their cover and first difficulty's audio from their folder; remote songs
    /// only have a cover.
    /// </summary>
    public void init(SaberSongReference song, bool loadImage, bool loadAudio)
    {
        this.song = song;
        bool isLocal = song.localPath != null && song.saberSongInfo != null;
        nameText.text = song.saberSongInfo != null ? song.saberSongInfo.songName : song.beatSaverSong.name;
        if (loadImage)
        {
            coverUrl = isLocal ? "file://" + song.localPath + song.saberSongInfo.coverImagePath : song.beatSaverSong?.coverURL;
            if (coverUrl != null)
            {
                FileCache.instance.loadSprite(coverUrl);
            }
        }
        if (loadAudio && isLocal && song.saberSongInfo.difficultyLevels.Count > 0)
        {
            audioUrl = "file://" + song.localPath + song.saberSongInfo.difficultyLevels[0].audioPath;
            FileCache.instance.loadAudio(audioUrl);
        }
    }

    public void SetOnClickHandler(Action<BeatSaverSongItemRenderer> handler)
    {
        onClickHandler = handler;
    }

    public void SetOnSelectedAndLoadedCallback(Action<BeatSaverSongItemRenderer> callback)
    {
        onSelectedAndLoadedCallback = callback;
    }

    /// <summary>
    /// Target of the item's button.
    /// </summary>
    public void onClick()
    {
        if (onClickHandler != null)
        {
            onClickHandler(this);
        }
    }

    void Update()
    {
        if (coverUrl != null && image.sprite == null && FileCache.spriteCache.ContainsKey(coverUrl))
        {
            image.sprite = FileCache.spriteCache[coverUrl];
        }
        if (audioUrl != null && clip == null && FileCache.audioClipCache.ContainsKey(audioUrl))
        {
            clip = FileCache.audioClipCache[audioUrl];
        }
        // Reported once per selection, as soon as the clip is there.
        if (isSelected && clip != null && !hasReportedLoaded)
        {
            hasReportedLoaded = true;
            if (onSelectedAndLoadedCallback != null)
            {
                onSelectedAndLoadedCallback(this);
            }
        }
    }

    public void setSelectedPercentage(float percentage)
    {
        selectedPercentage = percentage;
        showHighlight();
    }

    public void select()
    {
        isSelected = true;
        hasReportedLoaded = false;
        showHighlight();
    }

    public void deSelect()
    {
        isSelected = false;
        showHighlight();
    }

    /// <summary>
    /// The highlight is full while selected; the item grows by up to a tenth with its percentage.
    /// </summary>
    private void showHighlight()
    {
        highlight.color = new Color(highlightColor.r, highlightColor.g, highlightColor.b, isSelected ? 1f : selectedPercentage);
        transform.localScale = Vector3.one * (1f + 0.1f * selectedPercentage);
    }

    void OnDestroy()
    {
        if (coverUrl != null && image.sprite == null)
        {
            FileCache.instance.cancelLoadSprite(coverUrl);
        }
    }
}
