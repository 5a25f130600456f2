/*
 * Merges several HoverBounds into one hover area. Each registered HoverBounds feeds its enter and
 * exit events into the handlers here. The handlers convert the pointer's screen position through
 * UIMgr and test it against a box. Enter is passed on only when the pointer is inside the box, and
 * exit only when it is outside. As a result, moving from one member to another within the box
 * raises no exit for the group.
 */
using DordaTra.LCC.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace UnityEngine.UI
{
    /// <summary>
    /// 按钮响应区域组
    /// </summary>
    public class HoverBoundsGroup : MonoBehaviour
    {
        [FormerlySerializedAs("onPointerEnter")]
        [SerializeField]
        private Hover.PointerHoverEvent m_OnPointerEnter = new Hover.PointerHoverEvent();

        // Event delegates triggered on pointer exit.
        [FormerlySerializedAs("onPointerExit")]
        [SerializeField]
        private Hover.PointerHoverEvent m_OnPointerExit = new Hover.PointerHoverEvent();

        /// <summary>
        /// 悬浮包围盒所属的画布的中心点位置
        /// </summary>
        [SerializeField]
        private Transform m_CenterTrans;

        /// <summary>
        /// This box is the hover area. When m_CenterTrans is set, its center is an offset from that
        /// transform's converted position; otherwise it is used as is.
        /// </summary>
        [SerializeField]
        private Bounds m_Bounds;


        public Hover.PointerHoverEvent onPointerEnter { get => m_OnPointerEnter; set => m_OnPointerEnter = value; }
        public Hover.PointerHoverEvent onPointerExit { get => m_OnPointerExit; set => m_OnPointerExit = value; }


        public void RegisterHoverBounds(HoverBounds hoverBounds)
        {
            hoverBounds.onPointerEnter.AddListener(OnPointEnterHandler);
            hoverBounds.onPointerExit.AddListener(OnPointExitHandler);
        }

        public void UnRegisterHoverBounds(HoverBounds hoverBounds)
        {
            hoverBounds.onPointerEnter.RemoveListener(OnPointEnterHandler);
            hoverBounds.onPointerExit.RemoveListener(OnPointExitHandler);
        }

        /// <summary>
        /// 统一处理响应的事件
        /// </summary>
        /// <param name="eventData"></param>
        private void OnPointEnterHandler(PointerEventData eventData)
        {
            Vector3 eventUIPos = UIMgr.Instance.ScreenToUIPos(eventData.position);
            if (m_CenterTrans != null)
            {
                Vector3 centerUIPos = UIMgr.Instance.UIWorldToUIPos(m_CenterTrans.position);
                // Example: if the center maps to (100, 0) and m_Bounds has center (0, 0) and size
                // (200, 100), the box spans x 0 to 200 and y -50 to 50, so an enter at (150, 20),
                // with z also inside, is passed on.
                Bounds box = new Bounds(centerUIPos + m_Bounds.center, m_Bounds.size);
                if (box.Contains(eventUIPos))
                {
                    m_OnPointerEnter?.Invoke(eventData);
                }
            }
            else
            {
                if (m_Bounds.Contains(eventUIPos))
                {
                    m_OnPointerEnter?.Invoke(eventData);
                }
            }

        }

        private void OnPointExitHandler(PointerEventData eventData)
        {
            Vector3 eventUIPos = UIMgr.Instance.ScreenToUIPos(eventData.position);
            if (m_CenterTrans != null)
            {
                Vector3 centerUIPos = UIMgr.Instance.UIWorldToUIPos(m_CenterTrans.position);
                Bounds box = new Bounds(centerUIPos + m_Bounds.center, m_Bounds.size);
                // This is the inverse test: exit passes only once the pointer has left the whole
                // box, so an exit at (150, 20) against the box above is dropped.
                if (!box.Contains(eventUIPos))
                {
                    onPointerExit?.Invoke(eventData);
                }
            }
            else
            {
                if (!m_Bounds.Contains(eventUIPos))
                {
                    onPointerExit?.Invoke(eventData);
                }
            }
        }

    }

}
