/*
 * Asset holding one button look. Lerp moves this object's own fields toward another state by
 * fraction t, in place.
 */
using UnityEngine;

public class ButtonState : ScriptableObject
{
	public Color bgColor;
	public float angle;
    public Vector2 size;
    public float scale;

	/// <summary>
	/// A t of 0 leaves the fields unchanged and a t of 1 copies lerpTo.
	/// </summary>
	public void Lerp( ButtonState lerpTo, float t)
	{
		bgColor = Color.Lerp(bgColor, lerpTo.bgColor, t);
		angle = Mathf.Lerp(angle, lerpTo.angle, t);
        size = Vector2.Lerp(size, lerpTo.size, t);
        scale = Mathf.Lerp(scale, lerpTo.scale, t);
	}
}
