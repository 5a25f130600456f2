// UI stand-in: ScrollRect. The normalized positions move the content within the viewport; the wheel scrolls it;
// onValueChanged is raised in LateUpdate when the content moved or the sizes changed, as in Unity. No inertia.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Unlike Unity's ScrollRect, this stub has no begin-drag, drag or end-drag handlers, so
    /// dragging the content does not scroll it.
    /// </summary>
    public class ScrollRect : UIBehaviour, IScrollHandler
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private float m_ScrollSensitivity = 1f;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        private (Vector2 pos, Vector2 content, Vector2 view) m_Prev;

        public RectTransform content { get => m_Content; set => m_Content = value; }

        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }

        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }

        public bool vertical { get => m_Vertical; set => m_Vertical = value; }

        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        private RectTransform ViewRect => m_Viewport != null ? m_Viewport : transform as RectTransform;

        public float horizontalNormalizedPosition { get => GetNormalized(0); set => SetNormalized(value, 0); }

        public float verticalNormalizedPosition { get => GetNormalized(1); set => SetNormalized(value, 1); }

        public Vector2 normalizedPosition
        {
            get => new Vector2(GetNormalized(0), GetNormalized(1));
            set
            {
                SetNormalized(value.x, 0);
                SetNormalized(value.y, 1);
            }
        }

        /// <summary>The content's min corner and size in the viewport's space.</summary>
        private (Vector2 min, Vector2 size) ContentBounds()
        {
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            var m = ViewRect.worldToLocalMatrix;
            Vector2 min = m.MultiplyPoint3x4(corners[0]), max = min;
            foreach (var c in corners)
            {
                Vector2 p = m.MultiplyPoint3x4(c);
                min = Vector2.Min(min, p);
                max = Vector2.Max(max, p);
            }
            return (min, max - min);
        }

        private float GetNormalized(int axis)
        {
            if (m_Content == null) return 0f;
            var (cMin, cSize) = ContentBounds();
            var view = ViewRect.rect;
            if (cSize[axis] <= view.size[axis] || Mathf.Approximately(cSize[axis], view.size[axis])) return view.min[axis] > cMin[axis] ? 1f : 0f;
            return (view.min[axis] - cMin[axis]) / (cSize[axis] - view.size[axis]);
        }

        private void SetNormalized(float value, int axis)
        {
            if (m_Content == null) return;
            var (cMin, cSize) = ContentBounds();
            var view = ViewRect.rect;
            float wantedMin = view.min[axis] - value * (cSize[axis] - view.size[axis]);
            var pos = m_Content.anchoredPosition;
            pos[axis] += wantedMin - cMin[axis];
            if (Mathf.Abs(m_Content.anchoredPosition[axis] - pos[axis]) > 0.01f) m_Content.anchoredPosition = pos;
        }

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || m_Content == null) return;
            var delta = data.scrollDelta;
            delta.y *= -1f;
            if (m_Vertical && !m_Horizontal)
            {
                if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x;
                delta.x = 0f;
            }
            if (m_Horizontal && !m_Vertical)
            {
                if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y;
                delta.y = 0f;
            }
            // If both horizontal and vertical are false, neither axis of the delta is zeroed and
            // the content moves anyway, whereas Unity keeps a disabled axis fixed.
            m_Content.anchoredPosition += delta * m_ScrollSensitivity;
            for (int axis = 0; axis < 2; axis++)
            {
                float n = GetNormalized(axis);
                // The position is always clamped into the 0–1 range here, whereas Unity clamps
                // only with the Clamped movement type and lets the content spring back under
                // Elastic.
                if ((axis == 0 ? m_Horizontal : m_Vertical) && (n < 0f || n > 1f)) SetNormalized(Mathf.Clamp01(n), axis);
            }
        }

        protected virtual void LateUpdate()
        {
            if (m_Content == null) return;
            var now = (m_Content.anchoredPosition, m_Content.rect.size, ViewRect.rect.size);
            if (now == m_Prev) return;
            m_Prev = now;
            m_OnValueChanged.Invoke(normalizedPosition);
        }
    }
}
