/*
 * Central Unity singleton for the viewer's camera. It switches the main camera between three
 * controllers: a free-fly controller, an orbit rig driven through a Cinemachine brain, and an
 * avatar-following free-look camera. It also keeps the active controller's speed, input and
 * collision settings in step with that choice. The PerspectiveType setter is the hub: it first
 * hands the current pose to the controller being entered, then enables and disables components,
 * and finally raises change events. View presets compute a target pose from scene bounds and field
 * of view and reach it through timed or rate-limited coroutines, whose handles are kept in fields.
 * Load events from LCCCtrlMgr, subscribed in Start, reset the camera and return to free-fly after
 * each load; capture, pose drawing and right-hand Z-up conversion sit alongside.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using Cinemachine;
using UnityEngine;
using UnityEngine.Rendering;
using DordaTra.LCC.Config;
using DordaTra.LCC.Controller;
using DordaTra.LCC.FrameBuffer;
using DordaTra.LCC.UI.Controller;

namespace DordaTra.LCC.App
{
    public class AppMgr : SingletonMono<AppMgr>
    {
        /// <summary>
        /// The two version numbers are only stored here and exposed read-only through GrayNumber
        /// and BetaNumber; nothing in this class reads them.
        /// </summary>
        [Header("灰度版本号")]
        [SerializeField] private int m_GrayNumber;
        [Header("Beta版本号")]
        [SerializeField] private int m_BetaNumber;
        /// <summary>
        /// Scene components set in the inspector: the free-fly controller used in SelfMode, the
        /// orbit rig with its Cinemachine brain and collider, the free-look camera used in Avatar,
        /// and the pose line template with its parent.
        /// </summary>
        [SerializeField] private Camera m_MainCamera;
        [SerializeField] private CameraFrameBuffer m_CameraFrameBuffer;
        [SerializeField] private CameraOperate m_CameraOperate;
        [SerializeField] private CinemachineBrain m_CinemachineBrain;
        [SerializeField] private OrbitCameraControl m_OrbitCameraControl;
        [SerializeField] private CinemachineFreeLook m_CinemachineFreeLook;
        [SerializeField] private CinemachineCollider m_CinemachineCollider;
        [SerializeField] private Transform m_ZeroPlane;
        [SerializeField] private Transform m_PoseRoot;
        [SerializeField] private LineRenderer m_PoseLineRenderer;
        
        [Header("分辨率")]
        [SerializeField] private Vector2 m_Resolution = new Vector2(1920, 1080);
        [Header("轨道相机半径")]
        [SerializeField] private float m_OrbitRadius = 1f;
        [Header("相机横向和纵向FOV")]
        [SerializeField] private Vector2 m_CameraFov;
        /// <summary>
        /// Transform whose local space is the right-hand Z-up frame; the ToRightHandZUp and
        /// ToLeftHand pairs convert through its inverse and forward matrices.
        /// </summary>
        [SerializeField] private Transform m_RightHandZUpTrans;

        /// <summary>
        /// Free-fly pose captured when Avatar is entered, together with _freePerspectiveForward;
        /// leaving Avatar restores this pose, or orbits from it, rather than using the avatar
        /// camera's pose.
        /// </summary>
        private Vector3 _freePerspectivePos = Vector3.zero;
        private Quaternion _freePerspectiveRotation = Quaternion.identity;

        /// <summary>
        /// Current and previous camera mode; _lastPerspectiveType is written on every real change
        /// and read by RollbackPerspectiveType.
        /// </summary>
        private PerspectiveType _perspectiveType = PerspectiveType.None;
        private PerspectiveType _lastPerspectiveType = PerspectiveType.None;

        /// <summary>
        /// PlayerPrefs keys for the two persisted integer flags below.
        /// </summary>
        private const string SAVED_FIRST_OPEN = "SAVED_FIRST_OPEN";
        private const string NEVER_SHOW_AVATAR_TIP = "NEVER_SHOW_AVATAR_TIP";

        /// <summary>
        /// Assigned by the FrameBufferable setter from the frame buffer component when buffering is
        /// switched on.
        /// </summary>
        public RenderTexture CameraTexture { get; set; }
        public Camera MainCamera => m_MainCamera;
        public Transform RightHandZUpTrans => m_RightHandZUpTrans;
        
        /// <summary>
        /// Shader property ID, looked up once when the type loads; DrawPoses uses it to set the
        /// main texture scale on each pose line material.
        /// </summary>
        public static int MAIN_TEX = Shader.PropertyToID("_MainTex");

        public bool IsDebug { get; set; }

        public int GrayNumber => m_GrayNumber;
        public int BetaNumber => m_BetaNumber;
        
        /// <summary>
        /// OnCameraOperateHandler fires after user input on either controller and after every
        /// programmatic camera move; OnCameraSetHandler fires only on programmatic moves.
        /// </summary>
        public event Action OnCameraOperateHandler;
        public event Action OnCameraSetHandler;
        public event Action<LCCMode> OnLCCModeChangedHandler;
        public event Action<string> OnLanguageChangedHandler;
        public event Action<PerspectiveType> OnPerspectiveTypeChangedHandler;

        /// <summary>
        /// Reads 0 when the key has never been stored, so a fresh install reads the same as an
        /// explicit 0.
        /// </summary>
        public int SavedFirstOpen
        {
            get
            {
                if (PlayerPrefs.HasKey(SAVED_FIRST_OPEN))
                {
                    return PlayerPrefs.GetInt(SAVED_FIRST_OPEN);
                }
                return 0;
            }
            set => PlayerPrefs.SetInt(SAVED_FIRST_OPEN, value);
        }

        /// <summary>
        /// Same pattern as SavedFirstOpen: an unset key reads as 0.
        /// </summary>
        public int NeverShowAvatarTip
        {
            get
            {
                if (PlayerPrefs.HasKey(NEVER_SHOW_AVATAR_TIP))
                {
                    return PlayerPrefs.GetInt(NEVER_SHOW_AVATAR_TIP);
                }
                return 0;
            }
            set => PlayerPrefs.SetInt(NEVER_SHOW_AVATAR_TIP, value);
        }

        /// <summary>
        /// Shortcut to the loaded configuration; the PerspectiveType setter reads translationSpeed
        /// from it on each mode change.
        /// </summary>
        public LCCInfo Info => ConfigData.Instance.lccInfo;

        private LCCMode _lccMode;

        /// <summary>
        /// The setter raises OnLCCModeChangedHandler on every assignment, including one that
        /// repeats the current value.
        /// </summary>
        public LCCMode LCCMode
        {
            get => _lccMode;
            set
            {
                Debugger.Log($"LCCMode:{_lccMode}====>{value}");
                _lccMode = value;
                OnLCCModeChangedHandler?.Invoke(value);
            }
        }

        public bool IsCommandLineStart { get; set; }

        private DirectionType _directionType;
        private DirectionType _lastDirectionType;
        
        /// <summary>
        /// Each assignment copies the old value into _lastDirectionType, even a repeat, so
        /// assigning Up twice leaves both fields at Up. SelfModeRotateWithBounds uses the previous
        /// value to toggle out of Up or Bottom.
        /// </summary>
        public DirectionType DirectionType
        {
            get => _directionType;
            set
            {
                Debugger.Log($"{_directionType} ====> {value}");
                _lastDirectionType = _directionType;
                _directionType = value;
            }
        }

        private bool _frameBufferable = false;

        /// <summary>
        /// Assigning the current value returns early, so the frame buffer component is written only
        /// on a real change.
        /// </summary>
        public bool FrameBufferable
        {
            get => _frameBufferable;
            set
            {
                if (_frameBufferable == value)
                {
                    return;
                }

                _frameBufferable = value;
                m_CameraFrameBuffer.frameBufferable = value;
                if (_frameBufferable)
                {
                    // The texture is taken from the frame buffer only after it has been enabled.
                    // When disabled, CameraTexture keeps its last value.
                    CameraTexture = m_CameraFrameBuffer.cameraTexture;
                }
            }
        }

        public Vector2 Resolution => m_Resolution;

        /// <summary>
        /// Write-only. Orbit input is switched together with free-fly input only while the mode is
        /// PivotMode; in other modes the orbit rig keeps whatever input state it had.
        /// </summary>
        public bool CameraOperateEnable
        {
            set
            {
                m_CameraOperate.IsEnable = value;
                if (_perspectiveType == PerspectiveType.PivotMode)
                {
                    m_OrbitCameraControl.SetControlActive(value);
                }
            }
        }

        /// <summary>
        /// Write-only pass-throughs to the free-fly controller's input options.
        /// </summary>
        public bool RotateNeedPressAlt
        {
            set => m_CameraOperate.RotateNeedPressAlt = value;
        }
        public bool ScrollOnUI
        {
            set => m_CameraOperate.ScrollOnUI = value;
        }

        /// <summary>
        /// Write-only; None and Avatar have no case, so a value set in those modes reaches no
        /// controller.
        /// </summary>
        public float TranslationSpeed
        {
            set
            {
                // Speed goes to the controller of the current mode; a mode switch applies the saved speed again.
                switch (PerspectiveType)
                {
                    case PerspectiveType.SelfMode:
                        m_CameraOperate.MoveSpeed = value;
                        break;
                    case PerspectiveType.PivotMode :
                        m_OrbitCameraControl.TranslateSpeed = value;
                        break;
                }
            }
        }
        
        public Vector3 CameraPos => m_MainCamera.transform.position;
        public Quaternion CameraRotation => m_MainCamera.transform.rotation;
        /// <summary>
        /// Camera pose expressed in the loaded scene's object space, converted through LCCCtrlMgr.
        /// </summary>
        public Vector3 CameraPosRightUpZ => SingletonMono<LCCCtrlMgr>.Instance.WorldToLCCObjectSpace(m_MainCamera.transform.position);
        public Quaternion CameraRotationRightUpZ => SingletonMono<LCCCtrlMgr>.Instance.WorldToLCCObjectSpace(m_MainCamera.transform.rotation);
        
        public float OrbitRadius => m_OrbitRadius;

        /// <summary>
        /// Assigning the current mode does nothing: no pose hand-over, component toggling or event
        /// takes place for a repeat.
        /// </summary>
        public PerspectiveType PerspectiveType
        {
            get => _perspectiveType;
            set
            {
                if (_perspectiveType == value)
                {
                    return;
                }

                _lastPerspectiveType = _perspectiveType;
                // A blend back to free-fly still running from the last type must not hand control
                // to free-fly after the switch.
                if (_cameraSmoothCoroutine != null)
                {
                    StopCoroutine(_cameraSmoothCoroutine);
                    _cameraSmoothCoroutine = null;
                }
                // This first switch looks at the mode being left and seeds the pose of the
                // controller about to take over, so the view does not jump. Pairs without a
                // branch, such as Pivot to Avatar, keep the orbit rig's current pose.
                switch (_perspectiveType)
                {
                    case PerspectiveType.None:
                    {
                        if (value == PerspectiveType.SelfMode)
                        {
                            // The orbit pivot is put m_OrbitRadius ahead of the camera and looks
                            // along the camera's forward, so the orbit rig starts from the
                            // free-fly view.
                            Vector3 orbitCameraPos = CameraPos + m_MainCamera.transform.forward * m_OrbitRadius;
                            Quaternion orbitCameraRotation = Quaternion.LookRotation(m_MainCamera.transform.forward);
                            SetOrbitCameraTransform(orbitCameraPos, orbitCameraRotation, m_OrbitRadius);
                        }
                        break;
                    }

                    case PerspectiveType.SelfMode:
                    {
                        if (value == PerspectiveType.PivotMode || value == PerspectiveType.Avatar)
                        {
                            Vector3 orbitCameraPos = CameraPos + m_MainCamera.transform.forward * m_OrbitRadius;
                            Quaternion orbitCameraRotation = Quaternion.LookRotation(m_MainCamera.transform.forward);
                            SetOrbitCameraTransform(orbitCameraPos, orbitCameraRotation, m_OrbitRadius);
                        }
                        break;
                    }
                    case PerspectiveType.PivotMode:
                    {
                        if (value == PerspectiveType.SelfMode)
                        {
                            // In PivotMode the brain positions the camera, so its current pose is
                            // written back as a plain transform before the brain is disabled
                            // below; free-fly then starts from that pose.
                            SetCameraTransform(CameraPos, CameraRotation);
                        }
                        break;
                    }
                    case PerspectiveType.Avatar:
                    {
                        if (value == PerspectiveType.SelfMode)
                        {
                            // Returning from Avatar blends back to the free-fly pose saved when
                            // Avatar was entered, not to the avatar camera's current pose. While
                            // the brain still blends, the blend is dropped and the pose is set.
                            SetCameraTransformSmooth(_freePerspectivePos, _freePerspectiveRotation);
                            if (_cameraSmoothCoroutine == null)
                            {
                                SetCameraTransform(_freePerspectivePos, _freePerspectiveRotation);
                            }
                        }
                        else if (value == PerspectiveType.PivotMode)
                        {
                            // Uses the forward saved when Avatar was entered, so the orbit starts
                            // from the earlier free-fly view rather than from the avatar camera.
                            Vector3 orbitCameraPos = _freePerspectivePos + _freePerspectiveForward * m_OrbitRadius;
                            Quaternion orbitCameraRotation = Quaternion.LookRotation(_freePerspectiveForward);
                            SetOrbitCameraTransform(orbitCameraPos, orbitCameraRotation, m_OrbitRadius);
                        }

                        break;
                    }
                }

                // The new mode is stored before the speed is applied, because the TranslationSpeed
                // setter picks its target controller from the current mode; applying it earlier
                // would send it to the controller being left.
                _perspectiveType = value;
                TranslationSpeed = Info.translationSpeed;

                switch (value)
                {
                    case PerspectiveType.SelfMode:
                    {
                        // When coming from Avatar, SetCameraTransformSmooth may have started a
                        // blend that re-enables free-fly control and disables the brain when it
                        // finishes. Doing that here would cut the blend short.
                        if (_cameraSmoothCoroutine == null)
                        {
                            CameraOperateEnable = true;
                            m_CinemachineBrain.enabled = false;
                            m_OrbitCameraControl.gameObject.SetActive(false);
                        }
                        // The free-look camera is turned off in either case, and any default role
                        // spawned for Avatar is removed.
                        m_CinemachineFreeLook.gameObject.SetActive(false);
                        RoleController.Instance.RemoveDefaultRole();
                        ModelImporterController.Instance.TryShowModelList(true);
                        break;
                    }
                    case PerspectiveType.PivotMode:
                    {
                        // Because the mode is already PivotMode here, setting CameraOperateEnable
                        // to false also switches orbit input off, which is why
                        // SetControlActive(true) follows.
                        CameraOperateEnable = false;
                        m_OrbitCameraControl.gameObject.SetActive(true);
                        m_OrbitCameraControl.SetControlActive(true);
                        m_CinemachineFreeLook.gameObject.SetActive(false);
                        m_CinemachineBrain.enabled = true;
                        RoleController.Instance.RemoveDefaultRole();
                        ModelImporterController.Instance.TryShowModelList(true);
                        break;
                    }
                    case PerspectiveType.Avatar:
                    {
                        // The free-fly pose is saved before control changes, for a later return to
                        // SelfMode or PivotMode. The avatar setup is started by method name, so
                        // StopCoroutine can reach it only by that name, not through a handle.
                        _freePerspectivePos = CameraPos;
                        _freePerspectiveRotation = CameraRotation;
                        _freePerspectiveForward = m_MainCamera.transform.forward;
                        CameraOperateEnable = false;
                        StartCoroutine("SetAvatarPerspectiveTypeCoroutine");
                        break;
                    }
                }
                
                // Collision settings depend on _perspectiveType, so this call must follow the
                // update. Listeners are told last, when every component except the still-pending
                // avatar setup is in its new state.
                RefreshCollisionStatus();
                OnPerspectiveTypeChangedHandler?.Invoke(_perspectiveType);
            }
        }

        public bool ShowZeroPlane
        {
            get => m_ZeroPlane.gameObject.activeInHierarchy;
            set => m_ZeroPlane.gameObject.SetActive(value);
        }

        private readonly List<LineRenderer> _lineRenderers = new List<LineRenderer>();

        private void Awake()
        {
            // Unity runs Awake on the scene's objects before any Start, so Start methods elsewhere
            // can already use Instance.
            Instance = this;
        }
        
        private void Start()
        {
            // Input from both controllers is relayed to OnCameraOperateHandler, and scene loads
            // are followed; OnDestroy removes the same four subscriptions.
            m_CameraOperate.OnOperateHandler += CameraOperateHandler;
            m_OrbitCameraControl.OnOperateHandler += CameraOperateHandler;
            LCCCtrlMgr.Instance.OnLCCLoadBeginHandler += OnLCCLoadBeginHandler;
            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler += OnLCCLoadCompleteHandler;
            DirectionType = DirectionType.Forward;
        }
        
        private void OnDestroy()
        {
            m_CameraOperate.OnOperateHandler -= CameraOperateHandler;
            m_OrbitCameraControl.OnOperateHandler -= CameraOperateHandler;
            LCCCtrlMgr.Instance.OnLCCLoadBeginHandler -= OnLCCLoadBeginHandler;
            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler -= OnLCCLoadCompleteHandler;
        }

        /// <summary>
        /// Only a load that asks for notification hides the orbit rig and the free-look camera; the
        /// mode switch on load completion turns the needed one back on.
        /// </summary>
        private void OnLCCLoadBeginHandler(bool needNotify)
        {
            if (needNotify)
            {
                m_OrbitCameraControl.gameObject.SetActive(false);
                m_CinemachineFreeLook.gameObject.SetActive(false);
            }
        }

        private Vector3 _freePerspectiveForward;

        private void OnLCCLoadCompleteHandler()
        {
            // Every completed load resets the direction to Forward. In Normal mode the camera
            // returns to the spawn point and the mode becomes SelfMode on both branches. If the
            // mode already was SelfMode, the setter returns early, so only the pose changes and no
            // mode event fires. LCCMode values without a case leave the camera alone.
            DirectionType = DirectionType.Forward;
            switch (LCCMode)
            {
                case LCCMode.Normal:
                {
                    if (PerspectiveType == PerspectiveType.None)
                    {
                        ResetCameraTransform();
                        PerspectiveType = PerspectiveType.SelfMode;
                    }
                    else
                    {
                        ResetCameraTransform();
                        PerspectiveType = PerspectiveType.SelfMode;
                    }
                    break;
                }
                case LCCMode.Transition:
                {
                    // While a transition is running, its camera pose is left in place; otherwise
                    // the camera is reset to the spawn point first.
                    if (!TransitionController.Instance.IsTransitioning)
                    {
                        ResetCameraTransform();
                    }
                    PerspectiveType = PerspectiveType.SelfMode;
                    break;
                }
            }
        }

        private void CameraOperateHandler()
        {
            // Relays input from either controller to this class's own event.
            OnCameraOperateHandler?.Invoke();
        }

        /// <summary>
        /// The blit is recorded with the current CameraTexture, before a new temporary texture is
        /// assigned below.
        /// </summary>
        private void FrameBufferRegister()
        {
            _commandBuffer = CreateCommandBuffer();
            m_MainCamera.AddCommandBuffer(CameraEvent.AfterEverything, _commandBuffer);

            CameraTexture = RenderTexture.GetTemporary(Screen.width, Screen.height, 0, RenderTextureFormat.Default);
        }

        private CommandBuffer _commandBuffer;

        private void FrameBufferUnRegister()
        {
            m_MainCamera.RemoveCommandBuffer(CameraEvent.AfterEverything, _commandBuffer);
            RenderTexture.ReleaseTemporary(CameraTexture);
            _commandBuffer.Dispose();
            _commandBuffer = null;
        }
        
        private CommandBuffer CreateCommandBuffer()
        {
            var commandBuffer = new CommandBuffer();
            commandBuffer.name = "copy_main_camera_frame_buffer";
            commandBuffer.Blit(BuiltinRenderTextureType.CameraTarget, CameraTexture);
            return commandBuffer;
        }

        public void RefreshCollisionStatus()
        {
            // Applies the scene's collision flag to the active mode. In SelfMode the free-fly
            // controller moves through a character controller when collision is on. In Avatar the
            // role becomes non-kinematic and the Cinemachine collider is enabled; when collision
            // is off, both are reverted. PivotMode and None are not touched.
            Debugger.Log($"RefreshCollisionStatus:{LCCCtrlMgr.Instance.Collisionable}");
            switch (_perspectiveType)
            {
                case PerspectiveType.SelfMode:
                    m_CameraOperate.UseCharacterController = LCCCtrlMgr.Instance.Collisionable;
                    break;
                case PerspectiveType.Avatar:
                    // A default role must exist whenever this runs in Avatar, since it is used
                    // without a check.
                    var role = RoleController.Instance.DefaultRole;
                    if (LCCCtrlMgr.Instance.Collisionable)
                    {
                        role.IsKinematic = false;
                        m_CinemachineCollider.enabled = true;
                    }
                    else
                    {
                        role.IsKinematic = true;
                        m_CinemachineCollider.enabled = false;
                    }
                    break;
            }
        }

        public void SetDefaultForwardView()
        {
            // Frames the whole scene bounds in the current direction through RotateWithBounds, so
            // it moves the camera only in SelfMode or PivotMode. In SelfMode a current direction
            // of Left or Right acts as a relative turn, and Up or Bottom toggles back to the
            // previous direction, so this call can change the view direction.
            Bounds bounds = SingletonMono<LCCCtrlMgr>.Instance.GetLCCBounds();
            AppMgr.Instance.RotateWithBounds(bounds, _directionType, true);
        }

        public void ResetCameraTransform()
        {
            try
            {
                // The camera goes to the scene's spawn point, converted from scene object space to
                // world space; when LCCAttrs is null nothing moves, yet both events below still
                // fire.
                if (LCCCtrlMgr.Instance.LCCAttrs != null)
                {
                    m_MainCamera.transform.position =
                        LCCCtrlMgr.Instance.LCCObjectToWorldSpace(LCCCtrlMgr.Instance.LCCAttrs.spawnPoint.position
                            .ToVector3());
                    // Mesh sources and non-1.0 files take the stored rotation. A non-mesh file at
                    // version 1.0 gets an identity rotation instead. Its attributes are then
                    // upgraded in place to 1.0.1, with that identity stored in right-hand Z-up
                    // form, and saved, so this branch runs once per file.
                    if (LCCCtrlMgr.Instance.SourceType == LCCCore.SourceType.Mesh)
                    {
                        m_MainCamera.transform.rotation =
                            LCCCtrlMgr.Instance.LCCObjectToWorldSpace(
                                LCCCtrlMgr.Instance.LCCAttrs.spawnPoint.rotation.ToQuaternion());
                    }
                    else if (LCCCtrlMgr.Instance.LCCAttrs.version == "1.0")
                    {
                        m_MainCamera.transform.rotation = Quaternion.identity;
                        LCCCtrlMgr.Instance.LCCAttrs.version = "1.0.1";
                        LCCCtrlMgr.Instance.LCCAttrs.spawnPoint.rotation =
                            AppMgr.Instance.ToRightHandZUp(Quaternion.identity).ToArray();
                        LCCCtrlMgr.Instance.SaveLCCAtts();
                    }
                    else
                    {
                        m_MainCamera.transform.rotation =
                            LCCCtrlMgr.Instance.LCCObjectToWorldSpace(
                                LCCCtrlMgr.Instance.LCCAttrs.spawnPoint.rotation.ToQuaternion());
                    }
                }
            }
            catch (Exception)
            {
                // Any exception from the spawn-point path lands here. Mesh sources are framed from
                // the scene bounds in the current direction, and other sources go to (0, 1.6, 0)
                // with identity rotation.
                Debugger.LogWarning("there is no spawn point data");
                if (LCCCtrlMgr.Instance.SourceType == LCCCore.SourceType.Mesh)
                {
                    SetDefaultForwardView();
                }
                else
                {
                    m_MainCamera.transform.position = new Vector3(0, 1.6f, 0);
                    m_MainCamera.transform.rotation = Quaternion.identity;
                }
            }

            // Both events fire on every path, including when no pose changed.
            OnCameraSetHandler?.Invoke();
            OnCameraOperateHandler?.Invoke();
        }

        public void SetCameraTransform(Vector3 pos, Quaternion rotation)
        {
            // Immediate pose change followed by both camera events; it is used when leaving
            // PivotMode and as the fallback when a smooth move cannot start.
            m_MainCamera.transform.position = pos;
            m_MainCamera.transform.rotation = rotation;
            OnCameraSetHandler?.Invoke();
            OnCameraOperateHandler?.Invoke();
        }

        public void SetCameraTransformSmooth(Vector3 pos, Quaternion rotation)
        {
            // While the brain is still blending, nothing starts and _cameraSmoothCoroutine is not
            // assigned; the PerspectiveType setter tests that field to detect this case.
            if (m_CinemachineBrain.IsBlending)
            {
                return;
            }
            _cameraSmoothCoroutine = StartCoroutine(SetCameraTransformSmoothCoroutine(pos, rotation));
        }

        /// <summary>
        /// Handle of the running free-fly blend, null when none runs. The PerspectiveType setter
        /// stops it on any mode change and tests it to decide whether to hand control to free-fly
        /// at once.
        /// </summary>
        private Coroutine _cameraSmoothCoroutine;

        private IEnumerator SetCameraTransformSmoothCoroutine(Vector3 pos, Quaternion rotation)
        {
            // Reaches a free-fly pose through the orbit rig. The rig gets a pivot m_OrbitRadius in
            // front of the target pose, looking along its forward, and the brain is enabled so
            // Cinemachine blends the camera there. After the default blend time, the rig and brain
            // are turned off and free-fly input resumes from the blended pose. Example: a target
            // at (0, 0, 10) facing -Z with radius 1 gives a pivot at (0, 0, 9).
            Vector3 orbitCameraForward = rotation * Vector3.forward;
            Vector3 orbitCameraPos = pos + orbitCameraForward * m_OrbitRadius;
            Quaternion orbitCameraRotation = Quaternion.LookRotation(orbitCameraForward);
            
            SetOrbitCameraTransform(orbitCameraPos, orbitCameraRotation, m_OrbitRadius);

            CameraOperateEnable = false;
            m_OrbitCameraControl.gameObject.SetActive(true);
            m_OrbitCameraControl.SetControlActive(true);
            m_CinemachineBrain.enabled = true;

            var duration = m_CinemachineBrain.m_DefaultBlend.BlendTime;
            var elapsed = 0f;
            // Events are raised after each yield, so listeners see the pose the blend has reached
            // on that frame; a blend time of 0 skips the loop entirely.
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                yield return null;
                OnCameraSetHandler?.Invoke();
                OnCameraOperateHandler?.Invoke();
            }
            
            m_OrbitCameraControl.gameObject.SetActive(false);
            m_CinemachineBrain.enabled = false;
            CameraOperateEnable = true;
            // Clearing the handle tells the PerspectiveType setter that no blend is running any
            // more.
            _cameraSmoothCoroutine = null;
        }

        public void SetOrbitCameraTransform(Vector3 pos, Quaternion rotation, float radius)
        {
            // Pivot, distance and Euler rotation are applied to the orbit rig in that order, then
            // both events fire; this does not enable the rig or the brain.
            m_OrbitCameraControl.SetPosition(pos);
            m_OrbitCameraControl.SetDistance(radius);
            m_OrbitCameraControl.SetRotation(rotation.eulerAngles);
            OnCameraSetHandler?.Invoke();
            OnCameraOperateHandler?.Invoke();
        }

        /// <summary>
        /// Handle of the running pivot-mode turn, so a new request can stop the previous one before
        /// starting.
        /// </summary>
        private Coroutine _orbitCameraSmoothCoroutine;

        public void SetOrbitCameraTransformSmooth(Vector3 pos, Quaternion rotation, float radius)
        {
            // Only acts in PivotMode; a newer request replaces a running one, so two coroutines
            // never write the rig at once.
            if (PerspectiveType != PerspectiveType.PivotMode)
            {
                return;
            }

            if (_orbitCameraSmoothCoroutine != null)
            {
                StopCoroutine(_orbitCameraSmoothCoroutine);
                _orbitCameraSmoothCoroutine = null;
            }
            
            _orbitCameraSmoothCoroutine = StartCoroutine(SetOrbitCameraTransformSmoothCoroutineV2(pos, rotation, radius));
        }

        private IEnumerator SetOrbitCameraTransformSmoothCoroutineV2(Vector3 pos, Quaternion rotation, float radius)
        {
            // Turn rate in degrees per second, since the per-frame step is passed to
            // RotateTowards, which compares it against Quaternion.Angle in degrees. At 60 frames
            // per second the step is about 3.8 degrees, so a 90 degree turn takes about 0.39
            // seconds. Pivot and distance are pinned to their targets every frame, so only the
            // rotation is gradual.
            float turnRate = 229.18312f;
            float angle;
            do
            {
                angle = Time.deltaTime * turnRate;
                var from = m_OrbitCameraControl.TargetRotation;
                var newQuaternion = RotateTowards(from, rotation, angle);
                SetOrbitCameraTransform(pos, newQuaternion, radius);
                // The check uses the rotation read before this frame's step, so the loop stops on
                // the frame after the target is reached.
                if (Quaternion.Angle(from,rotation) < 0.0001f)
                {
                    yield return null;
                    break;
                }
                yield return null;
            } while (true);

            // A final exact set removes any leftover difference, and the operate event fires one
            // frame later as the end signal.
            SetOrbitCameraTransform(pos, rotation, radius);
            yield return null;
            
            OnCameraOperateHandler?.Invoke();
        }

        private Quaternion RotateTowards(Quaternion from, Quaternion to, float step)
        {
            // Moves at most step degrees toward the target by slerping the fraction step / angle,
            // capped at 1 so it never overshoots. Example: 90 degrees apart with a step of 3.8
            // gives t of about 0.042, while 2 degrees apart gives t = 1 and returns the target.
            // Equal rotations return from unchanged, which also avoids dividing by zero.
            var angle = Quaternion.Angle(from, to);
            if (angle == 0f)
            {
                return from;
            }
            var t = Mathf.Min(1f, step / angle); 
            return Quaternion.Slerp(from, to, t);
        }
        
        private IEnumerator SetOrbitCameraTransformSmoothCoroutine(Vector3 pos, Quaternion rotation, float radius)
        {
            var duration = m_CinemachineBrain.m_DefaultBlend.BlendTime;
            var elapsed = 0f;
            var startPosition = m_OrbitCameraControl.TargetPosition;
            var startRotation = m_OrbitCameraControl.TargetRotation;
            
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                var t = Mathf.Clamp01(elapsed / duration);
                var newPosition = Vector3.Lerp(startPosition, pos, t);
                var newRotation = Quaternion.Slerp(startRotation, rotation, t);
                SetOrbitCameraTransform(newPosition, newRotation, radius); 
                yield return null;
            }
            SetOrbitCameraTransform(pos, rotation, radius);
        }

        public void SetDefaultFreeLookCameraTransform()
        {
            // Places the free-look camera at (0, height, radius) of its middle orbit, index 1,
            // with identity rotation; the rig must have at least two orbits.
            var pos = new Vector3(0, m_CinemachineFreeLook.m_Orbits[1].m_Height, m_CinemachineFreeLook.m_Orbits[1].m_Radius);
            SetFreeLookCameraTransform(pos, Quaternion.identity);
        }

        public void SetFreeLookCameraTransform(Vector3 pos, Quaternion rotation)
        {
            StartCoroutine(InternalSetFreeLookCameraTransformCoroutine(pos, rotation));
        }

        private IEnumerator InternalSetFreeLookCameraTransformCoroutine(Vector3 pos, Quaternion rotation)
        {
            // The same pose is forced now and again one frame later.
            m_CinemachineFreeLook.ForceCameraPosition(
                pos,
                rotation);
            yield return null;
            m_CinemachineFreeLook.ForceCameraPosition(
                pos,
                rotation);
        }
        
        private IEnumerator SetAvatarPerspectiveTypeCoroutine()
        {
            // Enables the brain with the orbit rig active until the end of the frame. It then
            // swaps to the free-look camera, hands that camera to the default role, moves the role
            // to its spawn point and hides the model list. Everything after the yield runs after
            // the PerspectiveType setter has already raised its event, so listeners see Avatar
            // before this setup finishes.
            m_CinemachineBrain.enabled = true;
            m_OrbitCameraControl.gameObject.SetActive(true);
            yield return new WaitForEndOfFrame();
            m_OrbitCameraControl.gameObject.SetActive(false);
            m_CinemachineFreeLook.gameObject.SetActive(true);
            RoleController.Instance.DefaultRole.CinemachineFreeLook = m_CinemachineFreeLook;
            RoleController.Instance.ResetToBornPoint();
            ModelImporterController.Instance.TryShowModelList(false);
        }

        public void SetOrbitCamera2CenterPoint()
        {
            // Turns the orbit rig to look at the scene center from where the camera is. The
            // current camera-to-center distance is used as radius, so the pivot sits that distance
            // away along the look direction. When a clip box exists, its center replaces the
            // bounds center; it is taken from the box transform combined with the scene's
            // local-to-world matrix.
            Vector3 center = LCCCtrlMgr.Instance.GetLCCBounds().center;
            if (LCCCtrlMgr.Instance.LCCAttrs.clipBox != null)
            {
                MatrixExtension.DecomposeMatrix(LCCCtrlMgr.Instance.LocalToWorldMatrix * LCCCtrlMgr.Instance.LCCAttrs.clipBox.GenerateTRS(), out var pos, out var rot, out var size);
                center = pos;
            }
            var manualRadius = Vector3.Distance(CameraPos, center);
            var lookRotation = Quaternion.LookRotation(center - CameraPos);
            SetOrbitCameraTransform(center, lookRotation, manualRadius);
        }

        public Vector3 WorldToScreenPoint(Vector3 worldPos)
        {
            return m_MainCamera.WorldToScreenPoint(worldPos);
        }
        
        public Vector3 ScreenToWorldPoint(Vector3 screenPos)
        {
            // Unity reads screenPos.z as the distance in front of the camera, so a z of 0 maps to
            // the camera's own position for a perspective camera.
            return m_MainCamera.ScreenToWorldPoint(screenPos);
        }

        public float CalcIncludedAngleWithCamera(Vector3 worldPos)
        {
            // Angle in degrees between the camera's forward and the direction to worldPos, from 0
            // straight ahead to 180 directly behind; a point at the camera itself normalizes to a
            // zero vector and yields 90.
            return Mathf.Acos(Vector3.Dot((worldPos - MainCamera.transform.position).normalized, MainCamera.transform.forward)) * Mathf.Rad2Deg;
        }

        public void SetLanguage(string languageKey)
        {
            // Switches the I2 Localization language only when the key names a known language, with
            // all three lookup flags passed as true; an unknown key logs an error and raises no
            // event.
            if (LocalizationManager.HasLanguage(languageKey, true, true, true))
            {
                LocalizationManager.CurrentLanguage = languageKey;
                OnLanguageChangedHandler?.Invoke(languageKey);
            }
            else
            {
                Debugger.LogError($"Do not have {languageKey} localization");
            }
        }

        public void RollbackPerspectiveType()
        {
            // Returns to the mode before the last change, once. The setter records the current
            // mode as the last one, and the field is then cleared to None, so a second call does
            // nothing until another change happens.
            if (_lastPerspectiveType != PerspectiveType.None)
            {
                PerspectiveType = _lastPerspectiveType;
                _lastPerspectiveType = PerspectiveType.None;
            }
        }

        public void RotateWithBounds(Bounds bounds, DirectionType directionType, bool wholeScene)
        {
            // Dispatches a view preset by mode; in None and Avatar the request is ignored.
            switch (PerspectiveType)
            {
                case PerspectiveType.SelfMode:
                {
                    SelfModeRotateWithBounds(bounds, directionType, wholeScene);
                    break;
                }
                case PerspectiveType.PivotMode:
                {
                    PivotModeRotateWithBounds(bounds, directionType, wholeScene);
                    break;
                }
            }
        }

        public void PivotModeRotateWithCenter(DirectionType directionType)
        {
            if (PerspectiveType != PerspectiveType.PivotMode)
            {
                return;
            }

            // Rotates around the current pivot without changing the distance: a zero-size bounds
            // at the pivot, with wholeScene false, makes the distance the current camera-to-pivot
            // distance.
            var center = m_OrbitCameraControl.TargetPosition;
            var bounds = new Bounds(center, Vector3.zero);
            PivotModeRotateWithBounds(bounds, directionType, false);
        }

        private void SelfModeRotateWithBounds(Bounds bounds, DirectionType directionType, bool wholeScene)
        {
            // In free-fly mode Left and Right are relative turns stepping through the cycle
            // Forward, Left, Back, Right, while Up, Bottom and Forward are absolute. Asking for Up
            // or Bottom while already there toggles back to the previous direction, resolved again
            // through RotateWithBounds.
            if (directionType == DirectionType.Bottom || directionType == DirectionType.Up)
            {
                if (DirectionType == directionType)
                {
                    RotateWithBounds(bounds, _lastDirectionType, wholeScene);
                    return;
                }
            }
            
            var distance = 0f;
            var rotation = m_MainCamera.transform.rotation;
            var pos = m_MainCamera.transform.position;
            
            // With wholeScene the distance is fitted to the viewed face of the bounds below;
            // otherwise the current camera-to-center distance is kept.
            if (!wholeScene)
            {
                distance = Vector3.Distance(pos, bounds.center);
            }
            
            // A direction without a case here, such as Back, keeps the current rotation and the
            // distance set above, which is zero for a whole-scene request.
            switch (directionType)
            {
                case DirectionType.Left:
                {
                    switch (DirectionType)
                    {
                        case DirectionType.Forward:
                        {
                            DirectionType = DirectionType.Left;
                            rotation = Quaternion.Euler(0, -270, 0);

                            if (wholeScene)
                            {
                                // For side views the visible face spans z by y and the depth axis
                                // is x; adding the extent along the view axis puts the near face,
                                // not the center, at the fitting distance.
                                distance = GetMaxDistance(bounds.extents.z, bounds.extents.y) + bounds.extents.x;
                            }
                            break;
                        }
                        case DirectionType.Back:
                        {
                            DirectionType = DirectionType.Right;
                            rotation = Quaternion.Euler(0, -90, 0);
                            if (wholeScene)
                            {
                                distance = GetMaxDistance(bounds.extents.z, bounds.extents.y) + bounds.extents.x;
                            }
                            break;
                        }
                        case DirectionType.Left:
                        {
                            DirectionType = DirectionType.Back;
                            rotation = Quaternion.Euler(0, 0, 0);
                            if (wholeScene)
                            {
                                distance = GetMaxDistance(bounds.extents.x, bounds.extents.y) + bounds.extents.z;
                            }
                            break;
                        }
                        case DirectionType.Right:
                        {
                            DirectionType = DirectionType.Forward;
                            rotation = Quaternion.Euler(0, -180, 0);
                            if (wholeScene)
                            {
                                distance = GetMaxDistance(bounds.extents.x, bounds.extents.y) + bounds.extents.z;
                            }
                            break;
                        }
                        case DirectionType.Up:
                        {
                            DirectionType = DirectionType.Left;
                            rotation = Quaternion.Euler(0, -270, 0);
                            if (wholeScene)
                            {
                                distance = GetMaxDistance(bounds.extents.z, bounds.extents.y) + bounds.extents.x;
                            }
                            break;
                        }
                        case DirectionType.Bottom:
                        {
                            DirectionType = DirectionType.Left;
                            rotation = Quaternion.Euler(0, -270, 0);
                            if (wholeScene)
                            {
                                distance = GetMaxDistance(bounds.extents.z, bounds.extents.y) + bounds.extents.x;
                            }
                            break;
                        }
                    }
                    break;
                }
                case DirectionType.Right:
                {
                    switch (DirectionType)
                    {
                        case DirectionType.Forward:
                        {
                            DirectionType = DirectionType.Right;
                            rotation = Quaternion.Euler(0, -90, 0);
                            if (wholeScene)
                            {
                                distance = GetMaxDistance(bounds.extents.z, bounds.extents.y) + bounds.extents.x;
                            }
                            break;
                        }
                        case DirectionType.Back:
                        {
                            DirectionType = DirectionType.Left;
                            rotation = Quaternion.Euler(0, -270, 0);
                            if (wholeScene)
                            {
                                distance = GetMaxDistance(bounds.extents.z, bounds.extents.y) + bounds.extents.x;
                            }
                            break;
                        }
                        case DirectionType.Left:
                        {
                            DirectionType = DirectionType.Forward;
                            rotation = Quaternion.Euler(0, -180, 0);
                            if (wholeScene)
                            {
                                distance = GetMaxDistance(bounds.extents.x, bounds.extents.y) + bounds.extents.z;
                            }
                            break;
                        }
                        case DirectionType.Right:
                        {
                            DirectionType = DirectionType.Back;
                            rotation = Quaternion.Euler(0, 0, 0);
                            if (wholeScene)
                            {
                                distance = GetMaxDistance(bounds.extents.x, bounds.extents.y) + bounds.extents.z;
                            }
                            break;
                        }
                        case DirectionType.Up:
                        {
                            DirectionType = DirectionType.Right;
                            rotation = Quaternion.Euler(0, -90, 0);
                            if (wholeScene)
                            {
                                distance = GetMaxDistance(bounds.extents.z, bounds.extents.y) + bounds.extents.x;
                            }
                            break;
                        }
                        case DirectionType.Bottom:
                        {
                            DirectionType = DirectionType.Right;
                            rotation = Quaternion.Euler(0, -90, 0);
                            if (wholeScene)
                            {
                                distance = GetMaxDistance(bounds.extents.z, bounds.extents.y) + bounds.extents.x;
                            }
                            break;
                        }
                    }
                    break;
                }
                case DirectionType.Up:
                {
                    DirectionType = DirectionType.Up;
                    // A pitch of -90 turns the view along +Y, so the camera ends up below the
                    // center looking up; Bottom's pitch of 90 puts it above the center looking
                    // down. Both fit the x by z footprint with y as depth.
                    rotation = Quaternion.Euler(-90, -180, 0);
                    if (wholeScene)
                    {
                        distance = GetMaxDistance(bounds.extents.x, bounds.extents.z) + bounds.extents.y;
                    }
                    break;
                }
                case DirectionType.Bottom:
                {
                    DirectionType = DirectionType.Bottom;
                    rotation = Quaternion.Euler(90, -180, 0);
                    if (wholeScene)
                    {
                        distance = GetMaxDistance(bounds.extents.x, bounds.extents.z) + bounds.extents.y;
                    }
                    break;
                }
                case DirectionType.Forward:
                {
                    DirectionType = DirectionType.Forward;
                    rotation = Quaternion.Euler(0, -180, 0);
                    if (wholeScene)
                    {
                        distance = GetMaxDistance(bounds.extents.x, bounds.extents.y) + bounds.extents.z;
                    }
                    break;
                }
            }

           // The camera sits distance units behind the center along the new view direction, so it
           // looks straight at the center. Example: yaw -180 turns (0, 0, -d) into (0, 0, d),
           // placing the camera at center + (0, 0, d) facing -Z.
           var newPos = rotation * new Vector3(0, 0, -distance) + bounds.center;
            SetCameraTransformSmooth(newPos, rotation);
            Debugger.Log($"original distance:{distance},now distance:{Vector3.Distance(bounds.center, newPos)}");
        }

        private void PivotModeRotateWithBounds(Bounds bounds, DirectionType directionType, bool wholeScene)
        {
            // Pivot-mode presets are absolute: each direction maps to one fixed rotation whatever
            // the current direction is. The result goes to the orbit rig as pivot, rotation and
            // radius through the rate-limited turn.
            var distance = 0f;
            var rotation = m_MainCamera.transform.rotation;
            if (!wholeScene)
            {
                distance = Vector3.Distance(m_MainCamera.transform.position, bounds.center);
            }
            switch (directionType)
            {
                case DirectionType.Left:
                {
                    DirectionType = DirectionType.Left;
                    rotation = Quaternion.Euler(0, -90, 0);

                    if (wholeScene)
                    {
                        distance = GetMaxDistance(bounds.extents.z, bounds.extents.y) + bounds.extents.x;
                    }
                    break;
                }
                case DirectionType.Right:
                {
                    DirectionType = DirectionType.Right;
                    rotation = Quaternion.Euler(0, -270, 0);
                    if (wholeScene)
                    {
                        distance = GetMaxDistance(bounds.extents.z, bounds.extents.y) + bounds.extents.x;
                    }
                    break;
                }
                case DirectionType.Up:
                {
                    DirectionType = DirectionType.Up;
                    rotation = Quaternion.Euler(-90, 0, 0);
                    if (wholeScene)
                    {
                        distance = GetMaxDistance(bounds.extents.x, bounds.extents.z) + bounds.extents.y;
                    }
                    break;
                }
                case DirectionType.Bottom:
                {
                    DirectionType = DirectionType.Bottom;
                    rotation = Quaternion.Euler(90, 0, 0);
                    if (wholeScene)
                    {
                        distance = GetMaxDistance(bounds.extents.x, bounds.extents.z) + bounds.extents.y;
                    }
                    break;
                }
                case DirectionType.Forward:
                {
                    DirectionType = DirectionType.Forward;
                    rotation = Quaternion.Euler(0, 0, 0);
                    if (wholeScene)
                    {
                        distance = GetMaxDistance(bounds.extents.x, bounds.extents.y) + bounds.extents.z;
                    }
                    break;
                }
                case DirectionType.Back:
                {
                    DirectionType = DirectionType.Back;
                    rotation = Quaternion.Euler(0, -180, 0);
                    if (wholeScene)
                    {
                        distance = GetMaxDistance(bounds.extents.x, bounds.extents.y) + bounds.extents.z;
                    }
                    break;
                }
            }
            
            Debugger.Log($"rotation：{rotation.eulerAngles}, distance:{distance}");
            SetOrbitCameraTransformSmooth(bounds.center, rotation, distance);
        }        

        private float GetMaxDistance(float width, float height)
        {
            // Distance at which a half-extent just fits half the field of view, taking the larger
            // of the horizontal and vertical results. Example: fov (90, 60) with half-extents 2
            // wide and 1 high gives 2 / tan 45 = 2 and 1 / tan 30 ≈ 1.73, so 2 is returned.
            float disH = width / Mathf.Tan(m_CameraFov.x / 2 * Mathf.Deg2Rad);
            float disV = height / Mathf.Tan(m_CameraFov.y / 2 * Mathf.Deg2Rad);
            if (disH > disV)
            {
                return disH;
            }
            else
            {
                return disV;
            }
        }

        public Vector3 ToRightHandZUp(Vector3 point)
        {
            // Maps a world point into the Z-up frame's local space; ToLeftHand is its inverse, so
            // a round trip returns the input up to float error.
            return m_RightHandZUpTrans.worldToLocalMatrix.MultiplyPoint(point);
        }
        
        public Quaternion ToRightHandZUp(Quaternion quaternion)
        {
            // A TRS with zero translation and unit scale lets only the rotation pass through the
            // frame matrix; DecomposeMatrixRotation then extracts the combined rotation.
            var trs = Matrix4x4.TRS(Vector3.zero, quaternion, Vector3.one);
            
            MatrixExtension.DecomposeMatrixRotation(m_RightHandZUpTrans.worldToLocalMatrix * trs, out var rot);
            return rot;
        }

        public Vector3 ToLeftHand(Vector3 point)
        {
            return m_RightHandZUpTrans.localToWorldMatrix.MultiplyPoint(point);
        }

        public Quaternion ToLeftHand(Quaternion quaternion)
        {
            var trs = Matrix4x4.TRS(Vector3.zero, quaternion, Vector3.one);
            
            MatrixExtension.DecomposeMatrixRotation(m_RightHandZUpTrans.localToWorldMatrix * trs, out var rot);
            return rot;
        }

        public byte[] CaptureCamera()
        {
            // Synchronous capture at the configured resolution, returned as JPG bytes.
            return CaptureCamera(new Rect(0, 0, m_Resolution.x, m_Resolution.y));
        }

        public byte[] CaptureCamera(Rect rect)
        {
            // The intermediate texture is destroyed after encoding, so only the byte array
            // outlives the call.
            var texture2D = CaptureCamera4Texture(rect);
            var bytes = texture2D.EncodeToJPG();
            Destroy(texture2D);
            return bytes;
        }

        public void CaptureCamera(Rect rect, Action<byte[]> complete)
        {
            // Waits for the end of the frame before rendering, then hands the JPG bytes to
            // complete, which may be null.
            StartCoroutine(CaptureCameraCoroutine(rect, complete));
        }

        private IEnumerator CaptureCameraCoroutine(Rect rect, Action<byte[] > complete)
        {
            yield return new WaitForEndOfFrame();
            
            var texture2D = CaptureCamera4Texture(rect);
            var bytes = texture2D.EncodeToJPG();
            Destroy(texture2D);
            complete?.Invoke(bytes);
        }

        public void CaptureCamera4Bytes(Action<byte[]> complete)
        {
            StartCoroutine(CaptureCamera4BytesCoroutine(complete));
        }

        private IEnumerator CaptureCamera4BytesCoroutine(Action<byte[]> complete)
        {
            yield return new WaitForEndOfFrame();
            
            var texture2D = CaptureCamera4Texture(new Rect(0, 0, m_Resolution.x, m_Resolution.y));
            var bytes = texture2D.EncodeToJPG();
            Destroy(texture2D);
            complete?.Invoke(bytes);
        }

        public void CaptureCamera4Texture(Action<Texture2D> complete)
        {
            // The callback receives the Texture2D itself and becomes its owner; nothing here
            // destroys it.
            StartCoroutine(CaptureCamera4TextureCoroutine(complete));
        }

        private IEnumerator CaptureCamera4TextureCoroutine(Action<Texture2D> complete)
        {
            yield return new WaitForEndOfFrame();
            
            var texture2D = CaptureCamera4Texture(new Rect(0, 0, m_Resolution.x, m_Resolution.y));
            complete?.Invoke(texture2D);
        }

        public Texture2D CaptureCamera4Texture(Rect rect)
        {
            // Renders the camera once into a temporary target of the rect's size with a 24-bit
            // depth buffer, then copies it into a new RGB24 texture without mipmaps. Only the
            // rect's width and height are used, truncated to integers; its x and y are ignored.
            // The camera's previous target is restored at the end, and the caller owns the
            // returned texture.
            var oldRt = m_MainCamera.targetTexture;
            var rt = RenderTexture.GetTemporary((int)rect.width, (int)rect.height, 24);
            m_MainCamera.targetTexture = rt;
            m_MainCamera.Render();
            var texture2D = new Texture2D(rt.width, rt.height, TextureFormat.RGB24, false);
            var oldActive = RenderTexture.active;
            RenderTexture.active = rt;
            // This reads the whole temporary from RenderTexture.active, which is restored before
            // the temporary is released.
            texture2D.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
            texture2D.Apply();
            RenderTexture.active = oldActive;
            RenderTexture.ReleaseTemporary(rt);
            m_MainCamera.targetTexture = oldRt;
            return texture2D;
        }

        public bool CaptureCamera(string path)
        {
            return CaptureCamera(new Rect(0, 0, m_Resolution.x, m_Resolution.y), path);
        }

        public bool CaptureCamera(Rect rect, string path)
        {
            // Captures, deletes any existing file at path, then writes the JPG; any failure,
            // including one during capture, is logged and reported as false.
            try
            {
                var bytes = CaptureCamera(rect);
                if (System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                }
                System.IO.File.WriteAllBytes(path, bytes);
                return true;
            }
            catch (Exception e)
            {
                Debugger.LogError($"capture save to {path} fail!");
                Debugger.LogException(e);
            }
            
            return false;
        }

        public void CaptureCamera(Rect rect, string path, Action<bool> complete)
        {
            // Asynchronous form: the capture waits for the end of the frame, then the same
            // delete-and-write runs inside the callback, and complete receives the outcome.
            CaptureCamera(rect, (bytes) =>
            {
                try
                {
                    if (System.IO.File.Exists(path))
                    {
                        System.IO.File.Delete(path);
                    }
                    System.IO.File.WriteAllBytes(path, bytes);
                    complete?.Invoke(true);
                }
                catch (Exception e)
                {
                    Debugger.LogError($"capture save to {path} fail!");
                    Debugger.LogException(e);
                    complete?.Invoke(false);
                }
            });
        }

        public void ClearPoses()
        {
            // Each line's material is destroyed as well as its object, because reading
            // LineRenderer.material in DrawPoses gives every copy its own material instance.
            foreach (var pose in _lineRenderers)
            {
                Destroy(pose.material);
                Destroy(pose.gameObject);
            }
            _lineRenderers.Clear();
        }

        public void DrawPoses(List<List<Vector3>> points)
        {
            // Replaces all drawn poses with one copy of the template line per path, parented under
            // m_PoseRoot and made visible. A null or empty list just clears. The main texture
            // scale along x is set to the path's point count, e.g. a path of 5 points gets (5, 1).
            ClearPoses();

            if (points == null || points.Count == 0)
            {
                return;
            }

            foreach (var path in points)
            {
                var lineRender = m_PoseLineRenderer.gameObject.GenerateCopy(m_PoseRoot.transform).GetComponent<LineRenderer>();
                lineRender.gameObject.SetActive(true);
                lineRender.positionCount = path.Count;
                lineRender.SetPositions(path.ToArray());
                lineRender.material.SetTextureScale(MAIN_TEX, new Vector2(path.Count, 1f));
                _lineRenderers.Add(lineRender);
            }
        }

        // 显存大小(单位MB)
        public int GetGraphicsMemorySize()
        {
            return SystemInfo.graphicsMemorySize;
        }
    }
}
