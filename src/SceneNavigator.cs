/*
 * Fades a full-screen image between scenes through a lazily found or created singleton. enter
 * fades from black over 60 frames and is ignored while an exit runs or an enter is already
 * running. exit cancels any enter fade, darkens over 30 frames, restores the stored initial
 * resolution and loads the menu. The exiting flag lets it run only once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SceneNavigator : MonoBehaviour
{

    private static SceneNavigator _instance;

    /// <summary>
    /// Returns the scene's existing navigator, or creates a new GameObject holding one when none
    /// exists.
    /// </summary>
    public static SceneNavigator instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(SceneNavigator)) as SceneNavigator;

                if (_instance == null)
                {
                    GameObject container = new GameObject();
                    _instance = container.AddComponent<SceneNavigator>();
                    container.name = "SceneNavigator (Singleton)";
                }
            }
            return _instance;
        }
    }

    public Image fadeImage;

    private bool exiting = false;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void enter()
    {
        // The stored coroutine doubles as a running flag; the fade clears it on its last step.
        if (!exiting && enteringCoroutine == null)
        {
            enteringCoroutine = enterCoroutine();
            StartCoroutine(enteringCoroutine);
        }
    }

    private IEnumerator enteringCoroutine;
    IEnumerator enterCoroutine()
    {
        for (int i = 0; i < 60; i++)
        {
            fadeImage.color = new Color(0, 0, 0, 1 - (float)i / 60);
            yield return null;
        }
        enteringCoroutine = null;
    }

    public void exit()
    {
        // Stopping the enter fade keeps two coroutines from writing the image colour at once.
        if (enteringCoroutine != null)
        {
            StopCoroutine(enteringCoroutine);
        }
        if (!exiting)
        {
            exiting = true;
            StartCoroutine(exitCoroutine());
        }   
    }

    IEnumerator exitCoroutine()
    {
        for (int i = 0; i < 30; i++)
        {
            fadeImage.color = new Color(0, 0, 0, (float)i / 30);
            yield return null;
        }

        var initResolution = CrossSceneDataStorage.instance.initialScreenSize;
        // initialScreenSize is optional; the resolution is restored in fullscreen only when one
        // was stored.
        if (initResolution != null)
        {
            var res = CrossSceneDataStorage.instance.initialScreenSize.Value;
            Screen.SetResolution(res.width, res.height, true);
        }

        SceneManager.LoadScene("Menu");
    }
}
