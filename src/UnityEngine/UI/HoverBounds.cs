/*
 * Connects a Hover component on the same object to this component's own enter and exit events and,
 * optionally, to a HoverBoundsGroup. Awake finds the Hover if none is assigned. Start subscribes
 * to it and registers with the group, and OnDestroy undoes both. This way Hover's events reach
 * this component's listeners and, through them, the group's filter. Because of ExecuteAlways,
 * these lifecycle methods also run in the editor.
 */
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace UnityEngine.UI
{
    /// <summary>
    /// 悬浮按钮基类
    /// 1. 包含Hover组件
    /// 2. 处理ButtonHoverEvent回调
    /// </summary>
    [ExecuteAlways]
    [RequireComponent(typeof(Hover))]
    public class HoverBounds : MonoBehaviour
    {
        [FormerlySerializedAs("onPointerEnter")]
        [SerializeField]
        private Hover.PointerHoverEvent m_OnPointerEnter = new Hover.PointerHoverEvent();

        // Event delegates triggered on pointer exit.
        [FormerlySerializedAs("onPointerExit")]
        [SerializeField]
        private Hover.PointerHoverEvent m_OnPointerExit = new Hover.PointerHoverEvent();


        [SerializeField]
        private Hover m_Hover;

        [Header("悬浮包围盒组")]
        [SerializeField]
        private HoverBoundsGroup m_HoverBoundsGroup;

        /// <summary>
        /// Changing the group moves the registration: the old group's handlers are removed before
        /// the new group adds its own, and assigning null only unregisters.
        /// </summary>
        public HoverBoundsGroup HoverBoundsGroup
        {
            get => m_HoverBoundsGroup;
            set
            {
                if (m_HoverBoundsGroup != null)
                {
                    m_HoverBoundsGroup.UnRegisterHoverBounds(this);
                }

                m_HoverBoundsGroup = value;
                if (m_HoverBoundsGroup != null)
                {
                    m_HoverBoundsGroup.RegisterHoverBounds(this);
                }
            }
        }
        public Hover.PointerHoverEvent onPointerEnter { get => m_OnPointerEnter; set => m_OnPointerEnter = value; }
        public Hover.PointerHoverEvent onPointerExit { get => m_OnPointerExit; set => m_OnPointerExit = value; }

        void Awake()
        {
            if (m_Hover == null)
            {
                m_Hover = GetComponent<Hover>();
            }
        }

        private void Start()
        {
            if (m_HoverBoundsGroup != null)
            {
                m_HoverBoundsGroup.RegisterHoverBounds(this);
            }

            // Relies on Awake having set m_Hover; RequireComponent guarantees a Hover exists on
            // this object.
            m_Hover.onPointerEnter.AddListener(OnPointEnterHandler);
            m_Hover.onPointerExit.AddListener(OnPointExitHandler);
        }

        private void OnDestroy()
        {
            m_Hover.onPointerEnter.RemoveListener(OnPointEnterHandler);
            m_Hover.onPointerExit.RemoveListener(OnPointExitHandler);

            if (m_HoverBoundsGroup != null)
            {
                m_HoverBoundsGroup.UnRegisterHoverBounds(this);
            }
        }


        /// <summary>
        /// Re-raises Hover's event unchanged on this component's own event, which is where a
        /// registered HoverBoundsGroup listens.
        /// </summary>
        private void OnPointEnterHandler(PointerEventData eventData)
        {
            m_OnPointerEnter?.Invoke(eventData);
        }

        private void OnPointExitHandler(PointerEventData eventData)
        {
            onPointerExit?.Invoke(eventData);
        }
    }
}
