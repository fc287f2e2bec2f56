/*
 * Sets up the menu scene when it starts: it shows the result of the run just ended and saves it as
 * a score. It then hands over to the first-run download when no saved songs folder exists, or else
 * opens the main menu on the songs tab. The tab methods keep the three bottom buttons and panels
 * in step and let the panel being left stop first. Starting a game cancels pending downloads,
 * records the tutorial flag in the shared storage and loads the game scene.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

/// <summary>
/// The menu scene's start: shows the last run's result, runs the first-run download when no songs
/// are saved, switches the bottom tabs and starts the game scene.
/// </summary>
public class MenuNavigator : MonoBehaviour
{
    public initialDownloadController initialDownloadController;
    public GameObject mainMenuPanel;
    public GameObject songsPanel;
    public GameObject downloadsPanel;
    public GameObject settingsPanel;
    public SongSelectionController songSelectionController;
    public SettingController settingController;
    public RemoteSongList remoteSongList;
    public MenuBottomNavController songsTab;
    public MenuBottomNavController downloadsTab;
    public MenuBottomNavController settingsTab;
    public GameObject resultsPanel;
    public TextMeshProUGUI rankText;
    public TextMeshProUGUI scoreText;
    public TextMeshProUGUI hitsText;

    private static MenuNavigator _instance;
    public static MenuNavigator instance
    {
        get
        {
            if (_instance == null)
            {
                // Unlike the storage singleton, a container made here is not kept across scene
                // loads, so it goes away with the menu scene.
                _instance = FindObjectOfType(typeof(MenuNavigator)) as MenuNavigator;
                if (_instance == null)
                {
                    GameObject container = new GameObject();
                    _instance = container.AddComponent<MenuNavigator>();
                    container.name = "MenuNavigator (Singleton)";
                }
            }
            return _instance;
        }
    }

    void Start()
    {
        // Made now so the device's vibrator is there by the first vibration.
        Vibrator.instance.preload();

        CrossSceneDataStorage storage = CrossSceneDataStorage.instance;
        // Any state other than SUCCESS, including NONE on the first launch, leaves the results
        // panel hidden and its texts untouched.
        resultsPanel.SetActive(storage.state == SongState.SUCCESS);
        if (storage.state == SongState.SUCCESS)
        {
            // The entry is keyed by scorePath, the same key SelectedSongRenderer uses to look up a
            // chart's best score.
            SongScoreStorage.instance.writeScoreData(storage.scorePath, new ScoreDataEntry(storage.scorePath, storage.score, storage.numHits, storage.rank, storage.song));
            rankText.text = storage.rank;
            scoreText.text = storage.score.ToString();
            hitsText.text = storage.numHits + "/" + storage.numTotalHits;
        }

        // A missing savedsongs folder is taken as a first run: the main menu stays hidden while
        // the initial download runs.
        if (!Directory.Exists(Application.persistentDataPath + "/savedsongs"))
        {
            mainMenuPanel.SetActive(false);
            initialDownloadController.gameObject.SetActive(true);
            initialDownloadController.init();
        }
        else
        {
            navigateToMainMenu();
        }
    }

    public void navigateToMainMenu()
    {
        mainMenuPanel.SetActive(true);
        showSongs();
    }

    public void showSongs()
    {
        showTab(0);
        songSelectionController.LoadAllSongs();
    }

    public void showDownloads()
    {
        showTab(1);
        remoteSongList.load();
    }

    public void showSettings()
    {
        showTab(2);
        settingController.init();
    }

    /// <summary>
    /// Tabs: 0 songs, 1 downloads, 2 settings. The panel being left stops its audio first.
    /// </summary>
    private void showTab(int tab)
    {
        songsTab.setHighlighted(tab == 0);
        downloadsTab.setHighlighted(tab == 1);
        settingsTab.setHighlighted(tab == 2);
        // These checks run before the SetActive calls below, while activeSelf still tells which
        // panel is being left; going from songs to settings, for example, calls only
        // songSelectionController.deactivate, and choosing the open tab again calls neither.
        if (tab != 0 && songsPanel.activeSelf)
        {
            songSelectionController.deactivate();
        }
        if (tab != 2 && settingsPanel.activeSelf)
        {
            settingController.deactivate();
        }
        songsPanel.SetActive(tab == 0);
        downloadsPanel.SetActive(tab == 1);
        settingsPanel.SetActive(tab == 2);
    }

    public void playMainGame()
    {
        loadGame(false);
    }

    public void playTutorial()
    {
        loadGame(true);
    }

    /// <summary>
    /// Parks the download queue, which the next menu's DownloadQueueManager takes up again.
    /// </summary>
    private void loadGame(bool isTutorial)
    {
        // isTutorial must be set before LoadScene so the game scene finds it in the storage.
        DownloadQueueManager.instance.cancelAll();
        CrossSceneDataStorage.instance.isTutorial = isTutorial;
        SceneManager.LoadScene("Game");
    }
}
