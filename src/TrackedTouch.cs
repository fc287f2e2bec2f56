using System.Collections.Generic;
using UnityEngine;

public enum SaberNoteColor
{
    Any,
    Red,
    Blue,
    Bomb
}

/// <summary>
/// One finger (or the mouse) bound to a blade: its last input and world positions, in step, and
/// the note colour it may cut.
/// </summary>
public class TrackedTouch
{
    public List<Vector3> lastInputPositions;
    public List<Vector3> lastWorldPositions = new List<Vector3>();
    public GameObject bladeObject;
    public SaberNoteColor color;
    public float lastSuccessTime;
    public float lastSuccessZOffset;

    public TrackedTouch(List<Vector3> lastInputPositions, GameObject bladeObject, SaberNoteColor color)
    {
        this.lastInputPositions = lastInputPositions;
        this.bladeObject = bladeObject;
        this.color = color;
    }
}
