/*
 * Provides an invisible UI graphic that draws no geometry but, as a Graphic, can still be hit by
 * UI raycasts and receive pointer events.
 */
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.UI
{
    /// <summary>
    /// Simple empty graphic for raycast target.
    /// </summary>
    [RequireComponent(typeof(CanvasRenderer))]
    public class Empty4Raycast : MaskableGraphic
    {
        protected Empty4Raycast()
        {
            useLegacyMeshGeneration = false;
        }

        /// <summary>
        /// Clearing the VertexHelper leaves an empty mesh, so nothing is rendered.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            toFill.Clear();
        }
    }
}
