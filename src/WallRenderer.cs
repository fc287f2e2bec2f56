/*
 * Sets the object's local scale from width, height and depth, one per axis.
 */
using UnityEngine;

public class WallRenderer : MonoBehaviour
{
    public void setScale(float width, float height, float depth)
    {
        transform.localScale = new Vector3(width, height, depth);
    }
}
