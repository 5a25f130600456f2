// UI stand-in: Graphic (colour, material, raycast target and the raycast filters above it), MaskableGraphic,
// VertexHelper and ICanvasRaycastFilter. Nothing is drawn: the dirty calls are no-ops and meshes are only counted.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        protected bool useLegacyMeshGeneration { get; set; } = true;

        public virtual Color color { get => m_Color; set => m_Color = value; }

        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }

        public virtual Material material { get => m_Material; set => m_Material = value; }

        public RectTransform rectTransform => transform as RectTransform;

        public Canvas canvas => EventSystem.FindCanvas(transform);

        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>();

        public virtual void SetAllDirty() { }

        public virtual void SetVerticesDirty() { }

        public virtual void SetMaterialDirty() { }

        protected virtual void OnPopulateMesh(VertexHelper vh) => vh.Clear();

        /// <summary>Whether a raycast at the screen point reaches this graphic: every enabled ICanvasRaycastFilter on it and
        /// its parents must accept the point, and no CanvasGroup above (up to one that ignores parent groups) blocks raycasts.</summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled) return false;
            bool ignoreGroups = false;
            for (var t = transform; t != null; t = t.parent)
            {
                foreach (var c in t.GetComponents<Component>())
                {
                    if (c is Behaviour b && !b.isActiveAndEnabled) continue;
                    if (c is ICanvasRaycastFilter filter && !filter.IsRaycastLocationValid(sp, eventCamera)) return false;
                    if (c is CanvasGroup group && !ignoreGroups)
                    {
                        if (!group.blocksRaycasts) return false;
                        if (group.ignoreParentGroups) ignoreGroups = true;
                    }
                }
            }
            return true;
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class VertexHelper
    {
        private readonly List<Vector3> m_Verts = new List<Vector3>();
        private readonly List<int> m_Indices = new List<int>();

        public int currentVertCount => m_Verts.Count;

        public void Clear()
        {
            m_Verts.Clear();
            m_Indices.Clear();
        }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0) => m_Verts.Add(position);

        public void AddTriangle(int idx0, int idx1, int idx2) => m_Indices.AddRange(new[] { idx0, idx1, idx2 });
    }
}

namespace UnityEngine
{
    public static class UISystemProfilerApi
    {
        public static void AddMarker(string name, Object obj) { }
    }
}
