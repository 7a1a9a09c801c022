using UnityEngine;
using VallaNex;

/// <summary>
/// A dialog's pop animation: the content grows from nothing to full size when it shows, and
/// shrinks back to nothing when it hides.
/// </summary>
public class ContentAnimation : BaseTransition
{
    protected override ActionHandler.Chain Animate(ActionHandler.IQueue queue, bool show)
    {
        if (show)
        {
            return queue.ScaleTo(gameObject, Vector2.zero, Vector2.one, duration, Easing.EasingType.SINE_OUT);
        }
        return queue.ScaleTo(gameObject, Vector2.one, Vector2.zero, duration, Easing.EasingType.SINE_IN);
    }
}
