using UnityEngine;

/// <summary>
/// The sign-in reward menu's controller. finishNewGuider is set once the newcomer race has begun.
/// </summary>
public class SignInController : MonoBehaviour
{
    public static bool finishNewGuider;
}
