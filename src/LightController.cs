/*
 * Plays timed lighting events against the song clock from saberSongRenderer. setEvents stores and
 * sorts the list by _time, and Update then takes each frame the leading events whose time has
 * passed. processEvent dispatches on _type: types 0–4 pick a group of light bars and its coroutine
 * slot; 8 and 9 rotate or zoom the rings; 12 and 13 set a rotating group's speed; anything else is
 * logged. For a light group, _value selects off, blue or red on, or a fade in or out driven by
 * fadeCurve.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LightController : MonoBehaviour
{
    public SaberSongRenderer saberSongRenderer;
    public GameObject[] centralLightBars;
    private IEnumerator centralLightCoroutine;
    public GameObject[] backLightBars;
    private IEnumerator backLightCoroutine;
    public RotatingLightBars leftRotatingLightBars;
    public RotatingLightBars rightRotatingLightBars;
    public RingLightBars ringLightBars;
    public RingLightBars smallRings;
    private IEnumerator leftLightCoroutine;
    private IEnumerator rightLightCoroutine;
    private IEnumerator ringLightCoroutine;
    /// <summary>
    /// Must be in ascending time order, because Update stops at the first event that is not yet
    /// due.
    /// </summary>
    private List<SaberEvent> events = new List<SaberEvent>();
    public Material redLightMaterial;
    public Material blueLightMaterial;
    public AnimationCurve fadeCurve;
    /// <summary>
    /// Scales are captured on first use, so repeated setLightBarScale calls scale from the original
    /// size rather than compounding.
    /// </summary>
    Dictionary<GameObject, Vector3> originalScale = new Dictionary<GameObject, Vector3>();

    // Start is called before the first frame update
    void Start()
    {
        
    }

    public void setLightBarScale(float scale)
    {
        List<GameObject> allLightBars = new List<GameObject>();
        foreach(GameObject[] lightBarArray in new GameObject[][] { centralLightBars, backLightBars, leftRotatingLightBars.getAllLightBars(), rightRotatingLightBars.getAllLightBars(), ringLightBars.lightBars})
        {
            allLightBars.AddRange(lightBarArray);
        }
        foreach(GameObject lightBar in allLightBars)
        {
            if(!originalScale.ContainsKey(lightBar))
            {
                originalScale[lightBar] = lightBar.transform.localScale;
            }
            Vector3 lightBarScale = originalScale[lightBar];
            // Only X and Z are scaled; for example, a bar of (1,2,1) at scale 3 becomes (3,2,3).
            lightBar.transform.localScale = new Vector3(scale * lightBarScale.x, lightBarScale.y, scale * lightBarScale.z);
        }
        
    }

    // Update is called once per frame
    void Update()
    {
        // Collects the due prefix of the sorted list; the song clock moves forward, so everything
        // later is also not yet due.
        List<SaberEvent> usedEvents = new List<SaberEvent>();
        for(int i = 0;i<events.Count;i++)
        {
            if (saberSongRenderer.getEventTime(events[i]) < saberSongRenderer.getTime())
            {
                usedEvents.Add(events[i]);
            }
            else
            {
                break;
            }
        }
        foreach(SaberEvent saberEvent in usedEvents)
        {
            processEvent(saberEvent);
            // Removing index 0 once per processed event drops exactly the due prefix collected
            // above.
            events.RemoveAt(0);
        }
    }

    private void setMaterial(GameObject[] gameObjects, Material material)
    {
        foreach(GameObject gameObject in gameObjects)
        {
            gameObject.GetComponent<Renderer>().material = material;
        }
    }

    private void setTransparency(GameObject[] gameObjects, float alpha)
    {
        foreach (GameObject gameObject in gameObjects)
        {
            Color fromColor = gameObject.GetComponent<Renderer>().material.color;
            gameObject.GetComponent<Renderer>().material.color = new Color(fromColor.r, fromColor.g, fromColor.b, alpha);
        }
    }

    private void turnOnOff(GameObject[] gameObjects, bool targetOn)
    {
        setTransparency(gameObjects, targetOn ? 1 : 0);
    }

    private IEnumerator fadeStartCoroutine(GameObject[] gameObjects, bool endWithOn)
    {
        // 121 steps, one per frame, which is about two seconds at 60 fps.
        for (int i = 0; i <= 120; i++)
        {
            // A fade-out evaluates the curve from 1 down to 0, so one curve serves both
            // directions.
            float curveTarget = endWithOn ? (i / 120f) : 1f - (i / 120f);
            float targetTransparency = fadeCurve.Evaluate(curveTarget);
            setTransparency(gameObjects, targetTransparency);
            yield return null;
        }
    }

    /// <summary>
    /// The coroutine slot is passed by ref, so each light group keeps a handle to its own running
    /// fade.
    /// </summary>
    private void processLightForEvents(GameObject[] lightObjects, ref IEnumerator coroutine, int eventValue)
    {
        // Stopping the group's previous fade first keeps it from overwriting the state this event
        // sets.
        if(coroutine!=null)
        {
            StopCoroutine(coroutine);
        }
        // Values 1–3 use blue and 5–7 red; within each, the values mean on, fade in and fade out.
        // Other values do nothing beyond stopping the fade.
        switch(eventValue)
        {
            case 0:
                turnOnOff(lightObjects, false);
                break;
            case 1:
                setMaterial(lightObjects, blueLightMaterial);
                turnOnOff(lightObjects, true);
                break;
            case 2:
                setMaterial(lightObjects, blueLightMaterial);
                coroutine = fadeStartCoroutine(lightObjects, true);
                StartCoroutine(coroutine);
                break;
            case 3:
                setMaterial(lightObjects, blueLightMaterial);
                coroutine = fadeStartCoroutine(lightObjects, false);
                StartCoroutine(coroutine);
                break;
            case 5:
                setMaterial(lightObjects, redLightMaterial);
                turnOnOff(lightObjects, true);
                break;
            case 6:
                setMaterial(lightObjects, redLightMaterial);
                coroutine = fadeStartCoroutine(lightObjects, true);
                StartCoroutine(coroutine);
                break;
            case 7:
                setMaterial(lightObjects, redLightMaterial);
                coroutine = fadeStartCoroutine(lightObjects, false);
                StartCoroutine(coroutine);
                break;
        }
    }

    private void processEvent(SaberEvent saberEvent)
    {
        switch (saberEvent._type)
        {
            case 0:
                processLightForEvents(backLightBars, ref backLightCoroutine, saberEvent._value);
                break;
            case 1:
                processLightForEvents(ringLightBars.lightBars, ref ringLightCoroutine, saberEvent._value);
                break;
            case 2:
                processLightForEvents(leftRotatingLightBars.getAllLightBars(), ref leftLightCoroutine, saberEvent._value);
                break;
            case 3:
                processLightForEvents(rightRotatingLightBars.getAllLightBars(), ref rightLightCoroutine, saberEvent._value);
                break;
            case 4:
                processLightForEvents(centralLightBars, ref centralLightCoroutine, saberEvent._value);
                break;
            case 8:
                ringLightBars.rotate();
                smallRings.rotate();
                break;
            case 9:
                smallRings.zoom();
                break;
            case 12:
                // Speed is _value divided by 8; for example, a value of 4 gives 0.5.
                leftRotatingLightBars.setSpeed(saberEvent._value / 8f);
                break;
            case 13:
                rightRotatingLightBars.setSpeed(saberEvent._value / 8f);
                break;
            default:
                Debug.Log("Skipped event "+saberEvent._type);
                break;
        }
    }

    public void setEvents(List<SaberEvent> events)
    {
        // The caller's own list is kept and sorted in place, and Update later removes entries from
        // it as they play.
        this.events = events;
        this.events.Sort((SaberEvent event1, SaberEvent event2) => {
            if (event1._time > event2._time)
            {
                return 1;
            }
            else if (event1._time == event2._time)
            {
                return 0;
            }
            else
            {
                return -1;
            }
        });
    }
}
