/*
 * Builds every object of the "Menu" scene, centred on a `MenuNavigator` that holds each panel, tab
 * and results field. The first-run download screen, the main menu and the results panel start
 * inactive, so what is shown first is left to the menu scripts. `songs`, `downloads` and
 * `settings` each fill one tab's panel under the main menu. The tabs call the navigator's show
 * methods. The server URL reaches two places: the download controller, as "download/", and the
 * remote song list, as "songs.json".
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static Build;

/// <summary>
/// Makes the "Menu" scene: first-run download screen, songs, downloads and settings tabs, and the
/// last run's result, with every field the menu scripts read.
/// </summary>
static class MenuScene
{
    public static void build(string server)
    {
        var camera = obj("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        var canvas = ui("Canvas", null).transform;
        var navigator = obj("MenuNavigator").AddComponent<MenuNavigator>();

        // The initial download controller is given this same object as its song selection panel.
        // It is also the parent of all three tabs' panels, so nothing under it shows until it is
        // activated.
        var mainMenu = ui("MainMenu", canvas, active: false);
        navigator.mainMenuPanel = mainMenu;

        var initial = ui("InitialDownload", canvas, active: false).AddComponent<initialDownloadController>();
        initial.songSelectionPanel = mainMenu;
        initial.progressText = text("ProgressText", initial.transform, "");
        initial.progressSlider = slider("ProgressSlider", initial.transform, 1, 0, -40);
        initial.downloadUrl = server + "download/";
        navigator.initialDownloadController = initial;

        navigator.songSelectionController = songs(mainMenu.transform, navigator);
        // The songs panel is the controller's own object. The same holds for the settings panel
        // below.
        navigator.songsPanel = navigator.songSelectionController.gameObject;
        downloads(mainMenu.transform, navigator, server);
        navigator.settingController = settings(mainMenu.transform);
        navigator.settingsPanel = navigator.settingController.gameObject;

        // The three tabs sit at x = -200, 0 and 200 on a bar at y = -320 under the main menu.
        var nav = ui("BottomNav", mainMenu.transform, 0, -320).transform;
        navigator.songsTab = tab("SongsTab", nav, "Songs", navigator.showSongs, -200);
        navigator.downloadsTab = tab("DownloadsTab", nav, "Downloads", navigator.showDownloads, 0);
        navigator.settingsTab = tab("SettingsTab", nav, "Settings", navigator.showSettings, 200);

        // The rank, score and hit texts are spaced 100 apart in x inside the results panel, which
        // starts hidden at y = 300.
        navigator.resultsPanel = ui("Results", canvas, 0, 300, false);
        navigator.rankText = text("Rank", navigator.resultsPanel.transform, "");
        navigator.scoreText = text("Score", navigator.resultsPanel.transform, "", 100);
        navigator.hitsText = text("Hits", navigator.resultsPanel.transform, "", 200);
    }

    static SongSelectionController songs(Transform parent, MenuNavigator navigator)
    {
        var controller = ui("Songs", parent).AddComponent<SongSelectionController>();
        var panel = controller.transform;
        controller.audioSource = obj("PreviewAudio", panel).AddComponent<AudioSource>();
        controller.menuAmbientAudio = obj("AmbientAudio", panel).AddComponent<AudioSource>();
        // The ambient source is given a 120-second silent clip and starts playing during the
        // build, before any frame runs.
        controller.menuAmbientAudio.clip = silence("ambient", 120);
        controller.menuAmbientAudio.Play();

        var left = ui("SongPanel", panel, -300);
        controller.songDisplayPanel = left;
        controller.leftPanelSlideIn = left.AddComponent<SlideIn>();
        var scroll = ui("SongScroll", left.transform);
        controller.targetScrollRect = scroll.AddComponent<ScrollRect>();
        scroll.AddComponent<ScrollSnap>();
        controller.songSelectorContainer = ui("SongList", scroll.transform);
        // Four empty spacer objects go into the song list before any song items are added.
        for (int i = 1; i <= 4; i++)
        {
            ui("Spacer" + i, controller.songSelectorContainer.transform);
        }

        // The local song list uses the same item shape as the remote list in `downloads`; see
        // `songItem`.
        controller.songItemPrefab = songItem("SongItem");

        var difficulty = prefab("DifficultyItem");
        var difficultyItem = difficulty.AddComponent<DifficultyItem>();
        difficultyItem.panel = difficulty.AddComponent<Image>();
        difficultyItem.text = difficulty.AddComponent<TextMeshProUGUI>();
        // The click listener is bound to the template's own `DifficultyItem`.
        difficulty.AddComponent<Button>().onClick.AddListener(difficultyItem.onClick);
        controller.difficultyItemPrefab = difficulty;
        controller.difficultyItemContainer = ui("Difficulties", panel, 100, 200);
        controller.difficultyItemContainer.AddComponent<SlideIn>();

        // The selected song card starts hidden at x = 300. Its texts run down in steps of 40 below
        // the cover, and the Play button sits at y = -220.
        var selected = ui("SelectedSong", panel, 300, 0, false).AddComponent<SelectedSongRenderer>();
        selected.background = selected.gameObject.AddComponent<Image>();
        selected.coverImage = ui("SelectedCover", selected.transform).AddComponent<Image>();
        selected.songNameText = text("SelectedName", selected.transform, "", 0, -40);
        selected.authorNameText = text("SelectedAuthor", selected.transform, "", 0, -80);
        selected.bpmText = text("SelectedBpm", selected.transform, "", 0, -120);
        selected.scoreText = text("SelectedScore", selected.transform, "", 0, -160);
        var play = button("PlayLevel", selected.transform, "Play", controller.PlayLevel, 0, -220);
        var startButton = play.gameObject.AddComponent<StartButton>();
        // `Build.button` puts the label on the button object itself, so this finds the Play text.
        // Its alpha curve dips from 1 to 0.3 at 0.5 and back to 1 at 1.
        startButton.text = play.GetComponent<TextMeshProUGUI>();
        startButton.alphaCurve = curve(0, 1, 0.5f, 0.3f, 1, 1);
        controller.selectedSongRenderer = selected;

        // Tutorial is on the songs panel, so it is only reachable while that panel is active.
        button("Tutorial", panel, "Tutorial", navigator.playTutorial, 300, 250);
        return controller;
    }

    static void downloads(Transform parent, MenuNavigator navigator, string server)
    {
        var panel = ui("Downloads", parent, 0, 0, false);
        navigator.downloadsPanel = panel;
        // The remote list and the download selector both live on the downloads panel. The
        // selector's details panel starts hidden and slides in.
        var list = panel.AddComponent<RemoteSongList>();
        list.listUrl = server + "songs.json";
        list.songItemContainer = ui("RemoteSongs", panel.transform, -300);
        list.songItemPrefab = songItem("RemoteSongItem");
        navigator.remoteSongList = list;

        var selector = panel.AddComponent<DownloadSongSelector>();
        var details = ui("SongDetails", panel.transform, 300, 0, false);
        details.AddComponent<SlideIn>();
        selector.panelObject = details;
        var t = details.transform;
        selector.authorNameText = text("Author", t, "", 0, 0);
        selector.bpmText = text("Bpm", t, "", 0, -40);
        selector.uploaderText = text("Uploader", t, "", 0, -80);
        selector.downloadText = text("DownloadCount", t, "", 0, -120);
        selector.upvoteText = text("Votes", t, "", 0, -160);
        // Difficulty tags are placed by `difficultyRenderer` at x = -200 + 100 * index. This gives
        // Easy through ExpertPlus at -200, -100, 0, 100 and 200, all at y = -220.
        selector.easy = difficultyRenderer("Easy", t, 0);
        selector.normal = difficultyRenderer("Normal", t, 1);
        selector.hard = difficultyRenderer("Hard", t, 2);
        selector.expert = difficultyRenderer("Expert", t, 3);
        selector.expertPlus = difficultyRenderer("ExpertPlus", t, 4);
        selector.downloadButtonText = button("Download", t, "Download", selector.download, 0, -280).GetComponent<TextMeshProUGUI>();
        // The secondary button starts labelled "Cancel". Its text component is kept, so the
        // selector can relabel it.
        selector.secondaryActionButton = button("SecondaryAction", t, "Cancel", selector.OnSecondaryAction, 150, -280).gameObject;
        selector.secondaryActionButtonText = selector.secondaryActionButton.GetComponent<TextMeshProUGUI>();
    }

    static SettingController settings(Transform parent)
    {
        var controller = ui("Settings", parent, 0, 0, false).AddComponent<SettingController>();
        var t = controller.transform;
        // The graphics levels reuse the difficulty tag look, at x = -200, -100 and 0. They are
        // made clickable by the loop below.
        controller.lowGraphics = difficultyRenderer("LowGraphics", t, 0);
        controller.mediumGraphics = difficultyRenderer("MediumGraphics", t, 1);
        controller.highGraphics = difficultyRenderer("HighGraphics", t, 2);
        for (int i = 0; i < 3; i++)
        {
            // A fresh local per pass is needed. A lambda capturing `i` would see the value 3 after
            // the loop ends, and every button would pass 3.
            int level = i;
            var renderer = new[] { controller.lowGraphics, controller.mediumGraphics, controller.highGraphics }[i];
            renderer.gameObject.AddComponent<Button>().onClick.AddListener(() => controller.SetGraphics(level));
        }
        controller.forceFeedbackSlider = slider("VibrationSlider", t, 10, 0, -100);
        // The slider runs from 0 to 10. The listener ignores the new value, so the controller must
        // read it back from the slider.
        controller.forceFeedbackSlider.onValueChanged.AddListener(value => controller.OnForceFeedbackChanged());
        controller.forceFeedbackText = text("VibrationText", t, "", 200, -100);
        controller.calibrationText = text("OffsetText", t, "", 0, -160);
        // Each press moves the offset by 0.01 in that direction.
        button("OffsetMinus", t, "-", () => controller.changeOffset(-0.01f), -100, -160);
        button("OffsetPlus", t, "+", () => controller.changeOffset(0.01f), 100, -160);
        controller.calibrationButtonText = button("Recalibrate", t, "Recalibrate", controller.onRecalibrateButton, 0, -220).GetComponent<TextMeshProUGUI>();
        controller.recalibratePanel = ui("RecalibratePanel", t, 0, -280, false);
        var r = controller.recalibratePanel.transform;
        controller.calibartionSlider = slider("CalibrationSlider", r, 1);
        controller.calibrationImage = ui("CalibrationMarker", r).AddComponent<Image>();
        // These casts hold because `Build.ui` always creates objects with a `RectTransform`. The
        // two markers sit 200 to either side of the recalibrate panel's centre.
        controller.sliderLeft = (RectTransform)ui("SliderLeft", r, -200).transform;
        controller.sliderRight = (RectTransform)ui("SliderRight", r, 200).transform;
        controller.calibrationAudioSource = obj("CalibrationAudio", t).AddComponent<AudioSource>();
        // The calibration source starts disabled, and both click clips are 0.1 seconds of silence.
        controller.calibrationAudioSource.enabled = false;
        controller.clip1 = silence("click1", 0.1f);
        controller.clip2 = silence("click2", 0.1f);
        return controller;
    }

    static GameObject songItem(string name)
    {
        var item = prefab(name);
        var renderer = item.AddComponent<BeatSaverSongItemRenderer>();
        // The item's own Image acts as its highlight. The cover is a child, and the name sits 60
        // to its right.
        renderer.highlight = item.AddComponent<Image>();
        renderer.image = ui("Cover", item.transform).AddComponent<Image>();
        renderer.nameText = text("Name", item.transform, "", 60);
        item.AddComponent<Button>().onClick.AddListener(renderer.onClick);
        return item;
    }

    static DownloadSongDifficultyRenderer difficultyRenderer(string name, Transform parent, int index)
    {
        var go = ui(name, parent, -200 + 100 * index, -220);
        var renderer = go.AddComponent<DownloadSongDifficultyRenderer>();
        renderer.panel = go.AddComponent<Image>();
        renderer.text = go.AddComponent<TextMeshProUGUI>();
        renderer.text.text = name;
        // Only the active panel colour and the inactive text colour are set here; the inactive
        // colour is half-grey at half alpha.
        renderer.panelActiveColor = new Color(1, 1, 1, 1);
        renderer.textInActiveColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        return renderer;
    }

    static MenuBottomNavController tab(string name, Transform parent, string label, UnityEngine.Events.UnityAction onClick, float x)
    {
        var go = button(name, parent, label, onClick, x).gameObject;
        var tab = go.AddComponent<MenuBottomNavController>();
        // The tab's panel and text are the Image and label that `Build.button` put on the same
        // object.
        tab.panel = go.GetComponent<Image>();
        tab.text = go.GetComponent<TextMeshProUGUI>();
        tab.panelActiveColor = Color.white;
        tab.textInactiveColor = new Color(0.7f, 0.7f, 0.7f, 1);
        tab.activeFontSize = 40;
        tab.inActiveFontSize = 30;
        tab.activeBackgroundSize = new Vector3(1.2f, 1.2f, 1);
        return tab;
    }
}
