/*
 * Moves the object's local position from its rest point plus offset back to the rest point, one
 * step per frame, then calls the optional callback.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Slides the object in from offset to where it rests, then calls onDone.
/// </summary>
public class SlideIn : MonoBehaviour
{
    public Vector3 offset = new Vector3(-300, 0, 0);
    public int frames = 20;
    private Vector3? restPosition;
    private IEnumerator slideCoroutineInstance;

    public void runSlideIn(Action onDone = null)
    {
        // Rest is taken only on the first run, so a slide restarted midway does not take the
        // shifted position as rest; the stopped slide never calls its onDone.
        if (restPosition == null)
        {
            restPosition = transform.localPosition;
        }
        if (slideCoroutineInstance != null)
        {
            StopCoroutine(slideCoroutineInstance);
        }
        slideCoroutineInstance = slideCoroutine(onDone);
        StartCoroutine(slideCoroutineInstance);
    }

    private IEnumerator slideCoroutine(Action onDone)
    {
        // Runs frames + 1 steps with t from 0 to 1; the default 20 frames and -300 offset move the
        // object 15 units per frame.
        for (int i = 0; i <= frames; i++)
        {
            transform.localPosition = Vector3.Lerp(restPosition.Value + offset, restPosition.Value, (float)i / frames);
            yield return null;
        }
        slideCoroutineInstance = null;
        if (onDone != null)
        {
            onDone();
        }
    }
}
