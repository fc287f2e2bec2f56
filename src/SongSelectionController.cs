/*
 * Runs the song selection menu. LoadAllSongs rebuilds a vertical list of song items from local
 * songs and then the download queue, spreading the work over frames. Each frame, Update maps the
 * normalised scroll position to the two nearest items and sets their highlight by distance. Once
 * the scroll settles it selects the nearest one, which builds that song's difficulty items and
 * shows it in the selected-song renderer. Preview audio fades in and out through coroutines held
 * in one field, so a new switch stops the old one. PlayLevel stores the chosen song and difficulty
 * in CrossSceneDataStorage before starting the game.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SongSelectionController : MonoBehaviour
{
    public GameObject songDisplayPanel;
    /// <summary>
    /// Difficulty items of the selected song; destroyed whenever another song is selected or the
    /// menu deactivates.
    /// </summary>
    private List<GameObject> difficultyObjects = new List<GameObject>();

    public AudioSource audioSource;
    public AudioSource menuAmbientAudio;
    IEnumerator switchSongCoroutineInstance;

    public SlideIn leftPanelSlideIn;

    public float endTime;
    public float startTime;

    public ScrollRect targetScrollRect;

    public GameObject songItemPrefab;
    public GameObject songSelectorContainer;
    private List<GameObject> songObjects = new List<GameObject>();
    /// <summary>
    /// Items that got a highlight in some frame; Update resets each one that is no longer among the
    /// two nearest back to zero.
    /// </summary>
    private HashSet<int> indexesToCleanup = new HashSet<int>();
    /// <summary>
    /// Holds back Update's highlight and selection logic until initCoroutine's intro fade has
    /// finished.
    /// </summary>
    private bool hasRanInit;

    public GameObject difficultyItemPrefab;
    public GameObject difficultyItemContainer;

    public SelectedSongRenderer selectedSongRenderer;

    private static SongSelectionController _instance;
    public static SongSelectionController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(SongSelectionController)) as SongSelectionController;
                if (_instance == null)
                {
                    GameObject container = new GameObject();
                    _instance = container.AddComponent<SongSelectionController>();
                    container.name = "SongSelectionController (Singleton)";
                }
            }
            return _instance;
        }
    }

    IEnumerator loadSongCoroutineInstance;

    public void LoadAllSongs()
    {
        foreach (GameObject obj in songObjects)
        {
            Destroy(obj);
        }
        songObjects = new List<GameObject>();

        songDisplayPanel.SetActive(true);

        selectedSong = null;
        indexesToCleanup = new HashSet<int>();

        loadSongCoroutineInstance = loadSongCoroutine();
        StartCoroutine(loadSongCoroutineInstance);
        // Reset after StartCoroutine, which runs the loader up to its first yield. initCoroutine
        // sets it true only after at least half a second, so this reset is not undone.
        hasRanInit = false;
    }

    /// <summary>
    /// Each handler captures the item's list index, so a click scrolls to that item. The second
    /// callback plays the item's clip from its preview start time.
    /// </summary>
    void addClickHandlers(BeatSaverSongItemRenderer songItem, int index)
    {
        songItem.SetOnClickHandler(
            new Action<BeatSaverSongItemRenderer>((item) => 
            {
                scrollToSong(index);
            })
        );
        songItem.SetOnSelectedAndLoadedCallback(
            new Action<BeatSaverSongItemRenderer>((item) =>
            {
                playPreview(item.clip, item.song.saberSongInfo.previewStartTime);
            })
        );
        
    }

    IEnumerator loadSongCoroutine() {
        int index = 0;

        foreach (SaberSongReference song in FileCache.instance.getLocalSongs())
        {
            GameObject songItem = Instantiate(songItemPrefab, songSelectorContainer.transform);
            songItem.GetComponent<BeatSaverSongItemRenderer>().init(song, true, true);
            addClickHandlers(songItem.GetComponent<BeatSaverSongItemRenderer>(), index);
            // Puts each new item four children before the end of the container, so the last four
            // children stay after the songs.
            songItem.transform.SetSiblingIndex(songSelectorContainer.transform.childCount - 4);
            songObjects.Add(songItem);
            index++;
            
            // Yields to the next frame only after a frame longer than 20 ms, so short lists load
            // in one frame and long ones keep the menu responsive.
            if (Time.deltaTime > 0.02) {
                yield return null;
            }
        }
        foreach (SaberSongReference song in DownloadQueueManager.instance.downloadQueue)
        {
            GameObject songItem = Instantiate(songItemPrefab, songSelectorContainer.transform);
            songItem.GetComponent<BeatSaverSongItemRenderer>().init(song, true, true);
            addClickHandlers(songItem.GetComponent<BeatSaverSongItemRenderer>(), index);
            songItem.transform.SetSiblingIndex(songSelectorContainer.transform.childCount - 4);
            songObjects.Add(songItem);
            index++;

            if (Time.deltaTime > 0.02)
            {
                yield return null;
            }
        }

        // Gives ScrollSnap one snap point per song.
        targetScrollRect.GetComponent<ScrollSnap>().setScreens(songObjects.Count);

        // scroll to correct song
        if (CrossSceneDataStorage.instance.songLocalPath != null) 
        {
            
            int songIndex = songObjects.FindIndex(gameObject => {
                return gameObject.GetComponent<BeatSaverSongItemRenderer>().song.localPath == CrossSceneDataStorage.instance.songLocalPath;
            });

            // Index to position. With 5 songs, index 2 gives 1 - 2/4 = 0.5.
            // A single song sits at 1, as in scrollToSong, where the divisor would be zero.
            targetScrollRect.verticalNormalizedPosition = songObjects.Count > 1 ? 1f - (float) songIndex / (songObjects.Count - 1) : 1f;
            // Cleared so the return position, set by PlayLevel, is used once after coming back
            // from a level.
            CrossSceneDataStorage.instance.songLocalPath = null;
            yield return initCoroutine(targetScrollRect.verticalNormalizedPosition);
        } else
        {
            yield return initCoroutine();
        }

        loadSongCoroutineInstance = null;
    }

    void Start()
    {

    }

    IEnumerator initCoroutine(float? startPercentage = null)
    {
        leftPanelSlideIn.runSlideIn();
        if (startPercentage != null) {
            targetScrollRect.verticalNormalizedPosition = startPercentage.Value;
            targetScrollRect.GetComponent<ScrollSnap>().setTargetV(startPercentage.Value);
        }

        yield return new WaitForSeconds(0.5f);

        // Same index mapping as Update; e.g. with 5 songs at position 0.5, round(0.5 * 4) = 2.
        int actualSongIndex = Mathf.RoundToInt((1 - targetScrollRect.verticalNormalizedPosition) * (songObjects.Count - 1));
        // Fades the starting item's highlight from 0 up to 0.95 over 20 frames; skipped when the
        // list is empty.
        for (int i = 0; i < 20; i++)
        {
            if (songObjects.Count > 0)
            {
                songObjects[actualSongIndex].GetComponent<BeatSaverSongItemRenderer>().setSelectedPercentage((i / 20.0f));
            }
            yield return null;
        }
        hasRanInit = true;
    }

    // Update is called once per frame
    void Update()
    {
        // Once the preview passes its end time, a fade-out starts; the null check stops a switch
        // already in progress from being replaced.
        if (audioSource.time > endTime && switchSongCoroutineInstance == null) {
            switchSongCoroutineInstance = stopSongCoroutine();
            StartCoroutine(switchSongCoroutineInstance);
        }

        if (songObjects.Count < 1 || !hasRanInit) {
            return;
        }

        float normalizedPos = targetScrollRect.verticalNormalizedPosition;

        // With 5 songs at position 0.6, 0.6 * 4 = 2.4 rounds up to 3, so floorIndex is 1 and
        // ceilIndex 2. ratio1 is 4 - 2.4 - 1 = 0.6, so the nearer item 2 gets 0.6 and item 1 gets
        // 0.4. At 0.5 exactly, item 2 gets 1 and item 3 gets 0.
        int floorIndex = songObjects.Count - 1 - Mathf.CeilToInt(normalizedPos * (songObjects.Count - 1));
        int ceilIndex = floorIndex + 1;
        
        float ratio1 = songObjects.Count - 1 - (normalizedPos * (songObjects.Count - 1)) - floorIndex;
        float ratio2 = 1 - ratio1;

        if (floorIndex >= 0 && floorIndex < songObjects.Count) {
            songObjects[floorIndex].GetComponent<BeatSaverSongItemRenderer>().setSelectedPercentage(ratio2);
            indexesToCleanup.Add(floorIndex);
        }
        if (ceilIndex >= 0 && ceilIndex < songObjects.Count) {
            songObjects[ceilIndex].GetComponent<BeatSaverSongItemRenderer>().setSelectedPercentage(ratio1);
            indexesToCleanup.Add(ceilIndex);
        }

        // Nearest item to the scroll position; this is the item selected once scrolling settles.
        int actualSongIndex = Mathf.RoundToInt((1 - normalizedPos) * (songObjects.Count - 1));

        // Hides the selected-song panel as soon as the list moves off the selected item, before a
        // new selection is made.
        if (selectedSong != null && songObjects.IndexOf(selectedSong.gameObject) != actualSongIndex) {
            selectedSongRenderer.deactivate();
        }

        // Removals are collected first, because a HashSet cannot be changed while it is
        // enumerated.
        List<int> indexesCleaned = new List<int>();
        foreach (int index in indexesToCleanup)
        {
            if(index != floorIndex && index != ceilIndex)
            {
                songObjects[index].GetComponent<BeatSaverSongItemRenderer>().setSelectedPercentage(0);
                indexesCleaned.Add(index);
            }
        }

        foreach(int index in indexesCleaned)
        {
            indexesToCleanup.Remove(index);
        }

        // Selects only when velocity is near zero (squared magnitude at most 0.01) and ScrollSnap
        // has finished snapping, so items passed while scrolling are not selected.
        if (targetScrollRect.velocity.sqrMagnitude <= 0.01f && !targetScrollRect.GetComponent<ScrollSnap>().isLerping() && selectedSong != songObjects[actualSongIndex].GetComponent<BeatSaverSongItemRenderer>())
        {
            selectSong(songObjects[actualSongIndex].GetComponent<BeatSaverSongItemRenderer>());
        }
    }

    public void deactivate() {

        // The switch coroutine may be running on this component or on MenuNavigator, so it is
        // stopped on both.
        if (switchSongCoroutineInstance != null)
        {
            StopCoroutine(switchSongCoroutineInstance);
            MenuNavigator.instance.StopCoroutine(switchSongCoroutineInstance);
        }
        switchSongCoroutineInstance = stopSongCoroutine();
        // The fade-out runs on MenuNavigator, so it keeps going even if this component's object is
        // deactivated.
        MenuNavigator.instance.StartCoroutine(switchSongCoroutineInstance);

        foreach (GameObject obj in difficultyObjects)
        {
            Destroy(obj);
        }
        difficultyObjects = new List<GameObject>();

        audioSource.clip = null;

        selectedSongRenderer.deactivateImmediately();
    }

    public void playPreview(AudioClip clip, float start) {

        // Skips a restart when the same clip is already set and its playback time is under 2
        // seconds past the preview start.
        if (audioSource.clip == clip && audioSource.time - start < 2)
        {
            return;
        }
        if(switchSongCoroutineInstance != null)
        {
            StopCoroutine(switchSongCoroutineInstance);
            MenuNavigator.instance.StopCoroutine(switchSongCoroutineInstance);
        }

        // The preview runs to the end of the clip, where Update's end check fades it out.
        float end = clip.length;

        switchSongCoroutineInstance = switchSongCoroutine(clip, start, end);
        StartCoroutine(switchSongCoroutineInstance);
    }

    IEnumerator stopSongCoroutine()
    { 
        yield return fadeAudioCoroutine(false);
        audioSource.Stop();

        menuAmbientAudio.Pause();
    }

    IEnumerator switchSongCoroutine(AudioClip clip, float start, float end) {

        menuAmbientAudio.Pause();

        if (audioSource.isPlaying)
        {
            // Fades out a playing preview before switching; a silent source goes straight to the
            // new clip.
            yield return fadeAudioCoroutine(false);
        }

        startTime = start;
        endTime = end;
        audioSource.clip = clip;
        audioSource.time = start;
        audioSource.Play();
        yield return fadeAudioCoroutine(true);

        switchSongCoroutineInstance = null;
    }

    IEnumerator fadeAudioCoroutine(bool fadeIn) {
        // Starts the 45-frame fade from the current volume, so an interrupted fade carries on
        // rather than jumping; fading in from 0.5 starts at step 22 and takes 23 frames.
        int start = Mathf.FloorToInt(45 * (fadeIn ? audioSource.volume : 1 - audioSource.volume));
        for (int i = start; i < 45; i++)
        {
            audioSource.volume = fadeIn ? i / 45.0f : 1 - (i / 45.0f);
            yield return null;
        }
    }


    private void scrollToSong(int index) {
        // animate scrolling to song
        if(songObjects.Count > 1)
        {
            // Uses the same top-down position as loading, e.g. index 1 of 5 gives 0.75; with one
            // song there is nowhere to scroll.
            targetScrollRect.GetComponent<ScrollSnap>().setTargetV(1-(index / ((float)songObjects.Count - 1)));
        }
    }

    private BeatSaverSongItemRenderer selectedSong;
    private DifficultyItem selectedDifficulty;

    /// <summary>
    /// Deselects the old item and any chosen difficulty and destroys the old difficulty items, then
    /// builds one item per difficulty level. A song without info stays selected, but gets no
    /// difficulties and no renderer update.
    /// </summary>
    public void selectSong(BeatSaverSongItemRenderer item) {
        if (selectedSong != null)
        {
            selectedSong.deSelect();
        }
        item.select();
        selectedSong = item;

        if (selectedDifficulty != null)
        {
            selectedDifficulty.deSelect();
            selectedDifficulty = null;
        }

        foreach (GameObject obj in difficultyObjects)
        {
            Destroy(obj);
        }
        difficultyObjects = new List<GameObject>();

        if (item.song.saberSongInfo == null)
        {
            return;
        }

        difficultyItemContainer.GetComponent<SlideIn>().runSlideIn();

        foreach (SaberDifficultyLevel difficulty in item.song.saberSongInfo.difficultyLevels)
        {
            GameObject difficultyObject = Instantiate(difficultyItemPrefab, difficultyItemContainer.transform);
            difficultyObject.GetComponent<DifficultyItem>().init(difficulty);
            difficultyObjects.Add(difficultyObject);
        }

        // No difficulty is passed yet; selectDifficultyForSong sends the song again with the
        // chosen one.
        selectedSongRenderer.setSong(item.song, null, item.clip, item.image.sprite);
    }

    public void selectDifficultyForSong(DifficultyItem targetDifficulty)
    {
        if (selectedDifficulty != null)
        {
            selectedDifficulty.deSelect();
        }
        selectedDifficulty = targetDifficulty;
        selectedDifficulty.select();

        // Expects a song to be selected, since difficulty items exist only after selectSong.
        selectedSongRenderer.setSong(selectedSong.song, selectedDifficulty.difficulty, selectedSong.clip, selectedSong.image.sprite);
    }

    public void PlayLevel()
    {
        // A level starts only when both a song and a difficulty are chosen and the song's clip is
        // loaded.
        if (selectedDifficulty != null && selectedSong != null && selectedSong.clip != null)
        {
            // The score file path is the song's folder path joined directly to the difficulty's
            // json path.
            CrossSceneDataStorage.instance.scorePath = selectedSong.song.localPath + selectedDifficulty.difficulty.jsonPath;
            CrossSceneDataStorage.instance.info = selectedSong.song.saberSongInfo;
            CrossSceneDataStorage.instance.song = selectedSongRenderer.saberSong;
            CrossSceneDataStorage.instance.clip = selectedSongRenderer.clip;
            // Saved so loadSongCoroutine can scroll back to this song on return.
            CrossSceneDataStorage.instance.songLocalPath = selectedSong.song.localPath;
            MenuNavigator.instance.playMainGame();
        }
    }
}
