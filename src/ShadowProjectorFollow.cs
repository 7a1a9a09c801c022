using UnityEngine;

/// <summary>
/// Keeps a shadow projector over its target: it follows the target across the ground and keeps its
/// own height.
/// </summary>
public class ShadowProjectorFollow : MonoBehaviour
{
    public Transform target;

    void LateUpdate()
    {
        if (target != null)
        {
            transform.position = new Vector3(target.position.x, transform.position.y, target.position.z);
        }
    }
}
