/*
 * Runs the in-game pause and fail states. Losing app focus, the app being paused, or Escape pauses
 * play: the pause menu shows, and the song renderer and cut controller are paused together. Fail
 * shows the fail menu instead. The paused and failed flags decide what auto-pause, Escape and
 * Resume do. Once failed, only Restart, which clears both flags and reinitialises the score
 * manager, or QuitToMain leaves that state.
 */
using UnityEngine;

public class PauseController : MonoBehaviour
{
    public GameObject pauseMenuObject;
    public GameObject failMenuObject;
    public SaberSongRenderer songRenderer;
    public CutController cutController;

    public bool paused;
    public bool failed;

    public void OnApplicationFocus(bool focus)
    {
        // Auto-pauses only during normal play, so a second focus loss while already paused or
        // failed does not call Pause again.
        if (!focus && !paused && !failed)
        {
            this.Pause();
        }
    }

    public void OnApplicationPause(bool pause)
    {
        if (pause && !paused && !failed)
        {
            this.Pause();
        }
    }

    public void Pause()
    {
        pauseMenuObject.SetActive(true);
        songRenderer.pause();
        cutController.setPaused(true);
        paused = true;
    }

    public void Fail()
    {
        failMenuObject.SetActive(true);
        songRenderer.fail();
        cutController.setPaused(true);
        failed = true;
    }

    public void togglePause()
    {
        // A failed run cannot be toggled back into play; Escape does nothing until Restart clears
        // the flag.
        if (failed)
        {
            return;
        }
        if (paused)
        {
            Resume();
        } else
        {
            Pause();
        }

    }

    public void Resume()
    {
        if (failed)
        {
            return;
        }
        cutController.setPaused(false);
        pauseMenuObject.SetActive(false);
        songRenderer.resume();
        paused = false;
    }

    public void Restart()
    {
        cutController.setPaused(false);
        pauseMenuObject.SetActive(false);
        failMenuObject.SetActive(false);
        songRenderer.restart();
        ScoreManager.instance.init();
        paused = false;
        failed = false;
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    public void QuitToMain()
    {
        // Marks the song as a failure before leaving. If QualityManager's low-graphics mode stored
        // a starting resolution, it is restored here.
        CrossSceneDataStorage.instance.state = SongState.FAILURE;
        if (CrossSceneDataStorage.instance.initialScreenSize != null)
        {
            Resolution res = CrossSceneDataStorage.instance.initialScreenSize.Value;
            Screen.SetResolution(res.width, res.height, true);
        }
        SceneNavigator.instance.exit();
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            this.togglePause();
        }
    }
}
