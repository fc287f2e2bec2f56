using System.Collections;
using UnityEngine;

/// <summary>
/// The cut copy of a note: its two halves part across the swipe for a moment, then the copy is
/// destroyed.
/// </summary>
public class SlicedCube : MonoBehaviour
{
    public Transform leftHalf;
    public Transform rightHalf;
    public float partSpeed = 2f;
    public float lifeTime = 0.5f;

    public void Slice(Vector3 direction)
    {
        StartCoroutine(sliceCoroutine(Vector3.Cross(direction.normalized, Vector3.forward)));
    }

    private IEnumerator sliceCoroutine(Vector3 across)
    {
        for (float time = 0; time < lifeTime; time += Time.deltaTime)
        {
            leftHalf.position += across * partSpeed * Time.deltaTime;
            rightHalf.position -= across * partSpeed * Time.deltaTime;
            yield return null;
        }
        Destroy(gameObject);
    }
}
