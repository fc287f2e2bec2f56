/*
 * Animates rings in steps. rotate advances a shared target angle, and each frame every ring eases
 * toward it plus a fixed per-ring offset. Rings after the first follow after a delay proportional
 * to their index. With hasZoom set, zoom toggles the rings between their starting spacing and half
 * of it.
 */
using UnityEngine;

public class RingLightBars : MonoBehaviour
{
    public GameObject[] lightBars;
    public GameObject[] rings;

    private Quaternion[] originalRotations;

    public float angularSpeed = 1;

    public float rotateDegrees = 90;
    public float rotationDelay;
    public float offsetPerRing;

    float lastRotateTime;
    float lastTargetRotationDegrees;
    float targetRotationDegrees;

    Vector3 firstPosition;
    Vector3 positionDiff;
    public bool isZoomed;
    public bool hasZoom;

    public void rotate()
    {
        lastTargetRotationDegrees = targetRotationDegrees;
        targetRotationDegrees += rotateDegrees;
        // Keeps the target within 0 to 360; with 90 degree steps it cycles 90, 180, 270, 0, and
        // LerpAngle below takes the short way across the wrap.
        targetRotationDegrees %= 360.0f;
        lastRotateTime = Time.time;
    }

    public void zoom()
    {
        isZoomed = !isZoomed;
    }

    void Start()
    {

        originalRotations = new Quaternion[rings.Length];
        for(int i = 0; i < rings.Length; i++)
        {
            originalRotations[i] = rings[i].transform.rotation;
        }
        if (hasZoom)
        {
            // Zoom positions come from the spacing of the first two rings, so hasZoom needs at
            // least two rings.
            firstPosition = rings[0].transform.position;
            positionDiff = rings[1].transform.position - rings[0].transform.position;
        }
    }

    // Update is called once per frame
    void Update()
    {
        for(int i = 0; i < rings.Length; i++)
        {
            // Ring 0 takes the target directly. Ring i reaches it rotationDelay * i seconds after
            // rotate; e.g. with rotationDelay 0.1, ring 3 is halfway 0.15 s after the call.
            // LerpAngle clamps its factor, so the ring then holds the target.
            float targetRotation = i == 0 ? targetRotationDegrees : Mathf.LerpAngle(lastTargetRotationDegrees, targetRotationDegrees, (Time.time - lastRotateTime) / (rotationDelay * i));
            targetRotation += offsetPerRing * i;

            rings[i].transform.localRotation = Quaternion.Lerp(rings[i].transform.localRotation, Quaternion.Euler(0, 0, targetRotation), Time.deltaTime * angularSpeed);

            if (hasZoom)
            {
                // When zoomed, ring i sits at half its normal distance from ring 0; e.g. ring 4
                // moves to where ring 2 started.
                Vector3 targetPosition = isZoomed ? firstPosition + positionDiff * i / 2 : firstPosition + positionDiff * i;
                rings[i].transform.position = Vector3.Lerp(rings[i].transform.position, targetPosition, Time.deltaTime * 3);
            }
        }
    }
}
