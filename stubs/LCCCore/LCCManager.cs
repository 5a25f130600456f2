// LCCCore stand-in: the scene component that hands out the renderer and casts the mouse ray at the loaded scene.
using UnityEngine;

namespace LCCCore
{
    public class LCCManager : MonoBehaviour
    {
        [SerializeField] private bool m_EditorMode;
        [SerializeField] private int m_MaxRenderSplat;
        private Renderer m_Renderer;

        public bool EditorMode => m_EditorMode;
        public int MaxRenderSplat => m_MaxRenderSplat;

        /// <summary>The renderer drawing the scene placed by transform (one per manager and transform).</summary>
        public Renderer GetRender(UnityEngine.Transform transform)
        {
            if (m_Renderer == null || m_Renderer.Transform != transform) m_Renderer = new Renderer(transform);
            return m_Renderer;
        }

        public void SetEditorMode(bool editorMode) => m_EditorMode = editorMode;

        public void SetMaxRenderSplat(int maxSplats) => m_MaxRenderSplat = maxSplats;

        /// <summary>The main camera's ray through the screen point against the scene's bounds box; hit is null on a miss.</summary>
        public bool Raycast(Vector3 screenPoint, out HitResult hit) => Cast(screenPoint, false, out hit);

        /// <summary>The same ray against the scene's collision mesh (collision.lci, when its collider is on).</summary>
        public bool RaycastMesh(Vector3 screenPoint, out HitResult hit) => Cast(screenPoint, true, out hit);

        private bool Cast(Vector3 screenPoint, bool mesh, out HitResult hit)
        {
            hit = null;
            var camera = Camera.main;
            if (m_Renderer == null || camera == null) return false;
            var ray = camera.ScreenPointToRay(screenPoint);
            Vector3 pos;
            if (!(mesh ? m_Renderer.RaycastMesh(ray, out pos) : m_Renderer.RaycastBounds(ray, out pos))) return false;
            hit = new HitResult { hitPos = pos };
            return true;
        }
    }
}
