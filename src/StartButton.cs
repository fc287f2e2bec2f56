/*
 * Pulses the text's alpha by sampling alphaCurve from 0 to 0.9975 over 400 frames, then starts a
 * new cycle from Update as soon as one ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StartButton : MonoBehaviour
{
    public TMPro.TextMeshProUGUI text;
    IEnumerator fadeCoroutineInstance;
    public AnimationCurve alphaCurve;

    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (fadeCoroutineInstance == null) {
            fadeCoroutineInstance = fadeCoroutine();
            StartCoroutine(fadeCoroutineInstance);
        }
    }

    IEnumerator fadeCoroutine() {
        for (int i = 0; i < 400; i++)
        {
            text.color = new Color(text.color.r, text.color.g, text.color.b, alphaCurve.Evaluate(i / 400.0f));
            yield return null;
        }
        fadeCoroutineInstance = null;
    }

    /// <summary>
    /// Unity stops coroutines when the object is disabled, so the handle is cleared here; otherwise
    /// the stale handle would block new cycles after re-enabling.
    /// </summary>
    private void OnDisable()
    {
        fadeCoroutineInstance = null;
    }
}
