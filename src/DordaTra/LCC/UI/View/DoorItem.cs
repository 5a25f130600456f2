/*
 * A clickable door marker in Unity UI. Setting Door fills the name label and sizes its background,
 * and hovering swaps the door sprite. A click either reports the door's destination or opens a
 * move/delete panel. Listeners are wired in Start. All three events pass the door's to value, so
 * Door must be set before any click.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DordaTra.LCC.Model;
using DordaTra.LCC.Res;
using TMPro;

namespace DordaTra.LCC.UI.View
{
    public class DoorItem : MonoBehaviour
    {
        [SerializeField]
        Image m_DoorImg;
        [SerializeField]
        Hover m_Hover;
        [SerializeField]
        Button m_DoorBtn;
        [SerializeField]
        Image m_DoorBgImg;
        [SerializeField]
        TextMeshProUGUI m_DoorNameTMP;
        [SerializeField]
        RectTransform m_OperationRoot;
        [SerializeField]
        Button m_MoveBtn;
        [SerializeField]
        Button m_DeleteBtn;

        Door _door;

        public event Action<string> OnDoorSelectedHandler;
        public event Action<string> OnDoorMoveHandler;
        public event Action<string> OnDoorDeleteHandler;

        public Vector3 WorldPos { get; set; }
        /// <summary>
        /// When true, a door click raises OnDoorSelectedHandler. When false, a click opens the
        /// operation panel, but only if Editable is true.
        /// </summary>
        public bool Transitionable { get; set; } = false;
        public bool Editable { get; set; } = true;
        public Door Door
        {
            get { return _door; }
            set
            {
                _door = value;
                m_DoorNameTMP.text = _door.doorName;
                // The background width is the text's preferred width, capped at the label's width,
                // plus 50. For example, a preferred width of 300 with a 200-wide label gives 250.
                // The height stays at the preferred height.
                var size = m_DoorNameTMP.GetPreferredValues(_door.doorName);
                size.x = Mathf.Min(size.x, m_DoorNameTMP.rectTransform.sizeDelta.x);
                size.x += 50;
                m_DoorBgImg.rectTransform.sizeDelta = size;
            }
        }

        public bool ShowDoorImg
        {
            set { m_DoorImg.gameObject.SetActive(value); }
        }

        void Start()
        {
            m_Hover.onPointerEnter.AddListener(OnPointEnterHandler);
            m_Hover.onPointerExit.AddListener(OnPointExitHandler);
            m_DoorBtn.onClick.AddListener(OnDoorBtnClickHandler);
            m_MoveBtn.onClick.AddListener(OnMoveBtnClickHandler);
            m_DeleteBtn.onClick.AddListener(OnDeleteBtnClickHandler);
        }

        void OnDestroy()
        {
            m_Hover.onPointerEnter.RemoveListener(OnPointEnterHandler);
            m_Hover.onPointerExit.RemoveListener(OnPointExitHandler);
        }

        void OnPointEnterHandler(UnityEngine.EventSystems.PointerEventData eventData)
        {
            // The sprite is loaded from the "main" group on every enter and exit rather than
            // cached.
            m_DoorImg.sprite = ResMgr.Instance.LoadSprite("main", "door_selected");
        }
        void OnPointExitHandler(UnityEngine.EventSystems.PointerEventData eventData)
        {
            m_DoorImg.sprite = ResMgr.Instance.LoadSprite("main", "door_normal");
        }

        public void SetPos(Vector3 pos)
        {
            transform.localPosition = pos;
        }

        /// <summary>
        /// Once opened by a click, the move/delete panel stays visible until this is called.
        /// </summary>
        public void ResetDoorOperation()
        {
            m_OperationRoot.gameObject.SetActive(false);
        }

        void OnDoorBtnClickHandler()
        {
            if (Transitionable)
            {
                OnDoorSelectedHandler?.Invoke(_door.to);
            }
            else
            {
                // A door that is neither transitionable nor editable ignores clicks.
                if(!Editable) { return; }
                m_OperationRoot.gameObject.SetActive(true);
            }
        }

        void OnMoveBtnClickHandler()
        {
            // Listeners identify the door by its destination, not by its name.
            OnDoorMoveHandler?.Invoke(_door.to);
        }

        void OnDeleteBtnClickHandler()
        {
            OnDoorDeleteHandler?.Invoke(_door.to);
        }
    }
}
