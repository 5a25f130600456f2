/*
 * Connects the toolbar to the scene loader, the clip manager and the title bar, and turns toolbar
 * settings into calls on those singletons. Start subscribes to load-begin, load-complete,
 * reload-complete, clip-save-complete and quit events, and OnDestroy removes the same five. Render
 * quality is stored as an int in AppMgr's Info and read back on every load or reload: load-begin
 * may cap the splat budget, and complete applies LOD, splat and distance limits. Most setters
 * write Info and then persist it through ConfigData.SaveConfigData. Saving a DenseLcc copy also
 * copies the assets folder, the thumbnail and the collider mesh, writes the meta file into the
 * target folder and reloads from it.
 */
using LCCCore;
using System;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using DordaTra.LCC.App;
using DordaTra.LCC.Clip;
using DordaTra.LCC.Config;
using DordaTra.LCC.Controller;
using DordaTra.LCC.Localization;
using DordaTra.LCC.Model;
using DordaTra.LCC.UI.View;
using Debug = UnityEngine.Debugger;

namespace DordaTra.LCC.UI.Controller
{
    public class ToolBarController : SingletonMono<ToolBarController>
    {
        /// <summary>
        /// Splat rate and distance pairs for the three quality levels, read only by
        /// InternalSetRenderQualityType; Unity serializes them, so Inspector values replace these
        /// defaults.
        /// </summary>
        [Header("性能模式最大splats数量比例")] [SerializeField]
        float m_PerformanceSplatsRate = 0.35f;
        [Header("性能模式最大渲染距离")] [SerializeField]
        float m_PerformanceDistance = 100;
        [Header("平衡模式最大splats数量比例")] [SerializeField]
        float m_BalanceSplatsRate = 0.6f;
        [Header("平衡模式最大渲染距离")] [SerializeField]
        float m_BalanceDistance = 150;
        [Header("质量模式最大splats数量比例")] [SerializeField]
        float m_UltraSplatsRate = 0.9f;
        [Header("质量模式最大渲染距离")] [SerializeField]
        float m_UltraDistance = 180;
        /// <summary>
        /// Fraction handed to GPUMemoryFullRenderable both at load-begin and when the quality level
        /// changes, so the two checks always use the same limit.
        /// </summary>
        [Header("GPU内存最大解压百分比")] [SerializeField]
        float m_MaxGPUUsePercent = 0.8f;

        public const string SHOW_PERSPECTIVE_PANEL = "SHOW_PERSPECTIVE_PANEL";

        /// <summary>
        /// Raised at the very start of OnQuitAppHandler, before the unsaved-clip check, so
        /// subscribers run even if the user then backs out of the quit prompt.
        /// </summary>
        public event Action BeforeQuitAppHandler;

        /// <summary>
        /// Write-only pass-through to the toolbar view; the value is dropped if no ToolBarView is
        /// registered on the UI layer at that moment, and nothing here stores it to apply later.
        /// </summary>
        public bool Interactable
        {
            set
            {
                var toolView = BaseView.Get<ToolBarView>(LayerType.UI);
                if (toolView != null) toolView.Interactable = value;
            }
        }

        /// <summary>
        /// 是否可回正
        /// </summary>
        public bool Relocatable
        {
            set
            {
                var toolView = BaseView.Get<ToolBarView>(LayerType.UI);
                if (toolView != null) toolView.Relocatable = value;
            }
        }

        /// <summary>
        /// Instance is assigned in Awake, so other components can reach this controller from their
        /// own Start, which Unity runs after all Awake calls in a loaded scene.
        /// </summary>
        private void Awake()
        {
            Instance = this;
        }
        /// <summary>
        /// Every += here has a matching -= in OnDestroy, so a destroyed controller gets no more
        /// events.
        /// </summary>
        private void Start()
        {
            SingletonMono<LCCCtrlMgr>.Instance.OnLCCLoadBeginHandler += OnLccLoadBeginHandler;
            SingletonMono<LCCCtrlMgr>.Instance.OnLCCLoadCompleteHandler += OnLccLoadCompleteHandler;
            SingletonMono<LCCCtrlMgr>.Instance.OnLCCReloadCompleteHandler += OnLccReloadCompleteHandler;
            SingletonMono<ClipMgr>.Instance.OnLCCClipSaveCompleteHandler += LCCClipSaveCompleteHandler;
            SingletonMono<TitleBarController>.Instance.OnQuitAppHandler += OnQuitAppHandler;
        }
        private void OnDestroy()
        {
            SingletonMono<LCCCtrlMgr>.Instance.OnLCCLoadBeginHandler -= OnLccLoadBeginHandler;
            SingletonMono<LCCCtrlMgr>.Instance.OnLCCLoadCompleteHandler -= OnLccLoadCompleteHandler;
            SingletonMono<LCCCtrlMgr>.Instance.OnLCCReloadCompleteHandler -= OnLccReloadCompleteHandler;
            SingletonMono<ClipMgr>.Instance.OnLCCClipSaveCompleteHandler -= LCCClipSaveCompleteHandler;
            SingletonMono<TitleBarController>.Instance.OnQuitAppHandler -= OnQuitAppHandler;
        }

        /// <summary>
        /// Runs when a load starts and uses the stored quality level to decide whether to cap the
        /// splat budget with SetMaxRenderSplat. The cap applies when the scene fails either
        /// SplatsCountFullLoadable or GPUMemoryFullRenderable. Performance passes 0, while Balance
        /// and Ultra pass Const.LCC_FULL_LOAD_SPLAT_COUNT. Any other stored value leaves the budget
        /// unchanged.
        /// </summary>
        void OnLccLoadBeginHandler(bool needNotify)
        {
            var renderQualityType = (RenderQualityType)SingletonMono<AppMgr>.Instance.Info.renderQuality;
            switch (renderQualityType)
            {
                case RenderQualityType.Performance:
                    if ((!SingletonMono<LCCCtrlMgr>.Instance.SplatsCountFullLoadable() ||
                       !SingletonMono<LCCCtrlMgr>.Instance.GPUMemoryFullRenderable(m_MaxGPUUsePercent)))
                    {
                        Debug.LogRed($"{RenderQualityType.Performance}===不支持全量加载");
                        SingletonMono<LCCCtrlMgr>.Instance.SetMaxRenderSplat(0);
                    }
                    else
                    {
                        Debug.LogGreen($"{RenderQualityType.Performance}===支持全量加载");
                    }
                    break;
                case RenderQualityType.Balance:
                    if ((!SingletonMono<LCCCtrlMgr>.Instance.SplatsCountFullLoadable() ||
                        !SingletonMono<LCCCtrlMgr>.Instance.GPUMemoryFullRenderable(m_MaxGPUUsePercent)))
                    {
                        Debug.LogRed($"{RenderQualityType.Balance}===不支持全量加载");
                        SingletonMono<LCCCtrlMgr>.Instance.SetMaxRenderSplat(Const.LCC_FULL_LOAD_SPLAT_COUNT);
                    }
                    else
                    {
                        Debug.LogGreen($"{RenderQualityType.Balance}===支持全量加载");
                    }
                    break;
                case RenderQualityType.Ultra:
                    if ((!SingletonMono<LCCCtrlMgr>.Instance.SplatsCountFullLoadable() ||
                        !SingletonMono<LCCCtrlMgr>.Instance.GPUMemoryFullRenderable(m_MaxGPUUsePercent)))
                    {
                        Debug.LogRed($"{RenderQualityType.Ultra}===不支持全量加载");
                        SingletonMono<LCCCtrlMgr>.Instance.SetMaxRenderSplat(Const.LCC_FULL_LOAD_SPLAT_COUNT);
                    }
                    else
                    {
                        Debug.LogGreen($"{RenderQualityType.Ultra}===支持全量加载");
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The stored level is applied only after the load has finished. A value outside the three
        /// enum members matches no case, so nothing is applied.
        /// </summary>
        void OnLccLoadCompleteHandler()
        {
            InternalSetRenderQualityType((RenderQualityType)SingletonMono<AppMgr>.Instance.Info.renderQuality);
        }

        /// <summary>
        /// Same as a first load, and it also hides the capture shown by SetRenderQualityType, which
        /// starts a reload with ShowCapture(Reload).
        /// </summary>
        void OnLccReloadCompleteHandler()
        {
            InternalSetRenderQualityType((RenderQualityType)SingletonMono<AppMgr>.Instance.Info.renderQuality);
            SingletonMono<CaptureController>.Instance.HideCapture();
        }

        /// <summary>
        /// Sets start LOD, splat limit and render distance for one level. Performance starts at LOD
        /// 1, and Balance and Ultra start at LOD 0. The splat limit is the level's rate times
        /// Const.LCC_FULL_LOAD_SPLAT_COUNT, cast to int, which truncates. For example, with a
        /// constant of 10,000,000, Balance gives 0.6 × 10,000,000 = 6,000,000 and Ultra gives
        /// 9,000,000.
        /// </summary>
        void InternalSetRenderQualityType(RenderQualityType renderQualityType)
        {
            Debug.Log($"SetRenderQualityType:{renderQualityType}");
            switch (renderQualityType)
            {
                case RenderQualityType.Performance:
                    SingletonMono<LCCCtrlMgr>.Instance.SetStartLod(1);
                    SingletonMono<LCCCtrlMgr>.Instance.SetMaxSplats((int)(m_PerformanceSplatsRate * Const.LCC_FULL_LOAD_SPLAT_COUNT));
                    SingletonMono<LCCCtrlMgr>.Instance.SetMaxDistance(m_PerformanceDistance);
                    break;
                case RenderQualityType.Balance:
                    SingletonMono<LCCCtrlMgr>.Instance.SetStartLod(0);
                    SingletonMono<LCCCtrlMgr>.Instance.SetMaxSplats((int)(m_BalanceSplatsRate * Const.LCC_FULL_LOAD_SPLAT_COUNT));
                    SingletonMono<LCCCtrlMgr>.Instance.SetMaxDistance(m_BalanceDistance);
                    break;
                case RenderQualityType.Ultra:
                    SingletonMono<LCCCtrlMgr>.Instance.SetStartLod(0);
                    SingletonMono<LCCCtrlMgr>.Instance.SetMaxSplats((int)(m_UltraSplatsRate * Const.LCC_FULL_LOAD_SPLAT_COUNT));
                    SingletonMono<LCCCtrlMgr>.Instance.SetMaxDistance(m_UltraDistance);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Receives the quit action from the title bar. With unsaved clip changes, quit runs only
        /// through the callback given to the confirmation box. Otherwise it runs at once.
        /// </summary>
        void OnQuitAppHandler(Action quit)
        {
            BeforeQuitAppHandler?.Invoke();

            if (SingletonMono<ClipMgr>.Instance.Modified)
            {
                MessageBoxView.ShowWhetherMessage(ScriptLocalization.COMMON_QUIT, I2.Loc.LocalizationManager.GetTranslation("CLIP_UNSAVE_TIP_CONTENT"), ()=>
                {
                    quit?.Invoke();
                });
            }
            else
            {
                quit?.Invoke();
            }
        }

        /// <summary>
        /// Declared async void because it is an event handler, so its caller neither awaits it nor
        /// sees its exceptions. A failed save only shows an error. A DenseLcc save copies the
        /// assets folder, thumbnail and collider mesh, writes the meta file into dir, and reloads
        /// from that meta. A Clip save only shows a prompt.
        /// </summary>
        private async void LCCClipSaveCompleteHandler(DestFileType destFileType, string dir, bool saved)
        {
            if (saved)
            {
                Debug.Log("save as success!");

                //保存当前场景所有资源到新目录下
                switch (destFileType)
                {
                    case DestFileType.DenseLcc:
                        // The assets folder is optional: if it does not exist under BaseDir,
                        // copying is skipped and the save continues with the thumbnail.
                        var srcAssetsDir = Path.Combine(SingletonMono<LCCCtrlMgr>.Instance.BaseDir, Const.ASSETS_DIR);
                        if (Directory.Exists(srcAssetsDir))
                        {
                            var destAssetsDir = Path.Combine(dir, Const.ASSETS_DIR);
                            // The loading view opened here is closed on both outcomes of the copy.
                            // The progress callback updates it in the meantime.
                            SingletonMono<LoadingController>.Instance.OpenLoadingView(I2.Loc.LocalizationManager.GetTranslation("FILE_COPYING"));
                            if (await Res.ResUtil.CopyFilesAsync(srcAssetsDir, destAssetsDir, "*.*", SearchOption.AllDirectories, CopyFilesProgressHandler))
                            {
                                SingletonMono<LoadingController>.Instance.CloseLoadingView();
                            }
                            else
                            {
                                // A failed asset copy ends the handler before the thumbnail,
                                // collider and meta steps, so dir holds no new meta file and
                                // nothing is reloaded.
                                SingletonMono<LoadingController>.Instance.CloseLoadingView();
                                MessageBoxView.ShowOKMessage(ScriptLocalization.COMMON_ERROR_TIP, I2.Loc.LocalizationManager.GetTranslation("FILE_COPY_FAIL"));
                                return;
                            }
                        }
                        //保存当前场景其它全量资源到新目录下
                        //拷贝封面
                        if (!string.IsNullOrEmpty(SingletonMono<LCCCtrlMgr>.Instance.LCCAttrs.thumbnail))
                        {
                            // The thumbnail path in the attributes is combined with BaseDir for
                            // the source and with dir for the target, so the copy keeps the same
                            // relative location. Path.Combine returns an absolute second part
                            // unchanged.
                            var thumbnailFile = Path.Combine(SingletonMono<LCCCtrlMgr>.Instance.BaseDir, SingletonMono<LCCCtrlMgr>.Instance.LCCAttrs.thumbnail);
                            try
                            {
                                if (File.Exists(thumbnailFile))
                                {
                                    var thumbnailDestFile = Path.Combine(dir, SingletonMono<LCCCtrlMgr>.Instance.LCCAttrs.thumbnail);
                                    // File.Copy without an overwrite flag throws if the target
                                    // exists, so an existing target is deleted first. Any error is
                                    // logged and the save goes on without the thumbnail.
                                    if (File.Exists(thumbnailDestFile))
                                    {
                                        File.Delete(thumbnailDestFile);
                                    }
                                    File.Copy(thumbnailFile, thumbnailDestFile);
                                }
                            }
                            catch (Exception e)
                            {
                                Debug.Log( "copy thumbnail fail!");
                                Debug.LogException(e);
                            }
                        }
                        //拷贝碰撞.ply
                        if (SingletonMono<LCCCtrlMgr>.Instance.LCCAttrs.collider != null)
                        {
                            // The collider mesh is copied only when collider, simpleMesh and a
                            // non-empty path are all present; the copy follows the same
                            // delete-then-copy rule as the thumbnail.
                            if (SingletonMono<LCCCtrlMgr>.Instance.LCCAttrs.collider.simpleMesh != null && SingletonMono<LCCCtrlMgr>.Instance.LCCAttrs.collider.simpleMesh.path != null)
                            {
                                if (SingletonMono<LCCCtrlMgr>.Instance.LCCAttrs.collider.simpleMesh.path.Length > 0)
                                {
                                    var colliderMeshFile = Path.Combine(SingletonMono<LCCCtrlMgr>.Instance.BaseDir, SingletonMono<LCCCtrlMgr>.Instance.LCCAttrs.collider.simpleMesh.path);
                                    try
                                    {
                                        if (File.Exists(colliderMeshFile))
                                        {
                                            var colliderMeshDestFile = Path.Combine(dir, SingletonMono<LCCCtrlMgr>.Instance.LCCAttrs.collider.simpleMesh.path);
                                            if (File.Exists(colliderMeshDestFile))
                                            {
                                                File.Delete(colliderMeshDestFile);
                                            }
                                            File.Copy(colliderMeshFile, colliderMeshDestFile);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Debug.Log("copy collision fail!");
                                        Debug.LogException(e);
                                    }
                                }
                            }
                        }
                        //更新Meta数据并保存到新目录下
                        SingletonMono<LCCCtrlMgr>.Instance.LCCAttrs.clipBox = null;
                        // clipBox was cleared on the live attributes just before this, so the meta
                        // written to dir has no clip box, and the scene still open in memory loses
                        // it as well.
                        SingletonMono<LCCCtrlMgr>.Instance.SaveLCCAtts(dir);
                        var srcFile = Path.Combine(dir, Const.LCC_META_FILE);
                        // If SaveLCCAtts did not produce the meta file, the handler stops here
                        // without reloading.
                        if(!File.Exists(srcFile))
                        {
                            Debug.LogError($"file {srcFile} not exist！");
                            return;
                        }
                        //重新加载新保存的LCC
                        await Task.Delay(500);
                        // Waits 500 ms, then points the loader at the new meta. That starts a load
                        // of the saved copy and, through the load events, applies the stored
                        // quality level again.
                        SingletonMono<LCCCtrlMgr>.Instance.SetFilePath(srcFile);
                        break;
                    case DestFileType.Clip:
                        //提示文件已保存
                        MessageBoxView.ShowPrompt(I2.Loc.LocalizationManager.GetTranslation("FILE_SAVED"));
                        break;
                    default:
                        break;
                }
            }
            else
            {
                Debug.Log("save as fail!");
                MessageBoxView.ShowOKMessage(ScriptLocalization.COMMON_ERROR_TIP, I2.Loc.LocalizationManager.GetTranslation("FILE_SAVE_ERROR"));
            }
        }
        /// <summary>
        /// Expects progress as a fraction: 0.4567 shows as "45.67%" and is also passed raw to the
        /// loading bar.
        /// </summary>
        void CopyFilesProgressHandler(float progress)
        {
            Debug.Log($"progress:{progress}");
            SingletonMono<LoadingController>.Instance.progressTxt = string.Format("{0:0.00}%", progress*100f);
            SingletonMono<LoadingController>.Instance.progress = progress;
        }
        /// <summary>
        /// Looks the view up through UIMgr and relies on the view type's implicit bool test, unlike
        /// the setters, which compare to null through BaseView.Get.
        /// </summary>
        public void ShowMenu(bool show)
        {
            var toolView = SingletonMono<UIMgr>.Instance.GetView<ToolBarView>(LayerType.UI);
            if (toolView) toolView.ShowMenu(show);
        }
        public void QuitClip()
        {
            var toolView = SingletonMono<UIMgr>.Instance.GetView<ToolBarView>(LayerType.UI);
            if (toolView) toolView.QuitClip();
        }

        /// <summary>
        /// Returns false for a missing file, an unsupported extension, a path SetFilePath refuses, or
        /// a failed transition load.
        /// Only the transition failure shows a message box.
        /// </summary>
        public bool LoadFile(string path)
        {
            // The extension checks use EndsWith with a culture-sensitive, case-sensitive
            // comparison, so the extension case must match the constants. Any extension other than
            // LCC, PLY or transition is logged and returns false.
            if (File.Exists(path))
            {
                if (path.EndsWith(Const.LCC_EXTENSION) || path.EndsWith(Const.PLY_EXTENSION))
                {
                    Debug.Log($"load file:{path}");
                    // LCCMode is switched to Normal only after SetFilePath accepts the path.
                    if (!SingletonMono<LCCCtrlMgr>.Instance.SetFilePath(path)) return false;
                    SingletonMono<AppMgr>.Instance.LCCMode = LCCMode.Normal;
                    return true;
                }
                else if (path.EndsWith(Const.TRANSITION_EXTENSION))
                {
                    FileInfo fileInfo = new FileInfo(path);
                    // LoadLCCTransition takes no argument, so the transition folder, which is the
                    // file's parent directory, must be set on the controller before the call.
                    SingletonMono<TransitionController>.Instance.TransitionDir = fileInfo.Directory.FullName;
                    if (SingletonMono<TransitionController>.Instance.LoadLCCTransition())
                    {
                        // On success the master transition space opens, the camera is reset and
                        // the mode becomes Transition. On failure a message box is shown and the
                        // method falls through to return false.
                        SingletonMono<TransitionController>.Instance.OpenMasterTransitionSpace();
                        SingletonMono<AppMgr>.Instance.ResetCameraTransform();
                        SingletonMono<AppMgr>.Instance.LCCMode = LCCMode.Transition;
                        return true;
                    }
                    else
                    {
                        MessageBoxView.ShowOKMessage(ScriptLocalization.COMMON_ERROR_TIP, I2.Loc.LocalizationManager.GetTranslation("TRANSITION_DATA_ERROR"));
                    }
                }
                else
                    Debug.LogError($"不支持文件扩展名:{path}");
            }
            return false;

        }
        /// <summary>
        /// Only forwards to ClipMgr. The result comes back later through
        /// OnLCCClipSaveCompleteHandler, handled by LCCClipSaveCompleteHandler above.
        /// </summary>
        public void SaveAs(string dir, string fileName = null, DestFileType destFileType = DestFileType.DenseLcc)
        {
            SingletonMono<ClipMgr>.Instance.SaveClipBox(dir, fileName, destFileType);
        }

        /// <summary>
        /// Stores the current pose as the start pose for the active perspective and returns whether
        /// SaveLCCAtts succeeded. SelfMode records the camera pose in spawnPoint. Avatar records
        /// both the role pose and the camera pose in role. Both objects are created when missing.
        /// Any other perspective changes nothing but still saves the attributes.
        /// </summary>
        public bool ResetBornPoint()
        {
            switch (SingletonMono<AppMgr>.Instance.PerspectiveType)
            {
                case PerspectiveType.SelfMode:
                    if (SingletonMono<LCCCtrlMgr>.Instance.LCCAttrs.spawnPoint == null)
                        SingletonMono<LCCCtrlMgr>.Instance.LCCAttrs.spawnPoint = new SpawnPoint();
                    SingletonMono<LCCCtrlMgr>.Instance.LCCAttrs.spawnPoint.position = SingletonMono<AppMgr>.Instance.CameraPosRightUpZ.ToArray();
                    SingletonMono<LCCCtrlMgr>.Instance.LCCAttrs.spawnPoint.rotation = SingletonMono<AppMgr>.Instance.CameraRotationRightUpZ.ToArray();
                    break;
                case PerspectiveType.Avatar:
                    if (SingletonMono<LCCCtrlMgr>.Instance.LCCAttrs.role == null)
                        SingletonMono<LCCCtrlMgr>.Instance.LCCAttrs.role = new RoleInfo();
                    SingletonMono<LCCCtrlMgr>.Instance.LCCAttrs.role.position = SingletonMono<RoleController>.Instance.RolePosRightUpZ.ToArray();
                    SingletonMono<LCCCtrlMgr>.Instance.LCCAttrs.role.rotation = SingletonMono<RoleController>.Instance.RoleRotationRightUpZ.ToArray();
                    SingletonMono<LCCCtrlMgr>.Instance.LCCAttrs.role.cameraPosition = SingletonMono<AppMgr>.Instance.CameraPosRightUpZ.ToArray();
                    SingletonMono<LCCCtrlMgr>.Instance.LCCAttrs.role.cameraRotation = SingletonMono<AppMgr>.Instance.CameraRotationRightUpZ.ToArray();
                    break;
                default:
                    break;
            }
            return SingletonMono<LCCCtrlMgr>.Instance.SaveLCCAtts();
        }

        public void ShowBottomRoot(bool show)
        {
            var toolView = BaseView.Get<ToolBarView>(LayerType.UI);
            if (toolView != null) toolView.ShowBottomRoot(show);
        }

        /// <summary>
        /// Unlike SetDetailsRendering, this also pushes the flag to the loader at once instead of
        /// only recording it in Info.
        /// </summary>
        public void SetEnvironmentData(bool isOn)
        {
            Debug.Log($"SetEnvironmentData {isOn}");
            SingletonMono<AppMgr>.Instance.Info.environmentDataEnable = isOn;
            SingletonMono<LCCCtrlMgr>.Instance.SetEnvironmentData(isOn);
            ConfigData.SaveConfigData();
        }

        public void SetDetailsRendering(bool isOn)
        {
            Debug.Log($"SetDetailsRendering {isOn}");
            SingletonMono<AppMgr>.Instance.Info.isDetailsRendering = isOn;
            ConfigData.SaveConfigData();
        }

        /// <summary>
        /// Only changes the live collision flag. It is not written to Info, so unlike the other
        /// toggles it is not persisted.
        /// </summary>
        public void SetCollision(bool isOn)
        {
            Debug.Log($"SetCollision {isOn}");
            SingletonMono<LCCCtrlMgr>.Instance.Collisionable = isOn;
        }
        /// <summary>
        /// The live grid plane and the stored showGridPlane flag are set together, so the saved
        /// config matches what is shown.
        /// </summary>
        public void SetGridPlane(bool isOn)
        {
            Debug.Log($"SetGridPlane {isOn}");
            SingletonMono<AppMgr>.Instance.ShowZeroPlane = isOn;
            SingletonMono<AppMgr>.Instance.Info.showGridPlane = isOn;
            ConfigData.SaveConfigData();
        }

        public void SetAcquisitionTrajectory(bool isOn)
        {
            Debug.Log($"SetAcquisitionTrajectory {isOn}");
            SingletonMono<AppMgr>.Instance.Info.acquisitionTrajectory = isOn;
            // Turning the trajectory off clears the drawn poses. Turning it on redraws them from
            // the loader's current PosePoints, so the result depends on which scene is loaded.
            if (!isOn)
            {
                SingletonMono<AppMgr>.Instance.ClearPoses();
            }
            else
            {
                SingletonMono<AppMgr>.Instance.DrawPoses(SingletonMono<LCCCtrlMgr>.Instance.PosePoints);
            }
            ConfigData.SaveConfigData();
        }

        public void SetMovingSpeed(float speed)
        {
            Debug.Log($"SetMovingSpeed {speed}");
            SingletonMono<AppMgr>.Instance.Info.movingSpeed = speed;
            ConfigData.SaveConfigData();
        }

        public void SetHeight(float height)
        {
            Debug.Log($"SetHeight {height}");
            SingletonMono<AppMgr>.Instance.Info.height = height;
            ConfigData.SaveConfigData();
        }

        /// <summary>
        /// Speed is kept in two places: Info for the saved config and AppMgr.TranslationSpeed for
        /// the live camera, so both are set here.
        /// </summary>
        public void SetTranslationSpeed(float speed)
        {
            Debug.Log($"SetTranslationSpeed {speed}");
            SingletonMono<AppMgr>.Instance.Info.translationSpeed = speed;
            SingletonMono<AppMgr>.Instance.TranslationSpeed = speed;
            ConfigData.SaveConfigData();
        }

        /// <summary>
        /// Changing quality stores the new level, then acts on the old one. If the scene can be
        /// fully loaded within the GPU limit, a capture is shown with Reload as its action. The
        /// reload-complete handler then applies the new level from Info, so the store has to come
        /// first. Otherwise the limits are applied at once. A stored level outside the enum does
        /// neither, but the config is still saved.
        /// </summary>
        public void SetRenderQualityType(RenderQualityType renderQualityType)
        {
            Debug.Log($"SetRenderQualityType {renderQualityType}");
            // Picking the same level again returns before anything is stored, reloaded or saved.
            if (SingletonMono<AppMgr>.Instance.Info.renderQuality == (int)renderQualityType) return;//没变化
            var oldType = (RenderQualityType)SingletonMono<AppMgr>.Instance.Info.renderQuality;
            SingletonMono<AppMgr>.Instance.Info.renderQuality = (int)renderQualityType;
            switch (oldType)
            {
                case RenderQualityType.Performance:
                    if (SingletonMono<LCCCtrlMgr>.Instance.SplatsCountFullLoadable() && SingletonMono<LCCCtrlMgr>.Instance.GPUMemoryFullRenderable(m_MaxGPUUsePercent))
                    {
                        SingletonMono<CaptureController>.Instance.ShowCapture(SingletonMono<LCCCtrlMgr>.Instance.Reload);
                    }
                    else
                    {
                        InternalSetRenderQualityType(renderQualityType);
                    }
                    break;
                case RenderQualityType.Balance:
                    if (SingletonMono<LCCCtrlMgr>.Instance.SplatsCountFullLoadable() && SingletonMono<LCCCtrlMgr>.Instance.GPUMemoryFullRenderable(m_MaxGPUUsePercent))
                    {
                        SingletonMono<CaptureController>.Instance.ShowCapture(SingletonMono<LCCCtrlMgr>.Instance.Reload);
                    }
                    else
                    {
                        InternalSetRenderQualityType(renderQualityType);
                    }
                    break;
                case RenderQualityType.Ultra:
                    if (SingletonMono<LCCCtrlMgr>.Instance.SplatsCountFullLoadable() && SingletonMono<LCCCtrlMgr>.Instance.GPUMemoryFullRenderable(m_MaxGPUUsePercent))
                    {
                        SingletonMono<CaptureController>.Instance.ShowCapture(SingletonMono<LCCCtrlMgr>.Instance.Reload);
                    }
                    else
                    {
                        InternalSetRenderQualityType(renderQualityType);
                    }
                    break;
                default:
                    break;
            }

            ConfigData.SaveConfigData();
        }

        /// <summary>
        /// 测量计算单位设置
        /// </summary>
        public void SetMeasurementUnitType(MeasurementUnitType measurementUnitType)
        {
            Debug.Log($"SetMeasurementUnitType {measurementUnitType}");
            SingletonMono<AppMgr>.Instance.Info.measurementUnitType = (int)measurementUnitType;
            ConfigData.SaveConfigData();
        }

        public event Action<MeasurementUnitCategory> MeasurementUnitCategoryChangeHandler;

        /// <summary>
        /// Subscribers to MeasurementUnitCategoryChangeHandler are notified before the config is
        /// written, so Info already holds the new category when they run.
        /// </summary>
        public void SetMeasurementUnitCategory(MeasurementUnitCategory measurementUnitCategory)
        {
            Debug.Log($"SetMeasurementUnitCategory {measurementUnitCategory}");
            SingletonMono<AppMgr>.Instance.Info.measurementUnitCategory = (int)measurementUnitCategory;
            MeasurementUnitCategoryChangeHandler?.Invoke(measurementUnitCategory);
            ConfigData.SaveConfigData();
        }
    }
}
