using UnityEngine;
using UnityEngine.UI;
using VallaNex;
using Xunit;

/// <summary>
/// Timed action chains, the button look and the settings, run through frames.
/// </summary>
public class ActionTests : EngineTest
{
    static void Near(Vector3 expected, Vector3 actual) =>
        Assert.True(Vector3.Distance(expected, actual) < 0.01f, "expected " + expected + ", got " + actual);

    [Fact]
    public void BorderHighlightCirclesTheRectangleAndLoops()
    {
        var target = new GameObject("card").AddComponent<RectTransform>();
        target.sizeDelta = new Vector2(200, 100);
        var left = new GameObject("left");
        Image leftImage = left.AddComponent<Image>();
        var right = new GameObject("right");
        right.AddComponent<Image>();
        var go = new GameObject("glow");
        go.AddComponent<ActionHandler>();
        var glow = go.AddComponent<BorderHighlightController>();
        glow.targetTransform = target;
        glow.leftHighlight = left;
        glow.rightHighlight = right;

        // The first frame's LateUpdate starts the lap; 1 s later the left glow is halfway up the
        // left edge, stretched tall and faded in, and the right one halfway down the right edge.
        Frames(5, 0.25f);
        Near(new Vector3(-100, 0, 0), left.transform.localPosition);
        Near(new Vector3(100, 0, 0), right.transform.localPosition);
        Near(new Vector3(1, 5, 0), new Vector3(left.transform.localScale.x, left.transform.localScale.y, 0));
        Assert.Equal(1f, leftImage.color.a, 3);

        // At 3 s it is halfway along the top, stretched wide.
        Frames(8, 0.25f);
        Near(new Vector3(0, 50, 0), left.transform.localPosition);
        Assert.Equal(5f, left.transform.localScale.x, 3);

        // The lap ends at 4 s and starts again from the first corner.
        Frames(5, 0.25f);
        Assert.Equal(-100f, left.transform.localPosition.x, 3);
        Assert.True(left.transform.localPosition.y < -40f);
    }

    static ButtonState State(float scale, Color color)
    {
        var state = ScriptableObject.CreateInstance<ButtonState>();
        state.scale = scale;
        state.bgColor = color;
        return state;
    }

    [Fact]
    public void ButtonHelperShowsPressedNormalAndInactive()
    {
        var go = new GameObject("button");
        go.SetActive(false);
        Button button = go.AddComponent<Button>();
        var root = new GameObject("root").AddComponent<RectTransform>();
        root.SetParent(go.transform);
        Image image = root.gameObject.AddComponent<Image>();
        image.color = new Color(1, 0.5f, 0.5f, 1);
        var helper = go.AddComponent<ButtonHelper>();
        helper.normalState = State(1f, Color.white);
        helper.pressedState = State(0.9f, Color.gray);
        helper.inactiveState = State(1f, new Color(1, 1, 1, 0.5f));
        helper.rootTransform = root;
        go.SetActive(true);

        helper.OnPointerDown(null);
        Frames(60);
        Assert.Equal(0.9f, root.localScale.x, 3);
        Assert.Equal(0.25f, image.color.g, 3);

        helper.OnPointerUp(null);
        Frames(60);
        Assert.Equal(1f, root.localScale.x, 3);
        Assert.Equal(0.5f, image.color.g, 3);

        button.interactable = false;
        Frames(60);
        Assert.Equal(0.5f, image.color.a, 3);
    }
}
