using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Eases the ScrollRect's vertical position to a target or, once the list is released, to the
/// nearest of its evenly spaced items (position 1 is the first item, 0 the last).
/// </summary>
public class ScrollSnap : MonoBehaviour
{
    public float speed = 10f;
    private int screens = 1;
    private float? targetV;

    public void setScreens(int screens)
    {
        this.screens = screens;
    }

    public void setTargetV(float target)
    {
        targetV = target;
    }

    public bool isLerping()
    {
        return targetV != null;
    }

    void Update()
    {
        ScrollRect scrollRect = GetComponent<ScrollRect>();
        float position = scrollRect.verticalNormalizedPosition;
        bool isHeld = Input.GetMouseButton(0) || Input.touchCount > 0;
        if (targetV == null && !isHeld && screens > 1 && scrollRect.velocity.sqrMagnitude <= 0.01f)
        {
            float nearest = Mathf.Round(position * (screens - 1)) / (screens - 1);
            if (Mathf.Abs(nearest - position) > 0.001f)
            {
                targetV = nearest;
            }
        }
        if (targetV != null)
        {
            position = Mathf.Lerp(position, targetV.Value, Time.deltaTime * speed);
            if (Mathf.Abs(position - targetV.Value) < 0.001f)
            {
                position = targetV.Value;
                targetV = null;
            }
            scrollRect.verticalNormalizedPosition = position;
        }
    }
}
