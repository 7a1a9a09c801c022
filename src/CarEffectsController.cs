using UnityEngine;

/// <summary>
/// The car's visual effects; its visibility helper tells whether any camera sees the car, which
/// the effects and the car's shadow follow.
/// </summary>
public class CarEffectsController : MonoBehaviour
{
    public CarVisibilityHelper visibilityHelper;
}
