/*
 * Animates four highlight sprites along the four edges of targetTransform in a repeating loop. The
 * corners are read once on the first LateUpdate. StartAnimation then queues on the ActionHandler
 * one move, one scale pulse and one fade per sprite, with the up and down sprites each preceded by
 * a Delay of one edge time. It finishes with a delay that calls StartAnimation again. As a result,
 * left and right cover the vertical edges first, and up and down cover the horizontal edges
 * afterwards.
 */
using UnityEngine;
using VallaNex;
using System;

public class BorderHighlightControllerForRewardCard : MonoBehaviour
{
    public RectTransform targetTransform;
    public GameObject leftHighlight;
    public GameObject rightHighlight;
    public GameObject upHighlight;
    public GameObject downHighlight;

    /// <summary>
    /// Taken from the same GameObject in Start; every step below is queued on it.
    /// </summary>
    ActionHandler actionHandler;

    bool init = false;

    public float speed = 1;
    public float opacity = 1;
    /// <summary>
    /// GetLocalCorners fills these as bottom-left, top-left, top-right, bottom-right, so left runs
    /// up, up runs across the top, right runs down, and down runs across the bottom.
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

        // Seconds per edge; it is also the delay that holds back the up and down sprites.
        float time = 2;

        // heightScale is used for the sprites on vertical edges and widthScale for those on
        // horizontal edges, each stretching fivefold.
        Vector2 heightScale = new Vector2(1, 5);
        Vector3 widthScale = new Vector2(5, 1);

        // All four sprites restart from a near-zero scale on each loop.
        leftHighlight.transform.localScale = Vector3.one * 0.01f;
        rightHighlight.transform.localScale = Vector3.one * 0.01f;
        upHighlight.transform.localScale = Vector3.one * 0.01f;
        downHighlight.transform.localScale = Vector3.one * 0.01f;

        //LEFT

        //positions
        actionHandler
            .MoveTo(leftHighlight, corners[0], corners[1], time, Easing.EasingType.SINE_IN_OUT);

        //scale
        actionHandler
            .ScaleTo(leftHighlight, Vector2.one, heightScale, time / 2, Easing.EasingType.SINE_IN)
            .ScaleTo(leftHighlight, heightScale, Vector2.one, time / 2, Easing.EasingType.SINE_OUT);

        //alpha
        actionHandler
            .FadeTo(leftHighlight, 0, opacity, time / 2, Easing.EasingType.SINE_IN)
            .FadeTo(leftHighlight, opacity, 0, time / 2, Easing.EasingType.SINE_OUT);



        //UP

        //positions
        actionHandler
            .Delay(time)
            .MoveTo(upHighlight, corners[1], corners[2], time, Easing.EasingType.SINE_IN_OUT);

        //scale
        actionHandler
            .Delay(time)
            .ScaleTo(upHighlight, Vector2.one, widthScale, time / 2, Easing.EasingType.SINE_IN)
            .ScaleTo(upHighlight, widthScale, Vector2.one, time / 2, Easing.EasingType.SINE_OUT);

        //alpha
        actionHandler
            .Delay(time)
            .FadeTo(upHighlight, 0, opacity, time / 2, Easing.EasingType.SINE_IN)
            .FadeTo(upHighlight, opacity, 0, time / 2, Easing.EasingType.SINE_OUT);




        //RIGHT

        //positions
        actionHandler
            .MoveTo(rightHighlight, corners[2], corners[3], time, Easing.EasingType.SINE_IN_OUT);

        // Vertical stretch, since the right sprite runs from top-right to bottom-right.
        actionHandler
            .ScaleTo(rightHighlight, Vector2.one, heightScale, time / 2, Easing.EasingType.SINE_IN)
            .ScaleTo(rightHighlight, heightScale, Vector2.one, time / 2, Easing.EasingType.SINE_OUT);

        //alpha
        actionHandler
            .FadeTo(rightHighlight, 0, opacity, time / 2, Easing.EasingType.SINE_IN)
            .FadeTo(rightHighlight, opacity, 0, time / 2, Easing.EasingType.SINE_OUT);





        //DOWN

        //positions
        actionHandler
            .Delay(time)
            .MoveTo(downHighlight, corners[3], corners[0], time, Easing.EasingType.SINE_IN_OUT);

        //scale
        actionHandler
            .Delay(time)
            .ScaleTo(downHighlight, Vector2.one, widthScale, time / 2, Easing.EasingType.SINE_IN)
            .ScaleTo(downHighlight, widthScale, Vector2.one, time / 2, Easing.EasingType.SINE_OUT);

        //alpha
        actionHandler
            .Delay(time)
            .FadeTo(downHighlight, 0, opacity, time / 2, Easing.EasingType.SINE_IN)
            .FadeTo(downHighlight, opacity, 0, time / 2, Easing.EasingType.SINE_OUT);   



        // With time of 2, the 4 second delay covers the 2 second hold plus the 2 second move of
        // the up and down sprites.
        actionHandler
            .Delay(time * 2)
            .Func(gameObject, (GameObject go) => { StartAnimation(); }, null);
    }

    // Update is called once per frame
    void LateUpdate()
    {
        // Runs only on the first LateUpdate because of the init flag.
        if (init == false)
        {
            init = true;
            targetTransform.GetLocalCorners(corners);

            StartAnimation();
        }
    }
}
