/*
 * Fills the selected song's panel with its name, author, tempo and cover, and, given a difficulty,
 * loads that chart from disk and shows its best saved score. Hiding fades the background out over
 * fadeFrames frames before turning the object off, and setSong or deactivateImmediately cancels a
 * fade still running.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Details panel of the selected song; with a difficulty it holds that chart and shows its best
/// score.
/// </summary>
public class SelectedSongRenderer : MonoBehaviour
{
    public TextMeshProUGUI songNameText;
    public TextMeshProUGUI authorNameText;
    public TextMeshProUGUI bpmText;
    public TextMeshProUGUI scoreText;
    public Image coverImage;
    public Image background;
    public int fadeFrames = 15;

    public SaberSong saberSong;
    public AudioClip clip;

    /// <summary>
    /// Non-null only while a fade-out runs; deactivate uses it to avoid starting a second one.
    /// </summary>
    private IEnumerator fadeCoroutineInstance;

    public void setSong(SaberSongReference song, SaberDifficultyLevel level, AudioClip clip, Sprite sprite)
    {
        // A running fade is stopped and the alpha reset first, or the fade would go on and hide
        // the panel just filled.
        stopFade();
        gameObject.SetActive(true);
        background.color = new Color(background.color.r, background.color.g, background.color.b, 1f);
        this.clip = clip;
        coverImage.sprite = sprite;
        songNameText.text = song.saberSongInfo.songName;
        authorNameText.text = song.saberSongInfo.authorName;
        bpmText.text = song.saberSongInfo.beatsPerMinute.ToString();
        // Cleared first so a call without a level keeps no chart or score of the previous song; if
        // reading the chart file throws, they stay cleared.
        saberSong = null;
        scoreText.text = "";
        if (level != null)
        {
            // The same path is the chart's score key, as PlayLevel stores it.
            var chartPath = song.localPath + level.jsonPath;
            saberSong = JsonUtility.FromJson<SaberSong>(File.ReadAllText(chartPath));
            var best = SongScoreStorage.instance.getScoreData(chartPath, saberSong);
            scoreText.text = best != null ? "Best " + best.score + " " + best.rank : "No score yet";
        }
    }

    public void deactivate()
    {
        if (gameObject.activeInHierarchy && fadeCoroutineInstance == null)
        {
            fadeCoroutineInstance = fadeOutCoroutine();
            StartCoroutine(fadeCoroutineInstance);
        }
    }

    public void deactivateImmediately()
    {
        stopFade();
        gameObject.SetActive(false);
    }

    private void stopFade()
    {
        if (fadeCoroutineInstance != null)
        {
            StopCoroutine(fadeCoroutineInstance);
            fadeCoroutineInstance = null;
        }
    }

    private IEnumerator fadeOutCoroutine()
    {
        // Alpha steps from 1 down to 1/fadeFrames, one step per frame: 15 frames give 15/15, 14/15
        // … 1/15. With fadeFrames 0 the loop is skipped and the panel is hidden at once.
        for (int i = fadeFrames; i > 0; i--)
        {
            background.color = new Color(background.color.r, background.color.g, background.color.b, (float)i / fadeFrames);
            yield return null;
        }
        fadeCoroutineInstance = null;
        gameObject.SetActive(false);
    }
}
