/*
 * Loops two highlight sprites around the border of targetTransform. On the first LateUpdate the
 * rect's local corners are read once. StartAnimation then queues on the ActionHandler two edge
 * moves, scale pulses and fades for each sprite. It ends with a delay that calls StartAnimation
 * again, which clears the handler and restarts the loop. The corners are read only that once.
 */
using UnityEngine;
using VallaNex;
using System;

public class BorderHighlightController : MonoBehaviour
{
    public RectTransform targetTransform;
    public GameObject leftHighlight;
    public GameObject rightHighlight;

    /// <summary>
    /// Taken from the same GameObject in Start; every animation step is queued on it.
    /// </summary>
    ActionHandler actionHandler;

    bool init = false;

    public float speed = 1;
    public float opacity = 1;
    /// <summary>
    /// Filled by GetLocalCorners in the order bottom-left, top-left, top-right, bottom-right, so
    /// the left sprite runs up the left edge and across the top, and the right sprite runs down the
    /// right edge and across the bottom.
    /// </summary>
    Vector3[] corners = new Vector3[4];

    // Use this for initialization
    void Start()
    {
        actionHandler = GetComponent<ActionHandler>();
    }

    public void StartAnimation()
    {
        actionHandler.ClearActions();

        // Seconds per edge; each scale and fade pair splits it into two halves of 1 second.
        float time = 2;

        // Stretches the sprite fivefold along a vertical edge; widthScale does the same along a
        // horizontal edge, matching the order of each sprite's two moves.
        Vector2 heightScale = new Vector2(1, 5);
        Vector3 widthScale = new Vector2(5, 1);

        // Reset to a near-zero scale on every loop before the queued scale steps run.
        leftHighlight.transform.localScale = Vector3.one * 0.01f;
        rightHighlight.transform.localScale = Vector3.one * 0.01f;

        actionHandler
            .MoveTo(leftHighlight, corners[0], corners[1], time, Easing.EasingType.SINE_IN_OUT)
            .MoveTo(leftHighlight, corners[1], corners[2], time, Easing.EasingType.SINE_IN_OUT);

        // Each pulse grows to the stretched scale and back to 1 within one edge time, first
        // vertical and then horizontal.
        actionHandler
            .ScaleTo(leftHighlight, Vector2.one, heightScale, time/2, Easing.EasingType.SINE_IN)
            .ScaleTo(leftHighlight, heightScale, Vector2.one, time/2, Easing.EasingType.SINE_OUT)

            .ScaleTo(leftHighlight, Vector2.one, widthScale, time/2, Easing.EasingType.SINE_IN)
            .ScaleTo(leftHighlight, widthScale, Vector2.one, time/2, Easing.EasingType.SINE_OUT);

        // Fades from 0 up to opacity and back to 0 once per edge.
        actionHandler
            .FadeTo(leftHighlight, 0, opacity, time/2, Easing.EasingType.SINE_IN)
            .FadeTo(leftHighlight, opacity, 0, time/2, Easing.EasingType.SINE_OUT)

            .FadeTo(leftHighlight, 0, opacity, time/2, Easing.EasingType.SINE_IN)
            .FadeTo(leftHighlight, opacity, 0, time/2, Easing.EasingType.SINE_OUT);

        actionHandler
            .MoveTo(rightHighlight, corners[2], corners[3], time, Easing.EasingType.SINE_IN_OUT)
            .MoveTo(rightHighlight, corners[3], corners[0], time, Easing.EasingType.SINE_IN_OUT);

        actionHandler
            .ScaleTo(rightHighlight, Vector2.one, heightScale, time/2, Easing.EasingType.SINE_IN)
            .ScaleTo(rightHighlight, heightScale, Vector2.one, time/2, Easing.EasingType.SINE_OUT)

            .ScaleTo(rightHighlight, Vector2.one, widthScale, time/2, Easing.EasingType.SINE_IN)
            .ScaleTo(rightHighlight, widthScale, Vector2.one, time/2, Easing.EasingType.SINE_OUT);

        actionHandler
            .FadeTo(rightHighlight, 0, opacity, time/2, Easing.EasingType.SINE_IN)
            .FadeTo(rightHighlight, opacity, 0, time/2, Easing.EasingType.SINE_OUT)

            .FadeTo(rightHighlight, 0, opacity, time/2, Easing.EasingType.SINE_IN)
            .FadeTo(rightHighlight, opacity, 0, time/2, Easing.EasingType.SINE_OUT);

        // With time of 2, the 4 second delay equals two edge moves before the loop restarts.
        actionHandler
            .Delay(time * 2)
            .Func(gameObject, (GameObject go) => { StartAnimation(); }, null);
    }

    // Update is called once per frame
    void LateUpdate()
    {
        // The init flag makes this run on the first LateUpdate only; later frames do nothing.
        if (init == false)
        {
            init = true;
            targetTransform.GetLocalCorners(corners);

            StartAnimation();
        }
    }
}
