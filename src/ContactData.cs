using UnityEngine;

/// <summary>
/// A tire's ground contact: whether it touches, the surface type and its data, and where the
/// ground was found, with its distance along the tire's ray.
/// </summary>
public class ContactData
{
    public bool hit;
    public int type;
    public TrackData data;
    public Vector3 point;
    public Vector3 normal;
    public float distance;
}
