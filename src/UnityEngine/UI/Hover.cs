/*
 * Relays pointer enter and exit on this UI object to two serializable UnityEvents, which
 * HoverBounds and HoverHint subscribe to. Both handlers return early when the component is
 * inactive or m_Interactable is false. Each forwarded call first records a UI profiler marker.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace UnityEngine.UI
{
    /// <summary>
    /// Standard hover handling, attach to overlay.
    /// </summary>
    [AddComponentMenu("UI/Hover", 30)]
    public class Hover : UIBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Function definition for a hover event.
        /// </summary>
        [System.Serializable]
        public class PointerHoverEvent : UnityEngine.Events.UnityEvent<PointerEventData> { }

        [SerializeField]
        [Tooltip("Can the Selectable be interacted with?")]
        private bool m_Interactable = true;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }

        // Event delegates triggered on pointer enter.
        [FormerlySerializedAs("onPointerEnter")]
        [SerializeField]
        private PointerHoverEvent m_OnPointerEnter = new PointerHoverEvent();

        // Event delegates triggered on pointer exit.
        [FormerlySerializedAs("onPointerExit")]
        [SerializeField]
        private PointerHoverEvent m_OnPointerExit = new PointerHoverEvent();

        public PointerHoverEvent onPointerEnter { get => m_OnPointerEnter; set => m_OnPointerEnter = value; }
        public PointerHoverEvent onPointerExit { get => m_OnPointerExit; set => m_OnPointerExit = value; }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Exit is gated exactly like enter, so if interactable becomes false while the pointer
            // is over the object, listeners receive no exit for the earlier enter.
            if (!IsActive() || !m_Interactable)
                return;

            UISystemProfilerApi.AddMarker("Hover.onPointerEnter", this);
            // The null check covers an event list that was set to null through the public setter.
            m_OnPointerEnter?.Invoke(eventData);
        }


        public void OnPointerExit(PointerEventData eventData)
        {
            if (!IsActive() || !m_Interactable)
                return;

            UISystemProfilerApi.AddMarker("Hover.onPointerExit", this);
            m_OnPointerExit?.Invoke(eventData);
        }
    }
}
