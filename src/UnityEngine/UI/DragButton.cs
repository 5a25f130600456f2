/*
 * Lets a UI item be dragged horizontally within a panel. Begin-drag and drag events move the item
 * through MoveTo, which maps the pointer's screen x onto a Resolution-wide span centred on local x
 * = 0, clamps it to XRange and passes the new local position to the listeners. End-drag reports
 * the position without moving the item. Every handler does nothing while Interactable is false,
 * and Selected only toggles the active state of m_SelectedRoot.
 */
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// A handle dragged along x: it moves its own item while dragged, with x scaled from the screen
    /// to Resolution and clamped to XRange, and reports the item's local position.
    /// </summary>
    public class DragButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Serializable so the Inspector can show these events and wire their listeners.
        /// </summary>
        [System.Serializable]
        public class DragEvent : UnityEvent<Vector3> { }

        public DragEvent onBeginDrag = new DragEvent();
        public DragEvent onDrag = new DragEvent();
        public DragEvent onEndDrag = new DragEvent();
        public UnityEvent onPointerDown = new UnityEvent();
        public UnityEvent onPointerUp = new UnityEvent();

        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Vector2 m_Resolution = new Vector2(1920, 1080);
        /// <summary>
        /// The default bounds allow any x, so clamping has no effect until XRange is narrowed. Its
        /// x is the minimum and its y is the maximum.
        /// </summary>
        [SerializeField] private Vector2 m_XRange = new Vector2(float.MinValue, float.MaxValue);
        [SerializeField] private GameObject m_SelectedRoot;

        private bool _selected;

        public bool Interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }

        /// <summary>
        /// The size of the panel the item moves in, centred on its parent.
        /// </summary>
        public Vector2 Resolution
        {
            get => m_Resolution;
            set => m_Resolution = value;
        }

        public Vector2 XRange
        {
            get => m_XRange;
            set => m_XRange = value;
        }

        public bool Selected
        {
            get => _selected;
            set
            {
                // The flag is stored even when no selection root is assigned.
                _selected = value;
                if (m_SelectedRoot != null)
                {
                    m_SelectedRoot.SetActive(value);
                }
            }
        }

        private Vector3 MoveTo(PointerEventData eventData)
        {
            // Only x changes, so y and z keep their current local values.
            Vector3 localPosition = transform.localPosition;
            // Pointer x 480 on a 960-pixel-wide screen with Resolution.x 1920 gives 480 / 960 *
            // 1920 - 960 = 0, the centre. The left screen edge gives -960 and the right edge gives
            // 960.
            float x = eventData.position.x / Screen.width * m_Resolution.x - m_Resolution.x / 2;
            localPosition.x = Mathf.Clamp(x, m_XRange.x, m_XRange.y);
            transform.localPosition = localPosition;
            return localPosition;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (m_Interactable)
            {
                onPointerDown.Invoke();
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (m_Interactable)
            {
                onPointerUp.Invoke();
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (m_Interactable)
            {
                onBeginDrag.Invoke(MoveTo(eventData));
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (m_Interactable)
            {
                onDrag.Invoke(MoveTo(eventData));
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (m_Interactable)
            {
                // Not moved again: the pointer-up before it may already have placed the item.
                onEndDrag.Invoke(transform.localPosition);
            }
        }
    }
}
