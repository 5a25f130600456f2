/*
 * Drives the editor's main toolbar and passes user choices on to singleton controllers: LCCCtrlMgr
 * for loading, PLY saving and LCC saving, and the measure, mark, clip, transition, record and
 * publish controllers for the tools. Start wires every button and toggle, subscribes to controller
 * events and Facade notices, and applies the stored perspective once. Measure, mark, clip and
 * transition run as mutually exclusive sessions. When the user asks for another action while one
 * is running, that action goes into one of four pending quit delegates and runs only after a
 * confirmation box quits the running tool. The Interactable property is the shared on/off switch
 * for the toolbar. Many handlers set it and then override single controls, so the order of those
 * assignments matters.
 */
using DG.Tweening;
using System.Collections;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using Transform = UnityEngine.Transform;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using DordaTra.Common.Observers;
using DordaTra.Common.Observers.Interfaces;
using DordaTra.LCC.App;
using DordaTra.LCC.Clip;
using DordaTra.LCC.Controller;
using DordaTra.LCC.Localization;
using DordaTra.LCC.Model;
using DordaTra.LCC.Network;
using DordaTra.LCC.Res;
using DordaTra.LCC.UI.Controller;

namespace DordaTra.LCC.UI.View
{
    /// <summary>
    /// A BaseView that OpenView loads from PATH on the UI layer. Tool state is read from the
    /// singleton controllers at each click. Several private flags remember what the user asked for
    /// while a confirmation box is pending, or which locate, perspective and collision state is in
    /// force.
    /// </summary>
    public class ToolBarView : BaseView
    {

        /// <summary>
        /// Resource path used by OpenView and also returned by uiPath, so both refer to the same
        /// prefab.
        /// </summary>
        public const string PATH = "ui/tool_bar/tool_bar_view";

        /// <summary>
        /// Object names of the six balls of the six-view axis gizmo. SixViewListenerCoroutine
        /// compares the raycast hit's name against them, so each must match its scene object
        /// character for character, spelling included. Each coloured ball and its gray partner map
        /// to opposite directions.
        /// </summary>
        public const string BALL_X = "boll_x";
        public const string BALL_X_GRAY = "boll_x_gray";
        public const string BALL_Y = "boll_y";
        public const string BALL_Y_GRAY = "boll_y_gray";
        public const string BALL_Z = "boll_z";
        public const string BALL_Z_GRAY = "boll_z_gray";

        /// <summary>
        /// File menu: the button opens MenuMgr, whose chosen item arrives in
        /// OnOnMenuItemSelectedHandler. The hover has enter and exit listeners attached in Start.
        /// </summary>
        [SerializeField] private Button m_FileBtn = default;
        [SerializeField] private Hover m_FileHover = default;
        [SerializeField] private MenuMgr m_MenuMgr = default;

        /// <summary>
        /// Error banner. ShowErrorMsg fills it, and HideErrorMsg empties and hides it. ShowErrorMsg
        /// is the error callback passed to LCCCtrlMgr's load calls.
        /// </summary>
        [SerializeField] private GameObject m_ErrorMsgGO = default;
        [SerializeField] private TMPro.TextMeshProUGUI m_ErrorMsgTMP = default;

        /// <summary>
        /// Path entry. Finishing an edit in the field loads through OnInputFilePath. The confirm
        /// button goes through OnInputFilePathConfirm, which first asks to quit any running tool.
        /// </summary>
        [SerializeField] private InputField m_FilePathInputField = default;
        [SerializeField] private Button m_PathConfirmBtn = default;

        /// <summary>
        /// Copy control. Initialize hides the button, and it appears when the fullPath setter first
        /// runs. It copies the raw path to the system clipboard, while the full-path label shows
        /// the escaped form.
        /// </summary>
        [SerializeField] private Hover m_CopyBtnHover = default;
        [SerializeField] private Button m_CopyBtn = default;
        [SerializeField] private Image m_FullPathBgImg = default;
        [SerializeField] private TMPro.TextMeshProUGUI m_FullPathTmp = default;

        [SerializeField] private Button m_OpenFileBtn = default;

        /// <summary>
        /// Relocate group. m_RelocateBtn toggles m_LocatePanel, and m_RelocateSubBtn resets to the
        /// spawn point. m_LocateBtn starts a locate whose controls sit under m_LocateRoot, and the
        /// sure and both cancel buttons end it.
        /// </summary>
        [SerializeField] private Button m_RelocateBtn = default;
        [SerializeField] private RectTransform m_LocatePanel = default;
        [SerializeField] private Button m_LocateBtn = default;
        [SerializeField] private Button m_RelocateSubBtn = default;
        [SerializeField] private Image m_RelocateSubCheckedImg = default;
        [SerializeField] private RectTransform m_LocateRoot = default;
        [SerializeField] private Button m_LocateSureBtn = default;
        [SerializeField] private Button m_CancelLocateBtn = default;
        [SerializeField] private Button m_CancelLocateEmtpyBtn = default;
        [SerializeField] private TMPro.TextMeshProUGUI m_RelocateHintTmp = default;


        /// <summary>
        /// Tool toggles and buttons. Most of their handlers first close help, settings and other
        /// popups, then either start the tool or defer it behind the quit prompt of a tool that is
        /// running.
        /// </summary>
        [SerializeField] private Toggle m_PointcloudTgl = default;

        [SerializeField] private Button m_MeatureBtn = default;
        [SerializeField] private Image m_MeatureCheckedImg = default;

        [SerializeField] private Toggle m_MarkTgl = default;

        [SerializeField] private Toggle m_ClipTgl = default;

        [SerializeField] private Toggle m_TransitionTgl = default;

        /// <summary>
        /// Perspective picker with one button per perspective. OnPerspectiveTypeChangedHandler sets
        /// which selected image shows and which button ignores clicks.
        /// </summary>
        [SerializeField] private Button m_PerspectiveBtn = default;
        [SerializeField] private RectTransform m_PerspectivePanel = default;
        [SerializeField] private Image m_PerspectiveSelectedImg = default;
        [SerializeField] private Button m_CancelPerspectiveBtn = default;
        [SerializeField] private Button m_SelfModeBtn = default;
        [SerializeField] private Image m_SelfModeSelectedImg = default;
        [SerializeField] private Button m_PivotModeBtn = default;
        [SerializeField] private Image m_PivotModeSelectedImg = default;
        [SerializeField] private Button m_AvatarBtn = default;
        [SerializeField] private Image m_AvatarSelectedImg = default;
        /// <summary>
        /// The avatar tip shows on each avatar pick until NeverShowAvatarTip is stored as 1 through
        /// m_NeverTipTgl. The six-view panel holding the axis gizmo is active only in PivotMode.
        /// </summary>
        [SerializeField] private RectTransform m_AvatarTipPanel = default;
        [SerializeField] private RectTransform m_SixViewPanel = default;
        /// <summary>
        /// Rotated to the camera rotation on each camera operate or set event, so the gizmo balls
        /// turn with the view.
        /// </summary>
        [SerializeField] private Transform m_SixViewAxisRoot = default;
        [SerializeField] private Toggle m_NeverTipTgl = default;
        [SerializeField] private Button m_AvatarTipOKBtn = default;

        [SerializeField] private Toggle m_RecordTgl = default;

        [SerializeField] private Toggle m_SettingsTgl = default;

        [SerializeField] private Toggle m_HelpTgl = default;
        [SerializeField] private GameObject m_HelpPanel = default;
        [SerializeField] private Button m_HelpCancelBtn = default;


        /// <summary>
        /// Settings panel. m_SettingsTgl drives it, and it can also close itself through its own
        /// ToolBarSettingsPanelActiveHandler event.
        /// </summary>
        [SerializeField] private ToolBarSettingsPanel m_ToolBarSettingsPanel = default;

        [SerializeField] private TMPro.TextMeshProUGUI m_VersionTxt = default;

        /// <summary>
        /// m_TransitionBtn is active only while transition is on and flips between edit and view.
        /// m_PublishBtn is disabled while a tool view is open, in Transition mode, and while a
        /// publish prompt or run is pending.
        /// </summary>
        [SerializeField] private RectTransform m_BottomRoot = default;
        [SerializeField] private Button m_TransitionBtn = default;
        [SerializeField] private Button m_PublishBtn = default;

        /// <summary>
        /// Backing store for fullPath. It is written only through that setter, so the input field,
        /// copy button and label are updated together.
        /// </summary>
        private string _fullPath;

        /// <summary>
        /// Milliseconds that ShowErrorMsg passes to Task.Delay before hiding the banner.
        /// </summary>
        private const int ERROR_MSG_MAX_DURATION = 5000;

        /// <summary>
        /// Requested on/off states read by the deferred handlers MarkClickHandler,
        /// ClipToggleValueChangedHandler, RecordToggleValueChangedHandler and
        /// TransitionToggleValueChangedHandler. Those handlers may run later from a confirmation
        /// box instead of from the toggle event, so they cannot read the toggle itself.
        /// </summary>
        private bool _isMarkOn;
        private bool _isClipOn;
        private bool _isRecordOn;
        private bool _isTransition;
        /// <summary>
        /// True from OnLocateBtnClickHandler until LocateHandler or OnCancelLocateBtnClickHandler
        /// runs. While it is set, the relocate button cancels the locate instead of toggling the
        /// panel, and a spawn reset keeps the panel open.
        /// </summary>
        private bool _isLocating;
        /// <summary>
        /// Mirrors whether the perspective panel is open. HidePerspectivePanel always clears it,
        /// and OnPerspectiveBtnClickHandler reads it to decide between opening and closing.
        /// </summary>
        private bool _isPerspectiveOn;
        /// <summary>
        /// Set only when recording switched collision off, so QuitRecordHandler turns collision
        /// back on only in that case.
        /// </summary>
        private bool _isCollisionOn;

        /// <summary>
        /// Actions waiting for a running tool to be quit. The matching quit handler invokes and
        /// then clears the stored action. A newer request deferred behind the same tool replaces
        /// the one stored before it.
        /// </summary>
        private System.Action _quitMeasureAction;
        private System.Action _quitMarkAction;
        private System.Action _quitClipAction;
        private System.Action _quitTransition;


        #region Property

        /// <summary>
        /// Opens the toolbar through BaseView.Open with PATH on the UI layer and returns the view.
        /// </summary>
        public static ToolBarView OpenView()
        {
            return Open<ToolBarView>(PATH, LayerType.UI);
        }

        /// <summary>
        /// Reports the same resource path as PATH to BaseView.
        /// </summary>
        public override string uiPath { get { return PATH; } }

        private bool _interactable = true;

        /// <summary>
        /// Setting true re-enables controls according to the current mode. It leaves m_FileBtn and
        /// m_AvatarBtn alone, so OnLCCModeChangedHandler, ClipToggleValueChangedHandler and
        /// QuitRecordHandler set those two themselves.
        /// </summary>
        public bool Interactable
        {
            get
            {
                return _interactable;
            }
            set
            {
                // Enabling depends on the current mode: Normal enables the editing tools,
                // Transition enables only file and transition controls, and None changes nothing.
                // Disabling is the same for every mode and also closes the file menu.
                if (value == true)
                {
                    // The mode is read from AppMgr when the setter runs, so one call can give
                    // different results before and after a mode change.
                    switch (SingletonMono<AppMgr>.Instance.LCCMode)
                    {
                        case LCCMode.None:
                            break;
                        case LCCMode.Normal:
                            // In Normal mode the transition toggle is hidden rather than only
                            // disabled.
                            m_TransitionTgl.gameObject.SetActive(false);
                            m_LocateBtn.interactable = value;
                            m_PathConfirmBtn.interactable = true;
                            m_OpenFileBtn.interactable = true;
                            m_ClipTgl.interactable = true;
                            m_RecordTgl.interactable = true;

                            m_MeatureBtn.interactable = true;
                            m_MarkTgl.interactable = true;

                            m_PublishBtn.interactable = true;

                            // Re-enables the perspective button and closes its panel. The avatar
                            // choice inside that panel depends on m_AvatarBtn, which this setter
                            // does not change.
                            SetPerspectiveTypeEnable(true);
                            // The Avatar perspective keeps measure, mark, clip and record
                            // disabled, so its state is applied again over the lines above.
                            if (SingletonMono<AppMgr>.Instance.PerspectiveType == PerspectiveType.Avatar)
                            {
                                OnPerspectiveTypeChangedHandler(PerspectiveType.Avatar);
                            }

                            break;
                        case LCCMode.Transition:
                            // Transition mode enables the file path controls and the transition
                            // toggle and button. Locate, the tools, record, publish and the
                            // perspective button all stay disabled.
                            m_LocateBtn.interactable = false;
                            m_PathConfirmBtn.interactable = true;
                            m_OpenFileBtn.interactable = true;

                            m_TransitionTgl.gameObject.SetActive(true);
                            m_TransitionTgl.interactable = true;
                            m_TransitionBtn.interactable = true;

                            m_MeatureBtn.interactable = false;
                            m_MarkTgl.interactable = false;
                            m_ClipTgl.interactable = false;
                            m_RecordTgl.interactable = false;
                            m_PublishBtn.interactable = false;

                            SetPerspectiveTypeEnable(false);

                            // In Transition mode measure and mark always stay disabled; these
                            // calls only turn them off.
                            UpdateMeasureStatus();
                            UpdateMarkStatus();
                            break;
                    }
                }
                else
                {
                    // Disabling turns off every control this setter enables in either mode, the
                    // transition toggle and button included.
                    m_LocateBtn.interactable = false;
                    m_PathConfirmBtn.interactable = false;

                    m_OpenFileBtn.interactable = false;

                    m_MeatureBtn.interactable = false;
                    m_MarkTgl.interactable = false;
                    m_ClipTgl.interactable = false;
                    m_RecordTgl.interactable = false;

                    m_TransitionTgl.interactable = false;
                    m_TransitionBtn.interactable = false;

                    m_PublishBtn.interactable = false;

                    SetPerspectiveTypeEnable(false);

                    // The file menu is closed as well, so it cannot stay open over a locked
                    // toolbar.
                    m_MenuMgr.ShowMenu(false);
                }
            }
        }

        /// <summary>
        /// One assignment updates three places: the input field gets the raw text, the label gets
        /// each backslash doubled, and the copy button becomes visible.
        /// </summary>
        private string fullPath
        {
            get { return _fullPath; }
            set
            {
                _fullPath = value;
                // The copy button stays hidden after Initialize until a path has been set here.
                m_CopyBtn.gameObject.SetActive(true);
                m_FilePathInputField.text = value;
                // Label text only: C:\scan\a.lcc is shown as C:\\scan\\a.lcc, while _fullPath and
                // the field keep the single backslashes.
                m_FullPathTmp.text = value.Replace("\\", "\\\\");
            }
        }

        /// <summary>
        /// Write-only switch for the reset-to-spawn sub-button in the locate panel.
        /// </summary>
        public bool Relocatable
        {
            set
            {
                m_RelocateSubBtn.interactable = value;
            }
        }

        #endregion

        #region Unity CallBack

        /// <summary>
        /// Runs each time the view is enabled and derives the settings and help panel visibility
        /// from their toggles.
        /// </summary>
        private void OnEnable()
        {
            // Only on the very first open is the help panel shown; the persisted flag keeps it
            // from showing again.
            if (SingletonMono<AppMgr>.Instance.SavedFirstOpen <= 0)
            {
                // On the first enable this runs before Start adds the help listener. Setting isOn
                // therefore fires nothing, and the SetActive below is what shows the panel.
                m_HelpTgl.isOn = true;
                SingletonMono<AppMgr>.Instance.SavedFirstOpen = 1;
            }
            m_ToolBarSettingsPanel.gameObject.SetActive(m_SettingsTgl.isOn);
            m_HelpPanel.SetActive(m_HelpTgl.isOn);
        }

        #endregion

        /// <summary>
        /// Gives the popups and the copy button a hidden start state after BaseView's own setup,
        /// and closes the file menu.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            m_MenuMgr.ShowMenu(false);
            m_CopyBtn.gameObject.SetActive(false);
            m_PerspectivePanel.gameObject.SetActive(false);
            m_AvatarTipPanel.gameObject.SetActive(false);
            m_LocatePanel.gameObject.SetActive(false);
            m_SixViewPanel.gameObject.SetActive(false);
            m_PerspectiveSelectedImg.gameObject.SetActive(false);
        }

        void Start()
        {
            // Beta takes precedence over gray. With version 1.2.0, BetaNumber 1 gives "Editor
            // v1.2.0-beta" and BetaNumber 3 gives "Editor v1.2.0-beta.3"; gray builds use the same
            // scheme with "-gray".
            string versionStr = "Editor v" + Application.version;
            if (SingletonMono<AppMgr>.Instance.BetaNumber > 0)
            {
                if (SingletonMono<AppMgr>.Instance.BetaNumber <= 1)
                {
                    versionStr += "-beta";
                }
                else
                {
                    versionStr = string.Format("{0}-beta.{1}", versionStr, SingletonMono<AppMgr>.Instance.BetaNumber);
                }
            }
            else if(SingletonMono<AppMgr>.Instance.GrayNumber > 0)
            {
                if (SingletonMono<AppMgr>.Instance.GrayNumber <= 1)
                {
                    versionStr += "-gray";
                }
                else
                {
                    versionStr = string.Format("{0}-gray.{1}", versionStr, SingletonMono<AppMgr>.Instance.GrayNumber);
                }
            }
            m_VersionTxt.text = versionStr;

            // Listeners on the view's own controls are added here and never removed. Only the
            // singleton and Facade subscriptions are undone in OnDestroy.
            m_FileBtn.onClick.AddListener(OnFileBtnClickHandler);
            m_FileHover.onPointerEnter.AddListener(OnFileBtnPointerEnter);
            m_FileHover.onPointerExit.AddListener(OnFileBtnPointerExit);
            m_MenuMgr.OnMenuItemSelectedHandler += OnOnMenuItemSelectedHandler;

            // Starts with the error banner hidden and empty.
            HideErrorMsg();
            // A non-empty SavedPath is shown in the field and label, which also reveals the copy
            // button. An empty one leaves both untouched.
            if (!string.IsNullOrEmpty(SingletonMono<LCCCtrlMgr>.Instance.SavedPath))
            {
                fullPath = SingletonMono<LCCCtrlMgr>.Instance.SavedPath;
            }

            m_FilePathInputField.onEndEdit.AddListener(OnInputFilePath);
            m_PathConfirmBtn.onClick.AddListener(OnInputFilePathConfirm);

            m_CopyBtnHover.onPointerEnter.AddListener(OnCopyBtnPointerEnter);
            m_CopyBtnHover.onPointerExit.AddListener(OnCopyBtnPointerExit);
            m_CopyBtn.onClick.AddListener(OnCopyBtnClickHandler);

            m_OpenFileBtn.onClick.AddListener(OnOpenFile);

            // Relocate, locate, sub-reset, confirm and the two cancel buttons form the locate
            // flow. Both cancel buttons end a locate the same way.
            m_RelocateBtn.onClick.AddListener(OnRelocateClickHandler);
            m_LocateBtn.onClick.AddListener(OnLocateBtnClickHandler);
            m_RelocateSubBtn.onClick.AddListener(OnRelocateSubClickHandler);
            m_LocateSureBtn.onClick.AddListener(OnLocateSureBtnClickHandler);
            m_CancelLocateBtn.onClick.AddListener(OnCancelLocateBtnClickHandler);
            m_CancelLocateEmtpyBtn.onClick.AddListener(OnCancelLocateBtnClickHandler);

            m_PointcloudTgl.onValueChanged.AddListener(OnPointcloudClickHandler);

            m_MeatureBtn.onClick.AddListener(OnMeasureClickHandler);

            m_MarkTgl.onValueChanged.AddListener(OnMarkToggleValueChangedHandler);

            m_ClipTgl.onValueChanged.AddListener(OnClipToggleValueChangedHandler);

            m_TransitionTgl.onValueChanged.AddListener(OnTransitionToggleValueChangedHandler);
            m_TransitionBtn.onClick.AddListener(OnTransitionBtnClickHandler);

            // The perspective button opens the panel, and the three mode buttons inside it change
            // AppMgr's perspective type and close the panel.
            m_PerspectiveBtn.onClick.AddListener(OnPerspectiveBtnClickHandler);
            m_CancelPerspectiveBtn.onClick.AddListener(OnCancelPerspectiveBtnClickHandler);
            m_SelfModeBtn.onClick.AddListener(OnSelfModeBtnClickHandler);
            m_PivotModeBtn.onClick.AddListener(OnPivotModeBtnClickHandler);
            m_AvatarBtn.onClick.AddListener(OnAvatarBtnClickHandler);
            m_AvatarTipOKBtn.onClick.AddListener(OnAvatarTipOKBtnClickHandler);
            // Applies the stored perspective once at start, so the icons and sub-buttons match
            // before any change event arrives.
            OnPerspectiveTypeChangedHandler(SingletonMono<AppMgr>.Instance.PerspectiveType);

            // The settings toggle and the panel's own event feed the same handler, which also
            // keeps the toggle in step without notify.
            m_SettingsTgl.onValueChanged.AddListener(OnToolBarSettingsPanelActiveHandler);

            m_RecordTgl.onValueChanged.AddListener(OnRecordClickHandler);

            m_HelpTgl.onValueChanged.AddListener(OnHelpClickHandler);
            m_HelpCancelBtn.onClick.AddListener(HelpCancelHandler);

            m_PublishBtn.onClick.AddListener(OnPublishBtnClickHandler);

            // The settings panel can report its own closing through this event.
            m_ToolBarSettingsPanel.ToolBarSettingsPanelActiveHandler += OnToolBarSettingsPanelActiveHandler;

            // AppMgr's perspective and mode changes drive most interactable states after start-up.
            SingletonMono<AppMgr>.Instance.OnPerspectiveTypeChangedHandler += OnPerspectiveTypeChangedHandler;
            SingletonMono<AppMgr>.Instance.OnLCCModeChangedHandler += OnLCCModeChangedHandler;

            // Measure type changes drive the checked image. The quit event restores what
            // ShowMeasure locked, however measuring ended.
            SingletonMono<MeasureController>.Instance.OnMeasureTypeChangedHandler += MeasureTypeChangedHandler;
            SingletonMono<MeasureController>.Instance.QuitMeasureHandler += InternalQuitMeasureHandler;

            SingletonMono<TransitionController>.Instance.OnLinkModifiedHandler += OnTransitionLinkModifiedHandler;

            // Publish events lock and unlock the whole toolbar through Interactable.
            SingletonMono<PublishController>.Instance.OnRepublishHandler += RepublishHandler;
            SingletonMono<PublishController>.Instance.OnPublishResultHandler += PublishResultHandler;
            SingletonMono<PublishController>.Instance.OnPublishInterruptHandler += PublishInterruptHandler;

            // Both handlers run on load complete in the order they were added.
            // OnLCCLoadCompleteHandler first resets the path, flags and rendering, then
            // InitializeLCCModeStatus applies the mode and removes itself after the first load.
            SingletonMono<LCCCtrlMgr>.Instance.OnLCCLoadCompleteHandler += OnLCCLoadCompleteHandler;
            SingletonMono<LCCCtrlMgr>.Instance.OnLCCLoadCompleteHandler += InitializeLCCModeStatus;

            // One handler serves the measure, mark and clip views and reacts to their open and
            // close notices.
            Facade.Instance.RegisterObserver(MeasureView.PATH, OnViewChangedHandler);
            Facade.Instance.RegisterObserver(MarkView.PATH, OnViewChangedHandler);
            Facade.Instance.RegisterObserver(ClipView.PATH, OnViewChangedHandler);

            // Both camera events only re-align the axis gizmo.
            SingletonMono<AppMgr>.Instance.OnCameraOperateHandler += OnCameraOperateHandler;
            SingletonMono<AppMgr>.Instance.OnCameraSetHandler += OnCameraOperateHandler;
        }

        /// <summary>
        /// Removes the singleton and Facade subscriptions made in Start. InitializeLCCModeStatus is
        /// removed by its own body instead.
        /// </summary>
        void OnDestroy()
        {
            SingletonMono<AppMgr>.Instance.OnPerspectiveTypeChangedHandler -= OnPerspectiveTypeChangedHandler;
            SingletonMono<AppMgr>.Instance.OnLCCModeChangedHandler -= OnLCCModeChangedHandler;

            SingletonMono<MeasureController>.Instance.OnMeasureTypeChangedHandler -= MeasureTypeChangedHandler;
            SingletonMono<MeasureController>.Instance.QuitMeasureHandler -= InternalQuitMeasureHandler;

            SingletonMono<TransitionController>.Instance.OnLinkModifiedHandler -= OnTransitionLinkModifiedHandler;

            SingletonMono<PublishController>.Instance.OnRepublishHandler -= RepublishHandler;
            SingletonMono<PublishController>.Instance.OnPublishResultHandler -= PublishResultHandler;
            SingletonMono<PublishController>.Instance.OnPublishInterruptHandler -= PublishInterruptHandler;

            SingletonMono<LCCCtrlMgr>.Instance.OnLCCLoadCompleteHandler -= OnLCCLoadCompleteHandler;

            // Facade.Instance is null-checked here, unlike the SingletonMono accesses above.
            Facade.Instance?.RemoveObserver(MeasureView.PATH, OnViewChangedHandler);
            Facade.Instance?.RemoveObserver(MarkView.PATH, OnViewChangedHandler);
            Facade.Instance?.RemoveObserver(ClipView.PATH, OnViewChangedHandler);

            SingletonMono<AppMgr>.Instance.OnCameraOperateHandler -= OnCameraOperateHandler;
            SingletonMono<AppMgr>.Instance.OnCameraSetHandler -= OnCameraOperateHandler;
        }


        /// <summary>
        /// Brings the toolbar in line with a perspective. It sets the perspective icon, which
        /// sub-button is selected and unclickable, the six-view gizmo, the tools allowed, and the
        /// relocate hint and icon. It runs from Start, from the AppMgr event, and from Interactable
        /// when Avatar must be reapplied.
        /// </summary>
        private void OnPerspectiveTypeChangedHandler(PerspectiveType perspectiveType)
        {
            // The coroutine is started and stopped by its string name, so StopCoroutine with the
            // same name works. Stopping it first means at most one listener runs, and only while
            // in PivotMode.
            StopCoroutine("SixViewListenerCoroutine");
            switch (perspectiveType)
            {
                // Clearing raycastTarget on the current choice's image makes its button ignore
                // clicks, so the active perspective cannot be picked again while the other two
                // stay clickable.
                case PerspectiveType.SelfMode:
                    m_PerspectiveBtn.image.sprite = SingletonMono<ResMgr>.Instance.LoadSprite("main", "perspective_first_person_normal");
                    m_SelfModeSelectedImg.gameObject.SetActive(true);
                    m_PivotModeSelectedImg.gameObject.SetActive(false);
                    m_AvatarSelectedImg.gameObject.SetActive(false);
                    m_SixViewPanel.gameObject.SetActive(false);
                    m_SelfModeBtn.image.raycastTarget = false;
                    m_PivotModeBtn.image.raycastTarget = true;
                    m_AvatarBtn.image.raycastTarget = true;
                    m_MeatureBtn.interactable = true;
                    m_MarkTgl.interactable = true;
                    m_ClipTgl.interactable = true;
                    m_RecordTgl.interactable = true;
                    m_RelocateHintTmp.text = I2.Loc.LocalizationManager.GetTranslation("TOOLBAR_BORN_POSITION");
                    m_RelocateBtn.image.sprite = SingletonMono<ResMgr>.Instance.LoadSprite("main", "relocate-normal");
                    break;
                // PivotMode allows measure, mark and clip but not record. Here the relocate button
                // recenters the orbit camera instead of opening the locate panel.
                case PerspectiveType.PivotMode:
                    StartCoroutine("SixViewListenerCoroutine");
                    m_PerspectiveBtn.image.sprite = SingletonMono<ResMgr>.Instance.LoadSprite("main", "perspective_orbit_normal");
                    m_SelfModeSelectedImg.gameObject.SetActive(false);
                    m_PivotModeSelectedImg.gameObject.SetActive(true);
                    m_AvatarSelectedImg.gameObject.SetActive(false);
                    m_SixViewPanel.gameObject.SetActive(true);
                    m_SelfModeBtn.image.raycastTarget = true;
                    m_PivotModeBtn.image.raycastTarget = false;
                    m_AvatarBtn.image.raycastTarget = true;
                    m_MeatureBtn.interactable = true;
                    m_MarkTgl.interactable = true;
                    m_ClipTgl.interactable = true;
                    m_RecordTgl.interactable = false;
                    m_RelocateHintTmp.text = I2.Loc.LocalizationManager.GetTranslation("TOOLBAR_RESET_CENTER_POINT");
                    m_RelocateBtn.image.sprite = SingletonMono<ResMgr>.Instance.LoadSprite("main", "reset_center_point");
                    break;
                // Avatar locks all four tools. Interactable reapplies this case after enabling
                // Normal mode, so the lock is not lost.
                case PerspectiveType.Avatar:
                    m_PerspectiveBtn.image.sprite = SingletonMono<ResMgr>.Instance.LoadSprite("main", "perspective_third_person_normal");
                    m_SelfModeSelectedImg.gameObject.SetActive(false);
                    m_PivotModeSelectedImg.gameObject.SetActive(false);
                    m_AvatarSelectedImg.gameObject.SetActive(true);
                    m_SixViewPanel.gameObject.SetActive(false);
                    m_SelfModeBtn.image.raycastTarget = true;
                    m_PivotModeBtn.image.raycastTarget = true;
                    m_AvatarBtn.image.raycastTarget = false;
                    m_MeatureBtn.interactable = false;
                    m_MarkTgl.interactable = false;
                    m_ClipTgl.interactable = false;
                    m_RecordTgl.interactable = false;
                    m_RelocateHintTmp.text = I2.Loc.LocalizationManager.GetTranslation("TOOLBAR_RELOCATE");
                    m_RelocateBtn.image.sprite = SingletonMono<ResMgr>.Instance.LoadSprite("main", "relocate-normal");
                    break;
            }
        }

        /// <summary>
        /// Polls each frame for a left click on the six-view axis gizmo, casting from the UI
        /// camera. The hit object's name picks the rotation: each coloured ball and its gray
        /// partner give opposite directions on one axis.
        /// </summary>
        private IEnumerator SixViewListenerCoroutine()
        {
            while (true)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    // Physics.Raycast along the UI camera's ray hits only 3D colliders and reports
                    // the nearest one. Each ball needs a collider, and a ball hidden behind
                    // another is not picked. A hit on any other object matches no case and does
                    // nothing.
                    if (Physics.Raycast(SingletonMono<UIMgr>.Instance.UiCamera.ScreenPointToRay(Input.mousePosition), out RaycastHit hitInfo))
                    {
                        GameObject hitObj = hitInfo.collider.gameObject;
                        Debugger.Log("hit object: " + hitObj.name);
                        // Example: clicking boll_x rotates toward Right, and boll_x_gray toward
                        // Left. Y maps to Bottom and Up, and Z to Back and Forward.
                        switch (hitObj.name)
                        {
                            case BALL_X:
                                SingletonMono<AppMgr>.Instance.PivotModeRotateWithCenter(DirectionType.Right);
                                break;
                            case BALL_X_GRAY:
                                SingletonMono<AppMgr>.Instance.PivotModeRotateWithCenter(DirectionType.Left);
                                break;
                            case BALL_Y:
                                SingletonMono<AppMgr>.Instance.PivotModeRotateWithCenter(DirectionType.Bottom);
                                break;
                            case BALL_Y_GRAY:
                                SingletonMono<AppMgr>.Instance.PivotModeRotateWithCenter(DirectionType.Up);
                                break;
                            case BALL_Z:
                                SingletonMono<AppMgr>.Instance.PivotModeRotateWithCenter(DirectionType.Back);
                                break;
                            case BALL_Z_GRAY:
                                SingletonMono<AppMgr>.Instance.PivotModeRotateWithCenter(DirectionType.Forward);
                                break;
                        }
                    }
                }
                // Waits one frame. The loop ends only through StopCoroutine by name or when Unity
                // stops coroutines as the GameObject is deactivated or destroyed.
                yield return null;
            }
        }

        /// <summary>
        /// Handles AppMgr's mode change and is also called once by InitializeLCCModeStatus after
        /// the first load completes.
        /// </summary>
        private void OnLCCModeChangedHandler(LCCMode lccMode)
        {
            // Interactable is set first so the mode-specific states below are not overwritten by
            // it.
            Interactable = true;
            switch (lccMode)
            {
                case LCCMode.None:
                    break;
                case LCCMode.Normal:
                    // Any open TransitionView is closed, and the file button is enabled again
                    // after Transition mode disabled it.
                    BaseView.Close<TransitionView>(LayerType.UI);
                    // The avatar perspective is offered only for sources that are neither PLY nor
                    // Obj.
                    if (SingletonMono<LCCCtrlMgr>.Instance.IsPLY || SingletonMono<LCCCtrlMgr>.Instance.SourceType == LCCCore.SourceType.Obj)
                    {
                        m_AvatarBtn.interactable = false;
                    }
                    else
                    {
                        m_AvatarBtn.interactable = true;
                    }
                    m_FileBtn.interactable = true;
                    break;
                case LCCMode.Transition:
                    // Entering Transition closes the old TransitionView, locks the file button and
                    // opens transition with its button showing the Edit icon.
                    BaseView.Close<TransitionView>(LayerType.UI);
                    m_FileBtn.interactable = false;
                    // The toggle is set without notify, so the handler that shows the transition
                    // UI is called directly below.
                    m_TransitionTgl.SetIsOnWithoutNotify(true);
                    m_TransitionBtn.image.sprite = SingletonMono<ResMgr>.Instance.LoadSprite("main", "turn_on");
                    // Set so that TransitionToggleValueChangedHandler takes its show branch.
                    _isTransition = true;
                    TransitionToggleValueChangedHandler();
                    break;
            }
        }

        /// <summary>
        /// Registered for the MeasureView, MarkView and ClipView paths. A notice of any other type
        /// falls through the switch and changes nothing.
        /// </summary>
        private void OnViewChangedHandler(INotification note)
        {
            // In Transition mode publishing stays disabled, so open and close notices from the
            // tool views are ignored.
            if (SingletonMono<AppMgr>.Instance.LCCMode == LCCMode.Transition) return;
            switch (note.Type)
            {
                // Publishing is blocked while a measure, mark or clip view is open and is allowed
                // again when that view closes.
                case Const.OPEN:
                    m_PublishBtn.interactable = false;
                    break;
                case Const.CLOSE:
                    m_PublishBtn.interactable = true;
                    // For a PLY source, closing a tool view shows the PLY view again, because the
                    // measure, mark and clip handlers hide it on entry.
                    if (SingletonMono<LCCCtrlMgr>.Instance.IsPLY)
                    {
                        SingletonMono<PLYController>.Instance.ShowPLYView(true);
                    }
                    break;
            }
        }

        /// <summary>
        /// A link change in transition editing applies the measure and mark lock again.
        /// </summary>
        private void OnTransitionLinkModifiedHandler()
        {
            UpdateMeasureStatus();
            UpdateMarkStatus();
        }


        /// <summary>
        /// Measure is always disabled here; this is called in Transition mode and whenever a
        /// transition link changes.
        /// </summary>
        private void UpdateMeasureStatus()
        {
            m_MeatureBtn.interactable = false;
        }

        /// <summary>
        /// Same as UpdateMeasureStatus, for the mark toggle.
        /// </summary>
        private void UpdateMarkStatus()
        {
            m_MarkTgl.interactable = false;
        }

        /// <summary>
        /// Copies the camera rotation onto the gizmo root. A camera turned 90 degrees about Y turns
        /// the axis balls the same way.
        /// </summary>
        private void OnCameraOperateHandler()
        {
            m_SixViewAxisRoot.rotation = SingletonMono<AppMgr>.Instance.CameraRotation;
        }

        /// <summary>
        /// Puts text into the path field without firing its value event. fullPath, the label and
        /// any load are left unchanged.
        /// </summary>
        public void SetInputFile(string path)
        {
            m_FilePathInputField.SetTextWithoutNotify(path);
        }

        /// <summary>
        /// Lets other code open or close the file menu.
        /// </summary>
        public void ShowMenu(bool show)
        {
            m_MenuMgr.ShowMenu(show);
        }

        /// <summary>
        /// Public quit for clipping. It runs InternalQuitClip directly, with no edited-clip prompt,
        /// and does not run or clear a pending clip action.
        /// </summary>
        public void QuitClip()
        {
            InternalQuitClip();
        }

        #region File Import & Save

        /// <summary>
        /// Opens the file menu; the chosen item comes back through OnOnMenuItemSelectedHandler.
        /// </summary>
        private void OnFileBtnClickHandler()
        {
            m_MenuMgr.ShowMenu(true);
        }

        public void OnFileBtnPointerEnter(PointerEventData eventData)
        {
        }

        public void OnFileBtnPointerExit(PointerEventData eventData)
        {
        }

        /// <summary>
        /// Runs after each load. It resets the environment, trajectory and collision flags in
        /// AppMgr.Info, shows the loaded path, hides the capture overlay and returns rendering to
        /// normal.
        /// </summary>
        private void OnLCCLoadCompleteHandler()
        {
            SingletonMono<AppMgr>.Instance.Info.environmentDataEnable = true;
            SingletonMono<AppMgr>.Instance.Info.acquisitionTrajectory = false;
            // Collision follows what the loaded source supports.
            SingletonMono<AppMgr>.Instance.Info.isCollision = SingletonMono<LCCCtrlMgr>.Instance.SdkSupportCollision;
            fullPath = SingletonMono<LCCCtrlMgr>.Instance.SavedPath;
            // Hides the overlay that OnOpenFileHandler showed before the file dialog.
            SingletonMono<CaptureController>.Instance.HideCapture();

            // Every load starts in normal rendering, so the toggle is reset to match.
            SetRenderingUI(false);
        }

        #endregion

        #region File Save

        /// <summary>
        /// Saving waits for an active measure, mark or clip session to be left first. The chosen
        /// save is stored as that tool's quit action and runs only after the user confirms.
        /// </summary>
        private void OnOnMenuItemSelectedHandler(MenuType menuType)
        {
            switch (menuType)
            {
                // Model import only sets the importer's status; no running tool is quit for it.
                case MenuType.ImportModel:
                    SingletonMono<ModelImporterController>.Instance.ModelImportStatus = ModelImportStatus.Importing;
                    break;
                // Each save type checks measure, then mark, then clip, and prompts only for the
                // first one running. The save then waits for that confirmation.
                case MenuType.PLY:
                    if (SingletonMono<MeasureController>.Instance.IsMeasuring)
                    {
                        _quitMeasureAction = SaveAsPLY;
                        SingletonMono<MessageBoxController>.Instance.ShowMessage(MessageBoxType.Whether, I2.Loc.LocalizationManager.GetTranslation("MEASURE_QUIT"), I2.Loc.LocalizationManager.GetTranslation("MEASURE_QUIT_TIP"), QuitMeasureHandler);
                        return;
                    }
                    else if (SingletonMono<MarkController>.Instance.IsMarking)
                    {
                        _quitMarkAction = SaveAsPLY;
                        SingletonMono<MessageBoxController>.Instance.ShowMessage(MessageBoxType.Whether, I2.Loc.LocalizationManager.GetTranslation("MARK_QUIT"), I2.Loc.LocalizationManager.GetTranslation("MARK_QUIT_TIP"), QuitMarkHandler);
                        return;
                    }
                    else if (SingletonMono<ClipController>.Instance.IsClipping)
                    {
                        _quitClipAction = SaveAsPLY;
                        SingletonMono<MessageBoxController>.Instance.ShowMessage(MessageBoxType.Whether, I2.Loc.LocalizationManager.GetTranslation("CLIP_QUIT"), I2.Loc.LocalizationManager.GetTranslation("CLIP_QUIT_TIP"), QuitClipHandler);
                        return;
                    }
                    // No tool is running, so the save dialog opens now.
                    SaveAsPLY();
                    break;
                case MenuType.LCC:
                    if (SingletonMono<MeasureController>.Instance.IsMeasuring)
                    {
                        _quitMeasureAction = SaveAsLCC;
                        SingletonMono<MessageBoxController>.Instance.ShowMessage(MessageBoxType.Whether, I2.Loc.LocalizationManager.GetTranslation("MEASURE_QUIT"), I2.Loc.LocalizationManager.GetTranslation("MEASURE_QUIT_TIP"), QuitMeasureHandler);
                        return;
                    }
                    else if (SingletonMono<MarkController>.Instance.IsMarking)
                    {
                        _quitMarkAction = SaveAsLCC;
                        SingletonMono<MessageBoxController>.Instance.ShowMessage(MessageBoxType.Whether, I2.Loc.LocalizationManager.GetTranslation("MARK_QUIT"), I2.Loc.LocalizationManager.GetTranslation("MARK_QUIT_TIP"), QuitMarkHandler);
                        return;
                    }
                    else if (SingletonMono<ClipController>.Instance.IsClipping)
                    {
                        _quitClipAction = SaveAsLCC;
                        SingletonMono<MessageBoxController>.Instance.ShowMessage(MessageBoxType.Whether, I2.Loc.LocalizationManager.GetTranslation("CLIP_QUIT"), I2.Loc.LocalizationManager.GetTranslation("CLIP_QUIT_TIP"), QuitClipHandler);
                        return;
                    }
                    SaveAsLCC();
                    break;
                case MenuType.SaveAs:
                    break;
            }
        }

        /// <summary>
        /// Async, so the menu handler returns before the dialog closes. The dialog suggests
        /// PLY_TEMP_NAME, or the source PLY's name when a PLY is loaded. An empty result means the
        /// dialog was cancelled and nothing happens.
        /// </summary>
        private async void SaveAsPLY()
        {
            string fileName = Const.PLY_TEMP_NAME;
            if (SingletonMono<LCCCtrlMgr>.Instance.IsPLY)
            {
                fileName = SingletonMono<LCCCtrlMgr>.Instance.PLYName;
            }
            var path = await ResUtil.BrowserSaveAsFile(fileName, "Select PLY", Const.PLY_EXTENSION);
            if (!string.IsNullOrEmpty(path))
            {

                FileInfo fileInfo = new FileInfo(path);
                // Strips the extension from the chosen name, e.g. "scan.ply" becomes "scan";
                // ".ply" is appended again when saving.
                fileName = fileInfo.Name.Replace(fileInfo.Extension, string.Empty);

                // The chosen file's folder is compared as a string with the full path of BaseDir.
                DirectoryInfo dir = new DirectoryInfo(SingletonMono<LCCCtrlMgr>.Instance.BaseDir);
                // Saving into the directory of the scene that is currently loaded is refused, so
                // the source files are never overwritten.
                if (fileInfo.DirectoryName == dir.FullName)
                {
                    MessageBoxView.ShowOKMessage(I2.Loc.LocalizationManager.GetTranslation("FILE_UNOVERWRITTEN"), I2.Loc.LocalizationManager.GetTranslation("FILE_UNOVERWRITTEN_SELF"), null, false);
                    return;
                }
                else if (File.Exists(path))
                {
                    // An existing file is overwritten only after the user agrees. SaveAs gets the
                    // folder and the name with ".ply" added, so name scan becomes scan.ply in that
                    // folder.
                    MessageBoxView.ShowWhetherMessage(I2.Loc.LocalizationManager.GetTranslation("FILE_OVERWRITTEN"), I2.Loc.LocalizationManager.GetTranslation("FILE_OVERWRITE_FILE"), () =>
                    {
                        SingletonMono<ToolBarController>.Instance.SaveAs(fileInfo.DirectoryName, fileName + ".ply", LCCCore.DestFileType.ply);
                    });
                }
                else
                {
                    SingletonMono<ToolBarController>.Instance.SaveAs(fileInfo.DirectoryName, fileName + ".ply", LCCCore.DestFileType.ply);
                }
            }
        }

        /// <summary>
        /// LCC saving asks only for a folder. The file name comes from LCCFileName, so SaveAs
        /// receives null for it.
        /// </summary>
        private async void SaveAsLCC()
        {
            // An empty result means the folder dialog was cancelled.
            string dir = await ResUtil.BrowserSelectDirectory();
            if (string.IsNullOrEmpty(dir))
            {
                return;
            }
            else if (dir.EndsWith("/") || dir.EndsWith("\\"))
            {
                dir = dir.Substring(0, dir.Length - 1);
            }

            DirectoryInfo dirInfo = new DirectoryInfo(dir);
            DirectoryInfo baseDir = new DirectoryInfo(SingletonMono<LCCCtrlMgr>.Instance.BaseDir);
            if (dirInfo.FullName == baseDir.FullName)
            {
                MessageBoxView.ShowOKMessage(I2.Loc.LocalizationManager.GetTranslation("FILE_UNOVERWRITTEN"), I2.Loc.LocalizationManager.GetTranslation("FILE_UNOVERWRITTEN_SELF"), null, false);
                return;
            }
            else if (File.Exists(Path.Combine(dir, SingletonMono<LCCCtrlMgr>.Instance.LCCFileName)))
            {
                MessageBoxView.ShowWhetherMessage(I2.Loc.LocalizationManager.GetTranslation("FILE_OVERWRITTEN"), I2.Loc.LocalizationManager.GetTranslation("FILE_OVERWRITE_FILE"), () =>
                {
                    SingletonMono<ToolBarController>.Instance.SaveAs(dir, null, LCCCore.DestFileType.lcc);
                });
            }
            else
            {
                SingletonMono<ToolBarController>.Instance.SaveAs(dir, null, LCCCore.DestFileType.lcc);
            }
        }

        #endregion

        #region File Input

        /// <summary>
        /// Runs when editing of the path field ends and passes the typed path to
        /// LCCCtrlMgr.SetFilePath. That call reports failures through ShowErrorMsg.
        /// </summary>
        private void OnInputFilePath(string path)
        {
            HideErrorMsg();

            // A path ending in "ply" gets a warning first, and the load starts only if the user
            // continues.
            if (path.EndsWith(Const.PLY_EXTENSION))
            {
                // The load runs only from the continue callback, so cancelling leaves the current
                // scene loaded.
                MessageBoxView.ShowWhetherMessage(ScriptLocalization.COMMON_TIP, I2.Loc.LocalizationManager.GetTranslation("PLY_IMPORT_WARNING"), I2.Loc.LocalizationManager.GetTranslation("COMMON_CONTINUE_TO_IMPORT"), ScriptLocalization.COMMON_CANCEL, () =>
                {
                    SingletonMono<LCCCtrlMgr>.Instance.SetFilePath(path, ShowErrorMsg);
                });
            }
            else
            {
                SingletonMono<LCCCtrlMgr>.Instance.SetFilePath(path, ShowErrorMsg);
            }
        }

        /// <summary>
        /// Before another file is loaded, an active measure, mark, clip or transition session must
        /// be quit; the load is deferred as that tool's quit action.
        /// </summary>
        private void OnInputFilePathConfirm()
        {
            if (m_HelpTgl.isOn)
            {
                m_HelpTgl.isOn = false;
            }
            if (SingletonMono<MeasureController>.Instance.IsMeasuring)
            {
                _quitMeasureAction = OnInputFilePathConfirmHandler;
                SingletonMono<MessageBoxController>.Instance.ShowMessage(MessageBoxType.Whether, I2.Loc.LocalizationManager.GetTranslation("MEASURE_QUIT"), I2.Loc.LocalizationManager.GetTranslation("MEASURE_QUIT_TIP"), QuitMeasureHandler);
            }
            else if (SingletonMono<MarkController>.Instance.IsMarking)
            {
                _quitMarkAction = OnInputFilePathConfirmHandler;
                SingletonMono<MessageBoxController>.Instance.ShowMessage(MessageBoxType.Whether, I2.Loc.LocalizationManager.GetTranslation("MARK_QUIT"), I2.Loc.LocalizationManager.GetTranslation("MARK_QUIT_TIP"), QuitMarkHandler);
            }
            else if (SingletonMono<ClipController>.Instance.IsClipping)
            {
                _quitClipAction = OnInputFilePathConfirmHandler;
                SingletonMono<MessageBoxController>.Instance.ShowMessage(MessageBoxType.Whether, I2.Loc.LocalizationManager.GetTranslation("CLIP_QUIT"), I2.Loc.LocalizationManager.GetTranslation("CLIP_QUIT_TIP"), QuitClipHandler);
            }
            else if (SingletonMono<TransitionController>.Instance.IsTransitioning)
            {
                _quitTransition = OnInputFilePathConfirmHandler;
                SingletonMono<MessageBoxController>.Instance.ShowMessage(MessageBoxType.Whether, I2.Loc.LocalizationManager.GetTranslation("TRANSITION_QUIT"), I2.Loc.LocalizationManager.GetTranslation("TRANSITION_QUIT_TIP"), QuitTransition);
            }
            else
            {
                OnInputFilePathConfirmHandler();
            }
        }

        /// <summary>
        /// Reads the field text when it runs, which may be after a quit prompt, and repeats the PLY
        /// warning of OnInputFilePath.
        /// </summary>
        private void OnInputFilePathConfirmHandler()
        {
            HideErrorMsg();

            if (m_FilePathInputField.text.EndsWith(Const.PLY_EXTENSION)){
                MessageBoxView.ShowWhetherMessage(ScriptLocalization.COMMON_TIP, I2.Loc.LocalizationManager.GetTranslation("PLY_IMPORT_WARNING"), I2.Loc.LocalizationManager.GetTranslation("COMMON_CONTINUE_TO_IMPORT"), ScriptLocalization.COMMON_CANCEL, () =>
                {
                    SingletonMono<LCCCtrlMgr>.Instance.SetFilePath(m_FilePathInputField.text, ShowErrorMsg);
                });
            }
            else
            {
                SingletonMono<LCCCtrlMgr>.Instance.SetFilePath(m_FilePathInputField.text, ShowErrorMsg);
            }
        }

        /// <summary>
        /// Hover sprites for the copy button, swapped on pointer enter and exit.
        /// </summary>
        private void OnCopyBtnPointerEnter(PointerEventData eventData)
        {
            m_CopyBtn.image.sprite = SingletonMono<ResMgr>.Instance.LoadSprite("main", "copy_hover");
        }

        private void OnCopyBtnPointerExit(PointerEventData eventData)
        {
            m_CopyBtn.image.sprite = SingletonMono<ResMgr>.Instance.LoadSprite("main", "copy_normal");
        }

        private void OnCopyBtnClickHandler()
        {
            // Copying closes the publish panel and the file menu first; the clipboard gets the raw
            // path.
            if (SingletonMono<PublishController>.Instance.IsPublishing)
            {
                SingletonMono<PublishController>.Instance.HidePublish();
            }
            m_MenuMgr.ShowMenu(false);
            // The clipboard gets _fullPath as stored, with single backslashes, not the label's
            // escaped text.
            GUIUtility.systemCopyBuffer = fullPath;
            MessageBoxView.ShowPrompt(I2.Loc.LocalizationManager.GetTranslation("COMMON_COPY_SUCCESS"), true);
        }

        /// <summary>
        /// Closes help, settings, the perspective panel, the file menu and any publish panel before
        /// the tool check, so the file dialog opens over a cleared toolbar.
        /// </summary>
        private void OnOpenFile()
        {
            if(m_HelpTgl.isOn)
            {
                m_HelpTgl.isOn = false;
            }
            if (m_SettingsTgl.isOn)
            {
                OnToolBarSettingsPanelActiveHandler(false);
            }
            HidePerspectivePanel();
            m_MenuMgr.ShowMenu(false);
            if (SingletonMono<PublishController>.Instance.IsPublishing)
            {
                SingletonMono<PublishController>.Instance.HidePublish();
            }
            // Measure, mark, clip and transition are checked in that order, and the first one
            // running gets the quit prompt.
            if (SingletonMono<MeasureController>.Instance.IsMeasuring)
            {
                _quitMeasureAction = OnOpenFileHandler;
                SingletonMono<MessageBoxController>.Instance.ShowMessage(MessageBoxType.Whether, I2.Loc.LocalizationManager.GetTranslation("MEASURE_QUIT"), I2.Loc.LocalizationManager.GetTranslation("MEASURE_QUIT_TIP"), QuitMeasureHandler);
            }
            else if (SingletonMono<MarkController>.Instance.IsMarking)
            {
                _quitMarkAction = OnOpenFileHandler;
                SingletonMono<MessageBoxController>.Instance.ShowMessage(MessageBoxType.Whether, I2.Loc.LocalizationManager.GetTranslation("MARK_QUIT"), I2.Loc.LocalizationManager.GetTranslation("MARK_QUIT_TIP"), QuitMarkHandler);
            }
            else if (SingletonMono<ClipController>.Instance.IsClipping)
            {
                _quitClipAction = OnOpenFileHandler;
                SingletonMono<MessageBoxController>.Instance.ShowMessage(MessageBoxType.Whether, I2.Loc.LocalizationManager.GetTranslation("CLIP_QUIT"), I2.Loc.LocalizationManager.GetTranslation("CLIP_QUIT_TIP"), QuitClipHandler);
            }
            else if (SingletonMono<TransitionController>.Instance.IsTransitioning)
            {
                _quitTransition = OnOpenFileHandler;
                SingletonMono<MessageBoxController>.Instance.ShowMessage(MessageBoxType.Whether, I2.Loc.LocalizationManager.GetTranslation("TRANSITION_QUIT"), I2.Loc.LocalizationManager.GetTranslation("TRANSITION_QUIT_TIP"), QuitTransition);
            }
            else
            {
                OnOpenFileHandler();
            }
        }

        private void OnOpenFileHandler()
        {
            HideErrorMsg();
            // The capture overlay is shown before the file dialog. If loading does not start, it
            // is hidden again, since no load-complete event will hide it.
            SingletonMono<CaptureController>.Instance.ShowCapture(OpenFileHandler);
        }

        /// <summary>
        /// LCCCtrlMgr opens the file picker and passes the chosen path to the callback. Its errors
        /// go to ShowErrorMsg.
        /// </summary>
        private void OpenFileHandler()
        {
            SingletonMono<LCCCtrlMgr>.Instance.OpenSelectFile((path) =>
            {
                // A PLY path asks first. Declining hides the capture overlay through the cancel
                // callback, and so does a LoadFile that returns false.
                if (path.EndsWith(Const.PLY_EXTENSION))
                {
                    MessageBoxView.ShowWhetherMessage(ScriptLocalization.COMMON_TIP, I2.Loc.LocalizationManager.GetTranslation("PLY_IMPORT_WARNING"), I2.Loc.LocalizationManager.GetTranslation("COMMON_CONTINUE_TO_IMPORT"), ScriptLocalization.COMMON_CANCEL, () =>
                    {
                        if (!SingletonMono<ToolBarController>.Instance.LoadFile(path))
                        {
                            SingletonMono<CaptureController>.Instance.HideCapture();
                        }
                    }, SingletonMono<CaptureController>.Instance.HideCapture);
                }
                else
                {
                    if (!SingletonMono<ToolBarController>.Instance.LoadFile(path))
                    {
                        SingletonMono<CaptureController>.Instance.HideCapture();
                    }
                }
            }, ShowErrorMsg);
        }

        #endregion

        #region Relocate

        /// <summary>
        /// Help and the file menu are closed before the perspective decides what relocate does.
        /// </summary>
        private void OnRelocateClickHandler()
        {
            if(m_HelpTgl.isOn)
            {
                m_HelpTgl.isOn = false;
            }

            m_MenuMgr.ShowMenu(false);

            switch (SingletonMono<AppMgr>.Instance.PerspectiveType)
            {
                case PerspectiveType.SelfMode:
                    // Clicking relocate while a locate is in progress cancels it. Otherwise the
                    // button toggles the locate panel, which reopens collapsed with the locate
                    // sub-controls hidden.
                    if (_isLocating)
                    {
                        OnCancelLocateBtnClickHandler();
                    }
                    else
                    {
                        if (m_LocatePanel.gameObject.activeInHierarchy)
                        {
                            m_RelocateSubCheckedImg.gameObject.SetActive(false);
                            m_LocateRoot.gameObject.SetActive(false);
                            m_CancelLocateEmtpyBtn.gameObject.SetActive(false);
                            m_LocatePanel.gameObject.SetActive(false);
                        }
                        else
                        {
                            m_LocatePanel.gameObject.SetActive(true);
                            m_CancelLocateEmtpyBtn.gameObject.SetActive(true);
                            m_RelocateSubCheckedImg.gameObject.SetActive(false);
                            m_LocateRoot.gameObject.SetActive(false);
                        }
                    }
                    break;
                case PerspectiveType.PivotMode:
                    // In PivotMode relocating recenters the orbit camera, and no panel is shown.
                    SingletonMono<AppMgr>.Instance.SetOrbitCamera2CenterPoint();
                    break;
                // Avatar uses the same panel logic as SelfMode. Only the reset behind the
                // sub-button differs; see OnRelocateSubClickHandler.
                case PerspectiveType.Avatar:
                    if (_isLocating)
                    {
                        OnCancelLocateBtnClickHandler();
                    }
                    else
                    {
                        if (m_LocatePanel.gameObject.activeInHierarchy)
                        {
                            m_RelocateSubCheckedImg.gameObject.SetActive(false);
                            m_LocateRoot.gameObject.SetActive(false);
                            m_CancelLocateEmtpyBtn.gameObject.SetActive(false);
                            m_LocatePanel.gameObject.SetActive(false);
                        }
                        else
                        {
                            m_LocatePanel.gameObject.SetActive(true);
                            m_CancelLocateEmtpyBtn.gameObject.SetActive(true);
                            m_RelocateSubCheckedImg.gameObject.SetActive(false);
                            m_LocateRoot.gameObject.SetActive(false);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// The spawn reset depends on the perspective. SelfMode resets the camera transform and
        /// Avatar moves the role to its born point. PivotMode resets nothing here and only closes
        /// the panel.
        /// </summary>
        private void OnRelocateSubClickHandler()
        {
            switch (SingletonMono<AppMgr>.Instance.PerspectiveType)
            {
                case PerspectiveType.SelfMode:
                    SingletonMono<AppMgr>.Instance.ResetCameraTransform();
                    break;
                case PerspectiveType.Avatar:
                    SingletonMono<RoleController>.Instance.ResetToBornPoint();
                    break;
            }

            // Resetting to the spawn point closes the panel unless a locate is in progress.
            if (!_isLocating)
            {
                m_LocatePanel.gameObject.SetActive(false);
            }
        }

        private void OnLocateBtnClickHandler()
        {
            // During a locate every toolbar control is disabled, until it is confirmed or
            // cancelled.
            Interactable = false;
            // The empty cancel button is hidden and the locate controls shown, so only the sure
            // and cancel buttons under m_LocateRoot end this state.
            m_CancelLocateEmtpyBtn.gameObject.SetActive(false);
            m_RelocateSubCheckedImg.gameObject.SetActive(true);
            m_LocateRoot.gameObject.SetActive(true);
            _isLocating = true;
        }

        /// <summary>
        /// Asks for confirmation; LocateHandler runs only on yes.
        /// </summary>
        private void OnLocateSureBtnClickHandler()
        {
            MessageBoxView.ShowWhetherMessage(ScriptLocalization.COMMON_TIP, I2.Loc.LocalizationManager.GetTranslation("RESET_BORN_POSITION_COMFIRM"), LocateHandler);
        }

        /// <summary>
        /// ResetBornPoint's boolean result chooses the success or failure message. The locate panel
        /// closes in either case, and the toolbar is re-enabled only in SelfMode or Avatar.
        /// </summary>
        private void LocateHandler()
        {
            if (SingletonMono<ToolBarController>.Instance.ResetBornPoint())
            {
                MessageBoxView.ShowOKMessage(ScriptLocalization.COMMON_TIP, I2.Loc.LocalizationManager.GetTranslation("TOOLBAR_RESET_BORN_POSITION_SUCCESS"), null, true);
            }
            else
            {
                MessageBoxView.ShowOKMessage(ScriptLocalization.COMMON_TIP, I2.Loc.LocalizationManager.GetTranslation("TOOLBAR_RESET_BORN_POSITION_FAIL"), null, true);
            }
            m_LocatePanel.gameObject.SetActive(false);

            switch (SingletonMono<AppMgr>.Instance.PerspectiveType)
            {
                case PerspectiveType.SelfMode:
                case PerspectiveType.Avatar:
                    Interactable = true;
                    break;
            }
            // Cleared last, so the relocate button toggles the panel again instead of cancelling.
            _isLocating = false;
        }

        /// <summary>
        /// Cancelling hides the locate controls and panel and re-enables the toolbar in any
        /// perspective.
        /// </summary>
        private void OnCancelLocateBtnClickHandler()
        {
            m_RelocateSubCheckedImg.gameObject.SetActive(false);
            m_LocateRoot.gameObject.SetActive(false);
            m_LocatePanel.gameObject.SetActive(false);
            Interactable = true;
            _isLocating = false;
        }

        #endregion

        #region Pointcloud

        private void OnPointcloudClickHandler(bool isPointcloud)
        {
            if (m_HelpTgl.isOn)
            {
                m_HelpTgl.isOn = false;
            }

            m_MenuMgr.ShowMenu(false);

            SetRenderingUI(isPointcloud);

            // The icon and toggle are updated before the render mode is switched; SetRenderingUI
            // sets the toggle without notify, so it does not fire this handler again.
            SingletonMono<LCCCtrlMgr>.Instance.SetRenderingMode(isPointcloud);
        }

        /// <summary>
        /// Sets the toggle without notify and swaps its sprite. It changes no rendering itself,
        /// which lets OnLCCLoadCompleteHandler reset only the UI.
        /// </summary>
        private void SetRenderingUI(bool isPointcloud)
        {
            m_PointcloudTgl.SetIsOnWithoutNotify(isPointcloud);
            m_PointcloudTgl.image.sprite = SingletonMono<ResMgr>.Instance.LoadSprite("main", isPointcloud ? "rendering-switch-point-mode" : "rendering-switch-normal");
        }

        #endregion

        #region Measure

        /// <summary>
        /// Follows MeasureController: the checked image shows for Distance and Area and hides for
        /// None.
        /// </summary>
        private void MeasureTypeChangedHandler(MeasureType measureType)
        {
            switch (measureType)
            {
                case MeasureType.None:
                    m_MeatureCheckedImg.gameObject.SetActive(false);
                    break;
                case MeasureType.Distance:
                case MeasureType.Area:
                    m_MeatureCheckedImg.gameObject.SetActive(true);
                    break;
            }
        }
        /// <summary>
        /// Before the tool check, help, settings, the file menu, the PLY view and any publish panel
        /// are closed.
        /// </summary>
        private void OnMeasureClickHandler()
        {
            if (m_HelpTgl.isOn)
            {
                m_HelpTgl.isOn = false;
            }
            if (m_SettingsTgl.isOn)
            {
                OnToolBarSettingsPanelActiveHandler(false);
            }
            m_MenuMgr.ShowMenu(false);
            if (SingletonMono<PLYController>.Instance.PLYViewEnable)
            {
                SingletonMono<PLYController>.Instance.ShowPLYView(false);
            }
            if (SingletonMono<PublishController>.Instance.IsPublishing)
            {
                SingletonMono<PublishController>.Instance.HidePublish();
            }
            // Only one tool may be active at a time: another running tool is quit, with
            // confirmation, before measuring starts.
            if (!SingletonMono<MeasureController>.Instance.IsMeasuring)
            {
                if (SingletonMono<MarkController>.Instance.IsMarking)
                {
                    _quitMarkAction = ShowMeasure;
                    SingletonMono<MessageBoxController>.Instance.ShowMessage(MessageBoxType.Whether, I2.Loc.LocalizationManager.GetTranslation("MARK_QUIT"), I2.Loc.LocalizationManager.GetTranslation("MARK_QUIT_TIP"), QuitMarkHandler);
                }
                else if (SingletonMono<ClipController>.Instance.IsClipping)
                {
                    _quitClipAction = ShowMeasure;
                    SingletonMono<MessageBoxController>.Instance.ShowMessage(MessageBoxType.Whether, I2.Loc.LocalizationManager.GetTranslation("CLIP_QUIT"), I2.Loc.LocalizationManager.GetTranslation("CLIP_QUIT_TIP"), QuitClipHandler);
                }
                else if (SingletonMono<TransitionController>.Instance.IsTransitioning)
                {
                    _quitTransition = ShowMeasure;
                    SingletonMono<MessageBoxController>.Instance.ShowMessage(MessageBoxType.Whether, I2.Loc.LocalizationManager.GetTranslation("TRANSITION_QUIT"), I2.Loc.LocalizationManager.GetTranslation("TRANSITION_QUIT_TIP"), QuitTransition);
                }
                else
                {
                    ShowMeasure();
                }
            }
            else
            {
                // A second click while measuring asks the controller to quit, which may prompt the
                // user.
                SingletonMono<MeasureController>.Instance.TryQuitMeasure();
            }
        }

        /// <summary>
        /// Entering measure locks locate, the avatar perspective and model transforms before
        /// MeasureController shows its UI.
        /// </summary>
        private void ShowMeasure()
        {
            m_LocateBtn.interactable = false;
            SetAvatarPerspectiveTypeEnable(false);
            m_MeatureCheckedImg.gameObject.SetActive(true);
            SingletonMono<ModelImporterController>.Instance.Transformable = false;
            SingletonMono<MeasureController>.Instance.ShowMeasure();
        }

        /// <summary>
        /// First the tool is quit, then the pending action runs once and is cleared, so a later
        /// quit does not repeat it.
        /// </summary>
        private void QuitMeasureHandler()
        {
            SingletonMono<MeasureController>.Instance.QuitMeasure();
            _quitMeasureAction?.Invoke();
            _quitMeasureAction = null;
        }

        /// <summary>
        /// Called by MeasureController when measuring ends by any route; it restores what
        /// ShowMeasure disabled.
        /// </summary>
        private void InternalQuitMeasureHandler()
        {
            m_LocateBtn.interactable = true;
            SetAvatarPerspectiveTypeEnable(true);
            SingletonMono<ModelImporterController>.Instance.Transformable = true;
        }

        #endregion

        #region Mark

        /// <summary>
        /// Help, settings, the PLY view, the publish panel and the file menu are closed before the
        /// toggle is handled.
        /// </summary>
        private void OnMarkToggleValueChangedHandler(bool isOn)
        {
            if(m_HelpTgl.isOn)
            {
                m_HelpTgl.isOn = false;
            }
            if (m_SettingsTgl.isOn)
            {
                OnToolBarSettingsPanelActiveHandler(false);
            }
            if (SingletonMono<PLYController>.Instance.PLYViewEnable)
            {
                SingletonMono<PLYController>.Instance.ShowPLYView(false);
            }
            if (SingletonMono<PublishController>.Instance.IsPublishing)
            {
                SingletonMono<PublishController>.Instance.HidePublish();
            }
            m_MenuMgr.ShowMenu(false);
            // The requested state is stored before any confirmation, because MarkClickHandler may
            // run later as a deferred action and reads _isMarkOn rather than the toggle.
            _isMarkOn = isOn;
            if (isOn)
            {
                if (SingletonMono<MeasureController>.Instance.IsMeasuring)
                {
                    // The toggle goes back to off without notifying until the user confirms
                    // leaving the other tool; MarkClickHandler then sets it on again.
                    m_MarkTgl.SetIsOnWithoutNotify(false);
                    _quitMeasureAction = MarkClickHandler;
                    SingletonMono<MessageBoxController>.Instance.ShowMessage(MessageBoxType.Whether, I2.Loc.LocalizationManager.GetTranslation("MEASURE_QUIT"), I2.Loc.LocalizationManager.GetTranslation("MEASURE_QUIT_TIP"), QuitMeasureHandler);
                }
                else if (SingletonMono<ClipController>.Instance.IsClipping)
                {
                    m_MarkTgl.SetIsOnWithoutNotify(false);
                    _quitClipAction = MarkClickHandler;
                    SingletonMono<MessageBoxController>.Instance.ShowMessage(MessageBoxType.Whether, I2.Loc.LocalizationManager.GetTranslation("CLIP_QUIT"), I2.Loc.LocalizationManager.GetTranslation("CLIP_QUIT_TIP"), QuitClipHandler);
                }
                else if (SingletonMono<TransitionController>.Instance.IsTransitioning)
                {
                    m_MarkTgl.SetIsOnWithoutNotify(false);
                    _quitTransition = MarkClickHandler;
                    SingletonMono<MessageBoxController>.Instance.ShowMessage(MessageBoxType.Whether, I2.Loc.LocalizationManager.GetTranslation("TRANSITION_QUIT"), I2.Loc.LocalizationManager.GetTranslation("TRANSITION_QUIT_TIP"), QuitTransition);
                }
                else
                {
                    MarkClickHandler();
                }
            }
            else
            {
                // Turning mark off needs no prompt and applies at once.
                MarkClickHandler();
            }
        }

        /// <summary>
        /// Applies _isMarkOn: entering marking locks locate, model transform and the avatar
        /// perspective, and leaving unlocks them.
        /// </summary>
        private void MarkClickHandler()
        {
            if (_isMarkOn)
            {
                m_MarkTgl.SetIsOnWithoutNotify(true);
                m_LocateBtn.interactable = false;
                SingletonMono<ModelImporterController>.Instance.Transformable = false;
            }
            else
            {
                SingletonMono<ModelImporterController>.Instance.Transformable = true;
                m_LocateBtn.interactable = true;
            }
            // The avatar choice is locked while marking and unlocked when it ends;
            // SetAvatarPerspectiveTypeEnable also closes the perspective panel.
            SetAvatarPerspectiveTypeEnable(!_isMarkOn);
            SingletonMono<MarkController>.Instance.ShowMarkView(_isMarkOn);
        }

        /// <summary>
        /// Runs when the user confirms leaving marking for another action. It unlocks what
        /// MarkClickHandler locked and turns the toggle off without notify, then runs the pending
        /// action.
        /// </summary>
        private void QuitMarkHandler()
        {
            SetAvatarPerspectiveTypeEnable(true);
            SingletonMono<ModelImporterController>.Instance.Transformable = true;
            m_LocateBtn.interactable = true;
            m_MarkTgl.SetIsOnWithoutNotify(false);
            SingletonMono<MarkController>.Instance.ShowMarkView(false);
            _quitMarkAction?.Invoke();
            _quitMarkAction = null;
        }

        #endregion

        #region Clip

        /// <summary>
        /// Help, settings, the perspective panel and the file menu are closed for both on and off.
        /// The PLY view and publish panel are closed only when clip turns on.
        /// </summary>
        private void OnClipToggleValueChangedHandler(bool isOn)
        {
            if (m_HelpTgl.isOn)
            {
                m_HelpTgl.isOn = false;
            }
            if (m_SettingsTgl.isOn)
            {
                OnToolBarSettingsPanelActiveHandler(false);
            }
            // Doubles each backslash for the label text only; the input field and the clipboard
            // keep the raw path, e.g. C:\scan\a.lcc is shown as C:\\scan\\a.lcc.
            HidePerspectivePanel();
            m_MenuMgr.ShowMenu(false);
            // Stored before any prompt, as with mark, for the deferred
            // ClipToggleValueChangedHandler.
            _isClipOn = isOn;
            if (isOn)
            {
                if (SingletonMono<PLYController>.Instance.PLYViewEnable)
                {
                    SingletonMono<PLYController>.Instance.ShowPLYView(false);
                }
                if (SingletonMono<PublishController>.Instance.IsPublishing)
                {
                    SingletonMono<PublishController>.Instance.HidePublish();
                }
                if (SingletonMono<MeasureController>.Instance.IsMeasuring)
                {
                    m_ClipTgl.SetIsOnWithoutNotify(false);
                    _quitMeasureAction = ClipToggleValueChangedHandler;
                    SingletonMono<MessageBoxController>.Instance.ShowMessage(MessageBoxType.Whether, I2.Loc.LocalizationManager.GetTranslation("MEASURE_QUIT"), I2.Loc.LocalizationManager.GetTranslation("MEASURE_QUIT_TIP"), QuitMeasureHandler);
                }
                else if (SingletonMono<MarkController>.Instance.IsMarking)
                {
                    m_ClipTgl.SetIsOnWithoutNotify(false);
                    _quitMarkAction = ClipToggleValueChangedHandler;
                    SingletonMono<MessageBoxController>.Instance.ShowMessage(MessageBoxType.Whether, I2.Loc.LocalizationManager.GetTranslation("MARK_QUIT"), I2.Loc.LocalizationManager.GetTranslation("MARK_QUIT_TIP"), QuitMarkHandler);
                }
                else if (SingletonMono<TransitionController>.Instance.IsTransitioning)
                {
                    m_ClipTgl.SetIsOnWithoutNotify(false);
                    _quitTransition = ClipToggleValueChangedHandler;
                    SingletonMono<MessageBoxController>.Instance.ShowMessage(MessageBoxType.Whether, I2.Loc.LocalizationManager.GetTranslation("TRANSITION_QUIT"), I2.Loc.LocalizationManager.GetTranslation("TRANSITION_QUIT_TIP"), QuitTransition);
                }
                else
                {
                    ClipToggleValueChangedHandler();
                }
            }
            else
            {
                ClipToggleValueChangedHandler();
            }
        }

        /// <summary>
        /// Entering clip locks the file button, locate, model editing and transforms, and the
        /// avatar perspective, then opens the clip view.
        /// </summary>
        private void ClipToggleValueChangedHandler()
        {
            if (_isClipOn)
            {
                m_FileBtn.interactable = false;
                m_LocateBtn.interactable = false;
                SingletonMono<ModelImporterController>.Instance.Editable = false;
                SingletonMono<ModelImporterController>.Instance.Transformable = false;
                SetAvatarPerspectiveTypeEnable(false);

                m_ClipTgl.SetIsOnWithoutNotify(true);
                SingletonMono<ClipController>.Instance.OpenClipView();
            }
            else
            {
                // The toggle is held on while the user is asked; it only goes off in
                // InternalQuitClip, so declining the prompt leaves clipping active.
                m_ClipTgl.SetIsOnWithoutNotify(true);
                // Confirmation is needed only when the clip has unsaved edits.
                if (SingletonMono<ClipMgr>.Instance.Edited)
                {
                    SingletonMono<MessageBoxController>.Instance.ShowMessage(MessageBoxType.Whether, I2.Loc.LocalizationManager.GetTranslation("CLIP_QUIT"), I2.Loc.LocalizationManager.GetTranslation("CLIP_QUIT_TIP"), InternalQuitClip);
                }
                else
                {
                    InternalQuitClip();
                }
            }
        }

        /// <summary>
        /// Undoes what entering clipping disabled. For PLY sources the PLY view is shown again
        /// instead of re-enabling the avatar perspective, which stays as it was.
        /// </summary>
        private void InternalQuitClip()
        {
            m_LocateBtn.interactable = true;
            m_ClipTgl.SetIsOnWithoutNotify(false);
            SingletonMono<ClipController>.Instance.QuitClipView();
            m_FileBtn.interactable = true;
            SingletonMono<ModelImporterController>.Instance.Editable = true;
            SingletonMono<ModelImporterController>.Instance.Transformable = true;

            if (SingletonMono<LCCCtrlMgr>.Instance.IsPLY)
            {
                SingletonMono<PLYController>.Instance.ShowPLYView(true, 0.1f);
            }
            else
            {
                SetAvatarPerspectiveTypeEnable(true);
            }
        }

        /// <summary>
        /// Runs after the user has confirmed another action. The clip is quit without the edited
        /// check, and the pending action follows.
        /// </summary>
        private void QuitClipHandler()
        {
            Debugger.Log("QuitClipHandler");
            InternalQuitClip();
            _quitClipAction?.Invoke();
            _quitClipAction = null;
        }

        #endregion

        private void InitializeLCCModeStatus()
        {
            OnLCCModeChangedHandler(SingletonMono<AppMgr>.Instance.LCCMode);
            // This runs once, after the first load completes: it applies the current mode, then
            // unsubscribes itself, so later loads only reach OnLCCLoadCompleteHandler.
            SingletonMono<LCCCtrlMgr>.Instance.OnLCCLoadCompleteHandler -= InitializeLCCModeStatus;
        }

        #region Transition
        /// <summary>
        /// Help and settings are closed. Unlike the other tools, the file menu and perspective
        /// panel are left as they are.
        /// </summary>
        private void OnTransitionToggleValueChangedHandler(bool isOn)
        {
            if(m_HelpTgl.isOn)
            {
                m_HelpTgl.isOn = false;
            }
            if (m_SettingsTgl.isOn)
            {
                OnToolBarSettingsPanelActiveHandler(false);
            }
            _isTransition = isOn;

            // Only switching on requires other tools to be quit; switching off applies directly.
            if (_isTransition)
            {
                if (SingletonMono<MeasureController>.Instance.IsMeasuring)
                {
                    // Here the toggle is held on, not reset to off, while the quit prompt is
                    // shown.
                    m_TransitionTgl.SetIsOnWithoutNotify(true);
                    _quitMeasureAction = TransitionToggleValueChangedHandler;
                    SingletonMono<MessageBoxController>.Instance.ShowMessage(MessageBoxType.Whether, I2.Loc.LocalizationManager.GetTranslation("MEASURE_QUIT"), I2.Loc.LocalizationManager.GetTranslation("MEASURE_QUIT_TIP"), QuitMeasureHandler);
                    return;
                }
                else if (SingletonMono<MarkController>.Instance.IsMarking)
                {
                    m_TransitionTgl.SetIsOnWithoutNotify(true);
                    _quitMarkAction = TransitionToggleValueChangedHandler;
                    SingletonMono<MessageBoxController>.Instance.ShowMessage(MessageBoxType.Whether, I2.Loc.LocalizationManager.GetTranslation("MARK_QUIT"), I2.Loc.LocalizationManager.GetTranslation("MARK_QUIT_TIP"), QuitMarkHandler);
                    return;
                }
                else if (SingletonMono<ClipController>.Instance.IsClipping)
                {
                    m_TransitionTgl.SetIsOnWithoutNotify(true);
                    _quitClipAction = TransitionToggleValueChangedHandler;
                    SingletonMono<MessageBoxController>.Instance.ShowMessage(MessageBoxType.Whether, I2.Loc.LocalizationManager.GetTranslation("CLIP_QUIT"), I2.Loc.LocalizationManager.GetTranslation("CLIP_QUIT_TIP"), QuitClipHandler);
                    return;
                }
                else if (SingletonMono<TransitionController>.Instance.IsTransitioning)
                {
                    m_TransitionTgl.SetIsOnWithoutNotify(true);
                    _quitTransition = TransitionToggleValueChangedHandler;
                    SingletonMono<MessageBoxController>.Instance.ShowMessage(MessageBoxType.Whether, I2.Loc.LocalizationManager.GetTranslation("TRANSITION_QUIT"), I2.Loc.LocalizationManager.GetTranslation("TRANSITION_QUIT_TIP"), QuitTransition);
                    return;
                }
            }
            TransitionToggleValueChangedHandler();
        }

        /// <summary>
        /// Showing transition resets the button icon to turn_on. Hiding removes the button but
        /// leaves TransitionStatus unchanged.
        /// </summary>
        private void TransitionToggleValueChangedHandler()
        {
            if (_isTransition)
            {
                m_TransitionBtn.gameObject.SetActive(true);
                SingletonMono<TransitionController>.Instance.ShowTransition(true);
                m_TransitionBtn.image.sprite = SingletonMono<ResMgr>.Instance.LoadSprite("main", "turn_on");
            }
            else
            {
                m_TransitionBtn.gameObject.SetActive(false);
                SingletonMono<TransitionController>.Instance.ShowTransition(false);
            }
        }

        /// <summary>
        /// The button flips the transition between Edit and View, and its icon follows: turn_on
        /// means Edit.
        /// </summary>
        private void OnTransitionBtnClickHandler()
        {
            switch (SingletonMono<TransitionController>.Instance.TransitionStatus)
            {
                case TransitionStatus.Edit:
                    SingletonMono<TransitionController>.Instance.TransitionStatus = TransitionStatus.View;
                    m_TransitionBtn.image.sprite = SingletonMono<ResMgr>.Instance.LoadSprite("main", "turn_off");
                    break;
                case TransitionStatus.View:
                    SingletonMono<TransitionController>.Instance.TransitionStatus = TransitionStatus.Edit;
                    m_TransitionBtn.image.sprite = SingletonMono<ResMgr>.Instance.LoadSprite("main", "turn_on");
                    break;
            }
        }

        /// <summary>
        /// Leaves transition editing without notifying the toggle, then runs any action that was
        /// waiting for this quit.
        /// </summary>
        private void QuitTransition()
        {
            m_TransitionTgl.SetIsOnWithoutNotify(false);
            m_TransitionBtn.gameObject.SetActive(false);
            SingletonMono<TransitionController>.Instance.ShowTransition(false);
            _quitTransition?.Invoke();
            _quitTransition = null;
        }
        #endregion

        #region Perspective

        private void OnCancelPerspectiveBtnClickHandler()
        {
            HidePerspectivePanel();
        }

        /// <summary>
        /// Toggles the panel. The SHOW notice is sent only when it opens, and closing sends HIDE
        /// through HidePerspectivePanel.
        /// </summary>
        private void OnPerspectiveBtnClickHandler()
        {
            if (m_HelpTgl.isOn)
            {
                m_HelpTgl.isOn = false;
            }
            if (m_SettingsTgl.isOn)
            {
                OnToolBarSettingsPanelActiveHandler(false);
            }
            if (_isPerspectiveOn)
            {
                HidePerspectivePanel();
            }
            else
            {
                m_PerspectiveSelectedImg.gameObject.SetActive(true);
                m_PerspectivePanel.gameObject.SetActive(true);
                Facade.Instance.SendNotification(ToolBarController.SHOW_PERSPECTIVE_PANEL, Const.SHOW);
                _isPerspectiveOn = true;
            }
        }

        /// <summary>
        /// Each perspective button assigns the new type to AppMgr and closes the panel.
        /// </summary>
        private void OnSelfModeBtnClickHandler()
        {
            SingletonMono<AppMgr>.Instance.PerspectiveType = PerspectiveType.SelfMode;
            HidePerspectivePanel();
        }

        private void OnPivotModeBtnClickHandler()
        {
            SingletonMono<AppMgr>.Instance.PerspectiveType = PerspectiveType.PivotMode;
            HidePerspectivePanel();
        }

        private void OnAvatarBtnClickHandler()
        {
            // The avatar tip is shown until the user ticks "never" and confirms it.
            if (SingletonMono<AppMgr>.Instance.NeverShowAvatarTip == 0)
            {
                m_AvatarTipPanel.gameObject.SetActive(true);
            }
            SingletonMono<AppMgr>.Instance.PerspectiveType = PerspectiveType.Avatar;
            HidePerspectivePanel();
        }

        /// <summary>
        /// The never-show choice is stored only when the toggle is ticked at OK; otherwise the tip
        /// comes back on the next avatar pick.
        /// </summary>
        private void OnAvatarTipOKBtnClickHandler()
        {
            if (m_NeverTipTgl.isOn)
            {
                SingletonMono<AppMgr>.Instance.NeverShowAvatarTip = 1;
            }
            m_AvatarTipPanel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Any change of enablement also closes the perspective panel, so it never stays open over
        /// a disabled button.
        /// </summary>
        private void SetPerspectiveTypeEnable(bool enable)
        {
            m_PerspectiveBtn.interactable = enable;
            HidePerspectivePanel();
        }

        /// <summary>
        /// The tools use this to lock only the avatar choice, while the other perspectives stay
        /// selectable.
        /// </summary>
        private void SetAvatarPerspectiveTypeEnable(bool enable)
        {
            m_AvatarBtn.interactable = enable;
            HidePerspectivePanel();
        }

        /// <summary>
        /// The hide notice is always sent, even if the panel was already hidden.
        /// </summary>
        private void HidePerspectivePanel()
        {
            // Deactivation is skipped when the panel is already inactive, but the selected image,
            // the flag and the notice are reset on every call.
            if (m_PerspectivePanel.gameObject.activeInHierarchy)
            {
                m_PerspectivePanel.gameObject.SetActive(false);
            }
            m_PerspectiveSelectedImg.gameObject.SetActive(false);
            _isPerspectiveOn = false;
            Facade.Instance.SendNotification(ToolBarController.SHOW_PERSPECTIVE_PANEL, Const.HIDE);
        }

        #endregion

        #region Record

        /// <summary>
        /// Help, settings, the perspective panel and the file menu are closed before the toggle is
        /// handled.
        /// </summary>
        private void OnRecordClickHandler(bool isOn)
        {
            if (m_HelpTgl.isOn)
            {
                m_HelpTgl.isOn = false;
            }
            if (m_SettingsTgl.isOn)
            {
                OnToolBarSettingsPanelActiveHandler(false);
            }
            HidePerspectivePanel();
            m_MenuMgr.ShowMenu(false);
            _isRecordOn = isOn;
            // Starting a recording checks measure, mark and clip for a quit prompt. Stopping one
            // asks for confirmation inside RecordToggleValueChangedHandler.
            if (isOn)
            {
                if (SingletonMono<MeasureController>.Instance.IsMeasuring)
                {
                    m_RecordTgl.SetIsOnWithoutNotify(false);
                    _quitMeasureAction = RecordToggleValueChangedHandler;
                    SingletonMono<MessageBoxController>.Instance.ShowMessage(MessageBoxType.Whether, I2.Loc.LocalizationManager.GetTranslation("MEASURE_QUIT"), I2.Loc.LocalizationManager.GetTranslation("MEASURE_QUIT_TIP"), QuitMeasureHandler);
                }
                else if (SingletonMono<MarkController>.Instance.IsMarking)
                {
                    m_RecordTgl.SetIsOnWithoutNotify(false);
                    _quitMarkAction = RecordToggleValueChangedHandler;
                    SingletonMono<MessageBoxController>.Instance.ShowMessage(MessageBoxType.Whether, I2.Loc.LocalizationManager.GetTranslation("MARK_QUIT"), I2.Loc.LocalizationManager.GetTranslation("MARK_QUIT_TIP"), QuitMarkHandler);
                }
                else if (SingletonMono<ClipController>.Instance.IsClipping)
                {
                    m_RecordTgl.SetIsOnWithoutNotify(false);
                    _quitClipAction = RecordToggleValueChangedHandler;
                    SingletonMono<MessageBoxController>.Instance.ShowMessage(MessageBoxType.Whether, I2.Loc.LocalizationManager.GetTranslation("CLIP_QUIT"), I2.Loc.LocalizationManager.GetTranslation("CLIP_QUIT_TIP"), QuitClipHandler);
                }
                else
                {
                    RecordToggleValueChangedHandler();
                }
            }
            else
            {
                RecordToggleValueChangedHandler();
            }
        }

        /// <summary>
        /// Recording forces the SelfMode perspective and hides the model list before the toolbar is
        /// locked.
        /// </summary>
        private void RecordToggleValueChangedHandler()
        {
            if(_isRecordOn)
            {
                SingletonMono<AppMgr>.Instance.PerspectiveType = PerspectiveType.SelfMode;
                SingletonMono<ModelImporterController>.Instance.TryShowModelList(false);
                m_AvatarBtn.interactable = false;
                m_FileBtn.interactable = false;
                // Interactable = false also disables the record toggle, so it must be re-enabled
                // on the next line, after this call, or recording could not be stopped.
                Interactable = false;
                m_RecordTgl.interactable = true;
                m_RecordTgl.SetIsOnWithoutNotify(true);
                // Collision is switched off while recording, and _isCollisionOn remembers that it
                // was on so QuitRecordHandler can restore it.
                if (SingletonMono<AppMgr>.Instance.Info.isCollision)
                {
                    _isCollisionOn = true;
                    SingletonMono<AppMgr>.Instance.Info.isCollision = false;
                    SingletonMono<ToolBarController>.Instance.SetCollision(false);
                }    
                // Collision is already off at this point, so the record view opens with collision
                // disabled.
                SingletonMono<RecordController>.Instance.OpenRecordView();
            }
            else
            {
                // The toggle is held on, as with clip; QuitRecordHandler turns it off only after
                // the user confirms.
                m_RecordTgl.SetIsOnWithoutNotify(true);
                SingletonMono<MessageBoxController>.Instance.ShowMessage(MessageBoxType.Whether, ScriptLocalization.COMMON_QUIT, I2.Loc.LocalizationManager.GetTranslation("RECORD_QUIT_TIP"), QuitRecordHandler);
            }
        }

        /// <summary>
        /// Undoes the record setup. The avatar and file buttons are set directly because
        /// Interactable = true does not touch them, and Interactable then re-enables the rest for
        /// the current mode.
        /// </summary>
        private void QuitRecordHandler()
        {
            m_AvatarBtn.interactable = true;
            m_FileBtn.interactable = true;
            SingletonMono<ModelImporterController>.Instance.TryShowModelList(true);
            m_RecordTgl.SetIsOnWithoutNotify(false);
            SingletonMono<RecordController>.Instance.QuitRecordView();
            Interactable = true;
            // Collision is restored only when recording had switched it off.
            if(_isCollisionOn)
            {
                _isCollisionOn = false;
                SingletonMono<AppMgr>.Instance.Info.isCollision = true;
                SingletonMono<ToolBarController>.Instance.SetCollision(true);
            }    
        }

        #endregion

        #region Help

        /// <summary>
        /// Settings and help are mutually exclusive: opening one closes the other and the
        /// perspective panel.
        /// </summary>
        private void OnToolBarSettingsPanelActiveHandler(bool isOn)
        {
            if (isOn)
            {
                if (m_HelpTgl.isOn)
                {
                    OnHelpClickHandler(false);
                }
                HidePerspectivePanel();
            }
            m_MenuMgr.ShowMenu(false);

            m_SettingsTgl.SetIsOnWithoutNotify(isOn);
            m_ToolBarSettingsPanel.gameObject.SetActive(isOn);
        }

        /// <summary>
        /// Called by the help toggle and directly by other handlers. SetIsOnWithoutNotify keeps the
        /// toggle in step on direct calls without running this again. Code that sets m_HelpTgl.isOn
        /// = false also ends here, hiding the panel and the menu.
        /// </summary>
        private void OnHelpClickHandler(bool isOn)
        {
            if (isOn)
            {
                if (m_SettingsTgl.isOn)
                {
                    OnToolBarSettingsPanelActiveHandler(false);
                }
                HidePerspectivePanel();
            }
            m_MenuMgr.ShowMenu(false);

            m_HelpTgl.SetIsOnWithoutNotify(isOn);
            m_HelpPanel.SetActive(isOn);
        }

        /// <summary>
        /// The help panel's own close button hides the panel without touching the file menu.
        /// </summary>
        private void HelpCancelHandler()
        {
            m_HelpTgl.SetIsOnWithoutNotify(false);
            m_HelpPanel.SetActive(false);
        }

        #endregion

        #region Publish

        /// <summary>
        /// Help, settings, the perspective panel and the file menu are cleared first.
        /// </summary>
        private void OnPublishBtnClickHandler()
        {
            if (m_HelpTgl.isOn)
            {
                OnHelpClickHandler(false);
            }
            if (m_SettingsTgl.isOn)
            {
                OnToolBarSettingsPanelActiveHandler(false);
            }
            HidePerspectivePanel();
            m_MenuMgr.ShowMenu(false);
            // Once published, the button shows the history link instead, and does nothing while a
            // publish is running.
            if (SingletonMono<PublishController>.Instance.IsPublished)
            {
                if (!SingletonMono<PublishController>.Instance.IsPublishing)
                {
                    SingletonMono<PublishController>.Instance.ShowPublishHistoryURL();
                }
            }
            else
            {
                // The button stays disabled until the publish prompt is answered; cancelling
                // re-enables it, and confirming disables the whole toolbar until a result arrives.
                m_PublishBtn.interactable = false;
                // Overseas publishing first tells the user which server is used, and fetches the
                // server name if it is not yet known.
                if (SingletonMono<PublishController>.Instance.IsOversea && !SingletonMono<PublishController>.Instance.IsPublished)
                {
                    if(string.IsNullOrEmpty(SingletonMono<PublishController>.Instance.ServerName))
                    {
                        // The server name is requested first, and the tip appears once the
                        // callback returns it. PublishHandler runs after OK.
                        SingletonMono<PublishController>.Instance.PublishServerName((PublishServerName serverName) =>
                        {
                            MessageBoxView.ShowOKMessage(ScriptLocalization.COMMON_TIP, string.Format(I2.Loc.LocalizationManager.GetTranslation("PUBLISH_SERVER_NAME_TIP"), serverName.name), PublishHandler, false);
                        });
                    }
                    else
                    {
                        MessageBoxView.ShowOKMessage(ScriptLocalization.COMMON_TIP, string.Format(I2.Loc.LocalizationManager.GetTranslation("PUBLISH_SERVER_NAME_TIP"), SingletonMono<PublishController>.Instance.ServerName), PublishHandler, false);
                    }
                }
                else
                {
                    PublishHandler();
                }
            }
        }

        /// <summary>
        /// Yes starts publishing and locks the toolbar until PublishResultHandler or a successful
        /// interrupt re-enables it. No only re-enables the publish button.
        /// </summary>
        private void PublishHandler()
        {
            MessageBoxView.ShowWhetherMessage(I2.Loc.LocalizationManager.GetTranslation("PUBLISH_TIP_TITLE"), I2.Loc.LocalizationManager.GetTranslation("PUBLISH_TIP_CONTENT"), () =>
            {
                SingletonMono<PublishController>.Instance.Publish();
                Interactable = false;
            }, () =>
            {
                m_PublishBtn.interactable = true;
            });
        }

        /// <summary>
        /// A republish from the controller locks the toolbar the same way a new publish does.
        /// </summary>
        private void RepublishHandler()
        {
            Interactable = false;
        }

        /// <summary>
        /// The toolbar is re-enabled after any result, successful or not.
        /// </summary>
        private void PublishResultHandler(bool success)
        {
            Interactable = true;
        }

        /// <summary>
        /// The toolbar is re-enabled after an interrupt only when the result reports success.
        /// </summary>
        private void PublishInterruptHandler(bool success)
        {
            if (success)
            {
                Interactable = true;
            }
        }

        #endregion

        #region Error Message

        /// <summary>
        /// The message hides itself after ERROR_MSG_MAX_DURATION, which is 5000 ms.
        /// </summary>
        private async void ShowErrorMsg(string msg)
        {
            // Async: the banner shows now and is hidden after the delay without blocking the
            // caller.
            m_ErrorMsgTMP.text = msg;
            m_ErrorMsgGO.SetActive(true);

            await Task.Delay(ERROR_MSG_MAX_DURATION);

            HideErrorMsg();
        }

        /// <summary>
        /// Hides the banner and empties its text. Load paths call it before each attempt, so an old
        /// error is not shown next to a new one.
        /// </summary>
        private void HideErrorMsg()
        {
            m_ErrorMsgGO.SetActive(false);
            m_ErrorMsgTMP.text = string.Empty;
        }

        #endregion

        /// <summary>
        /// Shows or hides the bottom area of the toolbar.
        /// </summary>
        public void ShowBottomRoot(bool show)
        {
            m_BottomRoot.gameObject.SetActive(show);
        }
    }
}
