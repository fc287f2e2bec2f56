/*
 * Turns mouse or touch swipes into blade movement and note cuts. Each frame Update chooses the
 * mouse (desktop, button held) or the touches, raycasts the screen point onto the "cutScreen"
 * layer, and keeps per-finger TrackedTouch state in trackedTouches. ProcessInputPosition moves
 * that touch's blade to the hit point. Once two earlier samples exist, it asks testIfSuccessfulCut
 * and then testIfUnsuccessfulCut whether a note on the "notes" layer was struck, and reports the
 * result to ScoreManager. A touch starts with colour Any and locks to the colour of the first note
 * it cuts, which pushes a second touch to the opposite colour.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
/// <summary>
/// Turn on particle emitters when the input registers.
/// </summary>
public class CutController : MonoBehaviour
{
    /// <summary>
    /// Blades are assigned per touch: the first touch or the mouse takes firstBladeObject, and a
    /// second concurrent finger takes whichever of the two blades the first is not using.
    /// </summary>
    public GameObject firstBladeObject;
    public GameObject secondBladeObject;
    /// <summary>
    /// Trail materials show a touch's colour lock: yellow while the touch is still Any, then blue
    /// or red once a cut or the other touch has fixed it.
    /// </summary>
    public Material redBladeMaterial;
    public Material blueBladeMaterial;
    public Material yellowBladeMaterial;
    /// <summary>
    /// Hit particle prefabs are spawned from SimplePool, while the sliced-cube prefabs below are
    /// instantiated anew for every good cut.
    /// </summary>
    public GameObject blueNoteHitObject;
    public GameObject redNoteHitObject;
    public GameObject badHitObject;
    public GameObject cutBlueObject;
    public GameObject cutRedObject;
    public SaberSongRenderer songRenderer;
    /// <summary>
    /// Set while vibrateCoroutine runs, so overlapping requests inside its short window are dropped
    /// rather than queued.
    /// </summary>
    private bool isVibrating;
    /// <summary>
    /// Keyed by finger id, or 0 for the mouse; touch handling skips any finger beyond the second,
    /// so it holds at most two entries from touches.
    /// </summary>
    private Dictionary<int, TrackedTouch> trackedTouches = new Dictionary<int, TrackedTouch>();
    /// <summary>
    /// While set, Update clears all tracking every frame, so no touch ever gathers the two earlier
    /// samples a cut test needs and nothing is cut.
    /// </summary>
    private bool isPaused;

    void Start()
    {
        if (Application.platform == RuntimePlatform.XboxOne)
        {
            Handheld.Vibrate();
        }
        Application.targetFrameRate = 60;
        // Eight pooled copies of each hit effect exist up front, so the first hits of a song spawn
        // from the pool instead of instantiating.
        SimplePool.Preload(blueNoteHitObject, 8);
        SimplePool.Preload(redNoteHitObject, 8);
    }

    public void setPaused(bool isPaused)
    {
        this.isPaused = isPaused;
    }

    void Update()
    {
        if(isPaused)
        {
            trackedTouches.Clear();
        }

        // The mouse counts only on desktop devices and only while the left button is held;
        // otherwise touches are used.
        if (SystemInfo.deviceType == DeviceType.Desktop && Input.GetMouseButton(0))
        {
            ProcessMouseInput();
        }
        else if (Input.touchCount > 0)
        {
            ProcessTouchInput();
        }
        else
        {
            // With no input, every swipe ends, so the next press starts with empty history and a
            // hidden trail.
            trackedTouches.Clear();
        }
    }

    private Vector2 NearestPointOnLine(Vector2 linePnt, Vector2 lineDir, Vector2 pnt)
    {
        lineDir.Normalize();//this needs to be a unit vector
        var v = pnt - linePnt;
        var d = Vector2.Dot(v, lineDir);
        return linePnt + lineDir * d;
    }

    /// <summary>
    /// Every new first swipe gets the first blade, a yellow trail and colour Any, wherever it
    /// lands.
    /// </summary>
    private TrackedTouch GetTrackedTouchFromPosition(RaycastHit hit)
    {
        firstBladeObject.GetComponent<TrailRenderer>().material = yellowBladeMaterial;
        return new TrackedTouch(new List<Vector3>(), firstBladeObject, SaberNoteColor.Any);
    }

    /// <summary>
    /// inputPosition is in screen pixels and drives swipe direction and speed, while hit.point is
    /// the world position on the cut screen that places the blade.
    /// </summary>
    private void ProcessInputPosition(RaycastHit hit, TrackedTouch touch, Vector3 inputPosition)
    {
        GameObject bladeObject = touch.bladeObject;
        Vector3 hitPosition = hit.point;
        bladeObject.transform.position = hit.point;
        // A new swipe only records samples with its trail hidden until two earlier positions
        // exist, so the first two frames of every swipe can never cut.
        if (touch.lastInputPositions.Count > 1)
        {
            bladeObject.GetComponent<TrailRenderer>().enabled = true;
            hitPosition = bladeObject.transform.position;
            RaycastHit boxHit;
            // Screen-space movement since the previous frame; it orients the effects, slices the
            // cube and is compared with the note's direction for scoring.
            Vector3 direction = inputPosition - touch.lastInputPositions[touch.lastInputPositions.Count - 1];
            GameObject successfulCut = testIfSuccessfulCut(inputPosition, touch, out boxHit);
            if (successfulCut != null)
            {
                touch.lastSuccessTime = Time.time;
                SaberNoteRenderer saberNoteRenderer = successfulCut.GetComponent<SaberNoteRenderer>();
                successfulCut.SetActive(false);
                var hitObject = SimplePool.Spawn(saberNoteRenderer.color == SaberNoteColor.Blue ? blueNoteHitObject : redNoteHitObject, successfulCut.transform.position, Quaternion.identity);
                hitObject.GetComponent<ParticleSystem>().time = 0;
                hitObject.GetComponent<ParticleSystem>().Play();
                var cutObject = Instantiate(saberNoteRenderer.color == SaberNoteColor.Blue ? cutBlueObject : cutRedObject, successfulCut.transform.position, successfulCut.transform.rotation);
                hitObject.transform.position = successfulCut.transform.position;
                // Rotation about Z makes the effect's up axis follow the swipe; for example, a
                // swipe straight right, direction (1,0), gives a signed angle of -90 degrees.
                hitObject.transform.localEulerAngles = new Vector3(0, 0, Vector3.SignedAngle(Vector3.up, direction, Vector3.forward));
                cutObject.transform.localEulerAngles = new Vector3(0, 0, Vector3.SignedAngle(Vector3.up, direction, Vector3.forward));
                cutObject.GetComponent<SlicedCube>().Slice(direction);
                successfulCut.GetComponent<SaberNoteRenderer>().hasCut = true;
                // Only the first cut of a swipe locks its colour; later cuts leave the colour
                // alone.
                if (touch.color == SaberNoteColor.Any)
                {
                    touch.color = saberNoteRenderer.color;
                    touch.bladeObject.GetComponent<TrailRenderer>().material = saberNoteRenderer.color == SaberNoteColor.Blue ? blueBladeMaterial : redBladeMaterial;
                    // With two touches, the other one is forced to the opposite colour, even if it
                    // had already locked a colour of its own.
                    if (trackedTouches.Count > 1)
                    {
                        var otherTouch = trackedTouches.Values.First(possibleTouch => possibleTouch != touch);
                        otherTouch.color = saberNoteRenderer.color == SaberNoteColor.Blue ? SaberNoteColor.Red : SaberNoteColor.Blue;
                        otherTouch.bladeObject.GetComponent<TrailRenderer>().material = otherTouch.color == SaberNoteColor.Blue ? blueBladeMaterial : redBladeMaterial;
                    }
                }


                // Directionless notes pass Vector3.one as their expected direction, and the note's
                // scheduled time is passed along with the current song time.
                ScoreManager.instance.goodCut(direction, saberNoteRenderer.direction.HasValue ? saberNoteRenderer.direction.Value : Vector3.one, songRenderer.getNoteTime(saberNoteRenderer.saberNote), songRenderer.getTime(), hitPosition);

            }
            else
            {
                // Only checked when no good cut was found this frame.
                GameObject unsuccessfulCut = testIfUnsuccessfulCut(inputPosition, touch, out boxHit);
                // A bad hit within 0.05 seconds of this touch's last good cut is ignored, so a
                // note clipped right after a good cut costs nothing.
                if (unsuccessfulCut != null && Time.time - touch.lastSuccessTime > 0.05f)
                {
                    unsuccessfulCut.SetActive(false);
                    unsuccessfulCut.GetComponent<SaberNoteRenderer>().hasCut = true;
                    ScoreManager.instance.badCut(hitPosition);
                }
            }
        }
        else
        {
            // Trail hidden while the swipe has too little history.
            bladeObject.GetComponent<TrailRenderer>().enabled = false;
        }

        // Screen and world histories stay index-aligned and are trimmed together to the five
        // latest samples.
        touch.lastInputPositions.Add(inputPosition);
        touch.lastWorldPositions.Add(bladeObject.transform.position);
        while (touch.lastInputPositions.Count > 5)
        {
            touch.lastInputPositions.RemoveAt(0);
            touch.lastWorldPositions.RemoveAt(0);
        }
        // The success offset decays by 0.1 per processed frame and is reset once it is no longer
        // positive; for example, 0.35 goes to 0.25, 0.15, 0.05, about -0.05, then 0.
        if (touch.lastSuccessZOffset > 0)
        {
            touch.lastSuccessZOffset -= 0.1f;
        }
        else
        {
            touch.lastSuccessZOffset = 0;
        }
    }

    private GameObject testIfSuccessfulCut(Vector3 inputPosition, TrackedTouch touch, out RaycastHit boxHit)
    {

        Vector3 lastDirection = inputPosition - touch.lastInputPositions[touch.lastInputPositions.Count - 1];
        // Movement under 3 pixels since the last frame is too slow to cut anything.
        if (lastDirection.magnitude < 3)
        {
            boxHit = new RaycastHit();
            return null;
        }
        float offset = 2;
        Vector3 currentBladePosition = touch.bladeObject.transform.position;
        Vector3 lastBladePosition = touch.lastWorldPositions[touch.lastWorldPositions.Count - 1];
        // Extrapolates one frame ahead: at 60 fps, deltaTime times 60 is about 1, so the target
        // lies one frame's blade movement beyond the current position.
        var targetPosition = currentBladePosition + (currentBladePosition - lastBladePosition) * Time.deltaTime * 60;
        // Sweeps a 0.4-radius capsule along the blade's path, starting 2 units in front in +Z and
        // casting 4 units back, so notes slightly ahead of or behind the blade plane are found.
        if (Physics.CapsuleCast(currentBladePosition + offset * Vector3.forward, targetPosition + offset * Vector3.forward, 0.4f, Vector3.back, out boxHit, 2 * offset, 1 << LayerMask.NameToLayer("notes")))
        {
            float threshold = currentBladePosition.z + 2 * songRenderer.distanceMultiplier;
            float actualThreshold = threshold;
            // After a recent deep success, the reach shrinks: blade z 0 and distanceMultiplier 1
            // give threshold 2, and an offset of 1.4 lowers it to 2 - 1.4 + 0.5 = 1.1.
            if (touch.lastSuccessZOffset > 0.5f)
            {
                actualThreshold = threshold - touch.lastSuccessZOffset + 0.5f;
            }
            SaberNoteRenderer saberNoteRenderer = boxHit.collider.GetComponent<SaberNoteRenderer>();
            // Directionless notes only need to be within reach; directional ones also need a swipe
            // within 60 degrees of their direction and get 0.5 extra reach.
            if ((!saberNoteRenderer.direction.HasValue && saberNoteRenderer.transform.position.z < actualThreshold) || (saberNoteRenderer.direction.HasValue && Vector3.Angle(lastDirection, saberNoteRenderer.direction.Value) < 60f && saberNoteRenderer.transform.position.z < actualThreshold + 0.5f))
            {
                // Matching colour cuts, and an unlocked touch cuts any note except a bomb.
                if (saberNoteRenderer.color == touch.color || (touch.color == SaberNoteColor.Any && saberNoteRenderer.color != SaberNoteColor.Bomb))
                {
                    StartCoroutine(vibrateCoroutine());
                    // Records how far inside the reach the note was: a threshold of 2 and a note
                    // at z 0.5 give an offset of 1.5, unless the decayed previous offset is
                    // larger.
                    touch.lastSuccessZOffset = Mathf.Max(touch.lastSuccessZOffset - 0.05f, threshold - saberNoteRenderer.transform.position.z);
                    return boxHit.collider.gameObject;
                }
            }
        }


        // Second attempt from the camera along the ray through the touch point, reaching twice the
        // camera-to-blade distance, with the same acceptance rules as above.
        Vector3 cameraPosition = Camera.main.transform.position;
        var cameraTargetPosition = cameraPosition + (currentBladePosition - lastBladePosition) * Time.deltaTime * 60;
        if (Physics.CapsuleCast(Camera.main.transform.position, cameraTargetPosition, 0.4f, Camera.main.ScreenPointToRay(inputPosition).direction, out boxHit, Vector3.Distance(Camera.main.transform.position, touch.bladeObject.transform.position) * 2, 1 << LayerMask.NameToLayer("notes")))
        {
            float threshold = currentBladePosition.z + 2 * songRenderer.distanceMultiplier;
            float actualThreshold = threshold;
            if (touch.lastSuccessZOffset > 0.5f)
            {
                actualThreshold = threshold - touch.lastSuccessZOffset + 0.5f;
            }
            SaberNoteRenderer saberNoteRenderer = boxHit.collider.GetComponent<SaberNoteRenderer>();
            if ((!saberNoteRenderer.direction.HasValue && saberNoteRenderer.transform.position.z < actualThreshold) || (saberNoteRenderer.direction.HasValue && Vector3.Angle(lastDirection, saberNoteRenderer.direction.Value) < 60f && saberNoteRenderer.transform.position.z < actualThreshold + 0.5f))
            {
                if (saberNoteRenderer.color == touch.color || (touch.color == SaberNoteColor.Any && saberNoteRenderer.color != SaberNoteColor.Bomb))
                {
                    StartCoroutine(vibrateCoroutine());
                    touch.lastSuccessZOffset = Mathf.Max(touch.lastSuccessZOffset - 0.05f, threshold - saberNoteRenderer.transform.position.z);
                    return boxHit.collider.gameObject;
                }
            }
        }
        return null;
    }

    private IEnumerator vibrateCoroutine()
    {
        if (isVibrating)
        {
            yield break;
        }
        isVibrating = true;
        // Vibration begins one frame after the request, and the flag stays set 0.01 seconds
        // longer.
        yield return null;
        Vibrator.instance.vibrate(CrossSceneDataStorage.instance.settings.vibrationStrength);
        yield return new WaitForSeconds(0.01f);
        isVibrating = false;
    }

    /// <summary>
    /// Unlike the good-cut test, there is no minimum swipe speed here.
    /// </summary>
    private GameObject testIfUnsuccessfulCut(Vector3 inputPosition, TrackedTouch touch, out RaycastHit boxHit)
    {
        Vector3 lastDirection = inputPosition - touch.lastInputPositions[touch.lastInputPositions.Count - 1];
        float offset = 1;
        Vector3 currentBladePosition = touch.bladeObject.transform.position;
        // A single ray from 1 unit in front of the blade, 2 units back, so only notes close to the
        // blade point count.
        if (Physics.Raycast(currentBladePosition + offset * Vector3.forward, Vector3.back, out boxHit, 2 * offset, 1 << LayerMask.NameToLayer("notes")))
        {
            SaberNoteRenderer saberNoteRenderer = boxHit.collider.GetComponent<SaberNoteRenderer>();
            if (saberNoteRenderer.transform.position.z < currentBladePosition.z - touch.lastSuccessZOffset + 0.5f)
            {
                // A hit is bad when it goes against a directional note by 60 degrees or more, when
                // a locked touch hits the other colour, or when it hits a bomb.
                if ((saberNoteRenderer.direction.HasValue && Vector3.Angle(lastDirection, saberNoteRenderer.direction.Value) >= 60f) || (saberNoteRenderer.color != touch.color && touch.color != SaberNoteColor.Any) || saberNoteRenderer.color == SaberNoteColor.Bomb)
                {
                	return boxHit.collider.gameObject;
                }
            }
        }
        return null;
    }

    private void ProcessMouseInput()
    {
        RaycastHit hit;
        LayerMask mask = (1 << LayerMask.NameToLayer("cutScreen"));
        if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, mask))
        {
            // The mouse always uses key 0 and is created only when nothing is tracked.
            if (trackedTouches.Count == 0)
            {
                trackedTouches[0] = GetTrackedTouchFromPosition(hit);
            }
            ProcessInputPosition(hit, trackedTouches[0], Input.mousePosition);
        }
        else
        {
            // Moving off the cut screen ends the mouse swipe.
            trackedTouches.Clear();
        }
    }
    private void ProcessTouchInput()
    {
        for (int i = 0; i < Input.touchCount; i++)
        {
            Touch touch = Input.GetTouch(i);
            // A lifted or cancelled finger hides its trail and releases its blade for the next
            // finger.
            if(touch.phase == TouchPhase.Canceled || touch.phase == TouchPhase.Ended)
            {
                if (trackedTouches.ContainsKey(touch.fingerId))
                {
                    trackedTouches[touch.fingerId].bladeObject.GetComponent<TrailRenderer>().enabled = false;
                    trackedTouches.Remove(touch.fingerId);
                }
            }
            else
            {
                RaycastHit hit;
                LayerMask mask = (1 << LayerMask.NameToLayer("cutScreen"));
                if(Physics.Raycast(Camera.main.ScreenPointToRay(touch.position), out hit, Mathf.Infinity, mask))
                {
                    if (!trackedTouches.ContainsKey(touch.fingerId))
                    {
                        // A second finger takes the free blade and the colour opposite the first
                        // touch's lock, or yellow Any if the first is still unlocked.
                        if (trackedTouches.Count == 1)
                        {
                            GameObject useBlade = trackedTouches.Values.First().bladeObject == firstBladeObject ? secondBladeObject : firstBladeObject;
                            if (trackedTouches.Values.Any(trackedTouch => trackedTouch.color == SaberNoteColor.Blue))
                            {
                                useBlade.GetComponent<TrailRenderer>().material = redBladeMaterial;
                                trackedTouches[touch.fingerId] = new TrackedTouch(new List<Vector3>(), useBlade, SaberNoteColor.Red);
                            }
                            else if (trackedTouches.Values.Any(trackedTouch => trackedTouch.color == SaberNoteColor.Red))
                            {
                                useBlade.GetComponent<TrailRenderer>().material = blueBladeMaterial;
                                trackedTouches[touch.fingerId] = new TrackedTouch(new List<Vector3>(), useBlade, SaberNoteColor.Blue);
                            }
                            else
                            {
                                useBlade.GetComponent<TrailRenderer>().material = yellowBladeMaterial;
                                trackedTouches[touch.fingerId] = new TrackedTouch(new List<Vector3>(), useBlade, SaberNoteColor.Any);
                            }
                        }
                        else if (trackedTouches.Count == 0)
                        {
                            trackedTouches[touch.fingerId] = GetTrackedTouchFromPosition(hit);
                        }
                        else
                        {
                            // A third simultaneous finger is ignored.
                            continue;
                        }
                    }
                    ProcessInputPosition(hit, trackedTouches[touch.fingerId], touch.position);
                }
                else
                {
                    // A finger sliding off the cut screen ends its swipe; it starts over if it
                    // comes back.
                    if (trackedTouches.ContainsKey(touch.fingerId))
                    {
                        if (trackedTouches[touch.fingerId].bladeObject.GetComponent<TrailRenderer>() != null)
                        {
                            trackedTouches[touch.fingerId].bladeObject.GetComponent<TrailRenderer>().enabled = false;
                        }
                        trackedTouches.Remove(touch.fingerId);
                    }
                }
            }
        }
    }
}
