/*
 * Animates a button between normal, pressed and inactive looks. Awake records the colours of every
 * Graphic and TextMeshProUGUI under rootTransform and animates an Instantiate copy of normalState,
 * so the shared ButtonState assets are not changed. Pointer events and Update choose a target
 * state. Each frame DoAnimation eases t toward 1 and lerps the working copy toward the target.
 * UpdateButton then applies its scale and multiplies its bgColor into each recorded colour.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class ButtonHelper : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public float transitionSpeed = 5;
    public float transitionOutSpeed = 5;
    public ButtonState normalState;
    public ButtonState pressedState;
    public ButtonState inactiveState;

    public RectTransform rootTransform;

    Graphic[] graphicElements;
    TextMeshProUGUI[] texts;

    /// <summary>
    /// Index-aligned with graphicElements and recorded before any tint, so tints multiply the
    /// original colours instead of compounding.
    /// </summary>
    Color[] originalColors;
    Color[] originalTextColors;

    /// <summary>
    /// Working copy that is changed in place every frame; the state assets are only read.
    /// </summary>
    ButtonState currentState;
    ButtonState targetState;

    Selectable item;

    public event Action onButtonDown;
    public event Action onButtonUp;

    float t;
    bool animate;

    void Awake()
    {
        UpdateColors();

        currentState = Instantiate(normalState);
        item = GetComponent<Selectable>();

        UpdateButton();

        Button b = GetComponent<Button>();
        if (b != null)
        {
            // Every click of a Button on this object also plays the button sound through
            // SoundManager.Instance.
            b.onClick.AddListener(() => { SoundManager.Instance.PlayButtonSound(); });
        }
    }

    public void UpdateColors()
    {
        // TextMeshProUGUI is itself a Graphic, so each text is also in graphicElements and
        // receives the same tint from both loops.
        graphicElements = rootTransform.GetComponentsInChildren<Graphic>();
        texts = rootTransform.GetComponentsInChildren<TextMeshProUGUI>();

        originalColors = new Color[graphicElements.GetLength(0)];
        originalTextColors = new Color[texts.GetLength(0)];

        for (int i = 0; i < graphicElements.GetLength(0); i++)
        {
            originalColors[i] = graphicElements[i].color;
        }

        for (int i = 0; i < texts.GetLength(0); i++)
        {
            originalTextColors[i] = texts[i].color;
        }
    }

    void DoAnimation()
    {
        if (animate)
        {
            float tween = Time.unscaledDeltaTime * transitionSpeed;

            if (targetState == normalState)
            {
                tween = Time.unscaledDeltaTime * transitionOutSpeed;
            }

            // Example at 60 fps with speed 5: tween is about 0.083, so t goes 0.083, 0.16, 0.23
            // and passes 0.99 after about 53 frames. Unscaled time keeps it running when the time
            // scale is 0.
            t = Mathf.Lerp(t, 1, tween);

            // Snaps to 1 and stops, since the lerp alone would only approach 1.
            if (t >= 0.99f)
            {
                t = 1f;
                animate = false;
            }

            Animate(t);
        }
    }

    public virtual void Update()
    {
        DoAnimation();

        // Outside the pressed state, Update keeps the target in step with the Selectable's
        // interactable flag.
        if (targetState != pressedState)
        {
            if (item.interactable == false && targetState != inactiveState)
            {
                SetTargetState(inactiveState, 0);
            }
            else if (item.interactable == true && targetState != normalState)
            {
                SetTargetState(normalState, 0);
            }
        }
    }

    public void SetTargetState(ButtonState target, float t = 0f)
    {
        // Requesting the current target again does nothing, so repeated calls do not restart the
        // fade.
        if (target != null && targetState != target)
        {
            targetState = target;
            this.t = t;

            animate = true;
        }
    }

    public void OnPointerDown(PointerEventData e)
    {
        if (!item.interactable)
            return;

        if (onButtonDown != null)
            onButtonDown();

        SetTargetState(pressedState);
    }

    public void OnPointerUp(PointerEventData e)
    {
        // A button made non-interactable while held leaves the pressed look for the inactive one.
        if (!item.interactable)
        {
            SetTargetState(inactiveState);
            return;
        }

        if (onButtonUp != null)
            onButtonUp();

        SetTargetState(normalState);
    }

    public void Animate(float t)
    {
        if (targetState != null && currentState != null)
        {
            currentState.Lerp(targetState, t);
            UpdateButton();
        }
    }

    public void OnEnable()
    {
        // Resets to the normal look, or to the inactive look if not interactable; when
        // interactable this also fires onButtonUp.
        OnPointerUp(null);
    }

    void UpdateButton()
    {
        // Only scale and bgColor are applied here; angle and size are interpolated but not used in
        // this class.
        rootTransform.localScale = new Vector3(currentState.scale, currentState.scale, currentState.scale);

        for (int i = 0; i < graphicElements.GetLength(0); i++)
        {
            graphicElements[i].color = originalColors[i] * currentState.bgColor;
        }

        for (int i = 0; i < texts.GetLength(0); i++)
        {
            texts[i].color = originalTextColors[i] * currentState.bgColor;
        }
    }
}
