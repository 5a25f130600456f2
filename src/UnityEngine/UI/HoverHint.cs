/*
 * Shows a hint object while the pointer is over the Hover on this object and hides it on exit. If
 * m_DefaultShowTime is positive, Start also shows the hint immediately and schedules Hide after
 * that many seconds. Entering cancels any pending Hide, so the hint then stays up until exit.
 */
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>
    /// 悬浮提示
    /// 1. 包含Hover组件
    /// 2. 处理ButtonHoverEvent回调
    /// </summary>
    [ExecuteAlways]
    [RequireComponent(typeof(Hover))]
    public class HoverHint : MonoBehaviour
    {
        [SerializeField]
        private Hover m_Hover;

        [SerializeField]
        private GameObject hint;

        [SerializeField]
        private bool m_HideHitWhenHide = true;

        [SerializeField]
        private float m_DefaultShowTime;

        void Awake()
        {
            if (m_Hover == null)
            {
                m_Hover = GetComponent<Hover>();
            }

        }

        private void Start()
        {
            m_Hover.onPointerEnter.AddListener(OnPointEnterHandler);
            m_Hover.onPointerExit.AddListener(OnPointExitHandler);

            if (m_DefaultShowTime > 0)
            {
                hint.SetActive(true);
                // This string must match the Hide method's name, as must the one passed to
                // CancelInvoke.
                Invoke("Hide", m_DefaultShowTime);
            }
        }

        private void OnDestroy()
        {
            m_Hover.onPointerEnter.RemoveListener(OnPointEnterHandler);
            m_Hover.onPointerExit.RemoveListener(OnPointExitHandler);
        }

        /// <summary>
        /// Disabling the object hides the hint only when m_HideHitWhenHide is set; otherwise the
        /// hint keeps its last state.
        /// </summary>
        private void OnDisable()
        {
            if (m_HideHitWhenHide)
            {
                hint.SetActive(false);
            }
        }

        private void Hide()
        {
            hint.SetActive(false);
        }

        private void OnPointEnterHandler(PointerEventData eventData)
        {
            CancelInvoke("Hide");
            hint.SetActive(true);
        }

        private void OnPointExitHandler(PointerEventData eventData)
        {
            hint.SetActive(false);
        }
    }
}
