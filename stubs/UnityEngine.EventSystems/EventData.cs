// EventSystems stand-in: the event data handed to the handlers and the UI raycast result.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        /// <summary>
        /// The EventSystem argument is ignored, and there is no used flag or Use(), unlike Unity's
        /// BaseEventData.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        private GameObject m_PointerPress;

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public int pointerId { get; set; } = -1;

        public Vector2 position { get; set; }

        public Vector2 delta { get; set; }

        public Vector2 pressPosition { get; set; }

        public Vector2 scrollDelta { get; set; }

        public InputButton button { get; set; }

        public int clickCount { get; set; }

        public float clickTime { get; set; }

        public bool eligibleForClick { get; set; }

        public bool dragging { get; set; }

        public bool useDragThreshold { get; set; }

        public GameObject pointerEnter { get; set; }

        /// <summary>Setting it remembers the previous press object in lastPress, as Unity's click counting needs.</summary>
        public GameObject pointerPress
        {
            get => m_PointerPress;
            set
            {
                if (m_PointerPress == value) return;
                lastPress = m_PointerPress;
                m_PointerPress = value;
            }
        }

        public GameObject lastPress { get; private set; }

        public GameObject rawPointerPress { get; set; }

        public GameObject pointerDrag { get; set; }

        public RaycastResult pointerCurrentRaycast { get; set; }

        public RaycastResult pointerPressRaycast { get; set; }

        public List<GameObject> hovered { get; } = new List<GameObject>();

        public Camera enterEventCamera => EventSystem.EventCamera(pointerCurrentRaycast.gameObject);

        public Camera pressEventCamera => EventSystem.EventCamera(pointerPressRaycast.gameObject);

        public bool IsPointerMoving() => delta.sqrMagnitude > 0f;
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public float distance;
        public int index;
        public int depth;
        public int sortingOrder;
        public Vector3 worldPosition;
        public Vector2 screenPosition;

        /// <summary>
        /// Unity's isValid also requires a raycaster module; this struct has none, so only
        /// gameObject is checked.
        /// </summary>
        public bool isValid => gameObject != null;
    }
}
