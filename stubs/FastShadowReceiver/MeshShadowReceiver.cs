// Stand-in for the Fast Shadow Receiver plugin: a projector's shadow is cut out of a receiver
// mesh, found through a mesh tree. Nothing is drawn here; the receiver keeps what it is given,
// with the shadow-atlas cell fields of the game's own version of the plugin.
using UnityEngine;

namespace FastShadowReceiver
{
    /// <summary>
    /// The search tree built over a receiver mesh.
    /// </summary>
    public class MeshTreeBase : ScriptableObject
    {
    }

    public class MeshShadowReceiver : MonoBehaviour
    {
        public Transform meshTransform;
        public MeshTreeBase meshTree;

        /// <summary>
        /// The shadow's cell in the shadow atlas, in UV space, and its index among the atlas's
        /// columns and rows.
        /// </summary>
        public Rect uvRect;
        public int uvID;
        public int uvWidthCount;
        public int uvHeightCount;
    }
}
