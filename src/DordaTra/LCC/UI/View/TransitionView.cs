/*
 * A Unity view for browsing and editing links between LCC transition spaces. It lists the spaces
 * in a scroll bar and draws door markers, each projected from a world position onto the canvas.
 * The private transitionLinkStatus setter is a state machine. Each assignment turns camera
 * control, model raycasting, the cursor icon, the axis gizmo and the panels on or off. Adding a
 * link runs through these steps: pick a start point on the model, adjust it with the gizmo, name
 * both ends, choose a target space, open it to place a landing point, return to confirm, and then
 * save the link into both spaces. Door markers and their cached world and canvas positions share
 * one key, the guid of the space the door leads to.
 */
using DG.Tweening;
using I2.Loc;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DordaTra.Common.Observers;
using DordaTra.Common.Observers.Interfaces;
using DordaTra.LCC.App;
using DordaTra.LCC.Axis.Controller;
using DordaTra.LCC.Localization;
using DordaTra.LCC.Model;
using DordaTra.LCC.Res;
using DordaTra.LCC.UI.Controller;
using RuntimeGizmos;
using TMPro;

namespace DordaTra.LCC.UI.View
{
    /// <summary>
    /// Door markers live in _doorItemDic, _pointDic and _canvasPosDic under the guid of their
    /// target space, and Dictionary.Add throws on a repeated key. The current space can therefore
    /// hold one door per target. UpdateToSpaces helps keep this by leaving already linked spaces
    /// out of the target dropdown.
    /// </summary>
    public class TransitionView : BaseView
    {
        /// <summary>
        /// The resource path handed to Open by OpenView, and also returned by uiPath.
        /// </summary>
        public const string PATH = "ui/transition/transition_view";

        /// <summary>
        /// The bottom panel holding the space list. It is shown in the editor and viewer states and
        /// hidden while a start or landing point is being placed.
        /// </summary>
        [SerializeField]
        private RectTransform m_BottomRoot;
        [SerializeField]
        private ScrollRect m_SpaceScrollRect;
        [SerializeField]
        private RectTransform m_SpaceItemRoot;
        /// <summary>
        /// A hidden template. GenerateSpaceItem clones it under m_SpaceItemRoot, once per space.
        /// </summary>
        [SerializeField]
        private SpaceItem m_SpaceItemTemplate;
        /// <summary>
        /// Holds the add-space button. GenerateSpaceItem moves it to last sibling so it stays after
        /// every item, and only SwitchToEditor shows it.
        /// </summary>
        [SerializeField]
        private RectTransform m_AddSpaceItemRoot;
        [SerializeField]
        private Button m_AddSpaceBtn;
        /// <summary>
        /// The add-space dialog with the name field, the chosen path, a path picker and OK/Cancel.
        /// ResetAddSpaceModule empties it each time it opens.
        /// </summary>
        [SerializeField]
        private RectTransform m_AddSpaceRoot;
        [SerializeField]
        private TMP_InputField m_AddSpaceNameIf;
        [SerializeField]
        private TextMeshProUGUI m_AddSpacePathTmp;
        [SerializeField]
        private Button m_SelectSpacePathBtn;
        [SerializeField]
        private Button m_AddSpaceOKBtn;
        [SerializeField]
        private Button m_AddSpaceCancelBtn;

        [SerializeField]
        private RectTransform m_DoorRoot;
        [SerializeField]
        private DoorItem m_DoorItemTemplate;
        /// <summary>
        /// Hover over the blank area shows the door cursor, but only in the two locating states,
        /// and leaving it hides the cursor.
        /// </summary>
        [SerializeField]
        private Hover m_BlankHover;

        /// <summary>
        /// One OK/Cancel panel shared by AddFromDoor, AddToDoor and MoveDoor. Its handlers branch
        /// on transitionLinkStatus to decide what OK and Cancel mean.
        /// </summary>
        [SerializeField]
        private RectTransform m_AddDoorRoot;
        [SerializeField]
        private Button m_AddDoorOKBtn;
        [SerializeField]
        private Button m_AddDoorCancelBtn;

        /// <summary>
        /// The panel for naming the start and landing points and choosing the target space. It is
        /// open in AddTransitionLink and ConfirmTransitionLink.
        /// </summary>
        [SerializeField]
        private RectTransform m_EditTransitionRoot;
        [SerializeField]
        private TMP_InputField m_FromDoorNameIf;
        [SerializeField]
        private TMP_InputField m_ToDoorNameIf;
        [SerializeField]
        private TMP_Dropdown m_ToSpaceDropdown;
        /// <summary>
        /// Shown in AddTransitionLink to leave for the target space. ConfirmTransitionLink swaps it
        /// for m_ResetToSpaceDoorBtn, which re-places the landing point.
        /// </summary>
        [SerializeField]
        private Button m_SetToSpaceDoorBtn;
        [SerializeField]
        private Button m_ResetToSpaceDoorBtn;
        [SerializeField]
        private Button m_AddTransitionOKBtn;
        [SerializeField]
        private Button m_AddTransitionCancelBtn;

        /// <summary>
        /// Space list items keyed by space guid. They are filled once by GenerateSpaceItems and
        /// added to by AddTransitionSpace.
        /// </summary>
        private readonly Dictionary<string, SpaceItem> _spaceItemDic = new Dictionary<string, SpaceItem>();
        /// <summary>
        /// Permanent door markers of the current space, keyed by target space guid. The temporary
        /// start and landing markers are never stored here.
        /// </summary>
        private readonly Dictionary<string, DoorItem> _doorItemDic = new Dictionary<string, DoorItem>();
        /// <summary>
        /// World position per door key. RecalcPointsPosOnCanvas reads it on each camera change, so
        /// a moved door must update it as well as its marker.
        /// </summary>
        private readonly Dictionary<string, Vector3> _pointDic = new Dictionary<string, Vector3>();
        /// <summary>
        /// The last canvas position computed per door. A door behind the camera is not recomputed
        /// and keeps its previous entry.
        /// </summary>
        private readonly Dictionary<string, Vector3> _canvasPosDic = new Dictionary<string, Vector3>();
        /// <summary>
        /// Doors that were behind the camera when GenerateDoors ran. Update creates their markers
        /// once they come in front.
        /// </summary>
        private readonly List<Door> _waitingDrawDoors = new List<Door>();
        /// <summary>
        /// Runs parallel to the dropdown options: dropdown index i refers to _toSpaces[i].
        /// UpdateToSpaces rebuilds both together.
        /// </summary>
        private readonly List<LCCTransitionSpace> _toSpaces = new List<LCCTransitionSpace>();
        /// <summary>
        /// While false, ShowDoor does nothing. Camera-driven visibility updates then cannot bring
        /// back doors hidden by ShowDoors(false).
        /// </summary>
        private bool _showDoors = true;
        /// <summary>
        /// A build-once flag for GenerateSpaceItems; nothing in this class sets it back to false.
        /// </summary>
        private bool _spaceItemGenerated;
        /// <summary>
        /// A build-once flag for GenerateDoors. ClearDoors resets it so the next load rebuilds the
        /// markers.
        /// </summary>
        private bool _doorGenerated;
        /// <summary>
        /// The LCC path and attrs picked for a new space. SelectSpacePathHandler sets them,
        /// ResetAddSpaceModule clears them, and AddTransitionSpace reads both.
        /// </summary>
        private string _tempSpacePath;
        private LCCAttrs _tempLccAttrs;
        /// <summary>
        /// 跳转点光标
        /// </summary>
        private Texture _cursorTexture;
        /// <summary>
        /// 起始跳转点
        /// </summary>
        private DoorItem _tempFromDoorItem;
        /// <summary>
        /// 目标跳转点
        /// </summary>
        private DoorItem _tempToDoorItem;
        /// <summary>
        /// 跳转链接
        /// </summary>
        private Link _tempLink;
        /// <summary>
        /// 上一个目标跳转空间Guid
        /// </summary>
        private string _tempToGuid;
        /// <summary>
        /// 当前目标跳转空间Index
        /// </summary>
        private int _tempToIndex = -1;
        /// <summary>
        /// 射线点
        /// </summary>
        private Vector3 _lccRaycastPos;
        /// <summary>
        /// The camera pose saved in the start space before leaving for the target space.
        /// ConfirmTransitionLink puts the camera back here.
        /// </summary>
        private Vector3 _fromCameraPos;
        private Quaternion _fromCameraRotate;

        /// <summary>
        /// Cleared for one second after a space switch, through Invoke of ResetTransitionable. A
        /// second door or space click in that second is ignored.
        /// </summary>
        private bool _transitionable = true;
        /// <summary>
        /// 起始跳转点按压时间
        /// </summary>
        private float _pressTime;
        /// <summary>
        /// 跳转点移动guid
        /// </summary>
        private string _moveDoorGuid;
        /// <summary>
        /// 从哪个跳转空间跳转过来
        /// </summary>
        private string _fromGuid;
        /// <summary>
        /// 跳转到哪个跳转空间
        /// </summary>
        private string _toGuid;

        /// <summary>
        /// Opens this view on the UI layer through the base class, using PATH.
        /// </summary>
        public static TransitionView OpenView()
        {
            return Open<TransitionView>(PATH, LayerType.UI);
        }
        public override string uiPath => PATH;

        /// <summary>
        /// Backing field of the state machine. It starts at None, the enum default.
        /// </summary>
        private TransitionLinkStatus _transitionLinkStatus;
        /// <summary>
        /// 跳转状态
        /// </summary>
        private TransitionLinkStatus transitionLinkStatus
        {
            get => _transitionLinkStatus;
            // The new value is stored before the switch runs. Handlers called from a case then see
            // it, and AddComplete can assign LocationFromDoor recursively from inside its own
            // case.
            set
            {
                Debugger.Log($"{_transitionLinkStatus}====>{value}");
                _transitionLinkStatus = value;
                switch (value)
                {
                    // Leaves editing: the cursor icon is hidden, camera control comes back, model
                    // raycasting stops and any gizmo is removed.
                    case TransitionLinkStatus.None:
                        CursorController.Instance.HideCursorIcon();
                        AppMgr.Instance.CameraOperateEnable = true;
                        AppMgr.Instance.ScrollOnUI = false;
                        LCCCtrlMgr.Instance.Raycastable = false;
                        TryRemoveAxis();
                        break;
                    // Waits for a click on the model. RaycastLCCHandler takes the hit point and
                    // moves on to AddFromDoor.
                    case TransitionLinkStatus.LocationFromDoor:
                        AppMgr.Instance.CameraOperateEnable = true;
                        AppMgr.Instance.ScrollOnUI = true;
                        LCCCtrlMgr.Instance.Raycastable = true;
                        m_AddDoorRoot.gameObject.SetActive(false);
                        m_BottomRoot.gameObject.SetActive(true);
                        CursorController.Instance.ShowCursorIcon(_cursorTexture);
                        break;
                    // Builds a temporary start door at the raycast hit, in the current space, and
                    // puts a move gizmo on it. Dragging the gizmo moves the marker through
                    // OnAxisChangedHandler until OK or Cancel.
                    case TransitionLinkStatus.AddFromDoor:
                        ResetDoorOperations();
                        LCCCtrlMgr.Instance.Raycastable = false;
                        m_BottomRoot.gameObject.SetActive(false);
                        m_AddDoorRoot.gameObject.SetActive(true);
                        CursorController.Instance.HideCursorIcon();
                        Vector3 pos = _lccRaycastPos;
                        Door tempFromDoor = new Door()
                        {
                            guid = TransitionController.Instance.CurrentLCCTransitionSpace.guid,
                            position = pos,
                            doorName = LocalizationManager.GetTranslation("TRANSITION_FROM_DOOR"),//"起始点",
                            viewPosition = AppMgr.Instance.CameraPosRightUpZ,
                            viewRotate = AppMgr.Instance.CameraRotation,
                        };
                        // The marker is kept only in _tempFromDoorItem and not in _doorItemDic.
                        // RecalcPointsPosOnCanvas therefore leaves it alone, and UpdateTempDoorPos
                        // places it instead.
                        _tempFromDoorItem = GenerateDoor(tempFromDoor);
                        _tempFromDoorItem.Editable = false;
                        _tempFromDoorItem.ShowDoorImg = false;
                        CreateAxis(pos);
                        break;
                    // Starts naming and target selection. For example, with _toSpaces = [B, C] the
                    // index becomes 0 and the target guid B. With no eligible space the index is
                    // -1, which keeps the Set button disabled.
                    case TransitionLinkStatus.AddTransitionLink:
                        //获取可选的跳转Space
                        if (_toSpaces.Count > 0)
                        {
                            _tempToIndex = 0;
                            m_ToSpaceDropdown.value = 0;
                            _tempToGuid = _toSpaces[_tempToIndex].guid;
                        }
                        else
                        {
                            _tempToIndex = -1;
                            _tempToGuid = string.Empty;
                        }
                        AppMgr.Instance.ScrollOnUI = false;
                        LCCCtrlMgr.Instance.Raycastable = false;
                        AppMgr.Instance.CameraOperateEnable = false;
                        TryRemoveAxis();
                        m_AddDoorRoot.gameObject.SetActive(false);
                        m_BottomRoot.gameObject.SetActive(true);
                        CursorController.Instance.HideCursorIcon();
                        _tempFromDoorItem.ShowDoorImg = true;
                        m_SetToSpaceDoorBtn.gameObject.SetActive(true);
                        m_ResetToSpaceDoorBtn.gameObject.SetActive(false);
                        // The buttons stay disabled until both name fields hold text.
                        // OnFromOrToDoorNameValueChanged enables them.
                        m_SetToSpaceDoorBtn.interactable = false;
                        m_ResetToSpaceDoorBtn.interactable = false;
                        m_AddTransitionOKBtn.interactable = false;
                        m_ToSpaceDropdown.interactable = true;
                        m_EditTransitionRoot.gameObject.SetActive(true);
                        m_FromDoorNameIf.ActivateInputField();
                        break;
                    // Entered 0.5 s after the target space has been asked to open. A landing
                    // marker left from an earlier attempt is destroyed so the new placement starts
                    // fresh. The toolbar is locked while the user works in the other space.
                    case TransitionLinkStatus.LocationToDoor:
                        MessageBoxView.ShowPrompt(LocalizationManager.GetTranslation("TRANSITION_ADD_LANDING_POINT_TIP"));
                        TryRemoveAxis();
                        if (_tempToDoorItem != null)
                            Destroy(_tempToDoorItem.gameObject);
                        ToolBarController.Instance.Interactable = false;

                        AppMgr.Instance.ScrollOnUI = true;
                        LCCCtrlMgr.Instance.Raycastable = true;
                        AppMgr.Instance.CameraOperateEnable = true;
                        CursorController.Instance.ShowCursorIcon(_cursorTexture);
                        m_BottomRoot.gameObject.SetActive(false);
                        m_AddDoorRoot.gameObject.SetActive(false);
                        AppMgr.Instance.ResetCameraTransform();
                        break;
                    // Builds the temporary landing door at the raycast hit, under the target guid
                    // and the landing name from _tempLink, and puts a move gizmo on it.
                    case TransitionLinkStatus.AddToDoor:
                        LCCCtrlMgr.Instance.Raycastable = false;
                        m_AddDoorRoot.gameObject.SetActive(true);
                        CursorController.Instance.HideCursorIcon();
                        Vector3 landingPos = _lccRaycastPos;
                        Door tempToDoor = new Door()
                        {
                            guid = _tempToGuid,
                            position = landingPos,
                            doorName = _tempLink.toName,
                            viewPosition = AppMgr.Instance.CameraPosRightUpZ,
                            viewRotate = AppMgr.Instance.CameraRotation,
                        };
                        _tempToDoorItem = GenerateDoor(tempToDoor);
                        _tempToDoorItem.Editable = false;
                        _tempToDoorItem.ShowDoorImg = false;
                        CreateAxis(landingPos);
                        break;
                    // Back in the start space after the landing point was saved. The camera
                    // returns to the pose from before leaving. The target dropdown is locked
                    // because the landing point belongs to the chosen target, and Reset is offered
                    // to place it again.
                    case TransitionLinkStatus.ConfirmTransitionLink:
                        if (_tempFromDoorItem)
                        {
                            _tempFromDoorItem.gameObject.SetActive(true);
                        }
                        ToolBarController.Instance.Interactable = true;
                        AppMgr.Instance.ScrollOnUI = false;
                        LCCCtrlMgr.Instance.Raycastable = false;
                        AppMgr.Instance.CameraOperateEnable = false;
                        TryRemoveAxis();
                        m_AddDoorRoot.gameObject.SetActive(false);
                        CursorController.Instance.HideCursorIcon();
                        m_BottomRoot.gameObject.SetActive(true);
                        _tempFromDoorItem.gameObject.SetActive(true);
                        m_EditTransitionRoot.gameObject.SetActive(true);
                        m_SetToSpaceDoorBtn.gameObject.SetActive(false);
                        m_ResetToSpaceDoorBtn.gameObject.SetActive(true);
                        m_ToSpaceDropdown.interactable = false;
                        m_SetToSpaceDoorBtn.interactable = true;
                        m_ResetToSpaceDoorBtn.interactable = true;
                        m_AddTransitionOKBtn.interactable = true;
                        AppMgr.Instance.SetCameraTransform(_fromCameraPos, _fromCameraRotate);
                        break;
                    // Adds separate clones of _tempLink to the current space and to the target
                    // space, so neither shares an object with the other or with _tempLink. It then
                    // saves. If the save fails, the temporary items stay and the state stays
                    // AddComplete.
                    case TransitionLinkStatus.AddComplete:
                        AppMgr.Instance.CameraOperateEnable = true;
                        AppMgr.Instance.ScrollOnUI = false;
                        LCCCtrlMgr.Instance.Raycastable = false;
                        m_ToSpaceDropdown.interactable = true;
                        CursorController.Instance.HideCursorIcon();
                        TransitionController.Instance.CurrentLCCTransitionSpace.AddOrReplaceLink(_tempLink.Clone() as Link);
                        LCCTransitionSpace toSpace = TransitionController.Instance.GetTransitionSpace(_tempLink.to);
                        if (toSpace != null)
                            toSpace.AddOrReplaceLink(_tempLink.Clone() as Link);
                        if (TransitionController.Instance.SaveLCCTransition())
                        {
                            UpdateToSpaces();
                            if (_tempFromDoorItem)
                            {
                                // The start door's target guid and world position were written in
                                // OnSetToSpaceDoorBtnClickHandler. That target guid becomes the
                                // new permanent marker's key.
                                Door tempDoor = _tempFromDoorItem.Door;
                                tempDoor.link = _tempLink.Clone() as Link;
                                DoorItem doorItem = GenerateDoor(tempDoor);
                                _doorItemDic.Add(tempDoor.to, doorItem);
                                _pointDic.Add(tempDoor.to, tempDoor.position);
                                Destroy(_tempFromDoorItem.gameObject);
                            }

                            if (_tempToDoorItem)
                            {
                                Destroy(_tempToDoorItem.gameObject);
                            }
                            ShowDoors(true);
                            _tempLink = null;
                            _tempToIndex = -1;
                            _tempToGuid = string.Empty;
                            m_EditTransitionRoot.gameObject.SetActive(false);
                            // A nested assignment that runs the LocationFromDoor case, so the user
                            // can place the next start point at once.
                            transitionLinkStatus = TransitionLinkStatus.LocationFromDoor;
                        }
                        else
                        {
                            Debugger.LogError($"跳转数据保存失败!");
                        }
                        break;
                    // Entered from OnDoorMoveHandler after the gizmo is already on the door. This
                    // case only shows the OK/Cancel panel and stops raycasting.
                    case TransitionLinkStatus.MoveDoor:
                        m_AddDoorRoot.gameObject.SetActive(true);
                        LCCCtrlMgr.Instance.Raycastable = false;
                        break;
                }
            }
        }
        /// <summary>
        /// Hides the templates and dialogs, and loads the cursor shown in the locating states.
        /// </summary>
        protected override void Initialize()
        {
            m_SpaceItemTemplate.gameObject.SetActive(false);
            m_AddSpaceRoot.gameObject.SetActive(false);
            m_DoorItemTemplate.gameObject.SetActive(false);
            m_EditTransitionRoot.gameObject.SetActive(false);
            m_AddDoorRoot.gameObject.SetActive(false);

            _cursorTexture = ResMgr.Instance.Load<Texture>("textures/door_cursor");
        }

        // Use this for initialization
        void Start()
        {
            // Thumbnail creation is delayed one second for a space without one.
            // OnLCCLoadCompleteHandler cancels and reschedules this call when a space finishes
            // loading.
            if (string.IsNullOrEmpty(TransitionController.Instance.CurrentLCCTransitionSpace.thumbnail))
            {
                Invoke("GenerateThumbnail", 1f);
            }

            // Every handler added to the controllers here is removed in OnDestroy.
            AppMgr.Instance.OnCameraOperateHandler += CameraOperateHandler;
            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler += OnLCCLoadCompleteHandler;

            AxisController.Instance.OnAxisOperateStartHandler += OnAxisOperateStartHandler;
            AxisController.Instance.OnAxisOperateFinishHandler += OnAxisOperateFinishHandler;

            m_AddSpaceBtn.onClick.AddListener(OnAddSpaceBtnClickHandler);
            m_SelectSpacePathBtn.onClick.AddListener(OnSelectPathBtnClickHandler);
            m_AddSpaceOKBtn.onClick.AddListener(OnAddSpaceOKBtnClickHandler);
            m_AddSpaceCancelBtn.onClick.AddListener(OnAddSpaceCancelBtnClickHandler);
            // Returning '\0' from onValidateInput rejects the typed character. See
            // OnSpaceNameValidateInput for the length cap.
            m_AddSpaceNameIf.onValidateInput += OnSpaceNameValidateInput;
            m_AddSpaceNameIf.onValueChanged.AddListener(OnSpaceNameValueChanged);

            m_BlankHover.onPointerEnter.AddListener(OnPointerEnter);
            m_BlankHover.onPointerExit.AddListener(OnPointerExit);
            m_FromDoorNameIf.onValidateInput += OnFromDoorNameValidateInput;
            m_ToDoorNameIf.onValidateInput += OnToDoorNameValidateInput;
            m_FromDoorNameIf.onValueChanged.AddListener(OnFromOrToDoorNameValueChanged);
            m_ToDoorNameIf.onValueChanged.AddListener(OnFromOrToDoorNameValueChanged);
            m_AddDoorOKBtn.onClick.AddListener(OnAddDoorOKBtnClickHandler);
            m_AddDoorCancelBtn.onClick.AddListener(OnAddDoorCancelBtnClickHandler);
            m_SetToSpaceDoorBtn.onClick.AddListener(OnSetToSpaceDoorBtnClickHandler);
            m_ResetToSpaceDoorBtn.onClick.AddListener(OnResetToSpaceDoorBtnClickHandler);
            m_ToSpaceDropdown.onValueChanged.AddListener(OnToSpaceDropdownValueChangedHandler);
            m_AddTransitionOKBtn.onClick.AddListener(OnAddTransitionOKBtnClickHandler);
            m_AddTransitionCancelBtn.onClick.AddListener(OnAddTransitionCancelBtnClickHandler);

            // The RAYCAST_LCC notification carries the hit point as a Vector3 body.
            Facade.Instance.RegisterObserver(Const.RAYCAST_LCC, RaycastLCCHandler);
        }

        /// <summary>
        /// Unsubscribes from the controller events and the Facade observer. The Facade instance is
        /// null-checked.
        /// </summary>
        private void OnDestroy()
        {
            AppMgr.Instance.OnCameraOperateHandler -= CameraOperateHandler;
            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler -= OnLCCLoadCompleteHandler;

            AxisController.Instance.OnAxisOperateStartHandler -= OnAxisOperateStartHandler;
            AxisController.Instance.OnAxisOperateFinishHandler -= OnAxisOperateFinishHandler;

            Facade.Instance?.RemoveObserver(Const.RAYCAST_LCC, RaycastLCCHandler);
        }

        /// <summary>
        /// Model raycasts only matter in LocationFromDoor and LocationToDoor. Any raycast is
        /// refused with a message while the transition holds fewer than two spaces, because a link
        /// needs a second space.
        /// </summary>
        private void RaycastLCCHandler(INotification arg)
        {
            if(TransitionController.Instance.LCCTransition.transitions.Count < 2)
            {
                MessageBoxView.ShowOKMessage(ScriptLocalization.COMMON_TIP, LocalizationManager.GetTranslation("TRANSITION_MIN_SPACE_NUM") ,null, true);
                return;
            }
            if (transitionLinkStatus == TransitionLinkStatus.LocationFromDoor || transitionLinkStatus == TransitionLinkStatus.LocationToDoor)
            {
                // The body is read as Notification<Vector3>, which is the type this observer is
                // registered for.
                Notification<Vector3> notification = arg as Notification<Vector3>;
                Debugger.Log($"raycast:{notification.Body}");
                _lccRaycastPos = notification.Body;
                switch(transitionLinkStatus)
                {
                    case TransitionView.TransitionLinkStatus.LocationFromDoor:
                        transitionLinkStatus = TransitionView.TransitionLinkStatus.AddFromDoor;
                        break;
                    case TransitionView.TransitionLinkStatus.LocationToDoor:
                        transitionLinkStatus = TransitionView.TransitionLinkStatus.AddToDoor;
                        break;
                }
            }
        }

        /// <summary>
        /// Every camera move re-projects all door markers and the temporary start and landing
        /// points onto the canvas.
        /// </summary>
        private void CameraOperateHandler()
        {
            RecalcPointsPos();
        }

        /// <summary>
        /// Runs after a space's model has loaded. It rebuilds the door markers (ClearDoors reset
        /// the flag), removes the capture overlay and reschedules the thumbnail. It then places the
        /// camera.
        /// </summary>
        private void OnLCCLoadCompleteHandler()
        {
            AppMgr.Instance.CameraOperateEnable = true;
            GenerateDoors();
            CaptureController.Instance.HideCapture();
            CancelInvoke("GenerateThumbnail");
            if (string.IsNullOrEmpty(TransitionController.Instance.CurrentLCCTransitionSpace.thumbnail))
            {
                Invoke("GenerateThumbnail", 1f);
            }

            // _fromGuid and _toGuid are set only by OnDoorSelectedHandler. A space picked from the
            // list therefore falls through to the camera reset further down, and they are cleared
            // after use so each pair is read once.
            if (string.IsNullOrEmpty(_fromGuid) || string.IsNullOrEmpty(_toGuid))
                return;
            bool isFrom = false;
            // isFrom reports that the stored link runs the same way as this jump, so the view saved
            // for its "to" end is used; otherwise the view of its "from" end is.
            Link setCameraLink = TransitionController.Instance.CurrentLCCTransitionSpace.GetLink(_fromGuid, _toGuid, out isFrom);
            if (setCameraLink != null)
            {
                Debugger.Log($"TransitionView:SetCameraTransform");
                // Link view poses are stored in LCC object space and converted to world space
                // before the camera is moved.
                Vector3 cameraPos = LCCCtrlMgr.Instance.LCCObjectToWorldSpace(isFrom ? setCameraLink.toViewPosition.ToVector3() : setCameraLink.fromViewPosition.ToVector3());
                Quaternion cameraRotate = LCCCtrlMgr.Instance.LCCObjectToWorldSpace(isFrom ? setCameraLink.toViewRotate.ToQuaternion() : setCameraLink.fromViewRotate.ToQuaternion());
                AppMgr.Instance.SetCameraTransform(cameraPos, cameraRotate);
            }else
            {
                AppMgr.Instance.ResetCameraTransform();
            }
            _fromGuid = string.Empty;
            _toGuid = string.Empty;
        }

        /// <summary>
        /// Camera control is off while the gizmo is dragged, so a drag moves the point instead of
        /// the view.
        /// </summary>
        private void OnAxisOperateStartHandler()
        {
            AppMgr.Instance.CameraOperateEnable = false;
        }

        private void OnAxisOperateFinishHandler()
        {
            AppMgr.Instance.CameraOperateEnable = true;
        }

        /// <summary>
        /// Runs through Invoke by name. If a thumbnail is produced, the space object is reassigned
        /// to its list item so the item shows it.
        /// </summary>
        private void GenerateThumbnail()
        {
            if(TransitionController.Instance.GenerateThumbnail() && _spaceItemDic.TryGetValue(TransitionController.Instance.CurrentLCCTransitionSpace.guid, out SpaceItem spaceItem))
            {
                spaceItem.LCCTransitionSpace = TransitionController.Instance.CurrentLCCTransitionSpace;
            }
        }

        /// <summary>
        /// Records whether a gizmo exists, so TryRemoveAxis removes it and unsubscribes
        /// OnAxisChangedHandler only after CreateAxis has run.
        /// </summary>
        private bool _hasAxis = false;
        /// <summary>
        /// 生成坐标系
        /// </summary>
        private void CreateAxis(Vector3 pos)
        {
            // A move-only gizmo with scaling off. Its changes come back through
            // OnAxisChangedHandler.
            AxisController.Instance.CreateAxis(pos);
            AxisController.Instance.TransformType = TransformType.Move;
            AxisController.Instance.Scalable = false;
            AxisController.Instance.OnAxisChangedHandler += OnAxisChangedHandler;
            _hasAxis = true;
        }

        private void TryRemoveAxis()
        {
            if (_hasAxis)
            {
                AxisController.Instance.OnAxisChangedHandler -= OnAxisChangedHandler;
                AxisController.Instance.RemoveAxis();
                _hasAxis = false;
            }
        }

        /// <summary>
        /// The target of Invoke("ResetTransitionable", 1) after a space switch.
        /// </summary>
        private void ResetTransitionable()
        {
            _transitionable = true;
        }

        public override void OnShow()
        {
        }

        /// <summary>
        /// Closing the view ends any editing through the None state, which also removes a gizmo
        /// left in place.
        /// </summary>
        public override void OnClose()
        {
            CursorController.Instance.CloseCursorIcon();
            transitionLinkStatus = TransitionLinkStatus.None;
        }

        /// <summary>
        /// Enters the mode with no panels. A door move in progress is undone by putting the marker
        /// back at its stored Door.position. Any unfinished link is dropped, and doors become
        /// clickable for jumping but not editable.
        /// </summary>
        public void SwitchToPure()
        {
            if (transitionLinkStatus == TransitionLinkStatus.MoveDoor)
            {
                if (_doorItemDic.TryGetValue(_moveDoorGuid, out DoorItem doorItem))
                {
                    doorItem.WorldPos = doorItem.Door.position;
                    doorItem.SetPos(UIMgr.Instance.WorldToUIPos(doorItem.Door.position));
                    _pointDic[_moveDoorGuid] = doorItem.WorldPos;
                    doorItem.ShowDoorImg = true;
                    _moveDoorGuid = string.Empty;
                }
                TryRemoveAxis();
            }
            ShowDoors(true);
            InterruptAddingTransition();
            GenerateDoors();
            m_AddSpaceRoot.gameObject.SetActive(false);
            m_BottomRoot.gameObject.SetActive(false);
            foreach (KeyValuePair<string, DoorItem> pair in _doorItemDic)
            {
                pair.Value.Editable = false;
                pair.Value.Transitionable = true;
            }
            foreach (KeyValuePair<string, SpaceItem> pair in _spaceItemDic)
            {
                pair.Value.Editable = false;
                pair.Value.Deletable = false;
            }
            transitionLinkStatus = TransitionLinkStatus.None;
            ResetTransitionable();
            ResetDoorOperations();
        }

        /// <summary>
        /// From None, builds the list, doors and target options, makes items editable, and after
        /// 0.5 s enters LocationFromDoor. From LocationToDoor, the user is placing a landing point
        /// in the target space, so only the doors are hidden. Any other state is left unchanged.
        /// </summary>
        public void SwitchToEditor()
        {
            switch(transitionLinkStatus)
            {
                case TransitionLinkStatus.None:
                    ShowDoors(true);
                    GenerateSpaceItems();
                    GenerateDoors();
                    UpdateToSpaces();
                    m_BottomRoot.gameObject.SetActive(true);
                    m_AddSpaceItemRoot.gameObject.SetActive(true);
                    foreach (KeyValuePair<string, DoorItem> pair in _doorItemDic)
                    {
                        pair.Value.Editable = true;
                        pair.Value.Transitionable = false;
                    }
                    foreach (KeyValuePair<string, SpaceItem> pair in _spaceItemDic)
                    {
                        pair.Value.Editable = true;
                        // The space currently open cannot be deleted from its item.
                        pair.Value.Deletable = pair.Key != TransitionController.Instance.CurrentLCCTransitionSpace.guid;
                    }
                    Invoke("SetLocationFromDoorStatus", 0.5f);
                    break;
                case TransitionLinkStatus.LocationToDoor:
                    ShowDoors(false);
                    break;
            }
        }
        /// <summary>
        /// SetLocationToDoorStatus and RelocationToDoorStatus both enter LocationToDoor. They are
        /// separate names for the two Invoke calls.
        /// </summary>
        private void SetLocationFromDoorStatus()
        {
            transitionLinkStatus = TransitionLinkStatus.LocationFromDoor;
        }
        private void SetLocationToDoorStatus()
        {
            transitionLinkStatus = TransitionLinkStatus.LocationToDoor;
        }
        private void RelocationToDoorStatus()
        {
            transitionLinkStatus = TransitionLinkStatus.LocationToDoor;
        }

        /// <summary>
        /// Matches SwitchToPure, except that the space list is shown without the add-space button
        /// and _transitionable is not reset.
        /// </summary>
        public void SwitchToViewer()
        {
            if (transitionLinkStatus == TransitionLinkStatus.MoveDoor)
            {
                if (_doorItemDic.TryGetValue(_moveDoorGuid, out DoorItem doorItem))
                {
                    doorItem.WorldPos = doorItem.Door.position;
                    doorItem.SetPos(UIMgr.Instance.WorldToUIPos(doorItem.Door.position));
                    _pointDic[_moveDoorGuid] = doorItem.WorldPos;
                    doorItem.ShowDoorImg = true;
                    _moveDoorGuid = string.Empty;
                }
                TryRemoveAxis();
            }
            ShowDoors(true);
            InterruptAddingTransition();
            GenerateSpaceItems();
            GenerateDoors();
            m_BottomRoot.gameObject.SetActive(true);
            m_AddSpaceItemRoot.gameObject.SetActive(false);
            foreach (KeyValuePair<string, DoorItem> pair in _doorItemDic)
            {
                pair.Value.Editable = false;
                pair.Value.Transitionable = true;
            }
            foreach (KeyValuePair<string, SpaceItem> pair in _spaceItemDic)
            {
                pair.Value.Editable = false;
                pair.Value.Deletable = false;
            }
            transitionLinkStatus = TransitionLinkStatus.None;
            ResetDoorOperations();
        }

        /// <summary>
        /// Creates one list item per space, in list order, once. The scroll is moved to the right
        /// end afterwards.
        /// </summary>
        private void GenerateSpaceItems()
        {
            if (_spaceItemGenerated) return;
            LCCTransition lccTransition = TransitionController.Instance.LCCTransition;
            if (lccTransition != null)
            {
                for (int i = 0, len = lccTransition.transitions.Count; i < len; i++)
                {
                    LCCTransitionSpace transitionSpace = lccTransition.transitions[i];
                    SpaceItem spaceItem = GenerateSpaceItem(transitionSpace);
                    _spaceItemDic.Add(transitionSpace.guid, spaceItem);
                }
            }
            // 移动到最右边，保证新添加的item能显示出来
            m_SpaceScrollRect.horizontalNormalizedPosition = 1f;
            _spaceItemGenerated = true;
        }

        /// <summary>
        /// Clones the template. The item is selected when it is the current space. It starts
        /// deletable only for a Slave space and editable only in edit status. Its delete, select
        /// and rename events come back to this view.
        /// </summary>
        private SpaceItem GenerateSpaceItem(LCCTransitionSpace transitionSpace)
        {
            SpaceItem spaceItem = m_SpaceItemTemplate.gameObject.GenerateCopy<SpaceItem>(m_SpaceItemRoot);
            spaceItem.LCCTransitionSpace = transitionSpace;
            spaceItem.Selected = transitionSpace.guid == TransitionController.Instance.CurrentLCCTransitionSpace.guid;
            spaceItem.Deletable = transitionSpace.GetRelationType() == RelationType.Slave;
            spaceItem.Editable = TransitionController.Instance.TransitionStatus == TransitionStatus.Edit;
            spaceItem.OnSpaceDeleteHandler += OnSpaceDeleteHandler;
            spaceItem.OnSpaceSelectedHandler += OnSpaceSelectedHandler;
            spaceItem.OnSpaceNameModifiedHandler += OnSpaceNameModifiedHandler;
            m_AddSpaceItemRoot.SetAsLastSibling();
            return spaceItem;
        }

        /// <summary>
        /// Destroys the item if one exists. Removing a missing key from a Dictionary returns false
        /// and does not throw.
        /// </summary>
        private void RemoveSpaceItem(string guid)
        {
            if (_spaceItemDic.TryGetValue(guid, out SpaceItem item))
            {
                Destroy(item.gameObject);
            }
            _spaceItemDic.Remove(guid);
        }

        /// <summary>
        /// Each link of the current space gives the door on this space's side. Its stored position
        /// is converted from LCC object space to world space. A door in front of the camera gets a
        /// marker now; one behind it waits in _waitingDrawDoors. The flag stops a second run from
        /// adding duplicate keys.
        /// </summary>
        private void GenerateDoors()
        {
            if (_doorGenerated) return;
            LCCTransitionSpace currentSpace = TransitionController.Instance.CurrentLCCTransitionSpace;
            if (currentSpace != null)
            {
                List<Link> links = currentSpace.links;
                if (links != null && links.Count > 0)
                {
                    for (int i = 0, len = currentSpace.links.Count; i < len; i++)
                    {
                        Door door = currentSpace.links[i].GetDoor(currentSpace.guid);
                        door.position = LCCCtrlMgr.Instance.LCCObjectToWorldSpace(door.position);
                        if (PointsVisible(door.position))
                        {
                            DoorItem doorItem = GenerateDoor(door);
                            _doorItemDic.Add(door.to, doorItem);
                            _pointDic.Add(door.to, door.position);
                        }
                        else
                        {
                            _waitingDrawDoors.Add(door);
                        }
                    }
                }
            }
            _doorGenerated = true;
        }

        /// <summary>
        /// Returns null for a door with an empty guid. In edit status the marker is editable and
        /// cannot be clicked to jump; outside edit status it is the reverse.
        /// </summary>
        private DoorItem GenerateDoor(Door door)
        {
            if (string.IsNullOrEmpty(door.guid)) return null;

            DoorItem doorItem = m_DoorItemTemplate.gameObject.GenerateCopy<DoorItem>(m_DoorRoot);
            doorItem.Door = door;
            doorItem.WorldPos = door.position;
            doorItem.Editable = TransitionController.Instance.TransitionStatus == TransitionStatus.Edit;
            doorItem.Transitionable = !(TransitionController.Instance.TransitionStatus == TransitionStatus.Edit);
            doorItem.SetPos(UIMgr.Instance.WorldToUIPos(door.position));
            doorItem.OnDoorSelectedHandler += OnDoorSelectedHandler;
            doorItem.OnDoorMoveHandler += OnDoorMoveHandler;
            doorItem.OnDoorDeleteHandler += OnDoorDeleteHandler;
            return doorItem;
        }

        /// <summary>
        /// Shows or hides every permanent marker, then re-projects so the shown ones are in place.
        /// </summary>
        private void ShowDoors(bool show)
        {
            _showDoors = show;
            foreach (KeyValuePair<string, DoorItem> pair in _doorItemDic)
            {
                pair.Value.gameObject.SetActive(show);
            }
            RecalcPointsPos();
        }

        private void ShowDoor(string guid, bool show)
        {
            if (!_showDoors) return;
            if (_doorItemDic.TryGetValue(guid, out DoorItem doorItem))
            {
                doorItem.gameObject.SetActive(show);
            }
        }

        /// <summary>
        /// Clears any per-marker operation state on each door item, for example after a mode
        /// switch.
        /// </summary>
        private void ResetDoorOperations()
        {
            foreach (KeyValuePair<string, DoorItem> pair in _doorItemDic)
            {
                pair.Value.ResetDoorOperation();
            }
        }

        private void RemoveDoorItem(string guid)
        {
            if (_doorItemDic.TryGetValue(guid, out DoorItem item))
            {
                Destroy(item.gameObject);
            }
            _doorItemDic.Remove(guid);
        }

        /// <summary>
        /// Destroys all permanent markers and empties every door cache, including doors still
        /// waiting to be drawn. The temporary start and landing markers are not touched. Resetting
        /// the flag lets GenerateDoors rebuild after the next load.
        /// </summary>
        private void ClearDoors()
        {
            foreach (KeyValuePair<string, DoorItem> pair in _doorItemDic)
            {
                Destroy(pair.Value.gameObject);
            }
            _doorItemDic.Clear();
            _waitingDrawDoors.Clear();
            _pointDic.Clear();
            _canvasPosDic.Clear();
            _doorGenerated = false;
        }

        /// <summary>
        /// Brings the list items in line with a newly current space and the edit status.
        /// </summary>
        private void RefreshSpaceItems()
        {
            LCCTransitionSpace currentSpace = TransitionController.Instance.CurrentLCCTransitionSpace;
            foreach (KeyValuePair<string, SpaceItem> pair in _spaceItemDic)
            {
                pair.Value.Selected = currentSpace.guid == pair.Key;
                // The Master space's item is left unchanged. A Slave can be renamed and deleted
                // only in edit mode, and never deleted while it is the current space.
                if (pair.Value.LCCTransitionSpace.GetRelationType() != RelationType.Master)
                {
                    if (TransitionController.Instance.TransitionStatus == TransitionStatus.Edit)
                    {
                        pair.Value.Deletable = pair.Key != currentSpace.guid;
                        pair.Value.Editable = true;
                    }
                    else
                    {
                        pair.Value.Deletable = false;
                        pair.Value.Editable = false;
                    }
                }
            }
        }

        /// <summary>
        /// Sends the gizmo position to whichever point is being placed. A moved permanent door also
        /// updates its canvas position and _pointDic so later camera moves keep it there. Its
        /// Door.position stays unchanged until OK.
        /// </summary>
        private void OnAxisChangedHandler(Vector3 pos, Quaternion rotate, Vector3 scale)
        {
            Debugger.Log($"{transitionLinkStatus}");
            switch (transitionLinkStatus)
            {
                case TransitionView.TransitionLinkStatus.AddFromDoor:
                    if (_tempFromDoorItem != null)
                        _tempFromDoorItem.WorldPos = pos;
                    UpdateTempDoorPos();
                    break;
                case TransitionView.TransitionLinkStatus.AddToDoor:
                    if (_tempToDoorItem != null)
                        _tempToDoorItem.WorldPos = pos;
                    UpdateTempDoorPos();
                    break;
                case TransitionView.TransitionLinkStatus.MoveDoor:
                    if (_doorItemDic.TryGetValue(_moveDoorGuid, out DoorItem doorItem))
                    {
                        doorItem.WorldPos = pos;
                        doorItem.SetPos(UIMgr.Instance.WorldToUIPos(doorItem.WorldPos));
                        _pointDic[_moveDoorGuid] = doorItem.WorldPos;
                    }
                    break;
            }
        }

        /// <summary>
        /// OK becomes usable only when the name has a non-whitespace character. For example, "   "
        /// keeps it disabled.
        /// </summary>
        private void OnSpaceNameValueChanged(string value)
        {
            if (string.IsNullOrEmpty(value.Trim()))
            {
                m_AddSpaceOKBtn.interactable = false;
            }else
            {
                m_AddSpaceOKBtn.interactable = true;
            }
        }

        /// <summary>
        /// Caps the name at 20 characters. Once the field holds 20, any further typed character is
        /// replaced by '\0' and dropped.
        /// </summary>
        private char OnSpaceNameValidateInput(string text, int charIndex, char addedChar)
        {
            if (text.Length >= 20) return '\0';
            return addedChar;
        }

        /// <summary>
        /// In AddTransitionLink, Set needs both names and a valid target index. In
        /// ConfirmTransitionLink, Reset and OK need both names. For example, clearing the landing
        /// name disables both Reset and OK.
        /// </summary>
        private void OnFromOrToDoorNameValueChanged(string value)
        {
            switch(transitionLinkStatus)
            {
                case TransitionView.TransitionLinkStatus.AddTransitionLink:
                    if(_tempToIndex < 0 || string.IsNullOrEmpty(m_FromDoorNameIf.text.Trim()) || string.IsNullOrEmpty(m_ToDoorNameIf.text.Trim()))
                    {
                        m_SetToSpaceDoorBtn.interactable = false;
                    }
                    else
                    {
                        m_SetToSpaceDoorBtn.interactable = true;
                    }
                    break;
                case TransitionView.TransitionLinkStatus.ConfirmTransitionLink:
                    if (string.IsNullOrEmpty(m_FromDoorNameIf.text.Trim()) || string.IsNullOrEmpty(m_ToDoorNameIf.text.Trim()))
                    {
                        m_ResetToSpaceDoorBtn.interactable = false;
                        m_AddTransitionOKBtn.interactable = false;
                    }
                    else
                    {
                        m_ResetToSpaceDoorBtn.interactable = true;
                        m_AddTransitionOKBtn.interactable = true;
                    }
                    break;
            }
        }

        private char OnFromDoorNameValidateInput(string text, int charIndex, char addedChar)
        {
            if (text.Length >= 20) return '\0';
            return addedChar;
        }

        private char OnToDoorNameValidateInput(string text, int charIndex, char addedChar)
        {
            if (text.Length >= 20) return '\0';
            return addedChar;
        }

        /// <summary>
        /// Jumps through a door. The guid here is the door's target space. It is ignored during the
        /// one-second cooldown. The markers are cleared, and the two guids are recorded so
        /// OnLCCLoadCompleteHandler can place the camera at the link's stored view. The switch
        /// itself runs inside the capture overlay callback.
        /// </summary>
        private void OnDoorSelectedHandler(string guid)
        {
            if (!_transitionable) return;
            ClearDoors();
            _fromGuid = TransitionController.Instance.CurrentLCCTransitionSpace.guid;
            _toGuid = guid;
            CaptureController.Instance.ShowCapture(() =>
            {
                TransitionController.Instance.SwitchTransitionSpace(guid);
                RefreshSpaceItems();
                _transitionable = false;
                Invoke("ResetTransitionable", 1);
            });
        }

        /// <summary>
        /// After confirmation, removes the link from this space by the target guid and from the
        /// target space by this space's guid, then saves. Only after a successful save are the
        /// marker and cached positions removed and the target made selectable again.
        /// </summary>
        private void OnDoorDeleteHandler(string guid)
        {
            MessageBoxView.ShowWhetherMessage(ScriptLocalization.COMMON_DELETE,  LocalizationManager.GetTranslation("TRANSITION_DELETE_TRANSITION"), delegate ()
            {
                TransitionController.Instance.CurrentLCCTransitionSpace.RemoveLink(guid);
                LCCTransitionSpace target = TransitionController.Instance.GetTransitionSpace(guid);
                if (target != null)
                    target.RemoveLink(TransitionController.Instance.CurrentLCCTransitionSpace.guid);
                if (TransitionController.Instance.SaveLCCTransition())
                {
                    UpdateToSpaces();
                    RemoveDoorItem(guid);
                    _pointDic.Remove(guid);
                    _canvasPosDic.Remove(guid);
                }
                else
                {
                    Debugger.LogError($"delete space {guid} fail ！");
                }
            }, null);

        }

        /// <summary>
        /// Starts moving an existing door. Its image is hidden and a move gizmo is put at its
        /// current world position before the state changes to MoveDoor.
        /// </summary>
        private void OnDoorMoveHandler(string guid)
        {
            if (_doorItemDic.TryGetValue(guid, out DoorItem doorItem))
            {
                _moveDoorGuid = guid;
                doorItem.ResetDoorOperation();
                doorItem.ShowDoorImg = false;
                CreateAxis(doorItem.WorldPos);
                transitionLinkStatus = TransitionLinkStatus.MoveDoor;
            }
        }

        /// <summary>
        /// After confirmation, removes the space from the transition and saves. Only on success
        /// does it remove the space's LCC, its list item, and the current space's door that leads
        /// to it.
        /// </summary>
        private void OnSpaceDeleteHandler(string guid)
        {
            MessageBoxView.ShowWhetherMessage(ScriptLocalization.COMMON_DELETE, LocalizationManager.GetTranslation("TRANSITION_DELETE_SPACE"), delegate ()
            {
                TransitionController.Instance.RemoveTransitionSpace(guid);
                if (TransitionController.Instance.SaveLCCTransition())
                {
                    TransitionController.Instance.RemoveSpaceLCC(guid);
                    RemoveSpaceItem(guid);
                    RemoveDoorItem(guid);
                    _pointDic.Remove(guid);
                    _canvasPosDic.Remove(guid);
                    UpdateToSpaces();
                }
                else
                {
                    Debugger.LogError($"delete space {guid} fail ！");
                }
            }, null);
        }

        /// <summary>
        /// Opens a space from the list. Clicks during the cooldown or on the space already open are
        /// ignored. _fromGuid is not set, so the loaded space gets the default camera.
        /// </summary>
        private void OnSpaceSelectedHandler(string guid)
        {
            if (!_transitionable) return;
            if (TransitionController.Instance.CurrentLCCTransitionSpace.guid == guid) return;
            ClearDoors();


            CaptureController.Instance.ShowCapture(() =>
            {
                TransitionController.Instance.SwitchTransitionSpace(guid);
                AppMgr.Instance.ResetCameraTransform();

                UpdateToSpaces();
                RefreshSpaceItems();
                _transitionable = false;
                Invoke("ResetTransitionable", 1);
            });
        }

        /// <summary>
        /// Renames a space in the transition data and saves.
        /// </summary>
        private void OnSpaceNameModifiedHandler(string guid, string spaceName)
        {
            LCCTransitionSpace transitionSpace = TransitionController.Instance.GetTransitionSpace(guid);
            if (transitionSpace != null)
            {
                transitionSpace.name = spaceName;
                TransitionController.Instance.AddOrReplaceTransitionData(transitionSpace, false);
                TransitionController.Instance.SaveLCCTransition();
            }
        }

        /// <summary>
        /// Receives the path chosen in the file browser. An empty path is ignored and leaves any
        /// earlier choice in place.
        /// </summary>
        private void SelectSpacePathHandler(string path)
        {
            if (string.IsNullOrEmpty(path)) return;
            try
            {
                // A space whose guid is already in the transition is refused, and its attrs and
                // the path of an earlier pick are dropped so OK cannot add it.
                TransitionController.Instance.ExistSpace(path, delegate (bool exist, LCCAttrs lccAttrs)
                {
                    if (exist)
                    {
                        _tempLccAttrs = null;
                        _tempSpacePath = string.Empty;
                        m_AddSpacePathTmp.text = string.Empty;
                        MessageBoxView.ShowOKMessage(ScriptLocalization.COMMON_TIP, LocalizationManager.GetTranslation("TRANSITION_SPACE_EXIST"), null, false);
                    }
                    else
                    {
                        _tempLccAttrs = lccAttrs;
                        _tempSpacePath = path;
                        // Only the displayed text has its backslashes doubled, so "C:\a" shows as
                        // "C:\\a". _tempSpacePath keeps the original path.
                        m_AddSpacePathTmp.text = path.Replace("\\", "\\\\");
                    }
                });
            }
            catch (Exception e)
            {
                MessageBoxView.ShowOKMessage(ScriptLocalization.COMMON_ERROR_TIP, LocalizationManager.GetTranslation("COMMON_LCC_ATTRS_ILLEGAL"), null, false);
                Debugger.LogError($"read lcc attrs fail:{e.Message}");
                Debugger.LogException(e);
            }
        }

        /// <summary>
        /// Each frame, retries the queued doors while any remain.
        /// </summary>
        private void Update()
        {
            if (_waitingDrawDoors.Count > 0)
            {
                TryDrawWaitingDoors();
            }
        }

        /// <summary>
        /// Creates at most one waiting door per frame. The loop stops right after RemoveAt because
        /// removal shifts the indices and len becomes stale. For example, two visible doors out of
        /// three waiting need two frames.
        /// </summary>
        private void TryDrawWaitingDoors()
        {
            for (int i = 0, len = _waitingDrawDoors.Count; i < len; i++)
            {
                Door door = _waitingDrawDoors[i];
                if (PointsVisible(door.position))
                {
                    DoorItem doorItem = GenerateDoor(door);
                    _doorItemDic.Add(door.to, doorItem);
                    _pointDic.Add(door.to, door.position);
                    _waitingDrawDoors.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// The order matters: canvas positions are computed first, then applied to the markers,
        /// then the temporary points are placed.
        /// </summary>
        private void RecalcPointsPos()
        {
            RecalcPointsPosOnCanvas();
            UpdateCanvasPos();
            UpdateTempDoorPos();
        }

        /// <summary>
        /// While a landing point is being placed, door visibility is not changed here. A point at
        /// 90° or more from the camera keeps its previous canvas position.
        /// </summary>
        private void RecalcPointsPosOnCanvas()
        {
            foreach (KeyValuePair<string, Vector3> pair in _pointDic)
            {
                if (transitionLinkStatus != TransitionLinkStatus.AddToDoor && transitionLinkStatus != TransitionLinkStatus.LocationToDoor)
                {
                    ShowDoor(pair.Key, PointsVisible(pair.Value));
                }
                if (AppMgr.Instance.CalcIncludedAngleWithCamera(pair.Value) >= 90f)
                {
                    continue;
                }
                _canvasPosDic[pair.Key] = UIMgr.Instance.WorldToUIPos(pair.Value);
            }

        }

        /// <summary>
        /// Moves each permanent marker to its cached canvas position. Markers without an entry stay
        /// where they are.
        /// </summary>
        private void UpdateCanvasPos()
        {
            foreach (KeyValuePair<string, DoorItem> pair in _doorItemDic)
            {
                if (_canvasPosDic.TryGetValue(pair.Key, out Vector3 pos))
                {
                    pair.Value.SetPos(pos);
                }
            }
        }

        /// <summary>
        /// Temporary points are hidden by scaling to zero, not by SetActive. The active flag is
        /// left to the add-link flow, which deactivates the start marker while the target space is
        /// open.
        /// </summary>
        private void UpdateTempDoorPos()
        {
            // from 
            if (_tempFromDoorItem != null)
            {
                if (PointsVisible(_tempFromDoorItem.WorldPos))
                {
                    _tempFromDoorItem.transform.SetScaleOne();
                }
                else
                {
                    _tempFromDoorItem.transform.SetScaleZero();
                }
                // A start point behind the camera keeps its place; the landing point below is
                // still updated.
                if (AppMgr.Instance.CalcIncludedAngleWithCamera(_tempFromDoorItem.WorldPos) < 90f)
                {
                    _tempFromDoorItem.SetPos(UIMgr.Instance.WorldToUIPos(_tempFromDoorItem.WorldPos));
                }
            }
            // to
            if (_tempToDoorItem != null)
            {
                if (PointsVisible(_tempToDoorItem.WorldPos))
                {
                    _tempToDoorItem.transform.SetScaleOne();
                }else
                {
                    _tempToDoorItem.transform.SetScaleZero();
                }
                if (AppMgr.Instance.CalcIncludedAngleWithCamera(_tempToDoorItem.WorldPos) >= 90f)
                {
                    return;
                }
                _tempToDoorItem.SetPos(UIMgr.Instance.WorldToUIPos(_tempToDoorItem.WorldPos));
            }
        }

        /// <summary>
        /// A point counts as visible when its angle to the camera is under 90°, so 45° is visible
        /// and 90° is not. Screen bounds are not checked.
        /// </summary>
        private bool PointsVisible(Vector3 point)
        {
            if (AppMgr.Instance.CalcIncludedAngleWithCamera(point) >= 90f)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shows a file browser filtered to the LCC extension and passes the chosen path to the
        /// callback.
        /// </summary>
        private async void OpenSelectFile(Action<string> onSelectFile)
        {
            string path = await ResUtil.BrowserSelectFile("Select LCC", new[] { Const.LCC_EXTENSION });
            onSelectFile?.Invoke(path);
        }

        /// <summary>
        /// Copies the chosen LCC folder into the space root under its guid, with a loading view
        /// showing progress. On success, once the user acknowledges the message, it creates a Slave
        /// space record named from the field at that moment, saves it, and adds its list item. A
        /// failed copy or save shows the failure message.
        /// </summary>
        private async void AddTransitionSpace()
        {
            ToolBarController.Instance.Interactable = false;
            m_AddSpaceRoot.gameObject.SetActive(false);
            LoadingController.Instance.OpenLoadingView(LocalizationManager.GetTranslation("TRANSITION_COPYING_SPACE"));
            // 复制文件
            if (await TransitionController.Instance.CopyLCCDir2SpaceRoot(_tempSpacePath, _tempLccAttrs.guid, CopyFilesProgressHandler))
            {
                ToolBarController.Instance.Interactable = true;
                LoadingController.Instance.CloseLoadingView();
                MessageBoxView.ShowOKMessage(ScriptLocalization.COMMON_TIP, LocalizationManager.GetTranslation("TRANSITION_ADD_SPACE_SUCCESS"), delegate ()
                {
                    string lccFileName = _tempSpacePath.GetFileNameByPath();
                    LCCTransitionSpace transitionSpace = new LCCTransitionSpace()
                    {
                        guid = _tempLccAttrs.guid,
                        name = m_AddSpaceNameIf.text,
                        lccFileName = lccFileName,
                        thumbnail = _tempLccAttrs.thumbnail,
                    };
                    transitionSpace.SetRelationType(RelationType.Slave);
                    TransitionController.Instance.AddOrReplaceTransitionData(transitionSpace, true);
                    if (TransitionController.Instance.SaveLCCTransition())
                    {
                        SpaceItem spaceItem = GenerateSpaceItem(transitionSpace);
                        _spaceItemDic.Add(transitionSpace.guid, spaceItem);
                        UpdateToSpaces();
                        ResetAddSpaceModule();
                        AppMgr.Instance.CameraOperateEnable = true;
                    }
                    else
                    {
                        MessageBoxView.ShowOKMessage(ScriptLocalization.COMMON_TIP, LocalizationManager.GetTranslation("TRANSITION_ADD_SPACE_FAIL"), null, false);
                    }
                });
            }
            else
            {
                ToolBarController.Instance.Interactable = true;
                LoadingController.Instance.CloseLoadingView();
                MessageBoxView.ShowOKMessage(ScriptLocalization.COMMON_TIP, LocalizationManager.GetTranslation("TRANSITION_ADD_SPACE_FAIL"), null, false);
            }

        }

        /// <summary>
        /// The progress arrives as a fraction. For example, 0.4567 is shown as "45.67%".
        /// </summary>
        private void CopyFilesProgressHandler(float progress)
        {
            Debugger.Log($"progress:{progress}");
            LoadingController.Instance.progressTxt = string.Format("{0:0.00}%", progress * 100);
            LoadingController.Instance.progress = progress;
        }

        /// <summary>
        /// Empties the add-space dialog and disables OK until a name is typed again.
        /// </summary>
        private void ResetAddSpaceModule()
        {
            _tempSpacePath = string.Empty;
            m_AddSpacePathTmp.text = string.Empty;
            _tempLccAttrs = null;
            m_AddSpaceNameIf.text = string.Empty;
            m_AddSpaceOKBtn.interactable = false;
        }

        /// <summary>
        /// Clears both door names and puts the Set button back in place of Reset.
        /// </summary>
        private void ResetAddTransitionModule()
        {
            m_FromDoorNameIf.text = string.Empty;
            m_ToDoorNameIf.text = string.Empty;
            m_ResetToSpaceDoorBtn.gameObject.SetActive(false);
            m_SetToSpaceDoorBtn.gameObject.SetActive(true);
        }

        /// <summary>
        /// Rebuilds the target list from the transition's spaces, leaving out the current space and
        /// any space it already links to. For example, spaces A (current), B and C, with A already
        /// linked to B, give [C].
        /// </summary>
        private void UpdateToSpaces()
        {
            Debugger.Log($"UpdateToSpaces");
            _toSpaces.Clear();
            m_ToSpaceDropdown.ClearOptions();
            LCCTransition lccTransition = TransitionController.Instance.LCCTransition;
            for (int i = 0, len = lccTransition.transitions.Count; i < len; i++)
            {
                LCCTransitionSpace transitionSpace = lccTransition.transitions[i];
                if (transitionSpace.guid == TransitionController.Instance.CurrentLCCTransitionSpace.guid) continue;
                if (TransitionController.Instance.CurrentLCCTransitionSpace.AlreadyLinked(transitionSpace.guid))
                    continue;
                _toSpaces.Add(transitionSpace);
                TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData(transitionSpace.name);
                m_ToSpaceDropdown.options.Add(option);
            }
            if(m_ToSpaceDropdown.options.Count > 0)
            {
                m_ToSpaceDropdown.value = 0;
            }
        }

        /// <summary>
        /// Drops an unfinished link: the gizmo, both temporary markers, _tempLink, the target
        /// choice and the two editing panels. It does not change transitionLinkStatus; callers set
        /// that afterwards.
        /// </summary>
        private void InterruptAddingTransition()
        {
            TryRemoveAxis();
            if (_tempFromDoorItem != null)
            {
                Destroy(_tempFromDoorItem.gameObject);
            }
            if (_tempToDoorItem != null)
            {
                Destroy(_tempToDoorItem.gameObject);
            }
            _tempLink = null;
            _tempToIndex = -1;
            _tempToGuid = string.Empty;
            m_EditTransitionRoot.gameObject.SetActive(false);
            m_AddDoorRoot.gameObject.SetActive(false);
        }

        #region 事件处理
        private void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (transitionLinkStatus == TransitionLinkStatus.LocationFromDoor || transitionLinkStatus == TransitionLinkStatus.LocationToDoor)
            {
                CursorController.Instance.ShowCursorIcon(_cursorTexture);
            }
        }

        private void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
        {
            CursorController.Instance.HideCursorIcon();
        }

        /// <summary>
        /// Opens an emptied add-space dialog and turns off camera control while it is up. Cancel or
        /// a successful add turns it back on.
        /// </summary>
        private void OnAddSpaceBtnClickHandler()
        {
            ResetAddSpaceModule();
            m_AddSpaceRoot.gameObject.SetActive(true);
            m_AddSpaceNameIf.ActivateInputField();
            AppMgr.Instance.CameraOperateEnable = false;
        }

        private void OnSelectPathBtnClickHandler()
        {
            OpenSelectFile(SelectSpacePathHandler);
        }

        /// <summary>
        /// A blank name is ignored without a message, but a missing path shows a prompt before any
        /// copying starts.
        /// </summary>
        private void OnAddSpaceOKBtnClickHandler()
        {
            if(string.IsNullOrEmpty(m_AddSpaceNameIf.text.Trim()))return;
            if (string.IsNullOrEmpty(_tempSpacePath))
            {
                MessageBoxView.ShowOKMessage(ScriptLocalization.COMMON_TIP, LocalizationManager.GetTranslation("TRANSITION_SELECT_SPACE_PATH"), null, true);
                return;
            }
            AddTransitionSpace();
        }

        private void OnAddSpaceCancelBtnClickHandler()
        {
            ResetAddSpaceModule();
            m_AddSpaceRoot.gameObject.SetActive(false);
            AppMgr.Instance.CameraOperateEnable = true;
        }

        /// <summary>
        /// OK on the placement panel, read according to the current state.
        /// </summary>
        private void OnAddDoorOKBtnClickHandler()
        {
            switch (transitionLinkStatus)
            {
                // The start point is accepted, so the name fields are emptied for the naming step.
                case TransitionView.TransitionLinkStatus.AddFromDoor:
                    m_FromDoorNameIf.text = string.Empty;
                    m_ToDoorNameIf.text = string.Empty;
                    transitionLinkStatus = TransitionLinkStatus.AddTransitionLink;
                    break;
                // The landing point is accepted. A second dialog then offers OK, which saves it,
                // or Reset, which goes back to placing it.
                case TransitionView.TransitionLinkStatus.AddToDoor:
                    m_AddDoorRoot.gameObject.SetActive(false);
                    //保存落点
                    if (_tempToDoorItem)
                        _tempToDoorItem.ShowDoorImg = true;
                    TryRemoveAxis();

                    MessageBoxView.ShowWhetherMessage(LocalizationManager.GetTranslation("TRANSITION_SET_LANDING_POINT"),LocalizationManager.GetTranslation("TRANSITION_SAVE_LANDING_POINT"), ScriptLocalization.COMMON_OK,ScriptLocalization.COMMON_RESET, delegate ()
                    {
                        //保存落点信息
                        _tempLink.toPosition = LCCCtrlMgr.Instance.WorldToLCCObjectSpace(_tempToDoorItem.WorldPos).ToArray();
                        _tempLink.toViewPosition = AppMgr.Instance.CameraPosRightUpZ.ToArray();
                        _tempLink.toViewRotate = AppMgr.Instance.CameraRotationRightUpZ.ToArray();
                        //隐藏落点
                        if (_tempToDoorItem)
                            _tempToDoorItem.gameObject.SetActive(false);
                        //打开指定空间
                        CaptureController.Instance.ShowCapture(OpenCurrentTransitionSpaceHandler);
                        transitionLinkStatus = TransitionLinkStatus.ConfirmTransitionLink;
                    }, delegate ()
                    {
                        //重新编辑落点
                        transitionLinkStatus = TransitionLinkStatus.LocationToDoor;
                    });

                    break;
                // Commits a door move. If the link's from end is the other space, this space is
                // the to end and the to fields are updated; otherwise the from fields are. The
                // link is then written to both spaces and saved, and the door is rebuilt from the
                // saved link in world space.
                case TransitionView.TransitionLinkStatus.MoveDoor:
                    if (_doorItemDic.TryGetValue(_moveDoorGuid, out DoorItem doorItem))
                    {
                        Door door = doorItem.Door;
                        Link link = TransitionController.Instance.CurrentLCCTransitionSpace.GetLinkByFrom(_moveDoorGuid);
                        if (link != null)
                        {
                            link.toPosition = LCCCtrlMgr.Instance.WorldToLCCObjectSpace(doorItem.WorldPos).ToArray();
                            link.toViewPosition = AppMgr.Instance.CameraPosRightUpZ.ToArray();
                            link.toViewRotate = AppMgr.Instance.CameraRotationRightUpZ.ToArray();
                        }
                        else
                        {
                            link = TransitionController.Instance.CurrentLCCTransitionSpace.GetLinkByTo(_moveDoorGuid);
                            link.fromPosition = LCCCtrlMgr.Instance.WorldToLCCObjectSpace(doorItem.WorldPos).ToArray();
                            link.fromViewPosition = AppMgr.Instance.CameraPosRightUpZ.ToArray();
                            link.fromViewRotate = AppMgr.Instance.CameraRotationRightUpZ.ToArray();
                        }
                        TransitionController.Instance.CurrentLCCTransitionSpace.AddOrReplaceLink(link);
                        LCCTransitionSpace toSpace = TransitionController.Instance.GetTransitionSpace(_moveDoorGuid);
                        if (toSpace != null)
                            toSpace.AddOrReplaceLink(link);

                        if (TransitionController.Instance.SaveLCCTransition())
                        {
                            Door newDoor = link.GetDoor(door.guid);
                            newDoor.position = LCCCtrlMgr.Instance.LCCObjectToWorldSpace(newDoor.position);
                            doorItem.Door = newDoor;
                            _pointDic[_moveDoorGuid] = doorItem.WorldPos;
                        }
                        else
                        {
                            Debugger.LogError($"save door {_moveDoorGuid} move fail ！");
                        }
                        doorItem.ShowDoorImg = true;
                        _moveDoorGuid = string.Empty;
                    }
                    TryRemoveAxis();
                    transitionLinkStatus = TransitionLinkStatus.LocationFromDoor;
                    break;
            }
        }

        /// <summary>
        /// Cancel on the placement panel. A start point is dropped entirely, a landing point is
        /// placed again, and a moved door goes back to its stored position.
        /// </summary>
        private void OnAddDoorCancelBtnClickHandler()
        {
            switch (transitionLinkStatus)
            {
                case TransitionView.TransitionLinkStatus.AddFromDoor:
                    InterruptAddingTransition();
                    transitionLinkStatus = TransitionLinkStatus.LocationFromDoor;
                    break;
                case TransitionView.TransitionLinkStatus.AddToDoor:
                    transitionLinkStatus = TransitionLinkStatus.LocationToDoor;
                    break;
                case TransitionView.TransitionLinkStatus.MoveDoor:
                    if (_doorItemDic.TryGetValue(_moveDoorGuid, out DoorItem doorItem))
                    {
                        doorItem.WorldPos = doorItem.Door.position;
                        doorItem.SetPos(UIMgr.Instance.WorldToUIPos(doorItem.Door.position));
                        _pointDic[_moveDoorGuid] = doorItem.WorldPos;
                        doorItem.ShowDoorImg = true;
                        _moveDoorGuid = string.Empty;
                    }
                    TryRemoveAxis();
                    transitionLinkStatus = TransitionLinkStatus.LocationFromDoor;
                    break;
            }
        }

        /// <summary>
        /// Indices outside _toSpaces are ignored. In AddTransitionLink the choice is only recorded.
        /// In ConfirmTransitionLink a different index discards the landing marker and the link, so
        /// the landing point must be set again for the new target.
        /// </summary>
        private void OnToSpaceDropdownValueChangedHandler(int value)
        {
            Debugger.Log($"index:{value},count:{_toSpaces.Count}");
            if (value < 0 || value >= _toSpaces.Count) return;
            LCCTransitionSpace toSpace = _toSpaces[value];
            Debugger.Log($"OnToSpaceDropdownValueChangedHandler:{value}----{toSpace.name}");
            switch (transitionLinkStatus)
            {
                case TransitionView.TransitionLinkStatus.AddTransitionLink:
                    _tempToGuid = toSpace.guid;
                    _tempToIndex = value;
                    break;
                case TransitionView.TransitionLinkStatus.ConfirmTransitionLink:
                    if (_tempToIndex != value)
                    {
                        if (_tempToDoorItem != null)
                        {
                            Destroy(_tempToDoorItem.gameObject);
                        }
                        m_ResetToSpaceDoorBtn.gameObject.SetActive(false);
                        m_SetToSpaceDoorBtn.gameObject.SetActive(true);
                        m_AddTransitionOKBtn.interactable = false;
                        _tempLink = null;
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds _tempLink from this space's side: the start point in LCC object space, the
        /// current camera pose and both names. It hides this space's doors and the start marker,
        /// saves the camera pose, opens the target space behind the capture overlay, and enters
        /// LocationToDoor 0.5 s later.
        /// </summary>
        private void OnSetToSpaceDoorBtnClickHandler()
        {
            if (_tempToIndex >= 0 && _tempToIndex < _toSpaces.Count)
            {
                _tempLink = new Link()
                {
                    from = TransitionController.Instance.CurrentLCCTransitionSpace.guid,
                    fromName = m_FromDoorNameIf.text.Trim(),
                    fromPosition = LCCCtrlMgr.Instance.WorldToLCCObjectSpace(_tempFromDoorItem.WorldPos).ToArray(),
                    fromViewPosition = AppMgr.Instance.CameraPosRightUpZ.ToArray(),
                    fromViewRotate = AppMgr.Instance.CameraRotationRightUpZ.ToArray(),
                    to = _tempToGuid,
                    toName = m_ToDoorNameIf.text.Trim(),
                };
                //隐藏编辑项
                ShowDoors(false);
                m_EditTransitionRoot.gameObject.SetActive(false);
                //隐藏起始落点
                if (_tempFromDoorItem)
                {
                    Door fromDoor = _tempFromDoorItem.Door;
                    fromDoor.position = _tempFromDoorItem.WorldPos;
                    fromDoor.to = _tempToGuid;
                    fromDoor.doorName = _tempLink.fromName;
                    fromDoor.viewPosition = AppMgr.Instance.CameraPosRightUpZ;
                    fromDoor.viewRotate = AppMgr.Instance.CameraRotationRightUpZ;
                    _tempFromDoorItem.Door = fromDoor;
                    _tempFromDoorItem.gameObject.SetActive(false);
                }
                _fromCameraPos = AppMgr.Instance.CameraPos;
                _fromCameraRotate = AppMgr.Instance.CameraRotation;
                //打开目标跳转空间
                CaptureController.Instance.ShowCapture(OpenTempToGUIDTransitionSpaceHandler);
                Invoke("SetLocationToDoorStatus", 0.5f);
            }
            else
            {
                Debugger.LogError($"to space index error");
            }
        }

        /// <summary>
        /// Starts a new link for the same target, so the landing fields saved before are dropped
        /// and the start side is captured again from the current camera. It then returns to the
        /// target space to place the landing point again.
        /// </summary>
        private void OnResetToSpaceDoorBtnClickHandler()
        {
            if (_tempToIndex >= 0 && _tempToIndex < _toSpaces.Count)
            {
                _tempLink = new Link()
                {
                    from = TransitionController.Instance.CurrentLCCTransitionSpace.guid,
                    fromName = m_FromDoorNameIf.text.Trim(),
                    fromPosition = LCCCtrlMgr.Instance.WorldToLCCObjectSpace(_tempFromDoorItem.WorldPos).ToArray(),
                    fromViewPosition = AppMgr.Instance.CameraPosRightUpZ.ToArray(),
                    fromViewRotate = AppMgr.Instance.CameraRotationRightUpZ.ToArray(),
                    to = _tempToGuid,
                    toName = m_ToDoorNameIf.text.Trim(),
                };
                if (_tempFromDoorItem)
                {
                    Door fromDoor = _tempFromDoorItem.Door;
                    fromDoor.position = _tempFromDoorItem.WorldPos;
                    fromDoor.to = _tempToGuid;
                    fromDoor.doorName = _tempLink.fromName;
                    fromDoor.viewPosition = AppMgr.Instance.CameraPosRightUpZ;
                    fromDoor.viewRotate = AppMgr.Instance.CameraRotationRightUpZ;
                    _tempFromDoorItem.Door = fromDoor;
                    _tempFromDoorItem.gameObject.SetActive(false);
                }
                _fromCameraPos = AppMgr.Instance.CameraPos;
                _fromCameraRotate = AppMgr.Instance.CameraRotation;
                //打开目标跳转空间
                m_EditTransitionRoot.gameObject.SetActive(false);
                CaptureController.Instance.ShowCapture(OpenTempToGUIDTransitionSpaceHandler);
                Invoke("RelocationToDoorStatus", 0.5f);
            }
            else
            {
                Debugger.LogError($"to space index error");
            }
        }

        /// <summary>
        /// When the target space fails to open, the overlay is hidden here. After a successful
        /// load, OnLCCLoadCompleteHandler hides it.
        /// </summary>
        private void OpenTempToGUIDTransitionSpaceHandler()
        {
            if (!TransitionController.Instance.OpenTransitionSpace(_tempToGuid))
            {
                CaptureController.Instance.HideCapture();
            }
        }

        private void OpenCurrentTransitionSpaceHandler()
        {
            if (!TransitionController.Instance.OpenTransitionSpace(TransitionController.Instance.CurrentLCCTransitionSpace.guid))
            {
                CaptureController.Instance.HideCapture();
            }
        }

        /// <summary>
        /// Names edited during the confirm step are copied into the link and the start door before
        /// AddComplete saves them.
        /// </summary>
        private void OnAddTransitionOKBtnClickHandler()
        {
            if (_tempLink != null)
            {
                _tempLink.fromName = m_FromDoorNameIf.text.Trim();
                _tempLink.toName = m_ToDoorNameIf.text.Trim();
                if (_tempFromDoorItem)
                {
                    Door door = _tempFromDoorItem.Door;
                    door.doorName = _tempLink.fromName;
                    _tempFromDoorItem.Door = door;
                }
            }
            transitionLinkStatus = TransitionLinkStatus.AddComplete;
        }

        /// <summary>
        /// Drops the unfinished link, returns to choosing a start point and shows the doors again.
        /// </summary>
        private void OnAddTransitionCancelBtnClickHandler()
        {
            m_EditTransitionRoot.gameObject.SetActive(false);
            ResetAddTransitionModule();
            InterruptAddingTransition();
            transitionLinkStatus = TransitionLinkStatus.LocationFromDoor;
            ShowDoors(true);
        }
        #endregion

        /// <summary>
        /// Values 1 to 7 follow the add-link flow in order. MoveDoor is outside that flow and
        /// returns to LocationFromDoor when it ends.
        /// </summary>
        private enum TransitionLinkStatus
        {
            None = 0,
            LocationFromDoor = 1,
            AddFromDoor = 2,
            AddTransitionLink = 3,
            LocationToDoor = 4,
            AddToDoor = 5,
            ConfirmTransitionLink = 6,
            AddComplete = 7,
            MoveDoor = 99,
        }
    }
}
