/*
 * UI graphic that produces no vertices, so it draws nothing but still counts as a Graphic for
 * raycasts.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Season2
{
    public class EmptyRaycast : MaskableGraphic
    {
        protected EmptyRaycast()
        {
            useLegacyMeshGeneration = false;
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }
    }
}
