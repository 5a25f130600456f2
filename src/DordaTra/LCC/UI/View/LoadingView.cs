/*
 * Loading overlay opened through OpenView, which loads the view at PATH on the UI layer and then
 * applies a mode. The mode shows either the normal root, which holds the title, progress text,
 * slider and cancel button, or the rotating root. The write-only setters push values straight into
 * those serialized widgets. A cancel click calls whatever CancelHandler holds at that moment.
 */
namespace DordaTra.LCC.UI.View {
    using System;
    using UnityEngine;
    using UnityEngine.UI;
    using TMPro;
    using DordaTra.LCC.App;

    public class LoadingView : BaseView {

        public const string PATH = "ui/loading/loading_view";
        public static LoadingView OpenView(LoadingMode loadingMode = LoadingMode.Normal) {
            var view = BaseView.Open<LoadingView>(PATH, LayerType.UI);
            // The mode is applied after Open returns, so the prefab's own active states show until
            // this point.
            view.LoadingMode = loadingMode;
            return view;
        }

        private LoadingMode _loadingMode = LoadingMode.Normal;
        private PivotType _pivotType = PivotType.CenterMiddle;
        [SerializeField] private RectTransform m_NormalRoot;
        [SerializeField] private TextMeshProUGUI m_TitleTmp;
        [SerializeField] private TextMeshProUGUI m_ProgressTmp;
        [SerializeField] private Slider m_ProgressSlider;
        [SerializeField] private Button m_CancelBtn;
        [SerializeField] private RectTransform m_RotateRoot;
        private bool _cancelable;

        public LoadingMode LoadingMode {
            set {
                _loadingMode = value;
                // Values other than Normal and Rotating leave both roots as they were.
                switch (_loadingMode) {
                    case LoadingMode.Normal:
                        m_NormalRoot.gameObject.SetActive(true);
                        m_RotateRoot.gameObject.SetActive(false);
                        break;
                    case LoadingMode.Rotating:
                        m_NormalRoot.gameObject.SetActive(false);
                        m_RotateRoot.gameObject.SetActive(true);
                        break;
                }
            }
        }

        public string titleTxt { set => m_TitleTmp.text = value; }
        public string progressTxt { set => m_ProgressTmp.text = value; }
        public float progress { set => m_ProgressSlider.value = value; }

        public PivotType PivotType {
            set {
                _pivotType = value;
                // Only the normal root moves, and any pivot other than these two leaves its
                // position unchanged. RightTop uses a fixed local offset of (755, 415).
                if (value == PivotType.CenterMiddle) {
                    m_NormalRoot.localPosition = Vector3.zero;
                } else if (value == PivotType.RightTop) {
                    m_NormalRoot.localPosition = new Vector3(755, 415);
                }
            }
        }

        public bool Cancelable {
            get => _cancelable;
            set {
                _cancelable = value;
                // Hiding the button only stops clicks from reaching CancelHandler; the handler
                // itself is kept.
                m_CancelBtn.gameObject.SetActive(value);
            }
        }
        public Action CancelHandler { get; set; }

        public override string uiPath => PATH;

        private void Start() {
            m_CancelBtn.onClick.AddListener(OnCancelBtnClickHandler);
        }

        private void OnCancelBtnClickHandler() {
            CancelHandler?.Invoke();
        }
    }
}
