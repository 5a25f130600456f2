/*
 * Marker for one MarkData placed in the scene, built around a PointItem copy made in Awake. Start
 * adds a raycast graphic, a Hover and a Button to that copy at runtime. Pointer enter enables the
 * button, shows the title background and enlarges the icon, and pointer exit undoes all three. A
 * click while hovered raises onSelectedHandler with the mark's id. worldPos is held apart from the
 * local position set by SetPos, and RefreshScale measures from it to the main camera.
 */
namespace DordaTra.LCC.UI.View {
    using System;
    using TMPro;
    using UnityEngine;
    using Transform = UnityEngine.Transform;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;
    using DordaTra.LCC.App;
    using DordaTra.LCC.Model;
    using DordaTra.LCC.Res;

    public class MarkPointItem : MonoBehaviour {
        [SerializeField] private Transform m_Root;
        /// <summary>
        /// This is the camera distance up to which the marker stays at full scale.
        /// </summary>
        [SerializeField] private float m_MaxFar = 10f;
       [SerializeField] private PointItem m_PointItemTemplate;
        [SerializeField] private Image m_TitleBgImg;
        [SerializeField] private TextMeshProUGUI m_TitleTMP;

        private MarkData _markData;
        private PointItem _pointItem;
        private Hover _hover;
        private Button _btn;

        public event Action<int> onSelectedHandler;

        public MarkData markData {
            set {
                if (value == null) {
                    return;
                }

                _markData = value;
                m_TitleTMP.text = _markData.title;

                // The title's layout is rebuilt at once so its sizeDelta already reflects the new
                // text when it is read below.
                LayoutRebuilder.ForceRebuildLayoutImmediate(m_TitleTMP.rectTransform);

                var size = m_TitleBgImg.rectTransform.sizeDelta;
                // The background is 50 wider than the text: a 120-wide title gives a 170-wide
                // background.
                size.x = m_TitleTMP.rectTransform.sizeDelta.x + 50;
                m_TitleBgImg.rectTransform.sizeDelta = size;

                Sprite pointSprite = null;
                // Each category maps to its hover icon, which replaces the plain icon_mark set in
                // Awake. Any other category uses icon_mark_hover.
                switch (_markData.GetIconCategory()) {
                    case IconCategory.Image:
                        pointSprite = SingletonMono<ResMgr>.Instance.LoadSprite("main", "icon_image_hover");
                        break;
                    case IconCategory.Text:
                        pointSprite = SingletonMono<ResMgr>.Instance.LoadSprite("main", "icon_text_hover");
                        break;
                    case IconCategory.Video:
                        pointSprite = SingletonMono<ResMgr>.Instance.LoadSprite("main", "icon_video_hover");
                        break;
                    case IconCategory.Link:
                        pointSprite = SingletonMono<ResMgr>.Instance.LoadSprite("main", "icon_link_hover");
                        break;
                    default:
                        pointSprite = SingletonMono<ResMgr>.Instance.LoadSprite("main", "icon_mark_hover");
                        break;
                }
                _pointItem.SetPointImg(pointSprite);
            }
        }

        public float scale {
            set => m_Root.localScale = Vector3.one * value;
        }

        public Vector3 worldPos { get; set; }

        private void Awake() {
            // The PointItem is built in Awake so that _pointItem exists before the markData setter
            // uses it.
            _pointItem = m_PointItemTemplate.gameObject.GenerateCopy<PointItem>(m_Root);
            _pointItem.gameObject.SetActive(true);

            _pointItem.SetPointImg(SingletonMono<ResMgr>.Instance.LoadSprite("main", "icon_mark"));
        }

        private void Start() {
            var raycast = _pointItem.gameObject.AddComponent<Empty4Raycast>();
            _hover = _pointItem.gameObject.AddComponent<Hover>();
            _btn = _hover.gameObject.AddComponent<Button>();
            _btn.targetGraphic = raycast;
            // The button starts disabled and is enabled only while the pointer is over the icon.
            _btn.interactable = false;
            var nav = Navigation.defaultNavigation;
            // Navigation is turned off so that keyboard or controller navigation cannot move
            // selection onto this button.
            nav.mode = Navigation.Mode.None;
            _btn.navigation = nav;
            _btn.onClick.AddListener(OnSelectBtnClickHandler);

            // Applying the exit state once makes the title background start hidden and the icon
            // start at normal size, before any hover happens.
            OnPointExitHandler(new PointerEventData(EventSystem.current));
            _hover.onPointerEnter.AddListener(OnPointEnterHandler);
            _hover.onPointerExit.AddListener(OnPointExitHandler);
        }

        private void OnDestroy() {
            _hover.onPointerEnter.RemoveListener(OnPointEnterHandler);
            _hover.onPointerExit.RemoveListener(OnPointExitHandler);
            _btn.onClick.RemoveListener(OnSelectBtnClickHandler);
        }

        public void SetPos(Vector3 pos) {
            transform.localPosition = pos;
        }

        /// <summary>
        /// Full size up to m_MaxFar from the camera, smaller in proportion beyond it.
        /// </summary>
        public void RefreshScale() {
            // With m_MaxFar 10, a distance of 20 gives 0.5 and a distance of 5 gives 1. A distance
            // of zero gives infinity, which Min also caps at 1.
            scale = Mathf.Min(1f, m_MaxFar / Vector3.Distance(Camera.main.transform.position, worldPos));
        }

        private void OnPointEnterHandler(PointerEventData eventData) {
            // Hovering before markData is set changes nothing, so the button stays disabled.
            if (_markData == null) {
                return;
            }

            _btn.interactable = true;

            // An empty title keeps the background hidden.
            if (!string.IsNullOrEmpty(m_TitleTMP.text)) {
                m_TitleBgImg.gameObject.SetActive(true);
            }

            _pointItem.transform.localScale = Vector3.one * 1.2f;
        }

        private void OnPointExitHandler(PointerEventData eventData) {
            _btn.interactable = false;
            m_TitleBgImg.gameObject.SetActive(false);
            _pointItem.transform.localScale = Vector3.one;
        }

        private void OnSelectBtnClickHandler() {
            if (_markData == null) {
                return;
            }

            onSelectedHandler?.Invoke(_markData.id);
        }
    }
}
