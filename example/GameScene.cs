/*
 * Builds every object of the "Game" scene and fills in the fields of its scripts. The song
 * renderer is the hub: the cut, pause and light controllers all hold it, and it holds the light
 * controller and the camera mover in return. Notes, bombs, walls, hit effects, sliced cubes and
 * score popups are built as inactive templates through `Build.prefab`. The blades, canvas, menus
 * and light rigs are live scene objects. Blades must exist before the quality manager reads their
 * trails, and the pause controller before its buttons bind to its methods.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static Build;

/// <summary>
/// Makes the "Game" scene: camera, cut screen, blades, note, bomb and wall prefabs, effects, score
/// UI, pause and fail menus, lights, quality and the fade. Lanes are 1 apart from x = -1.5 and
/// notes travel from z = 30 to the cut screen at z = 5.
/// </summary>
static class GameScene
{
    public static void build()
    {
        var camera = obj("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        var cameraMover = camera.AddComponent<CameraMover>();

        // The cut screen is a 40 by 24 box only 0.01 deep, on its own "cutScreen" layer. It sits
        // at z = 5, the same depth as the note hit position and the blades.
        var cutScreen = obj("CutScreen", null, 0, 0, 5);
        cutScreen.layer = LayerMask.NameToLayer("cutScreen");
        cutScreen.AddComponent<BoxCollider>().size = new Vector3(40, 24, 0.01f);

        var songRenderer = obj("SongRenderer").AddComponent<SaberSongRenderer>();
        songRenderer.audioSource = obj("SongAudio").AddComponent<AudioSource>();
        // The song source plays a silent 12-second clip, so audio time advances without any sound
        // data.
        songRenderer.audioSource.clip = silence("tutorial", 12);
        // The tutorial chart is read from tutorial.json next to the executable. If that file is
        // missing, `File.ReadAllText` throws and the scene build stops here.
        songRenderer.tutorialSong = new TextAsset(File.ReadAllText(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "tutorial.json")));
        // A note is at startPosition at its time and at endPosition lookAhead seconds before.
        songRenderer.startPosition = obj("NoteHitPosition", null, -1.5f, -0.8f, 5).transform;
        // Start and end share x and y, so a note's path runs straight along z across 25 units,
        // from 30 to 5.
        songRenderer.endPosition = obj("NoteSpawnPosition", null, -1.5f, -0.8f, 30).transform;
        songRenderer.XOffset = new Vector3(1, 0, 0);
        songRenderer.YOffset = new Vector3(0, 0.8f, 0);
        songRenderer.WallBaseOffset = new Vector3(-0.5f, -1.8f, 0);
        songRenderer.lookBack = 0.25f;
        songRenderer.cameraMover = cameraMover;
        // Two keys, (0, 0.2) and (1, 1), so this curve rises linearly from 0.2 to 1 over one unit
        // of time.
        songRenderer.failurePitchCurve = curve(0, 0.2f, 1, 1);
        songRenderer.saberNotePrefab = note("Note", false);
        // The bomb template is built like a note, except it gets no arrow or circle children (see
        // `note`).
        songRenderer.bombPrefab = note("Bomb", true);
        songRenderer.wallPrefab = prefab("Wall");
        // Each wall is red at half alpha.
        songRenderer.wallPrefab.AddComponent<MeshRenderer>().sharedMaterial = material("wall", 1, 0, 0, 0.5f);
        songRenderer.wallPrefab.AddComponent<WallRenderer>();

        var cut = obj("CutController").AddComponent<CutController>();
        cut.songRenderer = songRenderer;
        cut.redBladeMaterial = material("red blade", 1, 0, 0);
        cut.blueBladeMaterial = material("blue blade", 0, 0, 1);
        cut.yellowBladeMaterial = material("yellow blade", 1, 1, 0);
        // Both blades start at the cut screen's depth with trails off. The same two trails are
        // handed to the quality manager below.
        cut.firstBladeObject = blade("Blade1");
        cut.secondBladeObject = blade("Blade2");
        cut.blueNoteHitObject = effect("BlueHit");
        cut.redNoteHitObject = effect("RedHit");
        cut.badHitObject = effect("BadHit");
        cut.cutBlueObject = slicedCopy("CutBlue");
        cut.cutRedObject = slicedCopy("CutRed");

        var canvas = ui("Canvas", null).transform;
        var score = obj("ScoreManager").AddComponent<ScoreManager>();
        score.scoreText = text("ScoreText", canvas, "", -400, 300);
        score.multiplierText = text("MultiplierText", canvas, "", -400, 250);
        score.comboText = text("ComboText", canvas, "", -400, 200);
        score.healthSlider = slider("HealthSlider", canvas, 1, -400, 150);
        score.multiplierSlider = slider("MultiplierSlider", canvas, 1, -400, 100);
        score.maxLife = 30;
        score.maxMultiplier = 8;
        // Both popups get the same world-space text template, which rises 2 units while fading
        // out.
        score.cutScorePrefab = popup("CutScorePopup", true);
        score.missPrefab = popup("MissPopup", true);
        score.badCutPrefab = effect("BadCutEffect");
        // `main` is a module view onto the particle system, so writing through this copy changes
        // the prefab. This turns play-on-awake back on for the bad-cut effect only; `effect()` had
        // switched it off for every effect.
        var badCutMain = score.badCutPrefab.GetComponent<ParticleSystem>().main;
        badCutMain.playOnAwake = true;
        // This low-setting popup is a single live object on the canvas, not a template. Its flat
        // position curve keeps it still at (0, 200) while its alpha goes from 1 to 0.
        var lowPopup = ui("CutScore", canvas, 0, 200).AddComponent<CutScoreRenderer>();
        lowPopup.text = lowPopup.gameObject.AddComponent<TextMeshPro>();
        lowPopup.positionCurve = curve(0, 0, 1, 0);
        lowPopup.alphaCurve = curve(0, 1, 1, 0);
        lowPopup.singleMode = true;
        score.cutScoreLowSettingGameObject = lowPopup;

        var pause = obj("PauseController").AddComponent<PauseController>();
        pause.songRenderer = songRenderer;
        pause.cutController = cut;
        score.pauseController = pause;
        button("PauseButton", canvas, "Pause", pause.togglePause, 400, 300);
        // Both menus start inactive. Each has its own "Restart" and "Quit" buttons with identical
        // names. Because `Program.find` only sees active objects, a "click Restart" reaches
        // whichever menu is currently shown.
        pause.pauseMenuObject = ui("PauseMenu", canvas, 0, 0, false);
        button("Resume", pause.pauseMenuObject.transform, "Resume", pause.Resume, 0, 50);
        button("Restart", pause.pauseMenuObject.transform, "Restart", pause.Restart, 0, 0);
        button("Quit", pause.pauseMenuObject.transform, "Quit", pause.QuitToMain, 0, -50);
        pause.failMenuObject = ui("FailMenu", canvas, 0, 0, false);
        button("Restart", pause.failMenuObject.transform, "Restart", pause.Restart, 0, 0);
        button("Quit", pause.failMenuObject.transform, "Quit", pause.QuitToMain, 0, -50);

        var lights = obj("Lights").AddComponent<LightController>();
        lights.saberSongRenderer = songRenderer;
        // The light controller and the song renderer each hold the other, so both assignments are
        // needed.
        songRenderer.lightController = lights;
        lights.redLightMaterial = material("red light", 1, 0, 0);
        lights.blueLightMaterial = material("blue light", 0, 0, 1);
        lights.fadeCurve = curve(0, 0, 1, 1);
        // With two bars, x is (i - 0.5) * 6, giving -3 and 3. Central bars sit at z = 20 and back
        // bars at z = 40.
        lights.centralLightBars = bars("CentralBar", lights.transform, 2, 0, 20);
        lights.backLightBars = bars("BackBar", lights.transform, 2, 0, 40);
        lights.leftRotatingLightBars = rotatingBars("LeftRotatingBars", lights.transform, -8);
        lights.rightRotatingLightBars = rotatingBars("RightRotatingBars", lights.transform, 8);
        lights.ringLightBars = rings("Rings", lights.transform, 4, false);
        lights.smallRings = rings("SmallRings", lights.transform, 4, true);

        var quality = obj("QualityManager").AddComponent<QualityManager>();
        quality.lights = lights;
        // These trails are the `TrailRenderer` components that `blade()` added to the two blades
        // above.
        quality.trails = new[] { cut.firstBladeObject.GetComponent<TrailRenderer>(), cut.secondBladeObject.GetComponent<TrailRenderer>() };

        var navigator = obj("SceneNavigator").AddComponent<SceneNavigator>();
        // The fade overlay is a black Image on the same canvas as the score UI.
        navigator.fadeImage = ui("Fade", canvas).AddComponent<Image>();
        navigator.fadeImage.color = Color.black;
    }

    static GameObject note(string name, bool isBomb)
    {
        // Each note template gets its own grey base material and a 0.5 cube collider on the
        // "notes" layer. The "active" materials are lighter versions of the red and blue ones.
        var note = prefab(name);
        note.layer = LayerMask.NameToLayer("notes");
        note.AddComponent<MeshRenderer>().sharedMaterial = material(name, 0.5f, 0.5f, 0.5f);
        note.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
        var renderer = note.AddComponent<SaberNoteRenderer>();
        renderer.redArrowMaterial = material("red arrow", 1, 0, 0);
        renderer.redCircleMaterial = material("red circle", 1, 0, 0);
        renderer.blueArrowMaterial = material("blue arrow", 0, 0, 1);
        renderer.blueCircleMaterial = material("blue circle", 0, 0, 1);
        renderer.redArrowActiveMaterial = material("red arrow active", 1, 0.5f, 0.5f);
        renderer.redCircleActiveMaterial = material("red circle active", 1, 0.5f, 0.5f);
        renderer.blueArrowActiveMaterial = material("blue arrow active", 0.5f, 0.5f, 1);
        renderer.blueCircleActiveMaterial = material("blue circle active", 0.5f, 0.5f, 1);
        if (!isBomb)
        {
            // At z = -0.26, the arrow and circle sit just in front of the cube's near face at
            // -0.25.
            renderer.arrowObject = obj("Arrow", note.transform, 0, 0, -0.26f);
            renderer.circleObject = obj("Circle", note.transform, 0, 0, -0.26f);
        }
        return note;
    }

    static GameObject blade(string name)
    {
        var blade = obj(name, null, 0, 0, 5);
        blade.AddComponent<TrailRenderer>().enabled = false;
        return blade;
    }

    static GameObject effect(string name)
    {
        var effect = prefab(name);
        var main = effect.AddComponent<ParticleSystem>().main;
        // Effects last half a second and do not play when they appear. `ParticleCleanup` is added
        // alongside.
        main.duration = 0.5f;
        main.playOnAwake = false;
        effect.AddComponent<ParticleCleanup>();
        return effect;
    }

    static GameObject slicedCopy(string name)
    {
        var copy = prefab(name);
        var sliced = copy.AddComponent<SlicedCube>();
        // The two halves start 0.125 to either side of the cube's centre.
        sliced.leftHalf = obj("LeftHalf", copy.transform, -0.125f).transform;
        sliced.rightHalf = obj("RightHalf", copy.transform, 0.125f).transform;
        return copy;
    }

    static GameObject popup(string name, bool worldSpace)
    {
        var popup = prefab(name);
        var renderer = popup.AddComponent<CutScoreRenderer>();
        renderer.text = popup.AddComponent<TextMeshPro>();
        renderer.positionCurve = curve(0, 0, 1, 2);
        renderer.alphaCurve = curve(0, 1, 1, 0);
        return popup;
    }

    static GameObject[] bars(string name, Transform parent, int count, float y, float z)
    {
        var result = new GameObject[count];
        for (int i = 0; i < count; i++)
        {
            // The bars are centred on x = 0 and spaced 6 apart. For count 4 this gives x = (i -
            // 1.5) * 6, which is -9, -3, 3 and 9. Every bar gets its own material, starting at
            // alpha 0.
            result[i] = obj(name + (i + 1), parent, (i - (count - 1) / 2f) * 6, y, z);
            result[i].transform.localScale = new Vector3(0.2f, 10, 0.2f);
            result[i].AddComponent<MeshRenderer>().sharedMaterial = material("light", 1, 1, 1, 0);
        }
        return result;
    }

    static RotatingLightBars rotatingBars(string name, Transform parent, float x)
    {
        var go = obj(name, parent, x, 0, 30);
        var rotating = go.AddComponent<RotatingLightBars>();
        // Each rotating group sits at x = ±8, z = 30. Its front pair is at local z 0 and its rear
        // pair 5 behind.
        rotating.frontLightBars = bars(name + "Front", go.transform, 2, 0, 0);
        rotating.rearLightBars = bars(name + "Rear", go.transform, 2, 0, 5);
        return rotating;
    }

    static RingLightBars rings(string name, Transform parent, int count, bool hasZoom)
    {
        var go = obj(name, parent, 0, 0, 40);
        var ringLights = go.AddComponent<RingLightBars>();
        ringLights.hasZoom = hasZoom;
        ringLights.rotationDelay = 0.1f;
        ringLights.offsetPerRing = 5;
        ringLights.rings = new GameObject[count];
        for (int i = 0; i < count; i++)
        {
            // Ring i sits 4 * i further back from the group at z = 40, so four rings land at local
            // z 0, 4, 8 and 12.
            ringLights.rings[i] = obj(name + "Ring" + (i + 1), go.transform, 0, 0, 4 * i);
        }
        // The zooming group gets an empty array rather than null. The other group gets one bar per
        // ring, raised to y = 8.
        ringLights.lightBars = hasZoom ? new GameObject[0] : bars(name + "Bar", go.transform, count, 8, 0);
        return ringLights;
    }
}
