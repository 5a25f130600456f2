/*
 * Manages a set of linked LCC spaces kept under TransitionDir. A JSON index, transition.lct, lists
 * spaces by guid, and each space's files live in a subfolder named after its guid. Many methods
 * return early or do nothing while no transition is loaded, so LoadLCCTransition comes first.
 * Opening a space resolves its .lcc file and passes it to LCCCtrlMgr.SetFilePath. Edits to spaces
 * and links go through LCCTransition, raise OnLinkModifiedHandler, and persist only when
 * SaveLCCTransition runs. ExistSpace and GenerateNewLCCAttrs read or create a space's attribute
 * file and report through callbacks.
 */
using Newtonsoft.Json;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using DordaTra.LCC.App;
using DordaTra.LCC.Model;
using DordaTra.LCC.Res;
using DordaTra.LCC.UI.View;

namespace DordaTra.LCC.UI.Controller
{
    public class TransitionController : SingletonMono<TransitionController>
    {
        public const string TRANSITION_LCT = "transition.lct";
        /// <summary>
        /// Root folder for the index and every space folder. It must be set before any load, save,
        /// open or copy, because every path is built from it.
        /// </summary>
        public string TransitionDir { get; set; }
        private TransitionStatus _transitionStatus;
        public TransitionStatus TransitionStatus
        {
            get => _transitionStatus;
            // Edit selects the editor, View the viewer, and None the pure mode. If no
            // TransitionView exists, only the stored status changes.
            set
            {
                _transitionStatus = value;
                var transitionView = BaseView.Get<TransitionView>();
                switch (value)
                {
                    case TransitionStatus.Edit:
                        transitionView?.SwitchToEditor();
                        break;
                    case TransitionStatus.View:
                        transitionView?.SwitchToViewer();
                        break;
                    case TransitionStatus.None:
                        transitionView?.SwitchToPure();
                        break;
                    default:
                        break;
                }
            }
        }
        private LCCTransition _lccTransition;
        public LCCTransition LCCTransition { get => _lccTransition; }
        private LCCTransitionSpace _currentLCCTransitionSpace;
        public LCCTransitionSpace CurrentLCCTransitionSpace { get => _currentLCCTransitionSpace; }

        /// <summary>
        /// True in both Edit and View modes.
        /// </summary>
        public bool IsTransitioning { get => _transitionStatus != TransitionStatus.None; }

        /// <summary>
        /// Raised after every add, replace or remove call, even when no transition is loaded and
        /// nothing changed.
        /// </summary>
        public event System.Action OnLinkModifiedHandler;

        // Awake is called when the script instance is being loaded.
        void Awake()
        {
            Instance = this;
        }

        // Start is called before the first frame update
        void Start()
        {
        }

        private void OnDestroy()
        {

        }

        /// <summary>
        /// Unlike OpenTransitionSpace, this records the master as the current space itself and
        /// leaves camera operation unchanged.
        /// </summary>
        public void OpenMasterTransitionSpace()
        {
            if (_lccTransition == null)
                return;
            var masterSpace = _lccTransition.GetMasterTransitionSpace();
            if (masterSpace != null)
            {
                var dir = Path.Combine(Path.Combine(this.TransitionDir, masterSpace.guid));
                // When lccFileName is null, the name falls back to Const.LCC_META_FILE, giving
                // TransitionDir/<guid>/<LCC_META_FILE>.
                string lccfile = Path.Combine(dir, masterSpace.lccFileName ?? Const.LCC_META_FILE);
                if (!File.Exists(lccfile))
                {
                    Debugger.LogError("file " + lccfile + " not exist！");
                    // If the named file is missing, the first top-level *.lcc file in the space
                    // folder is used instead.
                    var files = Directory.GetFiles(dir, "*.lcc", SearchOption.TopDirectoryOnly);
                    if (files == null || files.Length <= 0)
                        return;
                    lccfile = files[0];
                }
                // The current space is set only after a file to open has been found.
                _currentLCCTransitionSpace = masterSpace;
                LCCCtrlMgr.Instance.SetFilePath(lccfile);
            }
        }

        /// <summary>
        /// If the open fails, the previous space stays current.
        /// </summary>
        public void SwitchTransitionSpace(string guid)
        {
            if (OpenTransitionSpace(guid))
            {
                _currentLCCTransitionSpace = _lccTransition.GetTransitionSpace(guid);
            }
        }

        public bool OpenTransitionSpace(string guid)
        {
            if (_lccTransition == null)
                return false;
            var target = _lccTransition.GetTransitionSpace(guid);
            if (target != null)
            {
                var dir = Path.Combine(Path.Combine(this.TransitionDir, target.guid));
                string lccfile = Path.Combine(dir, target.lccFileName ?? Const.LCC_META_FILE);
                if (!File.Exists(lccfile))
                {
                    Debugger.LogError("file " + lccfile + " not exist！");
                    var files = Directory.GetFiles(dir, "*.lcc", SearchOption.TopDirectoryOnly);
                    if (files == null || files.Length <= 0)
                        return false;
                    lccfile = files[0];
                }
                // Camera operation is turned off before the new file is set, and SetFilePath's
                // result becomes this method's result.
                AppMgr.Instance.CameraOperateEnable = false;
                return LCCCtrlMgr.Instance.SetFilePath(lccfile);
            }
            return false;
        }

        /// <summary>
        /// Both branches open the view, so hiding switches it to pure mode rather than closing it.
        /// </summary>
        public void ShowTransition(bool show)
        {
            if (show)
            {
                TransitionView.OpenView();
                TransitionStatus = TransitionStatus.Edit;
            }
            else
            {
                TransitionView.OpenView();
                TransitionStatus = TransitionStatus.None;
            }
        }

        /// <summary>
        /// Returns false if the file is missing or reading or parsing throws. In both cases the
        /// previously loaded transition is kept.
        /// </summary>
        public bool LoadLCCTransition()
        {
            //加载
            var path = TransitionDir + "/" + TRANSITION_LCT;
            try
            {
                if (File.Exists(path))
                {
                    var text = File.ReadAllText(path, System.Text.Encoding.UTF8);
                    _lccTransition = JsonConvert.DeserializeObject<LCCTransition>(text);
                    return true;
                }
                Debugger.LogWarning("lcp file " + path + " is not exists!");
            }
            catch (System.Exception e)
            {
                Debugger.LogError("read config " + path + " fail!");
                Debugger.LogException(e);
            }
            return false;
        }

        public bool SaveLCCTransition()
        {
            var path = TransitionDir + "/" + TRANSITION_LCT;
            try
            {
                if (_lccTransition != null)
                {
                    string text = JsonConvert.SerializeObject(_lccTransition);
                    // Arrays holding a single null are written as empty, so "[null]" is saved as
                    // "[]".
                    text = text.Replace("[null]", "[]");
                    File.WriteAllText(path, text, System.Text.Encoding.UTF8);
                    // Nothing is written, and false is returned, when no transition is loaded.
                    return true;
                }
            }
            catch (System.Exception e)
            {
                Debugger.LogError("write LCC Transition " + path + " fail!");
                Debugger.LogException(e);
            }
            return false;
        }

        public LCCTransitionSpace GetTransitionSpace(string guid)
        {
            if (_lccTransition != null)
            {
                return _lccTransition.GetTransitionSpace(guid);
            }
            return null;
        }

        public bool AnyLinkExist()
        {
            return _lccTransition != null && _lccTransition.AnyLinkExist();
        }

        /// <summary>
        /// forceAdd is passed through unchanged to LCCTransition.AddOrReplaceTransitionSpace.
        /// </summary>
        public void AddOrReplaceTransitionData(LCCTransitionSpace target, bool forceAdd = false)
        {
            if (_lccTransition != null)
            {
                _lccTransition.AddOrReplaceTransitionSpace(target, forceAdd);
            }
            OnLinkModifiedHandler?.Invoke();
        }

        public void RemoveTransitionSpace(string guid)
        {
            if (_lccTransition != null)
            {
                _lccTransition.RemoveTransitionSpace(guid);
            }
            OnLinkModifiedHandler?.Invoke();
        }

        public void RemoveTransitionLinkData(string fromGuid, string toGuid)
        {
            if (_lccTransition != null)
            {
                _lccTransition.RemoveTransitionLinkData(fromGuid, toGuid);
            }
            OnLinkModifiedHandler?.Invoke();
        }

        /// <summary>
        /// 获取是否存在当前场景，如果本地没有lcp的，将自动生成lcp文件(如有其他操作，需回到主线程执行)
        /// </summary>
        /// <param name="path"></param>
        /// <param name="complete"></param>
        public void ExistSpace(string path, System.Action<bool, LCCAttrs> complete)
        {
            // The attribute file, Const.ATTRS_LCP, sits in the same folder as the given path.
            var attsFile = Path.Combine(ResUtil.GetDirectoryByPath(path), Const.ATTRS_LCP);
            if (File.Exists(attsFile))
            {
                var atts = LCCCtrlMgr.Instance.LoadLCCAtts(attsFile);
                if (atts != null)
                {
                    // A new guid cannot already be in the transition, so complete reports false.
                    // It runs inside GenerateGUID's callback, after the new guid is saved next to
                    // path.
                    if (string.IsNullOrEmpty(atts.guid))
                    {//如没有guid，创建guid，保存到lcp文件
                        Debugger.LogRed("不存在guid，生成新的guid并保存");
                        LCCCtrlMgr.Instance.GenerateGUID((string guid) =>
                        {
                            atts.guid = guid;
                            var fileInfo = new FileInfo(path);
                            if (LCCCtrlMgr.Instance.SaveLCCAtts(fileInfo.Directory.FullName, atts))
                            {
                                Debugger.LogGreen("生成新的guid：" + guid + "，并保存到lcp文件");
                                complete?.Invoke(false, atts);
                            }
                            else
                            {
                                Debugger.LogError("生成新的guid失败");
                                // If saving fails, this throws inside the callback and complete is
                                // never called.
                                throw new System.NullReferenceException("lcc attrs is illegal");
                            }
                        });
                    }
                    else
                    {//如有guid，检测是否在transition保存过我
                        // The bool tells whether the loaded transition already holds a space with
                        // this guid.
                        complete?.Invoke(_lccTransition.ExistTransitionSpace(atts.guid), atts);
                    }
                    return;
                }
            }
            // Reached when the attribute file is missing or fails to load. Freshly generated
            // attributes are always reported as not existing.
            GenerateNewLCCAttrs(path, (attrs) => { complete?.Invoke(false, attrs); });
        }

        public void GenerateNewLCCAttrs(string path, System.Action<LCCAttrs> complete)
        {
            Debugger.LogRed("lcp文件不存在，生成新的lcp文件");
            var fileInfo = new FileInfo(path);
            // For example, a path ".../Hall/scene.lcc" gives the name "Hall".
            var lccName = fileInfo.Directory.Name;//与文件夹名相同
            LCCCtrlMgr.Instance.GenerateLCCAttrs(lccName, fileInfo.Directory.FullName, false, false, complete);
        }

        /// <summary>
        /// Creates a thumbnail in the current space's guid folder and records it in both that
        /// folder's attribute file and the transition index. If the attribute file loads as null,
        /// that step is skipped and the index is still updated.
        /// </summary>
        public bool GenerateThumbnail()
        {
            var dir = Path.Combine(TransitionDir, _currentLCCTransitionSpace.guid);
            string thumbnail = LCCCtrlMgr.Instance.GenerateThumbnail(dir);
            if (!string.IsNullOrEmpty(thumbnail))
            {
                var path = Path.Combine(dir, Const.ATTRS_LCP);
                var attr = LCCCtrlMgr.Instance.LoadLCCAtts(path);
                if (attr != null)
                {
                    attr.thumbnail = thumbnail;
                    if (LCCCtrlMgr.Instance.SaveLCCAtts(dir, attr))
                    {
                        Debugger.LogGreen("生成新的缩略图，并保存到lcp文件");
                    }
                    else return false;
                }

                CurrentLCCTransitionSpace.thumbnail = thumbnail;
                // Going through AddOrReplaceTransitionData also raises OnLinkModifiedHandler. The
                // method returns true whatever SaveLCCTransition returns.
                AddOrReplaceTransitionData(CurrentLCCTransitionSpace);//更新转场数据
                SaveLCCTransition();//保存转场数据
                Debugger.LogGreen("生成新的缩略图，并保存到transition文件");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies the whole folder that contains path, including subfolders, into
        /// TransitionDir/&lt;guid&gt;, forwarding progress. Returns false without copying if path
        /// is empty or is not an existing file.
        /// </summary>
        public async Task<bool> CopyLCCDir2SpaceRoot(string path, string guid, System.Action<float> progress)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return false;
            var fileInfo = new FileInfo(path);
            return await ResUtil.CopyFilesAsync(fileInfo.Directory.FullName, this.TransitionDir + "/" + guid, "*.*", SearchOption.AllDirectories, progress);
        }

        /// <summary>
        /// Deletes the space folder recursively. The transition index is not changed here;
        /// RemoveTransitionSpace handles that.
        /// </summary>
        public void RemoveSpaceLCC(string guid)
        {
            var dir = Path.Combine(TransitionDir, guid);
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
