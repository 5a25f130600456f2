/*
 * A list row for one model asset that shows its name and keeps its selected and editable state. It
 * turns clicks on its buttons into events that carry the asset's id. Start wires the button
 * listeners, and every handler reads _modelAsset.id, so the ModelAsset property must be assigned
 * before the row is clicked. A single click toggles selection, and a double click selects the row
 * if needed and then raises LocateHandler. The two view buttons take turns being active, and each
 * click swaps them and raises ShowHandler.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DordaTra.LCC.App;
using DordaTra.LCC.Model;

namespace DordaTra.LCC
{
    public class ModelAssetItem : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI m_ModelNameTmp;
        [SerializeField]
        private Image m_SelectedImg;

        [SerializeField]
        private MultifunctionButton m_SelectBtn;
        [SerializeField]
        private Button m_ViewOnBtn;
        [SerializeField]
        private Button m_ViewOffBtn;
        [SerializeField]
        private Button m_DeleteBtn;

        /// <summary>
        /// Stays null until the ModelAsset setter receives a non-null value, and every click
        /// handler dereferences it.
        /// </summary>
        private ModelAsset _modelAsset;
        private bool _selected;
        /// <summary>
        /// Starts true, but the buttons are only changed when Editable is assigned, not from this
        /// initial value.
        /// </summary>
        private bool _editable = true;

        /// <summary>
        /// Receives the asset id and the selection state after the change.
        /// </summary>
        public event Action<string, bool> SelectedHandler;
        public event Action<string> LocateHandler;
        public event Action<string, bool> ShowHandler;
        public event Action<string> DeleteHandler;

        public ModelAsset ModelAsset
        {
            get => _modelAsset;
            set
            {
                // A null assignment is ignored, so the previous asset and its label are kept.
                if (value == null) return;
                _modelAsset = value;
                // displayName is used whenever it is not null, even if it is empty. name is only
                // the fallback for a null displayName.
                m_ModelNameTmp.text = value.displayName != null ? value.displayName : value.name;
            }
        }
        public GameObject Model { get; set; }

        public bool Selected 
        {
            get => _selected;
            set {
                _selected = value;
                // Only updates the highlight. Assigning Selected never raises SelectedHandler;
                // only the click handlers do.
                m_SelectedImg.gameObject.SetActive(value);
            }
        }
        public bool Editable
        {
            get => _editable;
            set
            {
                _editable = value;
                if(value)
                {
                    // The select button is switched through its component enabled flag, while the
                    // other three buttons use interactable.
                    m_SelectBtn.enabled = true;
                    m_ViewOnBtn.interactable = true;
                    m_ViewOffBtn.interactable = true;
                    m_DeleteBtn.interactable = true;
                }
                else
                {
                    m_SelectBtn.enabled = false;
                    m_ViewOnBtn.interactable = false;
                    m_ViewOffBtn.interactable = false;
                    m_DeleteBtn.interactable = false;
                }
            }
        }
        void Start()
        {
            // Whatever the model's actual visibility, the row starts with the on button shown and
            // the off button hidden.
            m_ViewOnBtn.gameObject.SetActive(true);
            m_ViewOffBtn.gameObject.SetActive(false);
            m_SelectBtn.onClick.AddListener(OnSelectBtnClickHandler);
            m_SelectBtn.onDoubleClick.AddListener(OnLocateBtnClickHandler);
            m_ViewOnBtn.onClick.AddListener(OnViewOnBtnClickHandler);
            m_ViewOffBtn.onClick.AddListener(OnViewOffBtnClickHandler);
            m_DeleteBtn.onClick.AddListener(OnDeleteBtnClickHandler);
        }
        void OnSelectBtnClickHandler()
        {
            // Toggles first, so the event reports the new state. For example, an unselected row
            // reports true.
            Selected = !Selected;
            SelectedHandler?.Invoke(_modelAsset.id,Selected);
        }
        void OnLocateBtnClickHandler()
        {
            // A double click never deselects. An unselected row is selected and reported before
            // the locate event, and a selected row only raises the locate event.
            if(!Selected)
            {
                Selected = true;
                SelectedHandler?.Invoke(_modelAsset.id, Selected);
            }
            LocateHandler?.Invoke(_modelAsset.id);
        }

        void OnViewOnBtnClickHandler()
        {
            // Clicking the on button shows the off button and reports false to ShowHandler.
            m_ViewOnBtn.gameObject.SetActive(false);
            m_ViewOffBtn.gameObject.SetActive(true);
            ShowHandler?.Invoke(_modelAsset.id, false);
        }
        void OnViewOffBtnClickHandler()
        {
            // The reverse of the on button: the on button returns and true is reported.
            m_ViewOnBtn.gameObject.SetActive(true);
            m_ViewOffBtn.gameObject.SetActive(false);
            ShowHandler?.Invoke(_modelAsset.id, true);
        }
        void OnDeleteBtnClickHandler()
        {
            // Only reports the id; removing the row or the model is up to listeners.
            DeleteHandler?.Invoke(_modelAsset.id);
        }
    }
}
