/*
 * List row for one MarkData that shows its title and description. It has a select button and, when
 * MarkController reports editing enabled, edit and delete buttons. Clicks raise onSelectedHandler,
 * onEditHandler or onDeleteHandler with the mark's id, not with the row, and do nothing until
 * markData has been set. Selecting marks the row as selected; clearing the selection is left to
 * whoever sets selected to false.
 */
namespace DordaTra.LCC.UI.View {
    using I2.Loc;
    using System;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    using DordaTra.LCC.App;
    using DordaTra.LCC.Model;
    using DordaTra.LCC.UI.Controller;

    public class MarkItem : MonoBehaviour {
        [SerializeField] private TextMeshProUGUI m_TitleTMP;
        [SerializeField] private TextMeshProUGUI m_DescriptionMP;

        [SerializeField] private Image m_SelectImg;
        [SerializeField] private Image m_LineImg;

        [SerializeField] private Button m_SelectBtn;
        [SerializeField] private Button m_EditBtn;
        [SerializeField] private Button m_DeleteBtn;

        private MarkData _markData;
        private bool _selected;
        private bool _showLine = true;

        public event Action<int> onSelectedHandler;
        public event Action<int> onEditHandler;
        public event Action<int> onDeleteHandler;

        /// <summary>
        /// This is read from the MarkController singleton on every access, so Start, OnDestroy and
        /// the selected setter each see its value at that moment.
        /// </summary>
        public bool editable => SingletonMono<MarkController>.Instance.editable;
        public MarkData markData {
            set {
                // A null value keeps the previously shown mark.
                if (value == null) {
                    return;
                }

                _markData = value;
                // An empty or null title shows the localized text for the MARK_NO_TITLE term
                // instead.
                m_TitleTMP.text = string.IsNullOrEmpty(_markData.title) ? LocalizationManager.GetTranslation("MARK_NO_TITLE") : _markData.title;
                m_DescriptionMP.text = _markData.description;
            }
        }
        public bool showLine {
            get => _showLine;
            set {
                _showLine = value;
                m_LineImg.gameObject.SetActive(value);
            }
        }

        public bool selected {
            get => _selected;
            set {
                _selected = value;
                m_SelectImg.gameObject.SetActive(value);

                // When the row is not editable, the edit and delete buttons stay in whatever state
                // the prefab gives them.
                if (editable) {
                    m_EditBtn.gameObject.SetActive(value);
                    m_DeleteBtn.gameObject.SetActive(value);
                }
            }
        }

        private void Start() {
            // Turning off raycasts on the texts keeps them from catching pointer events meant for
            // the buttons.
            m_TitleTMP.raycastTarget = false;
            m_DescriptionMP.raycastTarget = false;

            if (editable) {
                m_EditBtn.onClick.AddListener(OnEditBtnClickHandler);
                m_DeleteBtn.onClick.AddListener(OnDeleteBtnClickHandler);
            }

            m_SelectBtn.onClick.AddListener(OnSelectBtnClickHandler);
        }

        private void OnDestroy() {
            if (editable) {
                m_EditBtn.onClick.RemoveListener(OnEditBtnClickHandler);
                m_DeleteBtn.onClick.RemoveListener(OnDeleteBtnClickHandler);
            }

            m_SelectBtn.onClick.RemoveListener(OnSelectBtnClickHandler);
        }

        private void OnSelectBtnClickHandler() {
            if (_markData == null) {
                return;
            }

            // Setting selected here also shows the edit and delete buttons when editable, before
            // any listener runs.
            selected = true;

            onSelectedHandler?.Invoke(_markData.id);
        }

        private void OnEditBtnClickHandler() {
            if (_markData == null) {
                return;
            }

            onEditHandler?.Invoke(_markData.id);
        }

        private void OnDeleteBtnClickHandler() {
            if (_markData == null) {
                return;
            }

            onDeleteHandler?.Invoke(_markData.id);
        }
    }
}
