using UnityEngine;

/// <summary>
/// Eases the camera toward its start position plus currentTargetPosition.
/// </summary>
public class CameraMover : MonoBehaviour
{
    public Vector3 currentTargetPosition;
    public float speed = 3f;
    private Vector3 basePosition;

    void Start()
    {
        basePosition = transform.localPosition;
    }

    void Update()
    {
        transform.localPosition = Vector3.Lerp(transform.localPosition, basePosition + currentTargetPosition, Time.deltaTime * speed);
    }
}
