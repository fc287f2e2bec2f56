/*
 * Plays a note chart in time with its audio. The song comes from the tutorial JSON or from
 * CrossSceneDataStorage, and a game-clock offset tracks the audio clock. Each frame, notes and
 * walls inside the lookAhead/lookBack window are spawned from SimplePool, moved from endPosition
 * toward startPosition, and despawned. Notes that pass uncut go to ScoreManager as misses. Walls
 * close to the player set a CameraMover target to dodge or crouch. Pause, fail and restart all
 * freeze, slow or rewind the same time base, so getTime is the one clock that every position comes
 * from.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using TMPro;
using UnityEngine.SceneManagement;
using System;

/// <summary>
/// JsonUtility maps JSON keys onto these underscore fields by name, so renaming a field stops that
/// value from loading.
/// </summary>
[Serializable]
public class SaberNote
{
    /// <summary>
    /// Position in beats; Update converts it to seconds as _time / bpm * 60, so beat 4 at 120 bpm
    /// is 2 s.
    /// </summary>
    public float _time;
    public int _cutDirection;
    /// <summary>
    /// A _type of 3 is drawn with bombPrefab and is never reported as a miss; any other value uses
    /// saberNotePrefab.
    /// </summary>
    public int _type;
    /// <summary>
    /// _lineIndex picks the lane, scaled by XOffset, and _lineLayer picks the row, scaled by
    /// YOffset.
    /// </summary>
    public int _lineLayer;
    public int _lineIndex;
    public static SaberNote build(float time, int direction, int type, int lineLayer, int lineIndex)
    {
        return new SaberNote
        {
            _time = time,
            _cutDirection = direction,
            _type = type,
            _lineIndex = lineIndex,
            _lineLayer = lineLayer
        };
    }
}


/// <summary>
/// _time is in beats, converted to seconds by getEventTime; LightController receives a new list
/// built from the song's events.
/// </summary>
[Serializable]
public class SaberEvent
{
    
    public float _time;
    public int _type;
    public int _value;
}

[Serializable]
public class SaberObstacle
{
    public float _time; //Start
    public int _lineIndex; //Left position
    /// <summary>
    /// Type 0 builds a wall 4 units tall raised by 1 and fills the front lane flags; any other
    /// value builds a 1.8-unit wall raised by 1.8 and fills the top flags.
    /// </summary>
    public int _type; // Fullheight, Crouch
    /// <summary>
    /// Duration is in beats and width in lanes; a negative value in either makes Update skip the
    /// wall, while zero keeps it visible but never blocking.
    /// </summary>
    public float _duration; //Length
    public int _width;   //Width

    public static SaberObstacle build(float time, int lineIndex, int type, float duration, int width)
    {
        return new SaberObstacle()
        {
            _time = time,
            _lineIndex = lineIndex,
            _type = type,
            _width = width,
            _duration = duration
        };
    }
}

[Serializable]
public class SaberSong
{


    public List<SaberNote> _notes;
    public float _beatsPerMinute;
    public List<SaberEvent> _events;
    public List<SaberObstacle> _obstacles;

    public string _version = "1.5.0";
    public int _beatsPerBar = 16;
    public int _noteJumpSpeed = 10;
    public float _shufflePeriod = 0.5f;
    public int _shuffle = 0;

    /// <summary>
    /// Fills only notes and bpm; events and obstacles stay null unless the object comes from JSON,
    /// and the other fields keep their defaults.
    /// </summary>
    public SaberSong(List<SaberNote> notes, float bpm)
    {
        _notes = notes;
        _beatsPerMinute = bpm;
    }
}

public class SaberSongRenderer : MonoBehaviour
{

    public GameObject saberNotePrefab;
    public GameObject bombPrefab;
    public GameObject wallPrefab;
    public AudioSource audioSource;
    public Transform startPosition;
    public Transform endPosition;
    public Vector3 WallBaseOffset;
    public Vector3 XOffset;
    public Vector3 YOffset;
    public TextAsset tutorialSong;

    public float bpm;
    /// <summary>
    /// Seconds before its hit time that an object appears; it stays 0 until Start has finished.
    /// </summary>
    private float lookAhead;
    public float lookBack;
    public float noteJumpSpeed;
    public float distanceMultiplier = 1f;

    public CameraMover cameraMover;

    /// <summary>
    /// Delay between scheduling the audio and its first sample; it is also the lead-in before song
    /// time 0.
    /// </summary>
    private float playDelay = 1f;
    private float dspOffset;
    private float dspDiff;

    public bool isPaused;
    /// <summary>
    /// True from scheduling until the audio reports playing, so the silent lead-in is not taken for
    /// the song ending.
    /// </summary>
    private bool starting;

    private float pauseTime;

    /// <summary>
    /// Furthest song time at which pause was called since the last restart; resume compares against
    /// it so a spot is rewound only once.
    /// </summary>
    private float minPauseTime;

    private SaberSong currentSong;

    public List<SaberObstacle> currentActiveWalls;
    public Dictionary<SaberNote, GameObject> currentActiveGameObjects = new Dictionary<SaberNote, GameObject>();
    public Dictionary<SaberObstacle, GameObject> currentActiveWallObjects = new Dictionary<SaberObstacle, GameObject>();
    public List<SaberNote> currentActiveNotes;

    public LightController lightController;
    public AnimationCurve failurePitchCurve;

    private bool isDoingFailureEffect;
    private IEnumerator currentFailureCoroutine;

    /// <summary>
    /// Notes already cut or missed; they are not spawned again until restart replaces the set.
    /// </summary>
    HashSet<SaberNote> processedNotes = new HashSet<SaberNote>();

    IEnumerator Start()
    {
        if (CrossSceneDataStorage.instance.isTutorial)
        {
            currentSong = JsonUtility.FromJson<SaberSong>(tutorialSong.text);
            renderNotes(currentSong._notes);
            renderWalls(currentSong._obstacles);
            lightController.setEvents(new List<SaberEvent>(currentSong._events)); 
        }
        else if (CrossSceneDataStorage.instance.song != null)
        {
            currentSong = CrossSceneDataStorage.instance.song;
            audioSource.clip = CrossSceneDataStorage.instance.clip;
            renderNotes(currentSong._notes);
            renderWalls(currentSong._obstacles);
            lightController.setEvents(new List<SaberEvent>(currentSong._events));
        }
        else
        {
            // With no tutorial and no song there is nothing to play, so the state is flagged ERROR
            // and the menu loads before any timing is set up.
            CrossSceneDataStorage.instance.state = SongState.ERROR;
            SceneManager.LoadScene("Menu");
            yield break;
        }

        starting = true;
        audioSource.Pause();
        bpm = currentSong._beatsPerMinute;

        SimplePool.Preload(saberNotePrefab, 16);
        SimplePool.Preload(bombPrefab, 4);


        // A huge offset makes getRawTime strongly negative, so getTime clamps to 0 until the audio
        // is scheduled.
        dspOffset = 99999f;

        SceneNavigator.instance.enter();

        yield return new WaitForSeconds(playDelay);
        yield return new WaitForEndOfFrame();

        // Audio starts playDelay seconds later on the DSP clock, and dspOffset marks the same
        // point on the game clock, so getRawTime reaches 0 as playback begins.
        audioSource.PlayScheduled(AudioSettings.dspTime + playDelay);

        dspDiff = (float)AudioSettings.dspTime - Time.time;
        dspOffset = Time.time + playDelay ;

        // NJS 10 gives lookAhead 1.5 s and NJS 20 gives 0.75 s; the clamp to 5–40 keeps it between
        // 3 s and 0.375 s. distanceMultiplier is 1 at NJS 10 or below and 2 at NJS 20.
        lookAhead = 15f / Mathf.Clamp(currentSong._noteJumpSpeed, 5, 40);
        distanceMultiplier = Mathf.Clamp(currentSong._noteJumpSpeed, 10, 40) / 10f;
    }

    public void restart()
    {
        // A running failure fade would keep changing pitch, volume and pauseTime after the rewind,
        // so it is stopped first.
        if (isDoingFailureEffect)
        {
            StopCoroutine(currentFailureCoroutine);
        }
        audioSource.time = 0;
        audioSource.pitch = 1;
        audioSource.volume = 1;
        audioSource.PlayScheduled(AudioSettings.dspTime + playDelay);

        dspDiff = (float)AudioSettings.dspTime - Time.time;
        dspOffset = Time.time + playDelay;

        // Objects go back to the pool before the dictionaries are cleared, and the new
        // processedNotes set lets every note spawn again.
        foreach (var note in currentActiveGameObjects.Keys)
        {
            SimplePool.Despawn(currentActiveGameObjects[note]);
        }

        foreach (var wall in currentActiveWallObjects.Keys)
        {
            SimplePool.Despawn(currentActiveWallObjects[wall]);
        }

        processedNotes = new HashSet<SaberNote>();

        currentActiveGameObjects.Clear();
        currentActiveWallObjects.Clear();

        lightController.setEvents(new List<SaberEvent>(currentSong._events));

        isPaused = false;
        starting = true;
        // Clearing minPauseTime lets the next resume rewind its lead-in again.
        minPauseTime = 0;
    }

    public void fail()
    {
        // Freezes song time at the moment of failure; the coroutine then advances pauseTime by
        // shrinking steps, so objects coast to a stop while the audio fades.
        pauseTime = getTime();
        isPaused = true;
        isDoingFailureEffect = true;
        currentFailureCoroutine = failureCoroutine();

        StartCoroutine(currentFailureCoroutine);
    }

    IEnumerator failureCoroutine()
    {
        // Runs for 90 frames. Volume falls linearly (0.5 at frame 45), pitch follows
        // failurePitchCurve sampled every 5th frame as its input falls from 1 toward 0, and
        // pauseTime grows by deltaTime times the same falling factor.
        for (int i = 0; i < 90; i++)
        {
            var currentValue = 1f - (i / 90f);
            if (i % 5 == 0)
            {
                audioSource.pitch = failurePitchCurve.Evaluate(currentValue);
            }
            audioSource.volume = 1f - (i / 90f);
            pauseTime += Time.deltaTime * (1f - (i / 90f));
            yield return null;
            

        }

        // Pitch and volume are reset on the paused audio, so a later restart or resume starts at
        // normal levels; isPaused stays true.
        audioSource.Pause();
        audioSource.pitch = 1;
        audioSource.volume = 1;
        isDoingFailureEffect = false;
    }

    public void pause()
    {
        pauseTime = getTime();
        if (minPauseTime < pauseTime)
        {
            minPauseTime = pauseTime;
        }
        audioSource.Pause();
        isPaused = true;
    }

    public void resume()
    {
        var additiveTime = 0f;
        // Rewinds the audio by up to 1 s as a lead-in, but only when this pause is at or past the
        // furthest earlier one. Pausing at 30 s rewinds to 29 s; pausing again at 29.5 s resumes
        // with no second rewind.
        if (pauseTime >= minPauseTime) // Only On First Resume
        {
            additiveTime = audioSource.time > 1f ? 1f: audioSource.time;
            audioSource.time -= additiveTime;
        }
        audioSource.UnPause();

        isPaused = false;
        // Sets the offset so getRawTime continues from pauseTime minus the rewound amount, keeping
        // objects aligned with the rewound audio.
        dspOffset = Time.time - pauseTime + additiveTime;
    }

    float getRawTime()
    {
        return Time.time - dspOffset;
    }

    /// <summary>
    /// While paused, returns the frozen pauseTime. Otherwise it subtracts the calibration
    /// offsetDelay from raw time and floors the result at 0, so all negative lead-in times read as
    /// 0.
    /// </summary>
    public float getTime()
    {
        if (isPaused)
        {
            return pauseTime;
        }
        return Math.Max(0f, getRawTime() - CrossSceneDataStorage.instance.settingReadOnly.offsetDelay);
    }

    public float getBeats()
    {
        // Seconds to beats: 30 s at 120 bpm is 60 beats.
        return getTime() / 60f * bpm;
    }

    public float getNoteTime(SaberNote saberNote)
    {
        return (saberNote._time / bpm) * 60f;
    }

    public float getEventTime(SaberEvent saberEvent)
    {
        return (saberEvent._time / bpm) * 60f;
    }

    void Update()
    {

        List<SaberNote> removableNotes = new List<SaberNote>();


        // When the game clock and the audio clock differ by more than 0.1 s, the offset moves 20%
        // of the gap plus 10 ms toward the audio. With audio at 10.5 s and raw time at 10.3 s,
        // dspOffset shifts by 0.05 s and raw time reads 10.35 s.
        if (Math.Abs(audioSource.time - getRawTime()) > 0.1f && !isPaused)
        {

            Debug.Log("Adjustment");
            dspOffset -= ((audioSource.time - getRawTime()) * 0.2f + Math.Sign(audioSource.time - getRawTime()) * 0.010f);
        }

        // Stopped audio outside the lead-in while not paused means the clip has ended. The
        // tutorial loops through restart; otherwise scoring finishes with the note count. The
        // failure fade does not land here because isPaused is already true.
        if (!starting && (!audioSource.isPlaying) && (!isPaused))
        {
            if (CrossSceneDataStorage.instance.isTutorial)
            {
                restart();
                return;
            }
            else
            {
                ScoreManager.instance.onSongFinish(currentSong._notes.Count);
                return;
            }
        }
        if (audioSource.isPlaying)
        {
            starting = false;
        }



        foreach (SaberNote note in currentActiveNotes)
        {
            if (processedNotes.Contains(note))
            {
                continue;
            }

            var noteTime = (note._time / bpm) * 60f;

            // A spawned note is queued for removal when it leaves the window or its renderer
            // reports a cut; the removal waits until after the loop.
            if (currentActiveGameObjects.ContainsKey(note))
            {
                if (noteTime - getTime() > lookAhead || getTime() - noteTime > lookBack)
                {
                    removableNotes.Add(note);
                }
                else if (currentActiveGameObjects[note].GetComponent<SaberNoteRenderer>().hasCut)
                {
                    removableNotes.Add(note);
                }
            }
            // Inside the window, a note spawns on its first entry and is repositioned every frame,
            // even when already queued for removal this frame.
            if (noteTime - getTime() <= lookAhead && getTime() - noteTime <= lookBack)
            {
                if (!currentActiveGameObjects.ContainsKey(note))
                {
                    var go = SimplePool.Spawn(note._type == 3 ? bombPrefab : saberNotePrefab, Vector3.zero, Quaternion.identity);
                    go.GetComponent<SaberNoteRenderer>().setNote(note);
                    go.GetComponent<SaberNoteRenderer>().init();

                    currentActiveGameObjects.Add(note, go);
                }
                // t = (noteTime - now) / lookAhead is 1 (endPosition) when the note appears and 0
                // (startPosition) at its hit time. With lookAhead 1.5, a note 0.75 s away sits
                // halfway, and the unclamped lerp carries late notes past startPosition.
                currentActiveGameObjects[note].transform.position = Vector3.LerpUnclamped(startPosition.position, endPosition.position, (noteTime - getTime()) / lookAhead) + (XOffset * note._lineIndex) + (YOffset * note._lineLayer);
            }
        }

        foreach (SaberNote note in removableNotes)
        {
            // An uncut note whose time has passed counts as a miss (bombs excepted) and is marked
            // processed, and a cut note is marked processed. A note removed for any other reason
            // is only despawned and may spawn again.
            if (!currentActiveGameObjects[note].GetComponent<SaberNoteRenderer>().hasCut && getNoteTime(note) < getTime())
            {
                if (note._type != 3)
                {
                    ScoreManager.instance.miss(currentActiveGameObjects[note].transform.position);
                }
                processedNotes.Add(note);
            }
            else if (currentActiveGameObjects[note].GetComponent<SaberNoteRenderer>().hasCut)
            {
                processedNotes.Add(note);
            }
            SimplePool.Despawn(currentActiveGameObjects[note]);

            currentActiveGameObjects.Remove(note);
        }

        List<SaberObstacle> removableWalls = new List<SaberObstacle>();
        List<SaberObstacle> collidableWalls = new List<SaberObstacle>();
        int[] front = new int[4] { 0, 0, 0, 0 };//0123
        int[] top = new int[4] { 0, 0, 0, 0 };

        foreach (SaberObstacle wall in currentActiveWalls)
        {
            if (wall._duration < 0 || wall._width < 0) continue;
            var wallTime = (wall._time / bpm) * 60f;
            // Start and end times in seconds; the window test uses both, so a long wall stays
            // while any part of it is in range.
            var wallEndTime = ((wall._time + wall._duration) / bpm) * 60f;

            var centerTime = (wallTime + wallEndTime) / 2;

            if (currentActiveWallObjects.ContainsKey(wall))
            {
                if (wallTime > getTime() + lookAhead || wallEndTime < getTime() - lookBack)
                {
                    removableWalls.Add(wall);
                }
            }
            if (wallTime <= getTime() + lookAhead && wallEndTime >= getTime() - lookBack)
            {
                if (!currentActiveWallObjects.ContainsKey(wall))
                {
                    var go = SimplePool.Spawn(wallPrefab, Vector3.zero, Quaternion.identity);
                    // Length along z is the wall's duration as a share of lookAhead, times the z
                    // distance between the two positions: 0.75 s with lookAhead 1.5 over 10 units
                    // gives 5.
                    go.GetComponent<WallRenderer>().setScale(wall._width, (wall._type == 0) ? 4f : 1.8f, ((wallEndTime - wallTime) / lookAhead) * (endPosition.position.z- startPosition.position.z));
                    currentActiveWallObjects.Add(wall, go);
                }
                // Placing the wall at its centre time centres the scaled body between its start
                // and end times.
                Vector3 wallPosition = WallBaseOffset + Vector3.LerpUnclamped(startPosition.position, endPosition.position, (centerTime - getTime()) / lookAhead);

                // The lane offset uses only XOffset.x, plus half the width, so the wall spans
                // lanes lineIndex through lineIndex + width - 1.
                currentActiveWallObjects[wall].transform.position = wallPosition + new Vector3(XOffset.x * wall._lineIndex + (float)wall._width / 2, (wall._type == 0 ) ? 1f : 1.8f);

                // Walls starting within 0.15 s and not yet past lookBack mark their lanes as
                // blocked: front for full-height walls, top for crouch walls.
                if (wallTime <= getTime() + 0.15f && wallEndTime >= getTime() - lookBack && wall._duration > 0f && wall._width > 0)
                {
                    collidableWalls.Add(wall);

                    for (int i = wall._lineIndex; i < wall._lineIndex + wall._width; i++)
                    {
                        if (wall._type == 0)
                        {
                            front[i] = 1;
                        }
                        else
                        {
                            top[i] = 1;
                        }
                    }
                }
            }
        }

        foreach (SaberObstacle wall in removableWalls)
        {
            SimplePool.Despawn(currentActiveWallObjects[wall]);
            currentActiveWallObjects.Remove(wall);
        }
        float cameraOffsetX = 0f;
        float cameraOffsetY = 0f;

        switch (front.Sum())
        {
            // With at most one blocked lane, lane 0 shifts the camera by +0.5 and lane 3 by -0.5;
            // if both middle top lanes are blocked, the camera drops by 1.2.
            case 0:
            case 1:
                if (front[0] == 1)
                {
                    cameraOffsetX = 0.5f;
                }
                else if (front[3] == 1)
                {
                    cameraOffsetX = -0.5f;
                }
                if (top[1] == 1 && top[2] == 1)
                {
                    cameraOffsetY = -1.2f;
                }
                break;
            // A blocked pair at either edge shifts the camera a full unit the other way and lowers
            // it if a top wall covers that side; any other pair only lowers it when both middle
            // top lanes are blocked.
            case 2:
                if (front[0] == 1 && front[1] == 1)
                {
                    cameraOffsetX = 1f;
                    if (top[2] == 1 || top[3] == 1)
                    {
                        cameraOffsetY = -1.2f;
                    }
                }
                else if (front[2] == 1 && front[3] == 1)
                {
                    cameraOffsetX = -1f;
                    if (top[0] == 1 || top[1] == 1)
                    {
                        cameraOffsetY = -1.2f;
                    }
                }
                else if (top[1] == 1 && top[2] == 1)
                {
                    cameraOffsetY = -1.2f;
                }
                break;
            // Three blocked lanes move the camera to the free one at index - 1.5: front {1,1,0,1}
            // gives 0.5. A top wall in that lane also lowers it.
            case 3:
                int index = Array.IndexOf(front, 0);
                cameraOffsetX = (index - 1.5f);

                if (top[index] == 1)
                {
                    cameraOffsetY = -1.2f;
                }
                break;
            // All four blocked leaves x at 0.
            default:
                if (top[1] == 1 && top[2] == 1)
                {
                    cameraOffsetY = -1.2f;
                }
                break;
        }

        // The target falls back to (0, 0) on any frame with nothing blocking.
        cameraMover.currentTargetPosition = new Vector3(cameraOffsetX,cameraOffsetY);
    }


    /// <summary>
    /// Destroys, rather than despawns, the current note objects and swaps in the new list;
    /// processedNotes is left as it is.
    /// </summary>
    public void renderNotes(List<SaberNote> saberNotes)
    {
        foreach (GameObject obj in currentActiveGameObjects.Values)
        {
            Destroy(obj);
        }

        currentActiveGameObjects = new Dictionary<SaberNote, GameObject>();
        currentActiveNotes = saberNotes;
    }

    public void renderWalls(List<SaberObstacle> walls)
    {
        foreach (GameObject obj in currentActiveWallObjects.Values)
        {
            Destroy(obj);
        }
        currentActiveWalls = walls;
        currentActiveWallObjects = new Dictionary<SaberObstacle, GameObject>();
    }
}
