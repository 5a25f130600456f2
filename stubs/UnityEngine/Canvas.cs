// Unity engine stand-in: Canvas, CanvasGroup and CanvasRenderer (keep their values; no drawing).
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    public sealed class Canvas : Behaviour
    {
        [SerializeField] private RenderMode m_RenderMode;
        [SerializeField] private Camera m_Camera;
        [SerializeField] private float m_ScaleFactor = 1f;
        [SerializeField] private int m_SortingOrder;
        [SerializeField] private bool m_OverrideSorting;
        [SerializeField] private float m_PlaneDistance = 100f;

        public RenderMode renderMode { get => m_RenderMode; set => m_RenderMode = value; }

        public Camera worldCamera { get => m_Camera; set => m_Camera = value; }

        public float scaleFactor { get => m_ScaleFactor; set => m_ScaleFactor = value; }

        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }

        public bool overrideSorting { get => m_OverrideSorting; set => m_OverrideSorting = value; }

        public float planeDistance { get => m_PlaneDistance; set => m_PlaneDistance = value; }

        public int sortingLayerID { get; set; }

        public string sortingLayerName { get; set; } = "Default";

        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (var t = transform.parent; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null) root = c;
                }
                return root;
            }
        }

        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;
        [SerializeField] private bool m_IgnoreParentGroups;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }

        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }

        public bool ignoreParentGroups { get => m_IgnoreParentGroups; set => m_IgnoreParentGroups = value; }
    }

    public sealed class CanvasRenderer : Component
    {
        public bool cull { get; set; }

        public float GetAlpha() => m_Alpha;

        public void SetAlpha(float alpha) => m_Alpha = alpha;

        public Color GetColor() => m_Color;

        public void SetColor(Color color) => m_Color = color;

        public void Clear() { }

        private float m_Alpha = 1f;
        private Color m_Color = Color.white;
    }
}
