/*
 * A card for one transition space. Assigning LCCTransitionSpace fills the name label, sizes the
 * clickable name area to the text, and loads a thumbnail from the space's folder. Hovering shows
 * the delete button. When Editable is set, double-clicking the name swaps the label for an input
 * field, and ending the edit writes the trimmed name back to the space and raises
 * OnSpaceNameModifiedHandler. Clicks on the card and on the delete button report the space guid,
 * so the space must be assigned before any of them.
 */
using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DordaTra.LCC.App;
using DordaTra.LCC.Model;
using DordaTra.LCC.Res;
using DordaTra.LCC.UI.Controller;

namespace DordaTra.LCC
{
    public class SpaceItem : MonoBehaviour
    {
        [SerializeField]
        private RawImage m_MainImg;
        [SerializeField]
        private Button m_SpaceBtn;

        [SerializeField]
        private TextMeshProUGUI m_spaceNameTmp;
        [SerializeField]
        private DoubleClickButton m_SpaceNameBtn;
        [SerializeField]
        private TMP_InputField m_SpaceNameIf;

        [SerializeField]
        private Button m_DeleteBtn;
        [SerializeField]
        private HoverBoundsGroup m_HoverBoundsGroup;

        [SerializeField]
        private Image m_SelectedImg;

        private LCCTransitionSpace _lccTransitionSpace;
        public LCCTransitionSpace LCCTransitionSpace
        {
            get => _lccTransitionSpace;
            set
            {
                if (value == null) return;
                _lccTransitionSpace = value;
                // The name button's width is capped at the label's width. For example, a 200-wide
                // label with text preferring 260 gives 200, while text preferring 120 gives 120.
                m_spaceNameTmp.text = _lccTransitionSpace.name;
                //根据文本多少支持，使用比例存在问题。预编译当前文本 大小
                Vector2 preferred = m_spaceNameTmp.GetPreferredValues(_lccTransitionSpace.name);
                (m_SpaceNameBtn.transform as RectTransform).sizeDelta = new Vector2(Mathf.Min(m_spaceNameTmp.rectTransform.sizeDelta.x, preferred.x), preferred.y);
                // The thumbnail is read from TransitionDir/guid/thumbnail at 1024x1024. If loading
                // returns null, the previous texture stays.
                if (!string.IsNullOrEmpty(_lccTransitionSpace.thumbnail))
                {
                    var tex = SingletonMono<ResMgr>.Instance.LoadTextureFromLocal(1024, 1024, Path.Combine(Path.Combine(SingletonMono<TransitionController>.Instance.TransitionDir, _lccTransitionSpace.guid), _lccTransitionSpace.thumbnail));
                    if (tex != null) m_MainImg.texture = tex;
                }
            }
        }
        //可删除
        private bool _deletable;
        public bool Deletable
        {
            get => _deletable;
            set
            {
                // Ignored until a space is assigned, and never changes for a space whose relation
                // type is Master.
                if (_lccTransitionSpace == null) return;
                if (_lccTransitionSpace.GetRelationType() == RelationType.Master) return;
                _deletable = value;
                // Scale zero hides the button even while hover switches its active state.
                m_DeleteBtn.transform.localScale = _deletable ? Vector3.one : Vector3.zero;
            }
        }
        //可编辑性
        private bool _editable;
        /// <summary>
        /// Only gates renaming on double-click.
        /// </summary>
        public bool Editable
        {
            get => _editable;
            set {
                _editable = value;
            }
        }
        /// <summary>
        /// Write-only; it only toggles the highlight image.
        /// </summary>
        public bool Selected
        {
            set
            {
                m_SelectedImg.gameObject.SetActive(value);
            }
        }

        public event Action<string, string> OnSpaceNameModifiedHandler;
        public event Action<string> OnSpaceDeleteHandler;
        public event Action<string> OnSpaceSelectedHandler;

        void Awake()
        {
            // The delete button starts both inactive and at zero scale. It is seen only when hover
            // activates it and Deletable has set its scale to one.
            m_DeleteBtn.gameObject.SetActive(false);
            m_DeleteBtn.transform.localScale = Vector3.zero;
        }
        void Start()
        {
            // The label ignores raycasts so the name button underneath receives the clicks.
            m_spaceNameTmp.raycastTarget = false;
            m_HoverBoundsGroup.onPointerEnter.AddListener(OnPointEnterHandler);
            m_HoverBoundsGroup.onPointerExit.AddListener(OnPointExitHandler);
            m_SpaceNameBtn.onDoubleClick.AddListener(OnSpaceNameBtnDoubleClickHandler);
            m_SpaceNameIf.onValidateInput += OnTitleValidateInput;
            m_SpaceNameIf.onEndEdit.AddListener(OnSpaceNameIFEndEditorHandler);
            m_DeleteBtn.onClick.AddListener(OnDeleteBtnClickHandler);
            m_SpaceBtn.onClick.AddListener(OnSpaceBtnClickHandler);

        }

        void OnDestroy()
        {
        }

        /// <summary>
        /// Returning char 0 rejects the typed character. text is the content before the addition,
        /// so names stop growing at 20 characters.
        /// </summary>
        char OnTitleValidateInput(string text, int charIndex, char addedChar)
        {
            if (text.Length >= 20)
            {
                return (char)0;
            }
            else
            {
                return addedChar;
            }
        }
        void OnPointEnterHandler(PointerEventData eventData)
        {
            // While renaming, hovering does not bring the delete button back.
            if (!_deleteBtnShowable){
                return;
            }
            if (!m_DeleteBtn.gameObject.activeInHierarchy){
                m_DeleteBtn.gameObject.SetActive(true);
            }
        }
        void OnPointExitHandler(PointerEventData eventData)
        {
            if (m_DeleteBtn.gameObject.activeInHierarchy){
                m_DeleteBtn.gameObject.SetActive(false);   
            }
        }
        private bool _deleteBtnShowable = true;
        void OnSpaceNameBtnDoubleClickHandler()
        {
            // Copies the label into the field before hiding it, so editing starts from the current
            // name.
            if (!Editable) return;
            m_SpaceNameBtn.gameObject.SetActive(false);
            m_SpaceNameIf.text = m_spaceNameTmp.text;
            m_spaceNameTmp.gameObject.SetActive(false);
            m_SpaceNameIf.gameObject.SetActive(true);
            m_DeleteBtn.gameObject.SetActive(false);
            _deleteBtnShowable = false;
            m_SpaceNameIf.Select();
        }
        void OnSpaceNameIFEndEditorHandler(string text)
        {
            // A blank or whitespace-only name keeps the field focused and stays in edit mode
            // without raising any event.
            if (string.IsNullOrWhiteSpace(text))
            {
                Debugger.LogWarning("space name is not allow empty!");
                m_SpaceNameIf.Select();
                m_SpaceNameIf.ActivateInputField();
                return;
            }
            _deleteBtnShowable = true;
            // Surrounding spaces are dropped before the name is stored; for example, " Hall "
            // becomes "Hall".
            m_spaceNameTmp.text = m_SpaceNameIf.text.Trim();
            _lccTransitionSpace.name = m_spaceNameTmp.text;
            m_SpaceNameIf.gameObject.SetActive(false);
            m_spaceNameTmp.gameObject.SetActive(true);
            m_SpaceNameBtn.gameObject.SetActive(true);

            // Reports the guid together with the new name.
            OnSpaceNameModifiedHandler?.Invoke(_lccTransitionSpace.guid, _lccTransitionSpace.name);
        }
        void OnDeleteBtnClickHandler()
        {
            OnSpaceDeleteHandler?.Invoke(_lccTransitionSpace.guid);
        }
        void OnSpaceBtnClickHandler()
        {
            OnSpaceSelectedHandler?.Invoke(_lccTransitionSpace.guid);
        }
    }
}
