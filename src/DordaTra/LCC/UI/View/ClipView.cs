/*
 * Drives the panel for the clip box: it mirrors the clip category and box status kept by ClipMgr
 * and ClipController onto toggles, guide text and buttons, and writes the user's choices back.
 * Toggle listeners set clipCategory, whose setter records an undo step before changing the
 * category. ClipMgr events for status, revocation and modification update the panel with
 * SetIsOnWithoutNotify, so they never re-enter those listeners. OnShow picks the toggle from the
 * stored clip box and schedules the help hint, and OnClose hides the box and resets its status.
 * Saving calls ClipMgr.SaveClipBox, whose success callback quits clipping and checks the spawn
 * point against the saved box.
 */
namespace DordaTra.LCC.UI.View
{
    using DG.Tweening;
    using I2.Loc;
    using System;
    using System.Collections;
    using TMPro;
    using UnityEngine;
    using Transform = UnityEngine.Transform;
    using UnityEngine.Events;
    using UnityEngine.EventSystems;
    using UnityEngine.SceneManagement;
    using UnityEngine.UI;
    using DordaTra.Common.Observers;
    using DordaTra.Common.Observers.Interfaces;
    using DordaTra.LCC.App;
    using DordaTra.LCC.Clip;
    using DordaTra.LCC.Localization;
    using DordaTra.LCC.Model;
    using DordaTra.LCC.Res;
    using DordaTra.LCC.UI.Controller;

    public class ClipView : BaseView
    {
        #region 基础
        public const string PATH = "ui/clip/clip_view";
        public static ClipView OpenView()
        {
            return Open<ClipView>(PATH, LayerType.UI);
        }

        public override string uiPath => PATH;

        private ToolBarController toolBarController => SingletonMono<ToolBarController>.Instance;

        private ClipController clipController => SingletonMono<ClipController>.Instance;

        private ClipMgr clipMgr => SingletonMono<ClipMgr>.Instance;

        LCCAttrs lccAttrs => SingletonMono<LCCCtrlMgr>.Instance.LCCAttrs;

        /// <summary>
        /// The setter records an operate record only when the category being left is Inner or
        /// Outer, and it does so before the new value is stored. Going from Inner to Outer records
        /// the Inner state first. Leaving None, DrawingBox or Smear records nothing. The record is
        /// also added when the new value equals the current one.
        /// </summary>
        private ClipCategory clipCategory
        {
            get => clipController.ClipCategory;
            set
            {
                Debugger.Log($"{clipController.ClipCategory} =====> {value}");
                #region 修改记录
                switch (clipController.ClipCategory)
                {
                    case ClipCategory.Inner:
                        {
                            clipMgr.AddOperateRecord();
                            break;
                        }
                    case ClipCategory.Outer:
                        {
                            clipMgr.AddOperateRecord();
                            break;
                        }
                    default:
                        break;
                }
                #endregion

                // Assigned only after the record, so the record captures the state that is being
                // replaced.
                clipController.ClipCategory = value;
            }
        }
        #endregion

        #region 组件
        [SerializeField]
        RectTransform m_TopRoot;
        [SerializeField]
        RectTransform m_OperationRoot;
        [SerializeField]
        RectTransform m_GuideRoot;
        [SerializeField]
        RectTransform m_HelpRoot;
        [SerializeField]
        RectTransform m_HelpHintRoot;
        [SerializeField]
        Hover m_HelpHover;
        [SerializeField]
        TextMeshProUGUI m_GuideTmp;
        [SerializeField]
        TextMeshAdaptor m_GuideTextMeshAdaptor;
        [SerializeField]
        Toggle m_NoneClipTgl;
        [SerializeField]
        Toggle m_InnerClipTgl;
        [SerializeField]
        Toggle m_OuterClipTgl;
        [SerializeField]
        Toggle m_SmearTgl;
        [SerializeField]
        Button m_ResetBtn;
        [SerializeField]
        Button m_OKBtn;
        [SerializeField]
        Transform m_PerspectiveTipRoot;
        [SerializeField]
        TextMeshProUGUI m_PerspectiveTipTMP;
        [SerializeField]
        Image m_PerspectiveTipBg;
        #endregion

        /// <summary>
        /// The panel starts with OK disabled and the top bar, help area and perspective tip hidden.
        /// OnShow turns the top bar and help area back on, and OnModifiedHandler enables OK.
        /// </summary>
        protected override void Initialize()
        {
            m_OKBtn.interactable = false;
            m_TopRoot.gameObject.SetActive(false);
            m_HelpRoot.gameObject.SetActive(false);
            m_PerspectiveTipRoot.gameObject.SetActive(false);
        }

        protected override void Awake()
        {
            base.Awake();
            // Subscribed in Awake, before the other ClipMgr handlers are added in Start. All three
            // are removed in OnDestroy.
            clipMgr.OnClipBoxStatusChangedHandler += OnClipBoxStatusChangedHandler;
        }

        // Use this for initialization
        void Start()
        {
            // Only the inner, outer and smear toggles get listeners. The none toggle is only ever
            // set from code, without notification.
            m_InnerClipTgl.onValueChanged.AddListener(OnInnerToggleValueChangedHandler);
            m_OuterClipTgl.onValueChanged.AddListener(OnOuterToggleValueChangedHandler);
            m_SmearTgl.onValueChanged.AddListener(OnSmearToggleValueChangedHandler);
            m_ResetBtn.onClick.AddListener(OnResetBtnClickHandler);
            m_OKBtn.onClick.AddListener(OnOKBtnClickHandler);

            clipMgr.OnRevocateHandler += OnRevocateHandler;
            clipMgr.OnModifiedHandler += OnModifiedHandler;

            Facade.Instance.RegisterObserver(ToolBarController.SHOW_PERSPECTIVE_PANEL, ShowPerspectivePanelHandler);
            // A pointer entering the help area cancels the hint invokes that OnShow scheduled.
            m_HelpHover.onPointerEnter.AddListener(CancelHideHelpHint);
        }

        void OnDestroy()
        {
            clipMgr.OnClipBoxStatusChangedHandler -= OnClipBoxStatusChangedHandler;
            clipMgr.OnModifiedHandler -= OnModifiedHandler;
            clipMgr.OnRevocateHandler -= OnRevocateHandler;

            Facade.Instance.RemoveObserver(ToolBarController.SHOW_PERSPECTIVE_PANEL, ShowPerspectivePanelHandler);
            m_HelpHover.onPointerEnter.RemoveListener(CancelHideHelpHint);
        }

        void ShowHelpHint()
        {
            m_HelpHintRoot.gameObject.SetActive(true);
        }

        void HideHelpHint()
        {
            m_HelpHintRoot.gameObject.SetActive(false);
        }

        /// <summary>
        /// Both pending invokes are dropped, so the hint stays as it is. If the pointer enters
        /// between the first and the fourth second, the hint remains visible because the scheduled
        /// hide no longer runs.
        /// </summary>
        void CancelHideHelpHint(PointerEventData eventData)
        {
            this.CancelInvoke(nameof(ShowHelpHint));
            this.CancelInvoke(nameof(HideHelpHint));
        }

        /// <summary>
        /// After an undo, ClipMgr reports the restored category, and the matching toggle is
        /// selected without notification so the clipCategory setter does not record another step.
        /// DrawingBox maps to the none toggle. Any other value leaves the toggles unchanged.
        /// </summary>
        private void OnRevocateHandler(ClipCategory clipCategory)
        {
            switch (clipCategory)
            {
                case ClipCategory.Inner:
                    {
                        m_InnerClipTgl.SetIsOnWithoutNotify(true);
                        break;
                    }
                case ClipCategory.Outer:
                    {
                        m_OuterClipTgl.SetIsOnWithoutNotify(true);
                        break;
                    }
                case ClipCategory.DrawingBox:
                {
                        m_NoneClipTgl.SetIsOnWithoutNotify(true);
                        break;
                }
                default:
                    break;
            }
        }


        /// <summary>
        /// StartDraw selects the none toggle, swaps the operation panel for the guide and shows
        /// step 1. DrawRect and DrawCube replace the guide text with steps 2 and 3, and Edit brings
        /// the operation panel back. The remaining statuses change nothing here.
        /// </summary>
        private void OnClipBoxStatusChangedHandler(ClipBoxStatus clipBoxStatus)
        {
            switch (clipBoxStatus)
            {
                case ClipBoxStatus.None:
                    break;
                case ClipBoxStatus.StartDraw:
                    {
                        m_NoneClipTgl.SetIsOnWithoutNotify(true);
                        m_OperationRoot.gameObject.SetActive(false);
                        m_GuideRoot.gameObject.SetActive(true);

                        m_GuideTmp.text = LocalizationManager.GetTermTranslation("CLIP_STEP_1");
                        // Called after each text change so the adaptor refits to the new string.
                        m_GuideTextMeshAdaptor.ForceUpdate();
                        break;
                    }
                case ClipBoxStatus.DrawRect:
                    m_GuideTmp.text = LocalizationManager.GetTermTranslation("CLIP_STEP_2");
                    m_GuideTextMeshAdaptor.ForceUpdate();
                    break;
                case ClipBoxStatus.DrawCube:
                    m_GuideTmp.text = LocalizationManager.GetTermTranslation("CLIP_STEP_3");
                    m_GuideTextMeshAdaptor.ForceUpdate();
                    break;
                case ClipBoxStatus.GeneratedPoint:
                    break;
                case ClipBoxStatus.DrawRectFinished:
                    break;
                case ClipBoxStatus.DrawCubeFinished:
                    break;
                case ClipBoxStatus.Edit:
                    {
                        m_OperationRoot.gameObject.SetActive(true);
                        m_GuideRoot.gameObject.SetActive(false);
                        break;
                    }
                default:
                    break;
            }

        }

        /// <summary>
        /// OK stays enabled exactly as long as ClipMgr reports unsaved modifications.
        /// </summary>
        private void OnModifiedHandler(bool modified)
        {
            m_OKBtn.interactable = modified;
        }

        /// <summary>
        /// The body is expected to be a Notification&lt;string&gt;. "show" hides the top bar while
        /// the perspective panel is open, "hide" restores it, and other messages are ignored.
        /// </summary>
        private void ShowPerspectivePanelHandler(INotification notification)
        {
            string msg = (notification as Notification<string>).Body;
            switch (msg)
            {
                case "show":
                    {
                        m_TopRoot.gameObject.SetActive(false);
                        break;
                    }
                case "hide":
                    {
                        m_TopRoot.gameObject.SetActive(true);
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// The layout is rebuilt first so the text's sizeDelta is current. The background then gets
        /// that size plus 30 units of width, for example text 200×40 gives a background of 230×40.
        /// The tip hides after 2 seconds.
        /// </summary>
        IEnumerator PerspectiveTipCoroutine()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(m_PerspectiveTipTMP.rectTransform);
            m_PerspectiveTipBg.rectTransform.sizeDelta = m_PerspectiveTipTMP.rectTransform.sizeDelta + new Vector2(30,0);
            yield return new WaitForSeconds(2);
            m_PerspectiveTipRoot.gameObject.SetActive(false);
        }

        #region midify for disable Esc to close clip view
        public override void OnShow()
        {
            clipMgr.ShowClipBox(true);
            m_TopRoot.gameObject.SetActive(true);
            m_HelpRoot.gameObject.SetActive(true);
            // With no clip box the type stays empty and falls to the default case, which selects
            // the none toggle.
            string clipType = string.Empty;
            ClipBox clipBox = lccAttrs.clipBox;
            if (clipBox != null)
            {
                clipType = clipBox.clipType;
            }

            // The toggle is set without notification, so opening the view neither changes the
            // category nor adds an undo record.
            switch (clipType)
            {
                case "inner":
                    m_InnerClipTgl.SetIsOnWithoutNotify(true);
                    break;
                case "outer":
                    m_OuterClipTgl.SetIsOnWithoutNotify(true);
                    break;
                default:
                    m_NoneClipTgl.SetIsOnWithoutNotify(true);
                    break;
            }

            // The hint appears 1 second after opening and hides at 4 seconds, giving 3 seconds of
            // visibility unless a hover cancels the invokes.
            Invoke(nameof(ShowHelpHint), 1);
            Invoke(nameof(HideHelpHint), 4);
        }

        /// <summary>
        /// This writes ClipMgr.ClipCategory directly rather than the view's setter, so closing adds
        /// no undo record. The checks run in sequence, so a DrawingBox category first becomes None
        /// and then also deselects the box clip area.
        /// </summary>
        public override void OnClose()
        {
            clipMgr.ShowClipBox(false);
            clipMgr.ClipBoxStatus = ClipBoxStatus.None;
            if(clipMgr.ClipCategory == ClipCategory.DrawingBox)
            {
                clipMgr.ClipCategory = ClipCategory.None;
            }

            if (clipMgr.ClipCategory == ClipCategory.None)
            {
                clipMgr.SetBoxClipAreaSelected(false);
            }
        }

        /// <summary>
        /// Ctrl+Z (left or right Control held, Z pressed this frame) undoes once per key press.
        /// This is ignored while drawing a box or when no category is set.
        /// </summary>
        private void Update()
        {
            if (clipCategory == ClipCategory.DrawingBox || clipCategory == ClipCategory.None)
                return;

            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                if (Input.GetKeyDown(KeyCode.Z))
                {
                    clipMgr.Revocate();
                }
            }
        }

        /// <summary>
        /// Clipping is quit first, and then a warning is shown if the spawn point lies on the
        /// clipped side of the saved box.
        /// </summary>
        private void SaveClipSuccessHandler()
        {
            toolBarController.QuitClip();
            #region 判断出生点是否在边框外
            ClipBox clipBox = SingletonMono<LCCCtrlMgr>.Instance.LCCAttrs.clipBox;
            if (clipBox != null)
            {
                var obb = clipBox.obb;
                if (obb != null && obb.Length > 0)
                {
                    // The scene matrix is combined with the box's own TRS and then decomposed.
                    // Treating the scale as half-extents, the bounds span t−s to t+s. For example,
                    // s=(1,2,3) gives a bounds size of (2,4,6).
                    var localToWorldMatrix = SingletonMono<LCCCtrlMgr>.Instance.LocalToWorldMatrix * clipBox.GenerateTRS();
                    localToWorldMatrix.DecomposeMatrix(out var t, out var r, out var s);
                    var bounds = new Bounds(t, s * 2);
                    // If the conversion throws, the exception is logged and the check continues
                    // with this default point (0, 1.6, 0).
                    Vector3 spawnPoint = new Vector3(0, 1.6f, 0);
                    try
                    {
                        spawnPoint = SingletonMono<LCCCtrlMgr>.Instance.LCCObjectToWorldSpace(SingletonMono<LCCCtrlMgr>.Instance.LCCAttrs.spawnPoint.position.ToVector3());
                    }
                    catch (Exception e)
                    {
                        Debugger.LogException(e);
                    }
                    // The point is turned into the box's axes about its centre, so the unrotated
                    // bounds can test it.
                    bool inBox = bounds.Contains(t + Quaternion.Inverse(r) * (spawnPoint - t));
                    // "inner" warns when the spawn point is outside the box, and "outer" warns
                    // when it is inside. Nothing follows the switch, so the inner case's return
                    // and the outer case's break end the method the same way.
                    switch (clipBox.clipType)
                    {
                        case "inner":
                            {
                                if (!inBox)
                                {
                                    Debugger.Log($"出生点：{spawnPoint}在内裁剪包围盒外了");
                                    MessageBoxView.ShowOKMessage(ScriptLocalization.COMMON_TIP, LocalizationManager.GetTranslation("CLIP_BORN_POSITION_CLIPED"));
                                    return;
                                }
                                break;
                            }
                        case "outer":
                            {
                                if (inBox)
                                {
                                    Debugger.Log($"出生点：{spawnPoint}在外裁剪包围盒内了");
                                    MessageBoxView.ShowOKMessage(ScriptLocalization.COMMON_TIP, LocalizationManager.GetTranslation("CLIP_BORN_POSITION_CLIPED"));
                                }
                                break;
                            }
                        default:
                            break;
                    }
                }
            }
            #endregion

        }
        #endregion

        #region 事件
        /// <summary>
        /// A false value is ignored, so only a toggle turning on sets a category.
        /// </summary>
        private void OnInnerToggleValueChangedHandler(bool isOn)
        {
            if(isOn) clipCategory = ClipCategory.Inner;
        }

        private void OnOuterToggleValueChangedHandler(bool isOn)
        {
            if (isOn) clipCategory = ClipCategory.Outer;
        }


        private void OnSmearToggleValueChangedHandler(bool isOn)
        {
            if (isOn) clipCategory = ClipCategory.Smear;
        }

        private void OnResetBtnClickHandler()
        {
            clipMgr.ResetClipBox();
        }

        /// <summary>
        /// On success, SaveClipSuccessHandler runs. The second argument is passed as null.
        /// </summary>
        private void OnOKBtnClickHandler()
        {
            clipMgr.SaveClipBox(SaveClipSuccessHandler, null);
        }
        #endregion
    }
}
