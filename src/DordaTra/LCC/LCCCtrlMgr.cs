/*
 * Loads a splat scene from a .lcc, .ply or .lct path into an LCCCore renderer and keeps its
 * metadata, attributes, placement, collision mesh and pose tracks in step with it. SetFilePath
 * validates the path, and LoadLCCPath then derives the directories, reads the meta JSON and the
 * attrs.lcp file, and places the object from the stored transform. It then checks whether the
 * collision file needs upgrading, and CollisionUpgradeHandler starts the render load. When the
 * load completes, LCCLoadedHandler builds collision and reads poses unless the load was started
 * without notification. Slow work such as collision upgrade, collision parsing and clip saving
 * runs outside the main thread; coroutines poll it each frame and raise the events on the main
 * thread. Clicks in Update turn into raycasts whose hit points are broadcast as notifications.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using DG.Tweening;
using Com.Unity.Common.Utils;
using LCCCore;
using TinyplyCSharp;
using UnityEngine;
using UnityEngine.Events;
using Dordatra.Common.Binary;
using Newtonsoft.Json;
using Debug = UnityEngine.Debugger;
using Com.Dordatra.Record;
using DordaTra.Common.Observers.Interfaces;
using DordaTra.Common.Observers;
using DordaTra.Common.Utils;
using DordaTra.LCC.App;
using DordaTra.LCC.Localization;
using DordaTra.LCC.Model;
using DordaTra.LCC.Network;
using DordaTra.LCC.Res;
using DordaTra.LCC.UI.Controller;
using DordaTra.LCC.UI.View;
using Transform = DordaTra.LCC.Model.Transform;

namespace DordaTra.LCC
{
    /// <summary>
    /// Scene-wide singleton: Awake assigns Instance, so other components can reach it before their
    /// own Start runs.
    /// </summary>
    public class LCCCtrlMgr : SingletonMono<LCCCtrlMgr>
    {
        /// <summary>
        /// Provides the renderer in Start and performs the mesh and bounds raycasts used by Update.
        /// </summary>
        [SerializeField] private LCCManager m_LCCManager;
        /// <summary>
        /// Created in Start from m_LCCManager and bound to this transform; every render, bounds,
        /// clip and export call goes through it, so those calls need Start to have run first.
        /// </summary>
        private LCCCore.Renderer m_renderer;
        /// <summary>
        /// Material given to the generated collision mesh's MeshRenderer; that renderer is disabled
        /// right after it is added, so the mesh is not drawn.
        /// </summary>
        [SerializeField]
        private UnityEngine.Material m_ColliderMat;
        /// <summary>
        /// Parent of the generated collision object; the Position, Rotation and Scale setters copy
        /// each change here so the collider stays aligned with the rendered scene.
        /// </summary>
        [SerializeField]
        private UnityEngine.Transform m_ColliderRoot;
    
        /// <summary>
        /// Native splitter used by UpgradeCollisionExecutor to turn collision.bin into
        /// collision.lci, using the scene bounding box and cell lengths from LCCData; a result
        /// above zero counts as success.
        /// </summary>
        [DllImport("MeshSplitLib", EntryPoint = "meshSplitWrapper", CallingConvention = CallingConvention.Cdecl)]
        public static extern int meshSplitWrapper(float[] min, float[] max, float cellLengthX, float cellLengthY, string inputFilePath, string outputFilePath);
    
        /// <summary>
        /// The argument is _needNotify for a first load and false for a reload, so listeners can
        /// tell a silent load from a full one.
        /// </summary>
        public event Action<bool> OnLCCLoadBeginHandler;
        public event Action OnLCCLoadCompleteHandler;
        /// <summary>
        /// Raised on the main thread by ClipProgressHandlerCoroutine with the destination type, the
        /// target directory and the progress value; ClipSave also raises it with 0 when it throws.
        /// </summary>
        public event Action<DestFileType, string, float> OnLCCClipSaveProgressHandler;

        /// <summary>
        /// Raised through Loom.QueueOnMainThread with true from the export callback, or with false
        /// when starting the export throws.
        /// </summary>
        public event Action<DestFileType, string, bool> OnExportCompleteHandler;
        public event Action OnLCCReloadCompleteHandler;

        /// <summary>
        /// Attributes read from attrs.lcp. LoadLCCAtts falls back to a fresh instance when the file
        /// is missing or unreadable, and the default for PLY scenes may be replaced later by
        /// GenerateLcpAttrsForPLY.
        /// </summary>
        private LCCAttrs _lccAttrs;
        public LCCAttrs LCCAttrs { get { return _lccAttrs; } }
        private Poses _poses;

        /// <summary>
        /// One list of world-space positions per pose track, rebuilt only when Poses is assigned.
        /// </summary>
        private readonly List<List<Vector3>> _posePoints = new List<List<Vector3>>();

        /// <summary>
        /// Assigning converts every pose position to world space with the current transform, so it
        /// must follow ResetLCCTransform; moving the object later does not update PosePoints.
        /// fusionPoses take precedence: two fusion lists of 3 and 5 poses give two tracks of 3 and
        /// 5 points, and the plain poses list is then ignored.
        /// </summary>
        public Poses Poses
        { 
            get => _poses;
            private set
            {
                _poses = value;
                // Cleared first, so a null or empty value leaves no tracks from the previous
                // scene.
                _posePoints.Clear();
                if (null != _poses)
                {
                    if ((_poses?.fusionPoses?.Count ?? 0) > 0)
                    {
                        foreach (var fusion in _poses.fusionPoses)
                        {
                            var posList = new List<Vector3>();
                            for (int i = 0, count = fusion.Count; i < count; i++)
                            {
                                // Each pose's T value, as a Vector3, is treated as an object-space
                                // point and mapped through this transform.
                                posList.Add(LCCObjectToWorldSpace(fusion[i].T.ToVector3()));
                            }
                            _posePoints.Add(posList);
                        }
                    }
                    else if ((_poses?.poses?.Count ?? 0) > 0)
                    {
                        var posList = new List<Vector3>();
                        for (int i = 0, count = _poses.poses.Count; i < count; i++)
                        {
                            posList.Add(LCCObjectToWorldSpace(_poses.poses[i].T.ToVector3()));
                        }
                        _posePoints.Add(posList);
                    }
                }
            }
        }

        public List<List<Vector3>> PosePoints => _posePoints;

        /// <summary>
        /// Meta JSON of the scene. It supplies splat counts for the memory checks and the bounding
        /// box and cell lengths for the collision upgrade, and it keeps its previous value when a
        /// read fails.
        /// </summary>
        private LCCData _lccData;
        public LCCData LCCData { 
            get => _lccData;
            set => _lccData = value;
        }
        
        private string _savedPath;

        /// <summary>
        /// Setting the path derives BaseDir, LCCFileName, AssetsDir and IsLocalPath, and it reads
        /// IsPLY, so IsPLY must be set first. For a path ending in "room.ply", PLYName becomes
        /// "room", BaseDir becomes the path's directory plus "/room_lccdata", LCCFileName becomes
        /// Const.LCC_META_FILE, and AssetsDir becomes that BaseDir plus "/assets".
        /// </summary>
        public string SavedPath
        {
            get => _savedPath;
            set 
            {
                _savedPath = value;
                if(!string.IsNullOrEmpty(value))
                {
                    // Backslashes are turned into forward slashes so the path helpers and the "/"
                    // joins below work on both Windows and URL forms.
                    var normalizedValue = value.Replace("\\", "/");
                    BaseDir = normalizedValue.GetDirectoryByPath();
                    LCCFileName = normalizedValue.GetFileNameByPath();
                    
                    if (IsPLY)
                    {
                        // The extension is stripped in both its lower-case and upper-case
                        // spellings.
                        PLYName = normalizedValue.GetFileNameByPath().Replace(".ply",string.Empty);
                        PLYName = PLYName.Replace(".PLY",string.Empty);
                        Debug.Log("ply name:" + PLYName);
                        //ply custom directory name
                        BaseDir += "/" + PLYName + "_lccdata";
                        LCCFileName = Const.LCC_META_FILE;
                    }

                    AssetsDir = BaseDir + "/assets";
                    Debug.Log("base dir :" + BaseDir);

                    // Anything not starting with "http:" or "https:" is treated as a local file.
                    IsLocalPath = !value.StartsWith("http:") && !value.StartsWith("https:");
                }
                else
                {
                    // An empty path only clears IsLocalPath; BaseDir, LCCFileName and AssetsDir
                    // keep the values of the previous scene.
                    IsLocalPath = false;
                }
            }
        }
        public bool IsLocalPath { get; private set; }
        public string BaseDir { get; private set; }
        public string LCCFileName { get; private set; }
        public string AssetsDir { get; private set; }

        private bool _raycastable;
        /// <summary>
        /// Setting it moves _lastRaycastTime 0.3 s into the future. Because Update skips clicks
        /// within 0.2 s of that time, clicks are ignored for about 0.5 s after any change; for
        /// example, set at t = 10.0, the first accepted release is at t = 10.5.
        /// </summary>
        public bool Raycastable 
        {
            get => _raycastable;
            set 
            {
                _raycastable = value;
                _lastRaycastTime = Time.time + 0.3f;
            }
        }
        /// <summary>
        /// Set to true only by a notified load, once the renderer reports completion.
        /// </summary>
        public bool AlreadyLoaded { get; set; }
        public bool IsPLY { get; set; }
        public string PLYName { get; set; }
        /// <summary>
        /// Queried from the renderer on every read, and logged each time by GetSourceType; it
        /// returns UNKNOW if the renderer throws.
        /// </summary>
        public SourceType SourceType { get { return GetSourceType(); } }
        public DataType DataType { get { return GetDataType(); } }
        public Matrix4x4 LocalToWorldMatrix { get { return transform.localToWorldMatrix; } }
        public Matrix4x4 WorldToLocalMatrix { get { return transform.worldToLocalMatrix; } }
        /// <summary>
        /// The Position, Rotation and Scale setters also write m_ColliderRoot, so the collision
        /// mesh follows the rendered object.
        /// </summary>
        public Vector3 Position { get { return transform.position; }
            set 
            { 
                transform.position = value;
                m_ColliderRoot.position = value;
            } 
        }

        public Quaternion Rotation { get { return transform.rotation; } 
            set 
            {
                transform.rotation = value;
                m_ColliderRoot.rotation = value;            
            } 
        }

        public Vector3 Scale { get { return transform.localScale; } set 
            {
                transform.localScale = value;
                m_ColliderRoot.localScale = value;
            } 
        }

        /// <summary>
        /// Each read asks the renderer for its bounds. For a size of (4, 2, 10), MaxLengthOfSide is
        /// 10, MinLengthOfSide is 2 and AvgLengthOfSide is about 5.33.
        /// </summary>
        public float MaxLengthOfSide
        {
            get
            {
                var bounds = GetLCCBounds();
                return Mathf.Max(Mathf.Max(bounds.size.x, bounds.size.y), bounds.size.z);
            }
        }

        public float MinLengthOfSide { 
            get
            { 
                var bounds = GetLCCBounds();
                return Mathf.Min(Mathf.Min(bounds.size.x, bounds.size.y), bounds.size.z);
            } 
        }

        public float AvgLengthOfSide { get
            {
                var bounds = GetLCCBounds();
                return (bounds.size.x + bounds.size.y + bounds.size.z) / 3.0f;
            }
        }

        /// <summary>
        /// Euler rotation applied to SPZ sources in ResetLCCTransform when no stored transform is
        /// usable.
        /// </summary>
        [SerializeField]
        private Vector3 m_PLYRotation = new Vector3(-110, 0, 0);

        public Vector3 PLYRotation { get => m_PLYRotation; set => m_PLYRotation = value; }

        /// <summary>
        /// _hasCollision records whether any collision source exists, _sdkSupportCollision records
        /// whether the renderer handles collision itself, and _collisionable records whether
        /// collision is currently switched on.
        /// </summary>
        private bool _hasCollision;
        private bool _sdkSupportCollision;

        private bool _collisionable;
        /// <summary>
        /// Setting it to false drops the parsed mesh arrays and destroys the generated collision
        /// object. Either value is then passed to Collisionable, which also updates AppMgr, so this
        /// setter must run on the main thread.
        /// </summary>
        public bool HasCollision
        {
            get => _hasCollision;
            private set
            {
                Debug.Log($"HasCollision:{value}");

                if (!value)
                {
                    _vertices = null;
                    _indices = null;
                    if (_collisionTrans)
                    {
                        Destroy(_collisionTrans.gameObject);
                    }
                }

                _hasCollision = value;

                Collisionable = value;
            }
        }

        /// <summary>
        /// Setting it to true forces HasCollision to true; setting it to false leaves HasCollision
        /// as it is, so the generated mesh path can decide it later.
        /// </summary>
        public bool SdkSupportCollision { get => _sdkSupportCollision;
            private set
            {
                Debug.LogGreen($"SdkSupportCollision:{value}");
                _sdkSupportCollision = value;

                if (value)
                {
                    if (!HasCollision)
                        HasCollision = true;
                }
            }
        }
        /// <summary>
        /// Routes the switch to the renderer's collider when the SDK handles collision, and
        /// otherwise to the generated collision object. It always records the value in AppMgr and
        /// refreshes AppMgr's collision status, even when no collision source exists.
        /// </summary>
        public bool Collisionable
        {
            get => _collisionable;
            set
            {
                _collisionable = value;

                if (_sdkSupportCollision)
                {
                    SetColliderEnabled(value);
                }
                else if (_collisionTrans)
                {
                    _collisionTrans.gameObject.SetActive(_collisionable);
                }
            
                AppMgr.Instance.Info.isCollision = value;

                AppMgr.Instance.RefreshCollisionStatus();
            }
        }

        private bool _hasPose;
        /// <summary>
        /// Setting it to false also clears the poses held by AppMgr, so PosesProcessos resets it
        /// before reading a new pose file.
        /// </summary>
        public bool HasPose
        {
            get => _hasPose;
            private set
            {
                Debug.Log($"HasPose:{value}");
                _hasPose = value;
                if (!value)
                {
                    AppMgr.Instance.ClearPoses();
                }
            }
        }
        private void Awake()
        {
            Instance = this;
        }
        /// <summary>
        /// The renderer is obtained here, so no load or render call may happen before this
        /// component has started.
        /// </summary>
        void Start()
        {
            m_renderer = m_LCCManager.GetRender(transform);
            m_LCCManager.SetEditorMode(true);
        }

        /// <summary>
        /// Order matters. IsPLY must be set before SavedPath, the attributes must be loaded before
        /// ResetLCCTransform reads them, and CheckCollisionNeedUpgrade comes last because it is
        /// what eventually starts the render load. PLY metadata is not read here; LCCLoadedHandler
        /// reads it after the load.
        /// </summary>
        private void LoadLCCPath(string path, bool needNotify = true)
        {
            Debug.Log("Load LCC Path:"+path);
            // SavedPath depends on IsPLY being set first.
            IsPLY = path.ToLower().EndsWith(".ply");
            SavedPath = path;
            _needNotify = needNotify;
            if(!IsPLY)
            {
                LoadLCCData();
            }
            _lccAttrs = LoadLCCAtts();
            //初始化空间的transform
            ResetLCCTransform();
            CheckCollisionNeedUpgrade();
        }

        /// <summary>
        /// Stopping by name before starting by name keeps only one LoadLCCCoroutine running when a
        /// load is requested again.
        /// </summary>
        private void CollisionUpgradeHandler()
        {
            OnLCCLoadBeginHandler?.Invoke(_needNotify);
            StopCoroutine("LoadLCCCoroutine");
            StartCoroutine("LoadLCCCoroutine");
        }

        private IEnumerator LoadLCCCoroutine()
        {
            // The load starts on the next frame, after listeners of the begin event have had a
            // frame to run.
            yield return null;
            m_renderer.Load(SavedPath, PlatformType.Desktop, LCCLoadedHandler);
        }

        /// <summary>
        /// Callback from the renderer. A silent load, where _needNotify is false, only turns the
        /// environment on, and it leaves AlreadyLoaded, collision and poses untouched.
        /// </summary>
        private void LCCLoadedHandler()
        {
            _environmentable = true;

            m_renderer.SetEnvironment(true);

            if (_needNotify)
            {
                // ResetLCCTransform branches on SourceType, which the renderer reports, so it is
                // run again now that the renderer holds the loaded data.
                if (IsPLY || SourceType == SourceType.SRC_SPZ)
                {
                    ResetLCCTransform();
                }
                AlreadyLoaded = true;           

                if (IsPLY)
                {
                    LoadLCCData();
                    // When a PLY scene has no attrs.lcp in its _lccdata directory, one is
                    // generated 1 s later.
                    if (!File.Exists(BaseDir + "/attrs.lcp"))
                    {
                        Invoke(nameof(GenerateLcpAttrsForPLY),1);
                    }
                }

                // HasCollision is cleared first so any earlier mesh is destroyed. If the renderer
                // accepts enabling its collider, SdkSupportCollision's setter sets HasCollision
                // back to true; otherwise the mesh from the attributes is parsed in the
                // background.
                HasCollision = false;
                SdkSupportCollision = SetColliderEnabled(true);
                if (!SdkSupportCollision)
                    GenerateCollision();
        
                // Poses are read after the transform has been reapplied above, so the world-space
                // pose points match the final placement.
                PosesProcessos();
                OnLCCLoadCompleteHandler?.Invoke();
            }
        }

        /// <summary>
        /// Reloads the current path without raising the load-complete event. ReloadCompletedHandler
        /// then restores the environment and collision switches that were in effect before the
        /// reload.
        /// </summary>
        private void InternalReload()
        {
            if(string.IsNullOrEmpty(SavedPath))
            {
                return;
            }

            Debug.Log("reload:"+SavedPath);
            OnLCCLoadBeginHandler?.Invoke(false);
            m_renderer.Load(SavedPath, PlatformType.Desktop, ReloadCompletedHandler);
        }

        private void ReloadCompletedHandler()
        {
            m_renderer.SetEnvironment(_environmentable);

            // Reassigning the stored value pushes it back to the renderer or the collision object
            // after the reload.
            Collisionable = _collisionable;
            OnLCCReloadCompleteHandler.Invoke();
        }

        /// <summary>
        /// Returns true as soon as the load has been started; completion is reported through
        /// OnLCCLoadCompleteHandler. A .lcc path must also pass LCCFilesIntegrityCheck, and that
        /// failure gives no message callback.
        /// </summary>
        public bool SetFilePath(string path, UnityAction<string> onFailedMsg = null)
        {
            if (!CheckFilePath(path, out var failedMsg))
            {
                onFailedMsg?.Invoke(failedMsg);
                return false;
            }

            // 不是ply的话，需要检查完整性
            if (path.EndsWith(Const.LCC_EXTENSION) && !LCCFilesIntegrityCheck(path))
            {
                return false;
            }
            LoadLCCPath(path);
            return true;
        }

        /// <summary>
        /// False only for loads started by SetFilePathWithoutNotify; LCCLoadedHandler then skips
        /// every post-load step.
        /// </summary>
        private bool _needNotify;
        public void Reload()
        {
            InternalReload();
        }

        /// <summary>
        /// Same checks as SetFilePath, but LCCLoadedHandler will skip the transform reset,
        /// collision, poses and the completion event.
        /// </summary>
        public bool SetFilePathWithoutNotify(string path, UnityAction<string> onFailedMsg = null)
        {
            if (!CheckFilePath(path, out var failedMsg))
            {
                onFailedMsg?.Invoke(failedMsg);
                return false;
            }
            
            // 不是ply的话，需要检查完整性
            if (path.EndsWith(Const.LCC_EXTENSION) && !LCCFilesIntegrityCheck(path))
            {
                return false;
            }

            LoadLCCPath(path, false);
            return true;
        }

        /// <summary>
        /// 检查文件完整性
        /// </summary>
        /// <returns>
        /// 完整性检查通过，返回true
        /// </returns>
        private bool LCCFilesIntegrityCheck(string path)
        {
            if (!File.Exists(path))
                return false;
            
            path = path.Replace("\\","/");
            string baseDir = path.GetDirectoryByPath();

            if (!File.Exists(Path.Combine(baseDir, Const.DATA_BIN)))
            {
                return false;
            }
            
            if (!File.Exists(Path.Combine(baseDir, Const.DATA_BIN)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 检查文件是否符合条件
        /// </summary>
        /// <returns>
        /// 符合条件返回true，不符合条件返回false
        /// </returns>
        public bool CheckFilePath(string path, out string failedMsg)
        {
            // 检查是否为空
            if (string.IsNullOrEmpty(path))
            {
                failedMsg = ScriptLocalization.ERROR_FILE_PATH_EMPTY;
                return false;
            }

            // 检查是否有效的路径
            var normalizedValue = path.Trim().ToLower();
            if (normalizedValue.Length <= 0)
            {
                failedMsg = ScriptLocalization.ERROR_FILE_PATH_EMPTY;
                return false;
            }

            if (!normalizedValue.Contains("http")&&!normalizedValue.Contains("https")&&!normalizedValue.Contains(":"))
            {
                failedMsg = ScriptLocalization.ERROR_FILE_PATH_UNVALID;
                return false;
            }

            
            // 检查文件名
            var checkFileName = Path.GetFileName(normalizedValue);
            // The name was lower-cased above, so any casing of .lcc, .ply or .lct is accepted
            // here.
            if (!checkFileName.EndsWith(".lcc") && !checkFileName.EndsWith(".ply")&& !checkFileName.EndsWith(".lct"))
            {
                failedMsg = ScriptLocalization.ERROR_FILE_PATH_NOT_SPLAT;
                return false;
            }

            failedMsg = "";
            return true;
        }
        
        /// <summary>
        /// async void, so callers cannot await it; both results arrive only through the callbacks
        /// after the file dialog closes.
        /// </summary>
        public async void OpenSelectFile(UnityAction<string> onSelectFile = default, UnityAction<string> onFailedMsg = default)
        {
            var path = await ResUtil.BrowserSelectFile("Select LCC",new[]{Const.LCC_EXTENSION,Const.PLY_EXTENSION,Const.TRANSITION_EXTENSION});
            if (!CheckFilePath(path, out var failedMsg))
            {
                onFailedMsg?.Invoke(failedMsg);
            }

            onSelectFile?.Invoke(path);
        }

        /// <summary>
        /// For PLY scenes, the meta file is read from the generated _lccdata directory instead of
        /// SavedPath. A missing or unreadable file is logged and leaves LCCData unchanged.
        /// </summary>
        private void LoadLCCData()
        {
            string path = SavedPath;
            if (IsPLY)
            {
                path = BaseDir + "/" + LCCFileName;
            }
            try
            {
                if(File.Exists(path))
                {
                    string content = File.ReadAllText(path, Encoding.UTF8);
                    LCCData = JsonConvert.DeserializeObject<LCCData>(content);
                }
                else
                {
                    Debug.LogError($"meta.lcc data {path} is not exists!");
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"read meta.lcc data{path} fail!");
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// 加载属性文件
        /// </summary>
        public LCCAttrs LoadLCCAtts()
        {
            return LoadLCCAtts(BaseDir + "/attrs.lcp");
        }
        /// <summary>
        /// The string replacement turns a quoted "false" for sceneModified into a JSON boolean
        /// before deserializing; it matches only that exact spelling with no spaces. A missing file
        /// or a parse error gives a fresh LCCAttrs with an empty annotation.
        /// </summary>
        public LCCAttrs LoadLCCAtts(string fullPath)
        {
            try
            {
                if (File.Exists(fullPath))
                {
                    var content = File.ReadAllText(fullPath, Encoding.UTF8);
                    content = content.Replace(@"""sceneModified"":""false""", @"""sceneModified"":false");
                    return JsonConvert.DeserializeObject<LCCAttrs>(content);
                }

                Debug.LogWarning($"lcp file {fullPath} is not exists!");
            }
            catch (Exception ex)
            {
                Debug.LogError($"read config {fullPath} fail!");
                Debug.LogException(ex);
            }

            return new LCCAttrs { annotation = new MarkInfo() { } };
        }

        /// <summary>
        /// 保存属性文件
        /// </summary>
        /// <returns>保存成功返回true</returns>
        public bool SaveLCCAtts()
        {
            // Writes to the singleton's BaseDir, which is the current scene's directory.
            return SaveLCCAtts(Instance.BaseDir);
        }

        /// <summary>
        /// 保存属性文件
        /// </summary>
        /// <returns>保存成功返回true</returns>
        public bool SaveLCCAtts(string dir, LCCAttrs lccAttrs = null)
        {
            if (Directory.Exists(dir) == false)
            {
                return false;
            }

            string fullPath = dir + "/attrs.lcp";
            try
            {
                if (_lccAttrs != null)
                {
                    string content = JsonConvert.SerializeObject(lccAttrs ?? _lccAttrs);
                    // A list that serializes as a single null element is written as an empty
                    // array.
                    content = content.Replace("[null]", "[]");
                    File.WriteAllText(fullPath, content, Encoding.UTF8);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"write LCCAttrs {fullPath} fail!");
                Debug.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// HasPose is reset first so AppMgr's old poses are cleared. The pose file path is taken
        /// relative to BaseDir, and HasPose becomes true only after Poses has been parsed and
        /// converted to world space.
        /// </summary>
        private void PosesProcessos()
        {
            Debug.Log("PosesProcessos");
            HasPose = false;
            if (null != _lccAttrs?.poses && !string.IsNullOrEmpty(_lccAttrs.poses.path))
            {
                string poseFilePath = BaseDir + "/" + _lccAttrs.poses.path;
                try
                {
                    if (File.Exists(poseFilePath))
                    {
                        string content = File.ReadAllText(poseFilePath);
                        Poses = JsonConvert.DeserializeObject<Poses>(content);
                        HasPose= true;
                    }
                    else 
                    { 
                        Debug.LogError("poses file not exist !"); 
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError($"read poses {poseFilePath} fail!");
                    Debug.LogException(ex);
                }
            }

        }

        public void SetRenderingMode(bool isPointcloud)
        {
            if(isPointcloud)
            {
            
                // The point-cloud mode colours points with the "rainbow" texture from Resources.
                var rainbowImg = Resources.Load<Texture2D>("rainbow");
                m_renderer.SwitchRenderMode(LCCCore.RenderMode.RM_RAWPOINT, rainbowImg);
            }
            else
            {
                m_renderer.SwitchRenderMode(LCCCore.RenderMode.RM_SPLAT, null);
            }
        }

        /// <summary>
        /// Remembered so ReloadCompletedHandler can restore the same environment setting after a
        /// reload.
        /// </summary>
        private bool _environmentable;
        public void SetEnvironmentData(bool isOn)
        {
            _environmentable = isOn;
            m_renderer.SetEnvironment(isOn);
        }
    
        /// <summary>
        /// Always clips to the inside of the area.
        /// </summary>
        public void SetClipAreaSelected(ClipType clipType, Matrix4x4 clipInvMat)
        {
            Debug.Log($"SelectClipArea:{clipType},clipInvMat:{clipInvMat}");
            m_renderer.SetClip(clipType, clipInvMat, true);
        }

        public void SetClip(ClipType clipType, Matrix4x4 clipInvMat, bool inside = true)
        {
            Debug.Log($"ClipType:{clipType}----inside:{inside}");
            m_renderer.SetClip(clipType, clipInvMat, inside);
        }
        
        /// <summary>
        /// Shared by ClipSave and Export and reported back in their events; starting one operation
        /// while another runs overwrites the values the first one reports.
        /// </summary>
        private DestFileType _saveDestFileType = DestFileType.PLY;
        private string _saveTempDir;
        /// <summary>
        /// LCC output goes to dir itself, and PLY output goes to dir/fileName; other types also use
        /// dir. The progress coroutine is stopped before SaveClip and started after it, so only one
        /// drains the queue.
        /// </summary>
        public void ClipSave(Matrix4x4 world2Local, Vector3[] vertices, Vector3[] axes, string dir, string fileName = default, DestFileType destFileType = DestFileType.PLY, bool inside = true)
        {
            Debug.Log($"保存裁剪{destFileType}--{dir}");
            try
            {
                _saveDestFileType = destFileType;
                _saveTempDir = dir;
                var path = dir;
                switch (destFileType)
                {
                    case DestFileType.LCC:
                        break;
                    case DestFileType.PLY:
                        path = dir +"/" + fileName;
                        break;
                }
                StopCoroutine("ClipProgressHandlerCoroutine");
                m_renderer.SaveClip(world2Local, vertices, axes, path, OnClipSaveCallback, destFileType, inside);
                StartCoroutine("ClipProgressHandlerCoroutine");
            }
            catch (Exception e)
            {
                Debug.LogError("保存裁剪" + dir + "失败！");
                Debug.LogException(e);
                OnLCCClipSaveProgressHandler?.Invoke(_saveDestFileType, _saveTempDir, 0f);
                StopCoroutine("ClipProgressHandlerCoroutine");
            }
        }

        /// <summary>
        /// The renderer's progress callback only enqueues under the lock; the coroutine dequeues
        /// under the same lock and raises the events on the main thread.
        /// </summary>
        private readonly Queue<float> _lccClipSaveProgressQueue = new Queue<float>();
        private void OnClipSaveCallback(float progress)
        {
            lock (_lccClipSaveProgressQueue)
            {
                _lccClipSaveProgressQueue.Enqueue(progress);
            }
        }

        /// <summary>
        /// Handles at most one progress value per frame and stops after a value at or beyond ±1.
        /// Queued values 0.5 and 1.0 raise two events over two frames, and the coroutine then ends.
        /// </summary>
        private IEnumerator ClipProgressHandlerCoroutine()
        {
            while (true)
            {
                lock (_lccClipSaveProgressQueue)
                {
                    if (_lccClipSaveProgressQueue.Count > 0)
                    {
                        var progress = _lccClipSaveProgressQueue.Dequeue();
                        Debug.Log("OnClipSaveCallback:" + (progress * 100).ToString("F2") + "%");
                        OnLCCClipSaveProgressHandler?.Invoke(_saveDestFileType, _saveTempDir, progress);
                        if (progress >= 1 || progress <= -1)
                        {
                            break;
                        }
                    }
                }
                yield return null;
            }
        }   

        [Obsolete]
        public void UpdateFov()
        {
        }

        /// <summary>
        /// The renderer returns max before min. After they are assigned to a Bounds, any negative
        /// size is made positive around the same centre: min.x = 5 and max.x = 1 give a size of -4,
        /// which becomes 4.
        /// </summary>
        public Bounds GetLCCBounds()
        {
            Vector3 minValue, maxValue;
            m_renderer.GetBounds(out maxValue, out minValue);
            var bounds = new Bounds();
            bounds.min = minValue;
            bounds.max = maxValue;
            bounds.size = new Vector3(Mathf.Abs(bounds.size.x), Mathf.Abs(bounds.size.y), Mathf.Abs(bounds.size.z));
            return bounds;
        }

        public string GetLCCSDKVersion()
        {
            return typeof(LCCCore.Renderer).GetTypeInfo().Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>().Version;
        }

        /// <summary>
        /// Errors from the renderer are logged and turned into SourceType.UNKNOW.
        /// </summary>
        public SourceType GetSourceType()
        {
            try
            {
                Debug.Log(m_renderer.GetSourceType());
                return m_renderer.GetSourceType();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return SourceType.UNKNOW;
        }

        public DataType GetDataType()
        {
            return m_renderer.GetDataType();
        }

        /// <summary>
        /// The return value tells whether the renderer handles collision itself; LCCLoadedHandler
        /// uses it to choose between the SDK collider and the generated mesh.
        /// </summary>
        public bool SetColliderEnabled(bool enable)
        {
            return m_renderer.SetColliderEnable(enable);
        }
        
        public bool RaycastMesh(Vector3 mousePosition, out HitResult hit)
        {
            return m_LCCManager.RaycastMesh(mousePosition, out hit);
        }

        /// <summary>
        /// 导出
        /// </summary>
        /// <param name="dir"></param>
        /// <param name="destFileType">目标文件格式</param>
        public void Export(string dir, string fileName, DestFileType destFileType = DestFileType.PLY)
        {
            Debug.Log($"导出{destFileType}--{dir}");
            try
            {
                _saveDestFileType = destFileType;
                _saveTempDir = dir;
                var path = dir;
                switch (destFileType)
                {
                    case DestFileType.LCC:
                        break;
                    case DestFileType.PLY:
                        path = dir +"/" + fileName;
                        break;
                }
                m_renderer.Export(path, OnExportCallback, destFileType);
            }
            catch (Exception e)
            {
                Debug.LogError("导出" + dir + "失败！");
                Debug.LogException(e);
                Loom.QueueOnMainThread(() =>
                {
                    OnExportCompleteHandler?.Invoke(_saveDestFileType, _saveTempDir, false);
                });
            }
        }

        private void OnExportCallback()
        {
            Debug.Log("OnExportCallback complete");
            Loom.QueueOnMainThread(() =>
            {
                OnExportCompleteHandler?.Invoke(_saveDestFileType, _saveTempDir, true);
            });
        }
        
        public void SetRenderAll(bool renderAll = true)
        {
            Debug.Log($"SetRenderAll:{renderAll}");
            m_renderer.SetRenderAll(renderAll);
        }

        public void SetMaxRenderSplat(int maxSplats)
        {
            m_LCCManager.SetMaxRenderSplat(maxSplats);
        }

        public void SetStartLod(int lod = 0)
        {
            Debug.Log($"SetStartLod:{lod}");
            m_renderer.SetStartLod(lod);
        }

        public void SetMaxSplats(int maxSplats = 10000000)
        {
            Debug.Log($"SetMaxSplats:{maxSplats}");
            m_renderer.SetMaxSplats(maxSplats);
        }

        public void SetMaxDistance(float maxDistance)
        {
            Debug.Log($"SetMaxDistance:{maxDistance}");
            m_renderer.SetMaxDistance(maxDistance);
        }

        /// <summary>
        /// Uses the SOG splat count from LCCData, so it needs LCCData to be loaded;
        /// GPUMemoryFullRenderable catches the failure when it is not.
        /// </summary>
        public int GetDecompressSplatsSizeOnGPU()
        {
            var splatsCount = _lccData.GetSplatsCount((int)SourceType.SRC_SOG);
            // The estimate is 32 * 5 + 64 * 3 = 352 bytes per splat. For example, 10,000,000
            // splats give 3,520,000,000 / 1024 / 1024 ≈ 3357 MB. The product is computed in long,
            // as an int would overflow above about 6.1 million splats.
            var mbSize = (int) (((long)splatsCount * 32 * 5 + (long)splatsCount * 64 * 3) / 1024 / 1024);
            
            Debug.Log($"splatsCount:{splatsCount}, mbSize:{mbSize}");
            return mbSize;
        }

        /// <summary>
        /// A scene counts as fully loadable when its SOG count is under
        /// Const.LCC_FULL_LOAD_SPLAT_COUNT, or when it has an SPZ variant under that limit. A scene
        /// without LCCData never does.
        /// </summary>
        public bool SplatsCountFullLoadable()
        {
            if (_lccData == null)
            {
                return false;
            }
            var sogSplatsCount = _lccData.GetSplatsCount((int) SourceType.SRC_SOG);
            var spzSplatsCount = _lccData.GetSplatsCount((int) SourceType.SRC_SPZ);
            
            return sogSplatsCount < Const.LCC_FULL_LOAD_SPLAT_COUNT || (spzSplatsCount > 0 && spzSplatsCount < Const.LCC_FULL_LOAD_SPLAT_COUNT);
        }
        
        /// <summary>
        /// Compares maxRate of the graphics memory with the estimate from
        /// GetDecompressSplatsSizeOnGPU: 8192 MB × 0.8 = 6553.6 MB is more than 3357 MB, so the
        /// result is true. Any exception gives false.
        /// </summary>
        public bool GPUMemoryFullRenderable(float maxRate = 0.8f)
        {
            //获取显卡信息 mb
            try
            {
                var memorySize = AppMgr.Instance.GetGraphicsMemorySize();
                var decompressSplatsSize = GetDecompressSplatsSizeOnGPU();
                Debug.Log($"memorySize:{memorySize}mb, maxRate:{maxRate}, memorySize:{memorySize*maxRate}mb, decompressSize:{decompressSplatsSize}mb");
                return memorySize * maxRate > decompressSplatsSize;
            }
            catch (Exception e)
            {
                Debug.LogError("RenderAllable fail");
                Debug.LogException(e);
            }

            return false;
        }
        
        /// <summary>
        /// The stored transform is relative to AppMgr's right-hand Z-up root, so it is combined
        /// with that root's matrix and decomposed into world values. The Position, Rotation and
        /// Scale setters also move the collider root. Without attributes, or when reading them
        /// throws, the object goes to the root's origin with identity rotation, or m_PLYRotation
        /// for SPZ sources.
        /// </summary>
        public void ResetLCCTransform()
        {
            Matrix4x4 transformMatrix;
            try
            {
                if (_lccAttrs != null)
                {
                    Debug.Log($"SourceType:{SourceType}");
                    //修正之前记录的scale
                    if (SourceType != SourceType.SRC_SPZ && _lccAttrs.version == "1.0")
                    {
                        var beforeScale = _lccAttrs.transform.scale.ToVector3();
                        // Version "1.0" non-SPZ attributes with a scale of (1, -1, 1) have their y
                        // scale set to 1, and the version is raised to "1.0.1" before saving, so
                        // the change is made only once per file. y and z are truncated to int, so
                        // a y of -1.4 also matches.
                        if (beforeScale.x == 1 && (int)beforeScale.y == -1 && (int)beforeScale.z == 1)
                        {
                            _lccAttrs.transform.scale[1] = 1;
                            _lccAttrs.version = "1.0.1";
                            //刷新文件
                            SaveLCCAtts();
                        }
                    }
                    transformMatrix = Matrix4x4.TRS(_lccAttrs.transform.position.ToVector3(),
                        _lccAttrs.transform.rotation.ToQuaternion(), _lccAttrs.transform.scale.ToVector3());
                    var localToWorldMatrix = AppMgr.Instance.RightHandZUpTrans.localToWorldMatrix * transformMatrix;

                    localToWorldMatrix.DecomposeMatrix(out var posi, out var rotation, out var scale);
                    Position = posi;
                    Rotation = rotation;
                    Scale = scale;
                    return;
                }
            }
            catch (Exception)
            {
                Debug.LogWarning("there is no lcc transform data");
            }
            var rot = Quaternion.identity;
            if (SourceType == SourceType.SRC_SPZ)
            {
                rot = Quaternion.Euler(m_PLYRotation);
            }
            //ply use rpy = (-110,0,0)
            transformMatrix = Matrix4x4.TRS(Vector3.zero, 
                rot, Vector3.one);
            var tempMatrix = AppMgr.Instance.RightHandZUpTrans.localToWorldMatrix * transformMatrix;

            tempMatrix.DecomposeMatrix(out var position, out var quaternion, out var s);
            Position = position;
            Rotation = quaternion;
            Scale = s;
        }
        
        /// <summary>
        /// Toggles the collider without changing _collisionable or AppMgr's status, so a later
        /// Collisionable assignment or a reload restores the recorded state. It does nothing when
        /// no collision source exists.
        /// </summary>
        public void SetCollisionSilence(bool collisionable)
        {
            if (!HasCollision)
            {
                return;
            }
            if (_sdkSupportCollision)
            {
                SetColliderEnabled(collisionable);
            }
            else
            {
                _collisionTrans.gameObject.SetActive(collisionable);
            }
        }
        
        /// <summary>
        /// Click state used by Update: the time and position of the last left-button press, and the
        /// time of the last raycast.
        /// </summary>
        private float _lastRaycastTime;
        private float _pressDownTime;
        private Vector3 _pressPos;
        /// <summary>
        /// A click counts when it is released within 0.5 s of the press, moves no more than 10
        /// pixels and comes at least 0.2 s after the last raycast. A press at t = 10.0 at (100,
        /// 100) with release at t = 10.3 at (104, 103) raycasts. The hit position goes out as the
        /// RAYCAST_LCC notification.
        /// </summary>
        void Update()
        {
            if (!Raycastable)
            {
                return;
            }

            var mousePosition = Input.mousePosition;

            if (Input.GetMouseButtonDown(0))
            {
                // 检查是否点击到UI
                if (UIUtil.IsPointerOverUIObject(mousePosition))
                {
                    Debug.Log("click ui !");
                    return;
                }
                _pressDownTime = Time.time;
                _pressPos = mousePosition;
            }
            if (Input.GetMouseButtonUp(0))
            {
                //长按不触发射线检测
                if (Time.time - _pressDownTime >= 0.5f)
                {
                    return;
                }
                if (Time.time - _lastRaycastTime < 0.2f)
                {
                    return;
                }
                if (Vector3.Distance(_pressPos, mousePosition) > 10f)
                {
                    return;
                }
                Debug.Log("click to get point");
                // When the renderer handles collision, the mesh raycast is tried first and the
                // bounds raycast is the fallback; otherwise only the bounds raycast is used.
                if (_sdkSupportCollision)
                {
                    if (RaycastMesh(mousePosition, out var meshHit))
                    {
                        Debug.Log($"RaycastMesh get point {meshHit.hitPos}");
                        
                        Facade.Instance.SendNotification(Const.RAYCAST_LCC, meshHit.hitPos);
                    }
                    else if (m_LCCManager.Raycast(mousePosition, out meshHit))
                    {
                        Debug.Log($"get point {meshHit.hitPos}");
                        
                        Facade.Instance.SendNotification(Const.RAYCAST_LCC, meshHit.hitPos);
                    }
                }
                else
                {
                    if (m_LCCManager.Raycast(mousePosition, out var boundsHit))
                    {
                        Debug.Log($"get point {boundsHit.hitPos}");
                        
                        Facade.Instance.SendNotification(Const.RAYCAST_LCC, boundsHit.hitPos);
                    }
                }
                // Updated after every accepted click, even when nothing was hit.
                _lastRaycastTime = Time.time;
            }
        }

        /// <summary>
        /// 将世界空间下的坐标系转到lcc对象空间坐标系
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public Vector3 WorldToLCCObjectSpace(Vector3 point)
        {
            return transform.worldToLocalMatrix.MultiplyPoint(point);
        }
        public Quaternion WorldToLCCObjectSpace(Quaternion quaternion)
        {
            var rotationMatrix = Matrix4x4.TRS(Vector3.zero, quaternion, Vector3.one);
            (transform.worldToLocalMatrix * rotationMatrix).DecomposeMatrixRotation(out var objectRotation);
            return objectRotation;
        }

        /// <summary>
        /// 将lcc对象空间坐标系转到世界坐标系
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public Vector3 LCCObjectToWorldSpace(Vector3 point)
        {
            return transform.localToWorldMatrix.MultiplyPoint(point);
        }
        public Quaternion LCCObjectToWorldSpace(Quaternion quaternion)
        {
            var rotationMatrix = Matrix4x4.TRS(Vector3.zero, quaternion, Vector3.one);
            (transform.localToWorldMatrix * rotationMatrix).DecomposeMatrixRotation(out var worldRotation);
            return worldRotation;
        }

        /// <summary>
        /// Runs 1 s after a PLY load that found no attrs.lcp. It writes new attributes to BaseDir
        /// and replaces _lccAttrs once the GUID request answers.
        /// </summary>
        private void GenerateLcpAttrsForPLY()
        {
            GenerateLCCAttrs(PLYName, BaseDir, true, SourceType == SourceType.SRC_SPZ,lccAttrs =>
            {
                _lccAttrs = lccAttrs;
            });
        }

        /// <summary>
        /// Captures thumb.jpg into BaseDir, stores that file name in the attributes and saves them;
        /// returns false if the capture or the save fails, or if no attributes are loaded.
        /// </summary>
        public bool GenerateThumbnail()
        {
            var baseDir = BaseDir;
            var thumbnailPath = GenerateThumbnail(baseDir);
            
            if (!string.IsNullOrEmpty(thumbnailPath) && _lccAttrs != null)
            {
                _lccAttrs.thumbnail = thumbnailPath;
                if (SaveLCCAtts(baseDir, _lccAttrs))
                {
                    Debug.LogGreen("生成新的缩略图，并保存到lcp文件");
                    return true;
                }
            }

            return false;
        }
        
        public void GenerateThumbnail(Action<bool> complete)
        {
            var baseDir = BaseDir;
            GenerateThumbnail(baseDir, thumbnailPath =>
            {
                if (!string.IsNullOrEmpty(thumbnailPath) && _lccAttrs != null)
                {
                    _lccAttrs.thumbnail = thumbnailPath;
                    if (SaveLCCAtts(baseDir, _lccAttrs))
                    {
                        Debug.LogGreen("生成新的缩略图，并保存到lcp文件");
                        complete?.Invoke(true);
                        return;
                    }
                }

                complete?.Invoke(false);
            });
        }

        /// <summary>
        /// Returns only the file name, which is relative to baseDir, or an empty string when the
        /// capture fails.
        /// </summary>
        public string GenerateThumbnail(string baseDir)
        {
            var thumbnail = "thumb.jpg";
            var result = AppMgr.Instance.CaptureCamera(new Rect(0, 0, 1501.8f, 1080),
                Path.Combine(baseDir, thumbnail));
            if (!result)
            {
                thumbnail = string.Empty;
            }

            return thumbnail;
        }
        
        public void GenerateThumbnail(string baseDir, Action<string> complete)
        {
            var thumbnail = "thumb.jpg";
            AppMgr.Instance.CaptureCamera(new Rect(0, 0, 1501.8f, 1080),
                Path.Combine(baseDir, thumbnail),result =>
                {
                    complete?.Invoke(result ? thumbnail : string.Empty);
                });
        }

        /// <summary>
        /// The thumbnail is captured into BaseDir straight away; the attributes are built, saved to
        /// baseDir and passed to complete only inside the GUID request callback.
        /// </summary>
        public void GenerateLCCAttrs(string sceneName, string baseDir, bool generateThumbnail = true, bool ply = true, Action<LCCAttrs> complete = null)
        {
            var thumbnail = generateThumbnail ? GenerateThumbnail(BaseDir) : string.Empty;
            GenerateGUID(guid =>
            {
                var lccAttrs = GenerateLCCAttrs(sceneName, thumbnail, guid, ply);
                SaveLCCAtts(baseDir, lccAttrs);
            
                complete?.Invoke(lccAttrs);
            });
        }
        
        /// <summary>
        /// Uses the server's GUID when the response status is 200 and the GUID is not empty, and
        /// otherwise a locally generated lower-case GUID, so complete receives a non-empty value
        /// whenever the request reports back.
        /// </summary>
        public void GenerateGUID(Action<string> complete)
        {
            NetworkUtility.CreateGetHTTPRequest<GUIDData>(apiResult =>
                {
                    var guid = string.Empty;
                    if (apiResult.code == NetConfig.STATUS_200)
                    {
                        guid = apiResult.data.guid; 
                    }

                    if (string.IsNullOrEmpty(guid))
                    {
                        guid = Guid.NewGuid().ToString().ToLower();
                    }
                    complete?.Invoke(guid);
                }, NetConfig.GENERATE_GUID).
                Send();
        }

        /// <summary>
        /// Resets only the version, description, modified flag and both timestamps; name, GUID,
        /// transform and the other fields keep their values.
        /// </summary>
        public void InitializeLCCAttrs(LCCAttrs target)
        {
            var startTime = DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss");
            target.version = Const.LCP_VERSION;
            target.description = "DordaTra all right reserved";
            target.sceneModified = false;
            target.createTime = startTime;
            target.modifyTime = startTime;
        }

        /// <summary>
        /// The stored transform is the inverse mapping of ResetLCCTransform: the object's world
        /// matrix is expressed relative to the right-hand Z-up root, so loading these attributes
        /// puts the object back where it is now. Only non-PLY attributes get a default spawn point.
        /// </summary>
        public LCCAttrs GenerateLCCAttrs(string sceneName, string thumbnail, string guid, bool ply = true)
        {
            var startTime = DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss");
            LCCAttrs attrs = new LCCAttrs()
            {
                version = Const.LCP_VERSION,
                name = sceneName,
                guid = guid,
                thumbnail = thumbnail,
                description = "DordaTra all right reserved",
                sceneModified = false,
                createTime = startTime,
                modifyTime = startTime
            };
            var rot = Quaternion.identity;
            if (ply)
            {
                rot = Quaternion.Euler(m_PLYRotation);
            }
            else
            {
                attrs.spawnPoint = new SpawnPoint()
                {
                    position = AppMgr.Instance.ToRightHandZUp(new Vector3(0, 1.6f, 0)).ToArray(),
                    rotation = AppMgr.Instance.ToRightHandZUp(Quaternion.Euler(Vector3.zero)).ToArray()
                };                
            }

            var localToWorldMatrix = transform.localToWorldMatrix; 
            var toLocalMatrix = AppMgr.Instance.RightHandZUpTrans.localToWorldMatrix.inverse * localToWorldMatrix;
            toLocalMatrix.DecomposeMatrix(out var position, out var quaternion, out var localScale);
            
            attrs.transform = new Transform()
            {
                position = position.ToArray(),
                rotation = quaternion.ToArray(),
                scale = localScale.ToArray()
            };

            return attrs;
        }

        /// <summary>
        /// Saves the object's current placement and the camera's current position and rotation as
        /// the spawn point into BaseDir/attrs.lcp; returns false without loaded attributes.
        /// </summary>
        public bool SavePLYTransform()
        {
            if (_lccAttrs == null)
            {
                return false;
            }
            var localToWorldMatrix = Instance.transform.localToWorldMatrix; 
            var toLocalMatrix = AppMgr.Instance.RightHandZUpTrans.localToWorldMatrix.inverse * localToWorldMatrix;
            toLocalMatrix.DecomposeMatrix(out var position,out var rotation, out var localScale);

            _lccAttrs.transform.position = position.ToArray();
            _lccAttrs.transform.rotation = rotation.ToArray();
            _lccAttrs.transform.scale = localScale.ToArray();
            _lccAttrs.spawnPoint = new SpawnPoint()
            {
                position = AppMgr.Instance.CameraPosRightUpZ.ToArray(),
                rotation = AppMgr.Instance.CameraRotationRightUpZ.ToArray(),
            };
            return SaveLCCAtts();
        }

    #region 碰撞体解析

        /// <summary>
        /// Background task started by the collision upgrade prompt and polled by
        /// CheckCollisionUpgradeCoroutine.
        /// </summary>
        private Task<bool> _upgradeCollisionTask;
        /// <summary>
        /// When an old collision.bin exists without collision.lci, the user is asked first.
        /// Accepting runs the native split on the thread pool and shows a loading view, and the
        /// other callback starts the load straight away. Both routes end in
        /// CollisionUpgradeHandler, so the render load starts once either way.
        /// </summary>
        private void CheckCollisionNeedUpgrade()
        {
            var path = BaseDir + "/collision.bin";
            var newPath = BaseDir + "/collision.lci";
            if (File.Exists(path) && !File.Exists(newPath))
            {
                MessageBoxView.ShowWhetherMessage(ScriptLocalization.COMMON_UPGRADE_TIP_TITLE,
                    I2.Loc.LocalizationManager.GetTranslation("COMMON_COLLISION_UPGRADE_TIP"), () =>
                    {
                        _upgradeCollisionTask = Task.Run<bool>(UpgradeCollisionExecutor);
                        StartCoroutine(nameof(CheckCollisionUpgradeCoroutine));
                        LoadingController.Instance.OpenLoadingViewRotating();
                    }, CollisionUpgradeHandler);
            }
            else
            {
                CollisionUpgradeHandler();
            }
        }

        /// <summary>
        /// Runs on the thread pool and touches only LCCData, the files and native code; it returns
        /// false when LCCData was not loaded.
        /// </summary>
        private bool UpgradeCollisionExecutor()
        {
            if (_lccData != null)
            {
                var path = BaseDir + "/collision.bin";
                var newPath = BaseDir + "/collision.lci";
                System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
                sw.Start();
                var sliceResult = meshSplitWrapper(
                    _lccData.boundingBox.min,
                    _lccData.boundingBox.max,
                    _lccData.cellLengthX,
                    _lccData.cellLengthY,
                    path, 
                    newPath);
                sw.Stop();
                Debug.Log($"meshSplit:{sliceResult > 0},cost time:{sw.ElapsedMilliseconds}ms");
                return sliceResult > 0;
            }

            return false;
        }

        /// <summary>
        /// Polls once per frame. After the task finishes, the loading view is closed and the render
        /// load is started whether the upgrade succeeded or failed.
        /// </summary>
        private IEnumerator CheckCollisionUpgradeCoroutine()
        {
            while (true)
            {
                if (_upgradeCollisionTask.IsCompleted)
                {
                    if (_upgradeCollisionTask.Result)
                    {
                        Debug.LogGreen("碰撞体升级成功！");
                    }
                    else
                    {
                        Debug.LogRed("碰撞体升级失败！");
                    }
                    Debug.Log("Collision upgrade complete ");
                    break;
                }
                yield return null;
            }

            LoadingController.Instance.CloseLoadingView();
            CollisionUpgradeHandler();
            _upgradeCollisionTask.Dispose();
            _upgradeCollisionTask = null;
        }

        /// <summary>
        /// Needs a collider.simpleMesh.path in the attributes, resolved relative to BaseDir;
        /// without one it returns, and HasCollision stays false from LCCLoadedHandler. The file is
        /// parsed on the thread pool, and the mesh is built later on the main thread.
        /// </summary>
        [ContextMenu("GenerateCollision")]
        public void GenerateCollision()
        {
            if (_lccAttrs == null || _lccAttrs.collider == null || _lccAttrs.collider.simpleMesh == null
                || string.IsNullOrEmpty(_lccAttrs.collider.simpleMesh.path))
            {
                return;
            }
            _collisionPath = Path.Combine(BaseDir, _lccAttrs.collider.simpleMesh.path);
            _readCollisionTask = Task.Run(ReadCollisionFile);
            StartCoroutine(nameof(CheckReadCollisionCoroutine));
        }

        private string _collisionPath;
        private Task _readCollisionTask;
        /// <summary>
        /// Waits each frame for the parse task, then builds the collider on the main thread, where
        /// Unity objects can be created.
        /// </summary>
        private IEnumerator CheckReadCollisionCoroutine()
        {
            while (true)
            {
                if (_readCollisionTask.IsCompleted)
                {
                    Debug.Log("ReadCollisionFile success ");
                    break;
                }
                yield return null;
            }
            // A file that fails to parse is logged and gives no collision.
            if (_readCollisionTask.IsFaulted)
            {
                Debug.LogException(_readCollisionTask.Exception);
                _vertices = null;
            }
            GenerateMeshCollider(_vertices, _indices);
            _readCollisionTask.Dispose();
            _readCollisionTask = null;
        }

        /// <summary>
        /// Written by ReadCollisionFile in the background and read by GenerateMeshCollider only
        /// after that task has completed; the HasCollision setter clears them when collision goes
        /// away.
        /// </summary>
        private Vector3[] _vertices;
        private int[] _indices;
        private UnityEngine.Transform _collisionTrans;

        /// <summary>
        /// Parses the collision file as PLY. The x, y and z properties of "vertex" and the
        /// vertex_indices list of "face" are registered first, and plyFile.Read then fills both in
        /// one pass over the stream. The header dump is logging only.
        /// </summary>
        private void ReadCollisionFile()
        {
            if (File.Exists(_collisionPath))
            {
                System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
                sw.Start();
                var loadBytes = File.ReadAllBytes(_collisionPath);
                sw.Stop();
                Debug.Log($"read ply file cost:{sw.ElapsedMilliseconds}");
                sw.Restart();
                MemoryStream dataStream = new MemoryStream(loadBytes);
                var plyFile = new PlyFile();

                plyFile.ParseHeader(dataStream);

                Debug.Log("[ply_header] Type: " + (plyFile.IsBinaryFile() ? "binary" : "ascii"));

                foreach (var c in plyFile.GetComments())
                    Debug.Log("\t[ply_header] Comment: " + c);
                foreach (var c in plyFile.GetInfo())
                    Debug.Log("\t[ply_header] Info: " + c);

                foreach (var e in plyFile.GetElements())
                {
                    var plyHeaderString = new StringBuilder("\t[ply_header] element: " + e.Name + "(" + e.Size + ")");
                    foreach (var p in e.Properties)
                    {
                        plyHeaderString.Append("\t[ply_header] \tproperty: " + p.Name + " (type=" + PlyHelper.PropertyTable[p.PropertyType].Str + ")");
                        if (p.IsList) plyHeaderString.Append(" (list_type=" + PlyHelper.PropertyTable[p.ListType].Str + ")");
                    }
                    Debug.Log(plyHeaderString.ToString());
                }

                sw.Stop();
                Debug.Log($"read ply file header cost:{sw.ElapsedMilliseconds}");
                sw.Restart();

                PlyData vertices = plyFile.RequestPropertiesFromElement("vertex", new List<string>() { "x", "y", "z" });
                sw.Stop();
                Debug.Log($"read ply file vertex data cost:{sw.ElapsedMilliseconds}");
                sw.Restart();
                PlyData faces = plyFile.RequestPropertiesFromElement("face", new List<string>() { "vertex_indices" });
                plyFile.Read(dataStream);
                sw.Stop();
                Debug.Log($"read ply file vertex_indices data cost:{sw.ElapsedMilliseconds}");
                sw.Restart();

                //顶点
                if (vertices != null)
                {
                    Debug.Log($"\tRead {vertices.Count} total vertices,byte size:{vertices.Buffer.SizeBytes()}");

                    // Each vertex is read as three consecutive 32-bit floats in x, y, z order.
                    MBinaryReader rw = new MBinaryReader(vertices.Buffer.Get());
                    _vertices = new Vector3[vertices.Count];
                    for (int i = 0; i < vertices.Count; i++)
                    {
                        Vector3 pos = Vector3.zero;
                        pos.x = rw.ReadSingle();
                        pos.y = rw.ReadSingle();
                        pos.z = rw.ReadSingle();
                        _vertices[i] = pos;
                    }
                    rw.Close();
                    rw = null;
                }

                if (faces != null)
                {
                    Debug.Log($"\tRead {faces.Count} total faces (triangles),byte size:{faces.Buffer.SizeBytes()}");

                    MBinaryReader rw = new MBinaryReader(faces.Buffer.Get());
                    // Each triangle is stored twice, once as read and once in reverse order, so
                    // iCount is six per face. With two faces, slots 0–2 are read, slots 3–5 get
                    // copies of 2, 1 and 0, slots 6–8 are read, and slots 9–11 get copies of 8, 7
                    // and 6; i then reaches 12 and the loop stops.
                    var iCount = faces.Count * 3 * 2;
                    _indices = new int[iCount];
                    for (int i = 0; i < iCount; i++)
                    {
                        //三角形双面开启
                        if (i > 0 && i % 3 == 0)
                        {
                            _indices[i] = _indices[i - 1];
                            _indices[i + 1] = _indices[i - 2];
                            _indices[i + 2] = _indices[i - 3];
                            //循环内集体加3
                            i += 3;
                            if (i >= iCount)
                            {
                                break;
                            }
                        }
                        // Only 32-bit signed and unsigned indices are read; unsigned values are
                        // cast to int.
                        switch (faces.T)
                        {
                            case TinyplyCSharp.Type.INT32:
                                _indices[i] = rw.ReadInt32();
                                break;
                            case TinyplyCSharp.Type.UINT32:
                                _indices[i] = (int)rw.ReadUInt32();
                                break;
                        }
                    }
                    rw.Close();
                    rw = null;
                }
                sw.Stop();
                Debug.Log($"deal ply file cost:{sw.ElapsedMilliseconds}");
            }
            else
            {
                // This runs on a thread-pool task through Task.Run, so HasCollision, whose setter
                // calls Destroy and AppMgr, is not set here: with _vertices null,
                // GenerateMeshCollider sets it to false on the main thread.
                _vertices = null;
            }
        }

        /// <summary>
        /// Missing vertices or indices switch collision off. Otherwise any previous collision
        /// object is replaced, and setting HasCollision at the end also activates it through
        /// Collisionable.
        /// </summary>
        private void GenerateMeshCollider(Vector3[] vertices, int[] indices)
        {
            if (vertices == null || indices == null)
            {
                HasCollision = false;
                return;
            }
            if (_collisionTrans)
            {
                Destroy(_collisionTrans.gameObject);
            }

            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            GameObject collider = new GameObject("collision");
            _collisionTrans = collider.transform;
            // The object is parented with worldPositionStays false, so its local transform stays
            // identity and object-space vertices line up with the scene through m_ColliderRoot.
            _collisionTrans.SetParent(m_ColliderRoot, false);

            Mesh mesh = new Mesh();
            mesh.vertices = vertices;
            // The 32-bit index format is set before the triangles are assigned, so meshes with
            // more than 65535 vertices accept their indices.
            mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            Debug.Log($"1 generate mesh collider cost:{sw.ElapsedMilliseconds}");
            sw.Restart();

            mesh.triangles = indices;
            Debug.Log($"2 generate mesh collider cost:{sw.ElapsedMilliseconds}");
            sw.Restart();

            mesh.RecalculateBounds();
            Debug.Log($"3 generate mesh collider cost:{sw.ElapsedMilliseconds}");
            sw.Restart();

            mesh.RecalculateNormals();
            Debug.Log($"4 generate mesh collider cost:{sw.ElapsedMilliseconds}");
            sw.Restart();

            collider.AddComponent<MeshFilter>().mesh = mesh;
            Debug.Log($"5 generate mesh collider cost:{sw.ElapsedMilliseconds}");
            sw.Restart();

            var mr = collider.AddComponent<MeshRenderer>();
            mr.material = m_ColliderMat;
            var mc = collider.AddComponent<MeshCollider>();
            try
            {
                // Cooking options are set inside try, so a failure here is logged and the collider
                // is still kept.
                mc.cookingOptions = MeshColliderCookingOptions.CookForFasterSimulation |
                                    MeshColliderCookingOptions.EnableMeshCleaning |
                                    MeshColliderCookingOptions.WeldColocatedVertices;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            Debug.Log($"6 generate mesh collider cost:{sw.ElapsedMilliseconds}");
            sw.Restart();
            // The mesh is used only for collision, so its renderer is turned off after being set
            // up.
            mr.enabled = false;
            sw.Stop();
            Debug.Log($"7 generate mesh collider cost:{sw.ElapsedMilliseconds}");
            HasCollision = true;
        }

        #endregion
    }
}
