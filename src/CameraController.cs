using UnityEngine;

/// <summary>
/// The race camera: it follows its target (the player's car) from an offset in the target's own
/// frame and looks at it.
/// </summary>
public class CameraController : MonoBehaviour
{
    public static CameraController Instance;

    public Transform target;

    /// <summary>
    /// Where the camera sits relative to the target, e.g. up and behind it.
    /// </summary>
    public Vector3 offset;

    void Awake()
    {
        Instance = this;
    }

    void LateUpdate()
    {
        // In a race the camera follows the player's car once the race has seated the player.
        if (target == null && GameManager.Instance != null && GameManager.Instance.PlayerCar != null)
        {
            target = GameManager.Instance.PlayerCar.transform;
        }
        if (target != null)
        {
            transform.position = target.position + target.rotation * offset;
            transform.LookAt(target);
        }
    }
}
