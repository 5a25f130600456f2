/*
 * Sizes, rotates and places a UI Image in local space so that it lies along a line, and raises its
 * button's clicks again as selectedHandler.
 */
namespace DordaTra.LCC.UI.View {
    using UnityEngine;
    using UnityEngine.UI;

    public class LineItemArea : MonoBehaviour {
        [SerializeField] private Image m_Img;
        [SerializeField] private Button m_SelectBtn;

        public event System.Action selectedHandler;

        /// <summary>
        /// This only toggles the Image component; the button listener stays attached.
        /// </summary>
        public bool interactable { set => m_Img.enabled = value; }
        public Vector3 center { set => transform.localPosition = value; }
        public float length { set {
                // Only the width follows the line length; the height in sizeDelta.y stays as
                // authored.
                Vector2 size = m_Img.rectTransform.sizeDelta;
                size.x = value;
                m_Img.rectTransform.sizeDelta = size;
            }
        }
        public float angle { set {
                Vector3 rotation = transform.localEulerAngles;
                rotation.z = value;
                transform.localEulerAngles = rotation;
            }
        }

        private void Start() {
            m_SelectBtn.onClick.AddListener(OnSelectBtnClickHandler);
        }

        private void OnSelectBtnClickHandler() {
            selectedHandler?.Invoke();
        }
    }
}
