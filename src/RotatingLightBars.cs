/*
 * Spins two groups of light bars in opposite directions about their local x axis. The speed is set
 * by setSpeed and applied as degrees per frame. stop resets every bar to the rotation captured at
 * Start. Front bars come first in the combined array, so its indexes line up with
 * originalRotations.
 */
using System.Collections.Generic;
using UnityEngine;

public class RotatingLightBars : MonoBehaviour
{
    public GameObject[] frontLightBars;
    public GameObject[] rearLightBars;

    private GameObject[] allLightBars;


    private Quaternion[] originalRotations;

    private float currentSpeed;
    public GameObject[] getAllLightBars()
    {
        // Built on demand so callers can get the combined list before Start runs; Start rebuilds
        // it in the same front-then-rear order.
        if (allLightBars == null)
        {
            allLightBars = new GameObject[frontLightBars.Length + rearLightBars.Length];
            frontLightBars.CopyTo(allLightBars, 0);
            rearLightBars.CopyTo(allLightBars, frontLightBars.Length);
        }
        return allLightBars;
    }

    public void setSpeed(float targetSpeed)
    {
        currentSpeed = targetSpeed;
    }

    public void stop()
    {
        currentSpeed = 0;
        // Needs Start to have filled originalRotations, which it indexes with the same positions
        // as the combined array.
        for (int i = 0; i < allLightBars.Length; i++)
        {
            allLightBars[i].transform.rotation = originalRotations[i];
        }
    }

    void Start()
    {

        allLightBars = new GameObject[frontLightBars.Length + rearLightBars.Length];
        frontLightBars.CopyTo(allLightBars, 0);
        rearLightBars.CopyTo(allLightBars, frontLightBars.Length);

        originalRotations = new Quaternion[allLightBars.Length];
        for(int i = 0; i < allLightBars.Length; i++)
        {
            originalRotations[i] = allLightBars[i].transform.rotation;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Zero speed skips the frame, leaving bars at their last angle unless stop has reset them.
        if(currentSpeed == 0)
        {
            return;
        }

        foreach(GameObject lightBar in frontLightBars)
        {
            lightBar.transform.Rotate(Vector3.right, currentSpeed);
        }

        foreach (GameObject lightBar in rearLightBars)
        {
            lightBar.transform.Rotate(Vector3.right, -currentSpeed);
        }
    }
}
