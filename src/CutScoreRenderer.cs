using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Score popup that rises along Z and fades by its curves over fadeTime frames, then returns to the
/// pool unless singleMode keeps it.
/// </summary>
public class CutScoreRenderer : MonoBehaviour
{
    public TextMeshPro text;
    public float fadeTime = 45;
    private Color? startColor;
    private Vector3? startPosition;
    public AnimationCurve positionCurve;
    public AnimationCurve alphaCurve;
    public bool singleMode;

    private IEnumerator fadeCoroutineInstance;

    void Start()
    {
        startColor = text.color;
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Start colour and local position are captured once and reused, so pooled reuse does not inherit
    /// the faded alpha or drifted position; a world-space popup starts where it was spawned. Any
    /// running fade is stopped before restarting.
    /// </summary>
    public void init(string textToRender, bool useWorldSpace)
    {
        if (startColor == null)
        {
            startColor = text.color;
        }
        if (startPosition == null || useWorldSpace)
        {
            if (useWorldSpace)
            {
                startPosition = transform.position;
            }
            else
            {
                startPosition = transform.localPosition;
            }
        }
        text.color = startColor.Value;
        text.text = textToRender;
        if (fadeCoroutineInstance != null)
        {
            StopCoroutine(fadeCoroutineInstance);
        }
        fadeCoroutineInstance = fadeCoroutine(useWorldSpace);
        StartCoroutine(fadeCoroutineInstance);
    }

    private IEnumerator fadeCoroutine(bool useWorldSpace)
    {
        // Counts frames, not seconds: at 60 fps the default 45 lasts 0.75 s; curves are sampled
        // from 0 to just under 1.
        for (int i = 0; i < fadeTime; i++)
        {
            if (useWorldSpace)
            {
                gameObject.transform.position = new Vector3(startPosition.Value.x, startPosition.Value.y, startPosition.Value.z + positionCurve.Evaluate(i / fadeTime));
            }
            else
            {
                gameObject.transform.localPosition = new Vector3(startPosition.Value.x, startPosition.Value.y, startPosition.Value.z + positionCurve.Evaluate(i / fadeTime));
            }
            text.color = new Color(startColor.Value.r, startColor.Value.g, startColor.Value.b, alphaCurve.Evaluate(i / fadeTime));
            yield return null;
        }
        if (!singleMode)
        {
            SimplePool.Despawn(gameObject);
        }
    }
}
