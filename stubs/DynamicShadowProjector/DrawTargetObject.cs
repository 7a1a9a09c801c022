// Stand-in for the Dynamic Shadow Projector plugin's DrawTargetObject: the component that draws a
// target object into the projector's shadow texture. It keeps its target; nothing is drawn.
using UnityEngine;

namespace DynamicShadowProjector
{
    public class DrawTargetObject : MonoBehaviour
    {
        /// <summary>
        /// The object whose shadow is drawn.
        /// </summary>
        public Transform target;
    }
}
