// Stand-in for the engine's colliders: nothing collides; a collider keeps whether it is enabled.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
    }
}
