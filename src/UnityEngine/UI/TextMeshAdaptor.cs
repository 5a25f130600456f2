/*
 * Resizes an Image to fit the text of a TextMeshProUGUI, plus padding and an optional minimum
 * size. OnEnable and ForceUpdate run the resize through a coroutine that waits for the end of the
 * frame, so the text layout has settled first. The resize is skipped while the text equals the
 * text it was last done for.
 */
using I2.Loc;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI
{
    /// <summary>
    /// 1. 文本充满材质
    /// 2. 材质大小适配文本
    /// </summary>
    public class TextMeshAdaptor : MonoBehaviour
    {
        [SerializeField] 
        private Image m_Img;

        [SerializeField]
        private TextMeshProUGUI m_TextMesh;

        [SerializeField]
        private Vector2 m_Padding = new Vector2(50, 20);

        [SerializeField]
        private Localize m_Localize;

        [SerializeField]
        private bool m_MinSizable = false;

        [SerializeField]
        private Vector2 m_MinSize = new Vector2(100, 50);

        private string _text;

        // The references are looked up in Awake, as OnEnable, which uses them, runs before Start.
        private void Awake()
        {
            if (m_Img == null)
            {
                m_Img = GetComponentInChildren<Image>();
            }

            if (m_TextMesh == null)
            {
                m_TextMesh = GetComponentInChildren<TextMeshProUGUI>();
            }

        }

        public void ForceUpdate()
        {
            // StartCoroutine cannot run on an inactive object, hence the early return; OnEnable
            // adapts the size once the object becomes active.
            if (!gameObject.activeInHierarchy) return;
            StartCoroutine("AdaptorCoroutine");
        }

        private void OnEnable()
        {
            // Rebuilding the text layout first keeps its rect size current before the deferred
            // resize reads it.
            LayoutRebuilder.ForceRebuildLayoutImmediate(m_TextMesh.rectTransform);
            StartCoroutine("AdaptorCoroutine");
        }

        IEnumerator AdaptorCoroutine()
        {
            yield return new WaitForEndOfFrame();
            InternalAdaptor();
        }

        [ContextMenu("Adaptor")]
        private void InternalAdaptor()
        {
            // _text starts null, so the first run always resizes; after that, a resize happens
            // only when the text changes, not when only padding or other settings change.
            if (m_TextMesh.text != _text)
            {
                Vector2 newSize = m_TextMesh.rectTransform.sizeDelta; // 关闭ContentSizeFitter后获取不到此值
                if (m_TextMesh.GetComponent<ContentSizeFitter>() == null)
                {
                    // Without a ContentSizeFitter, the rect size need not follow the text, so the
                    // text's preferred size is used instead.
                    newSize = m_TextMesh.GetPreferredValues(m_TextMesh.text);
                }

                // Example: a preferred size of (30, 20) plus padding (50, 20) gives (80, 40); with
                // m_MinSizable, each axis is raised to the minimum (100, 50), giving (100, 50).
                newSize += m_Padding;
                if (m_MinSizable)
                {
                    if (newSize.x < m_MinSize.x)
                    {
                        newSize.x = m_MinSize.x;
                    }
                    if (newSize.y < m_MinSize.y)
                    {
                        newSize.y = m_MinSize.y;
                    }
                }
                m_Img.rectTransform.sizeDelta = newSize;
                _text = m_TextMesh.text;
            }

        }

        private void OnDisable()
        {
        }
    }
}
