// Stand-in for the Dynamic Shadow Projector plugin's ShadowTextureRenderer: renders the shadow
// texture the projector casts. It keeps the shadow colour; nothing is rendered.
using UnityEngine;

namespace DynamicShadowProjector
{
    public class ShadowTextureRenderer : MonoBehaviour
    {
        public Color shadowColor;
    }
}
