/*
 * One menu entry. It keeps selectable and selected state, reports clicks with its MenuType, and
 * reports hover enter and exit as a bool. When m_Adpator is set, it places a right arrow just
 * after the label text once layout has settled at the end of the frame. The selection highlight
 * shows only while the item is selectable.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DordaTra.LCC.App;

namespace DordaTra.LCC.UI
{
    public class MenuItem : MonoBehaviour
    {
        [SerializeField]
        private Hover m_Hover;
        [SerializeField]
        private Image m_SelectedImg;
        [SerializeField]
        private Image m_RightArrowImg;
        [SerializeField]
        private TextMeshProUGUI m_MenuNameTmp;
        [SerializeField]
        private Button m_MenuBtn;
        [SerializeField]
        private Color m_DisableColor = Color.gray;
        [SerializeField]
        private Vector2 m_RightArrowImgOffset = new Vector2(0, 0);
        [SerializeField]
        private Vector2 m_SelectedImgPadding = new Vector2(20, 6);
        [SerializeField]
        private bool m_Adpator;

        private bool _selectable = true;
        private bool _selected;
        private float _width;

        public event Action<MenuType> OnMenuItemSelectedHandler;
        public event Action<bool> OnHoverPointerHandler;
        public MenuType MenuType { get; set; }
        /// <summary>
        /// Forces a layout rebuild before reading the size, so the result matches the current text
        /// even within the same frame.
        /// </summary>
        public Vector2 TextMeshSize
        {
            get
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(m_MenuNameTmp.rectTransform);
                return m_MenuNameTmp.rectTransform.sizeDelta;
            }
        }
        public bool Selectable
        {
            get => _selectable;
            set
            {
                m_Hover.interactable = value;
                m_MenuBtn.interactable = value;
                _selectable = value;
                // Disabled items show their text in m_DisableColor; enabled ones are always white.
                m_MenuNameTmp.color = value ? Color.white : m_DisableColor;
            }
        }
        public bool Selected
        {
            get => _selected;
            set
            {
                _selected = value;
                // Selecting an unselectable item stores true but keeps the highlight hidden, and
                // setting Selectable later does not re-show it.
                if (value && Selectable) m_SelectedImg.gameObject.SetActive(true);
                else m_SelectedImg.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// Write-only; it sets the highlight's width and keeps its height.
        /// </summary>
        public float Width
        {
            set
            {
                _width = value;
                Vector3 scale = m_SelectedImg.rectTransform.sizeDelta;
                scale.x = value;
                m_SelectedImg.rectTransform.sizeDelta = scale;
            }
        }
        void Start()
        {
            m_MenuBtn.onClick.AddListener(OnMenuItemClickHandler);
            m_Hover.onPointerEnter.AddListener(OnPointerEnter);
            m_Hover.onPointerExit.AddListener(OnPointerExit);
        }
        void OnEnable()
        {
            // Runs on every enable, so the arrow is repositioned each time the item is shown.
            if (m_Adpator)
                StartCoroutine("AdapatorCoroutine");
        }
        System.Collections.IEnumerator AdapatorCoroutine()
        {
            // Waits for the end of the frame so the label has its final size before the arrow is
            // placed.
            yield return new WaitForEndOfFrame();
            LayoutRebuilder.ForceRebuildLayoutImmediate(m_MenuNameTmp.rectTransform);
            Vector2 size = m_MenuNameTmp.rectTransform.sizeDelta;
            Vector3 pos = m_MenuNameTmp.rectTransform.localPosition;
            // For example, a label at x=10 with width 80 and offset x=5 puts the arrow at x=95.
            pos.x += size.x + m_RightArrowImgOffset.x;
            pos.y += m_RightArrowImgOffset.y;
            m_RightArrowImg.transform.localPosition = pos;
        }
        void OnMenuItemClickHandler()
        {
            // Hides the highlight without changing _selected, then reports the MenuType.
            m_SelectedImg.gameObject.SetActive(false);
            OnMenuItemSelectedHandler?.Invoke(MenuType);
        }
        public void OnPointerEnter(PointerEventData eventData)
        {
            OnHoverPointerHandler?.Invoke(true);
        }
        public void OnPointerExit(PointerEventData eventData)
        {
            OnHoverPointerHandler?.Invoke(false);
        }
    }
}
