/*
 * Loads 3D model files one at a time through TriLib, keeps each resulting GameObject under its
 * model id, and opens or closes the import view as the import status changes. LoadModel either
 * reactivates an object cached in Transition mode or queues the asset. TryLoadModel takes the head
 * of the waiting queue, records its id as the single in-flight load, and hands the path through
 * LoadModelFromFilePickerAsync, OnItemsWithStreamSelected and DoHandleFileLoading to the TriLib
 * loaders. OnMaterialsLoad and OnError match the finished id against the waiting head, free the
 * slot and call TryLoadModel again, so the queue drains in order. LCC load completion and mode
 * changes reset the model dictionaries, and the remaining helpers read MTL texture lines, sum file
 * sizes against limits and toggle highlight selection.
 */
using HighlightPlus;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TriLibCore;
using TriLibCore.Extensions;
using TriLibCore.Geometry;
using TriLibCore.Mappers;
using TriLibCore.SFB;
using TriLibCore.Textures;
using TriLibCore.Utils;
using UnityEngine;
using DordaTra.LCC.App;
using DordaTra.LCC.Model;
using DordaTra.LCC.Res;
using DordaTra.LCC.UI.View;

namespace DordaTra.LCC.UI.Controller
{
    /// <summary>
    /// 模型导入管理
    /// </summary>
    public class ModelImporterController : SingletonMono<ModelImporterController>
    {
        public const string NO_NAME = "No-name";
        /// <summary>
        /// 模型总大小上限
        /// </summary>
        [SerializeField, Tooltip("模型总大小上限")] private float  m_MaxSize = 1024 * 1024 * 1024;

        /// <summary>
        /// 支持最大贴图分辨率
        /// </summary>
        [Header("支持最大贴图分辨率")]
        [SerializeField]
        private int m_MaxTexturesResolution = 2048;
        /// <summary>
        /// Used by SelectModel to select and unselect model transforms; SelectModel dereferences it
        /// without a null check, so it must be assigned whenever selection is used.
        /// </summary>
        [SerializeField]
        private HighlightManager m_HighlightManager;
        /// <summary>
        /// Loaded onto a model's HighlightEffect each time that model is selected.
        /// </summary>
        [SerializeField]
        private HighlightProfile m_SelectedHighlightProfile;
        /// <summary>
        /// 模型导入界面
        /// </summary>
        public ModelImporterView ModelImporterView => UIMgr.Instance.GetView<ModelImporterView>(LayerType.UI);

        /// <summary>
        /// 已加载模型
        /// </summary>
        private readonly Dictionary<string, GameObject> _models = new Dictionary<string, GameObject>();
        /// <summary>
        /// 模型导入状态
        /// </summary>
        private ModelImportStatus _modelImportStatus;
        /// <summary>
        /// Assets requested but not yet finished. The head is the asset currently loading (or next
        /// to load); it is only peeked when a load starts and is removed by OnMaterialsLoad or
        /// OnError once its result arrives.
        /// </summary>
        private readonly Queue<ModelAsset> _waitingLoadAssetQueue = new Queue<ModelAsset>();
        /// <summary>
        /// Busy slot for the in-flight load: TryLoadModel enqueues only when this is empty, so it
        /// holds at most one id, which the completion and error callbacks dequeue.
        /// </summary>
        private readonly Queue<string> _loadingAssetQueue = new Queue<string>();
       /// <summary>
       /// Objects loaded while in Transition mode, each also present in _models; in Transition they
       /// survive an LCC load deactivated so LoadModel can reactivate them instead of loading the
       /// file again.
       /// </summary>
       private readonly Dictionary<string, GameObject> _cacheModels = new Dictionary<string, GameObject>();
        /// <summary>
        /// 模型导入状态
        /// </summary>
        public ModelImportStatus ModelImportStatus
        {
            get => _modelImportStatus;
            // Every assignment re-runs the view action, even when the value is unchanged: None
            // closes the import view, Importing opens it on the importer, Preview opens it on the
            // model list, and any other value is only stored.
            set
            {
                Debugger.Log($"ModelImportStatus:{_modelImportStatus}====>{value}");
                _modelImportStatus = value;
                switch (_modelImportStatus)
                {
                    case ModelImportStatus.None:
                        UIMgr.Instance.CloseView<ModelImporterView>(LayerType.UI);
                        break;
                    case ModelImportStatus.Importing:
                        ModelImporterView.OpenView().ShowImporter();
                        break;
                    case ModelImportStatus.Preview:
                        ModelImporterView.OpenView().ShowModelList(true);
                        break;
                }
            }
        }

        /// <summary>
        /// 是否模型导入中
        /// </summary>
        public bool IsModelImporting => ModelImportStatus != ModelImportStatus.None;

        /// <summary>
        /// 是否有模型
        /// </summary>
        public bool HasModels => LCCCtrlMgr.Instance.LCCAttrs is { models: { Count: > 0 } };

        /// <summary>
        /// 可编辑
        /// </summary>
        public bool Editable { set { if (ModelImporterView != null) ModelImporterView.Editable = value; } }
        /// <summary>
        /// 可平移/缩放/旋转
        /// </summary>
        public bool Transformable { set { if (ModelImporterView != null) ModelImporterView.Transformable = value; } }
        /// <summary>
        /// 模型开始导入
        /// </summary>
        public event Action<ModelAsset> BeginLoadHandler;
        /// <summary>
        /// 模型导入进度
        /// </summary>
        public event Action<float> LoadProgressHandler;
        /// <summary>
        /// 模型导入失败
        /// </summary>
        public event Action<ModelAsset> LoadFailHandler;
        /// <summary>
        /// 模型导入成功
        /// </summary>
        public event Action<ModelAsset, GameObject> LoadCompleteHandler;
        /// <summary>
        /// Sets the singleton instance in Awake so other components can reach it from their own
        /// Start.
        /// </summary>
        private void Awake()
        {
            Instance = this;
        }
        /// <summary>
        /// Two of these subscriptions are static TriLib events, so OnDestroy removes each one to
        /// stop them calling into a destroyed component.
        /// </summary>
        private void Start()
        {
            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler += OnLCCLoadCompleteHandler;
            AppMgr.Instance.OnLCCModeChangedHandler += OnLCCModeChangedHandler;
            TextureLoadersExtension.LoadTextureFailHandler += OnLoadTextureFailHandler;
            TextureLoadersExtension.OverMaxTexturesResolutionHandler += OnOverMaxTexturesResolutionHandler;
        }

        private void OnDestroy()
        {
            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler -= OnLCCLoadCompleteHandler;
            AppMgr.Instance.OnLCCModeChangedHandler -= OnLCCModeChangedHandler;
            TextureLoadersExtension.LoadTextureFailHandler -= OnLoadTextureFailHandler;
            TextureLoadersExtension.OverMaxTexturesResolutionHandler -= OnOverMaxTexturesResolutionHandler;
        }
        private void OnLoadTextureFailHandler(string textureName)
        {
            Debug.LogError($"Could not load texture [{textureName}]");
        }
        private void OnOverMaxTexturesResolutionHandler(string textureName, int width, int height)
        {
            Debug.LogError($"Texture {textureName} resolution is too high: {width}x{height}");
        }

        /// <summary>
        /// Clearing the waiting queue but not the loading slot means a load still in flight
        /// finishes later, and OnMaterialsLoad then finds no matching head and destroys its result.
        /// </summary>
        private void OnLCCLoadCompleteHandler()
        {
            _waitingLoadAssetQueue.Clear();
            ModelImportStatus = ModelImportStatus.None;

            foreach (var model in _models)
            {
                if (model.Value != null)
                {
                    // In Transition mode objects are only hidden, so the ones also held in
                    // _cacheModels can be reactivated by LoadModel; otherwise they are destroyed.
                    if (AppMgr.Instance.LCCMode == LCCMode.Transition)
                    {
                        model.Value.SetActive(false);
                    }
                    else
                    {
                        Destroy(model.Value);
                    }
                }
            }

            _models.Clear();
            // The cache is kept only while the mode stays Transition; any other mode destroys the
            // cached objects and empties it.
            if (AppMgr.Instance.LCCMode != LCCMode.Transition)
            {
                foreach (var model in _cacheModels)
                {
                    if (model.Value != null)
                        Destroy(model.Value);
                }
                _cacheModels.Clear();
            }

            if (HasModels)
            {
                // Invoke calls by method name, so renaming LoadModesHandler breaks this silently;
                // the 0.5 s delay defers opening the preview after the LCC load.
                Invoke("LoadModesHandler", 0.5f);
            }
            else
            {
                ModelImportStatus = ModelImportStatus.None;
            }
        }

        /// <summary>
        /// Switching to Preview opens the view on the model list; in Transition mode the list is
        /// then hidden again right away.
        /// </summary>
        private void LoadModesHandler()
        {
            ModelImportStatus = ModelImportStatus.Preview;
            if (AppMgr.Instance.LCCMode == LCCMode.Transition)
            {
                TryShowModelList(false);
            }
        }

        /// <summary>
        /// Normal mode keeps the models loaded in it, drops the cached ones (loaded in Transition
        /// mode) and shows the model list; Transition mode destroys everything loaded and hides
        /// the list.
        /// </summary>
        private void OnLCCModeChangedHandler(LCCMode lccMode)
        {
            Debugger.Log($"OnLCCModeChangedHandler:{lccMode}");
            switch (lccMode)
            {
                case LCCMode.Normal:
                    foreach (var model in _cacheModels)
                    {
                        if (model.Value != null)
                            Destroy(model.Value);
                        // The same id is also a key in _models, so it is removed there too;
                        // otherwise ShowModel, DeleteModel or SelectModel would look up a
                        // destroyed object.
                        _models.Remove(model.Key);
                    }
                    _cacheModels.Clear();
                    TryShowModelList(true);
                    break;
                case LCCMode.Transition:
                    foreach (var model in _cacheModels)
                    {
                        if (model.Value != null)
                            Destroy(model.Value);
                    }
                    _cacheModels.Clear();
                    foreach (var model in _models)
                    {
                        if (model.Value != null)
                            Destroy(model.Value);
                    }

                    _models.Clear();
                    TryShowModelList(false);
                    break;
            }
        }

        /// <summary>
        /// 显示模型列表
        /// </summary>
        /// <param name="show"></param>
        public void TryShowModelList(bool show)
        {
            Debugger.Log($"TryShowModelList:{show}");
            // Showing requires models in LCCAttrs, hiding is always allowed, and nothing happens
            // unless an import status other than None is active.
            if (show && !HasModels) return;
            if (IsModelImporting)
            {
                if (ModelImporterView != null)
                {
                    ModelImporterView.ShowModelList(show);
                }
            }
        }

        /// <summary>
        /// 加载模型
        /// </summary>
        /// <param name="modelAsset"></param>
        public void LoadModel(ModelAsset modelAsset)
        {
            // Fast path: in Transition mode a cached object is reactivated and reported through
            // LoadCompleteHandler immediately, with no BeginLoadHandler or progress events; the
            // ContainsKey check lets the same id be requested twice without a duplicate-key
            // exception.
            if (AppMgr.Instance.LCCMode == LCCMode.Transition &&
                _cacheModels.TryGetValue(modelAsset.id, out var modelObj))
            {
                modelObj.SetActive(true);
                if (!_models.ContainsKey(modelAsset.id))
                {
                    _models.Add(modelAsset.id, modelObj);
                }
                LoadCompleteHandler?.Invoke(modelAsset, modelObj);
                return;
            }
            // The asset is queued even if the same id is already waiting; OnMaterialsLoad keeps
            // the first object loaded for an id and destroys later ones.
            _waitingLoadAssetQueue.Enqueue(modelAsset);
            TryLoadModel();
        }

        private void TryLoadModel()
        {
            Debugger.Log($"TryLoadModel:{_loadingAssetQueue.Count}");
            // A load is already running; its completion or error callback calls TryLoadModel
            // again, which starts the next queued asset.
            if (_loadingAssetQueue.Count > 0) return;
            if (_waitingLoadAssetQueue.Count > 0)
            {
                // The head is peeked rather than dequeued so the callbacks can compare its id with
                // the finished load before removing it.
                ModelAsset modelAsset = _waitingLoadAssetQueue.Peek();
                _loadingAssetQueue.Enqueue(modelAsset.id);

                var options = AssetLoader.CreateDefaultLoaderOptions(false, false);
                options.MaxTexturesResolution = m_MaxTexturesResolution;
                options.MarkTexturesNoLongerReadable = false;
                options.UseUnityNativeTextureLoader = true;
                options.ReadEnabled = true;
                string path = modelAsset.path;
                // Paths with this prefix are relative to the LCC base directory and are joined to
                // BaseDir with "/"; any other path is used as given.
                if (path.StartsWith(Const.ASSETS_DIR))
                {
                    path = LCCCtrlMgr.Instance.BaseDir + "/" + modelAsset.path;
                }

                // Passes this class's handlers as the loader callbacks; OnMaterialsLoad, not
                // OnLoad, is where a finished model is registered.
                LoadModelFromFilePickerAsync(path, OnLoad, OnMaterialsLoad, OnProgress, OnBeginLoad, OnError, options);
            }
        }

        /// <summary>
        /// 显示/隐藏模型
        /// </summary>
        /// <param name="modelId"></param>
        /// <param name="show"></param>
        public void ShowModel(string modelId, bool show)
        {
            // Unknown ids are ignored.
            if (_models.TryGetValue(modelId, out GameObject modelGo))
            {
                modelGo.SetActive(show);
            }
        }
        /// <summary>
        /// 删除模型
        /// </summary>
        /// <param name="modelId"></param>
        public void DeleteModel(string modelId)
        {
            // Null, empty and unknown ids are ignored; neither queue is touched, so a load of the
            // same id that is still in flight is still added when it completes.
            if (string.IsNullOrEmpty(modelId)) return;
            if (_models.TryGetValue(modelId, out GameObject modelGo))
            {
                Destroy(modelGo);
                _models.Remove(modelId);
            }
        }

        public void SelectModel(string modelId, bool selected)
        {
            if (_models.TryGetValue(modelId, out GameObject modelGo))
            {
                if (selected)
                {
                    // The HighlightEffect is added on first selection and reused afterwards, and
                    // the profile is reloaded on every select; unselecting leaves the component in
                    // place.
                    HighlightEffect effect = modelGo.GetComponent<HighlightEffect>();
                    if (effect == null)
                    {
                        effect = modelGo.AddComponent<HighlightEffect>();
                    }
                    effect.ProfileLoad(m_SelectedHighlightProfile);
                    m_HighlightManager.SelectObject(modelGo.transform);
                }
                else
                {
                    m_HighlightManager.UnselectObject(modelGo.transform);
                }
            }
        }


        /// <summary>
        /// Each call creates a new GameObject named AssetLoaderFilePicker that carries the picker
        /// component.
        /// </summary>
        private static AssetLoaderFilePicker Create()
        {
            GameObject go = new GameObject("AssetLoaderFilePicker");
            return go.AddComponent<AssetLoaderFilePicker>();
        }

        /// <summary>
        /// These fields hold the state of a single load and are overwritten by each
        /// LoadModelFromFilePickerAsync call; this works because TryLoadModel starts only one load
        /// at a time.
        /// </summary>
        private Action<AssetLoaderContext> _onLoad;
        private Action<AssetLoaderContext> _onMaterialsLoad;
        private Action<AssetLoaderContext, float> _onProgress;
        private Action<IContextualizedError> _onError;
        private Action<bool> _onBeginLoad;
        private IList<ItemWithStream> _items;
        private string _modelExtension;
        private GameObject _wrapperGameObject;
        private AssetLoaderOptions _assetLoaderOptions;
        private bool _haltTask;
        /// <summary>
        /// Stores the callbacks and options in fields, then wraps the path in a one-item list and
        /// passes it to OnItemsWithStreamSelected, which is the same entry point a file picker
        /// selection would reach.
        /// </summary>
        private void LoadModelFromFilePickerAsync(string filePath,
            Action<AssetLoaderContext> onLoad, 
            Action<AssetLoaderContext> onMaterialsLoad, 
            Action<AssetLoaderContext, float> onProgress, 
            Action<bool> onBeginLoad, 
            Action<IContextualizedError> onError, 
            AssetLoaderOptions assetLoaderOptions, 
            bool haltTask = false)
        {
            Debugger.Log($"LoadModelFromFilePickerAsync:{filePath}");
            _onLoad = onLoad;
            _onMaterialsLoad = onMaterialsLoad;
            _onProgress = onProgress;
            _onError = onError;
            _onBeginLoad = onBeginLoad;
            _assetLoaderOptions = assetLoaderOptions;
            _haltTask = haltTask;
            try
            {
                // Only Name is set, so DoHandleFileLoading falls back to the file-name loaders
                // whenever OpenStream returns no stream.
                ItemWithStream item = new ItemWithStream();
                item.Name = filePath;
                var items = new List<ItemWithStream>();
                items.Add(item);
                OnItemsWithStreamSelected(items);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void HandleFileLoading()
        {
            StartCoroutine(DoHandleFileLoading());
        }

        /// <summary>
        /// Reports the begin event with whether the first item has data, then waits for the end of
        /// two frames before loading, so changes made by begin listeners are drawn first; without
        /// data it stops and starts no load.
        /// </summary>
        private IEnumerator DoHandleFileLoading()
        {
            var actuallyHasData = _items != null && _items.Count > 0 && _items[0].HasData;
            _onBeginLoad?.Invoke(actuallyHasData);
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            if (!actuallyHasData)
            {
                yield break;
            }
            // With a single item FindModelFile returns that item as is, so the path passed by
            // TryLoadModel is the file that gets loaded.
            var fileItem = FindModelFile();
            var fileName = fileItem.Name;
            Stream fileStream = fileItem.OpenStream();
            if (_assetLoaderOptions == null)
            {
                _assetLoaderOptions = AssetLoader.CreateDefaultLoaderOptions(false, true);
            }
            // The file-picker texture mapper is added only when none is present, and it is
            // appended to any existing mappers rather than replacing them, so repeated loads with
            // the same options never stack duplicates.
            if (!ArrayUtils.ContainsType<FilePickerTextureMapper>(_assetLoaderOptions.TextureMappers))
            {
                var textureMapper = ScriptableObject.CreateInstance<FilePickerTextureMapper>();
                if (_assetLoaderOptions.TextureMappers == null)
                {
                    _assetLoaderOptions.TextureMappers = new TextureMapper[] { textureMapper };
                }
                else
                {
                    ArrayUtils.Add(ref _assetLoaderOptions.TextureMappers, textureMapper);
                }
            }
            // Any other external data mapper is replaced with the file-picker mapper.
            if (_assetLoaderOptions.ExternalDataMapper is not FilePickerExternalDataMapper)
            {
                _assetLoaderOptions.ExternalDataMapper = ScriptableObject.CreateInstance<FilePickerExternalDataMapper>();
            }
            _modelExtension = fileName == null ? null : FileUtils.GetFileExtension(fileName, false);
            // A "zip" extension goes to the zip loader and every other extension goes to
            // AssetLoader; in both cases a stream is preferred and the file name is the fallback.
            if (_modelExtension == "zip")
            {
                if (fileStream != null)
                {
                    AssetLoaderZip.LoadModelFromZipStream(fileStream, _onLoad, _onMaterialsLoad, _onProgress, _onError, _wrapperGameObject, _assetLoaderOptions, customData: CustomDataHelper.CreateCustomDataDictionaryWithData(_items), assetExtension: fileName);
                }
                else
                {
                    AssetLoaderZip.LoadModelFromZipFile(fileName, _onLoad, _onMaterialsLoad, _onProgress, _onError, _wrapperGameObject, _assetLoaderOptions, customData: CustomDataHelper.CreateCustomDataDictionaryWithData(_items));
                }
            }
            else
            {
                if (fileStream != null)
                {
                    AssetLoader.LoadModelFromStream(fileStream, fileName, _modelExtension, _onLoad, _onMaterialsLoad, _onProgress, _onError, _wrapperGameObject, _assetLoaderOptions, CustomDataHelper.CreateCustomDataDictionaryWithData(_items), _haltTask);
                }
                else
                {
                    AssetLoader.LoadModelFromFile(fileName, _onLoad, _onMaterialsLoad, _onProgress, _onError, _wrapperGameObject, _assetLoaderOptions, CustomDataHelper.CreateCustomDataDictionaryWithData(_items), _haltTask);
                }
            }
        }
        /// <summary>
        /// Builds the dialog filters in this order: one "Accepted Files" entry holding every
        /// extension, one unnamed entry per extension, then "All Files" with "*"; with the two
        /// extensions here that gives four filters.
        /// </summary>
        private static ExtensionFilter[] GetExtensions()
        {
            string[] extensions = new[] { Const.FBX_EXTENSION, Const.GLB_EXTENSION };
            var extensionsList = new List<ExtensionFilter>();
            List<string> extensionNames = new List<string>();
            for (var i = 0; i < extensions.Length; i++)
            {
                var extension = extensions[i];
                extensionsList.Add(new ExtensionFilter(null, extension));
                extensionNames.Add(extension);
            }
            extensionsList.Add(new ExtensionFilter("All Files", "*"));
            extensionsList.Insert(0, new ExtensionFilter("Accepted Files", extensionNames.ToArray()));
            return extensionsList.ToArray();
        }
        /// <summary>
        /// A single item is returned whatever its extension; with several items, the first whose
        /// extension is known to a TriLib reader wins, and null is returned if none matches.
        /// </summary>
        private ItemWithStream FindModelFile()
        {
            if (_items.Count == 1)
            {
                return _items.First();
            }
            var readers = Readers.Extensions;
            for (var i = 0; i < _items.Count; i++)
            {
                var item = _items[i];
                if (item.Name != null)
                {
                    var extension = FileUtils.GetFileExtension(item.Name, false);
                    if (readers.Contains(extension))
                    {
                        return item;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// A null list is ignored; otherwise the items are kept for DoHandleFileLoading and
        /// HandleFileLoading is queued through the Dispatcher instead of being called directly.
        /// </summary>
        private void OnItemsWithStreamSelected(IList<ItemWithStream> itemsWithStream)
        {
            if (itemsWithStream == null)
            {
                return;
            }

            _items = itemsWithStream;
            Dispatcher.InvokeAsync(HandleFileLoading);
        }

        /// <summary>
        /// The filesSelected flag is ignored; listeners get the waiting head (the asset being
        /// loaded), or null if the queue was cleared in the meantime.
        /// </summary>
        private void OnBeginLoad(bool filesSelected)
        {
            ModelAsset modelAsset = null;
            if (_waitingLoadAssetQueue.Count > 0)
            {
                modelAsset = _waitingLoadAssetQueue.Peek();
            }

            BeginLoadHandler?.Invoke(modelAsset);
        }

        /// <summary>
        /// Invoked when there is a error while loading.
        /// </summary>
        /// <param name="error">The contextualized error, contains the original exception and the context passed if it's the case.</param>
        private void OnError(IContextualizedError error)
        {
            Debugger.LogError($"An error occurred while loading your Model: {error.GetInnerException()}");
            Debugger.Log($"OnError:{_loadingAssetQueue.Count}");
            // With an empty loading slot nothing is freed and no next load is started; when the
            // waiting queue is empty TryLoadModel is skipped because there is nothing left to
            // load.
            if (_loadingAssetQueue.Count > 0)
            {
                string id = _loadingAssetQueue.Dequeue();
                Debugger.Log($"OnError modelId :{_waitingLoadAssetQueue.Count},{id}");
                if (_waitingLoadAssetQueue.Count > 0)
                {
                    ModelAsset modelAsset = _waitingLoadAssetQueue.Peek();
                    Debugger.Log("modelAssets modelId :" + modelAsset.id);
                    // The waiting head is removed and reported only if it is the failed asset.
                    // Otherwise the head is another model: it stays queued and TryLoadModel loads it.
                    if (id == modelAsset.id)
                    {
                        modelAsset = _waitingLoadAssetQueue.Dequeue();
                        LoadFailHandler?.Invoke(modelAsset);
                    }
                    TryLoadModel();
                }
            }
        }


        /// <summary>
        /// Only the progress value is forwarded; the loader context is dropped.
        /// </summary>
        private void OnProgress(AssetLoaderContext assetLoaderContext, float progress)
        {
            LoadProgressHandler?.Invoke(progress);
        }

        /// <summary>
        /// The final success callback of a load. It frees the loading slot and registers the object
        /// only if the finished id is still the waiting head. For example, with waiting [A, B] and
        /// loading [A], A's completion removes A from both queues, stores its object, raises
        /// LoadCompleteHandler, and the TryLoadModel call at the end starts B.
        /// </summary>
        private void OnMaterialsLoad(AssetLoaderContext assetLoaderContext)
        {
            Debugger.Log((assetLoaderContext.Filename ?? "") + "");
            Debugger.Log("Materials loaded. Model fully loaded.");
            if (assetLoaderContext.RootGameObject == null)
            {
                Debugger.LogError("load model is null");
                // The load is reported as failed and its loading slot released before throwing, as
                // in OnError, so later imports still start.
                string failedId = _loadingAssetQueue.Dequeue();
                if (_waitingLoadAssetQueue.Count > 0 && _waitingLoadAssetQueue.Peek().id == failedId)
                {
                    LoadFailHandler?.Invoke(_waitingLoadAssetQueue.Dequeue());
                }
                TryLoadModel();
                throw new NullReferenceException();
            }
            string id = _loadingAssetQueue.Dequeue();
            if (_waitingLoadAssetQueue.Count > 0)
            {
                ModelAsset modelAsset = _waitingLoadAssetQueue.Peek();
                if (id == modelAsset.id)
                {
                    _waitingLoadAssetQueue.Dequeue();
                    // A model requested twice keeps the object loaded first.
                    if (_models.ContainsKey(modelAsset.id))
                    {
                        Destroy(assetLoaderContext.RootGameObject);
                        TryLoadModel();
                        return;
                    }
                    //回正动画
                    Animation anim = assetLoaderContext.RootGameObject.GetComponent<Animation>();
                    if (anim != null)
                    {
                        anim.enabled = false;
                    }
                    // Passing false keeps the loaded root's local position, rotation and scale,
                    // now relative to this controller.
                    assetLoaderContext.RootGameObject.transform.SetParent(transform, false);
                    Debugger.Log("add id:" + modelAsset.id);
                    _models.Add(modelAsset.id, assetLoaderContext.RootGameObject);
                    // Objects loaded in Transition mode are also cached, so a later LCC load hides
                    // them instead of destroying them.
                    if (AppMgr.Instance.LCCMode == LCCMode.Transition)
                    {
                        Debugger.Log("add cache id:" + modelAsset.id);
                        _cacheModels.Add(modelAsset.id, assetLoaderContext.RootGameObject);
                    }
                    
                    LoadCompleteHandler?.Invoke(modelAsset, assetLoaderContext.RootGameObject);
                }
                else
                {
                    // The head is a different asset, for example after the waiting queue was
                    // cleared and refilled; the stale result is destroyed, the head stays queued,
                    // and the TryLoadModel call below starts it.
                    Destroy(assetLoaderContext.RootGameObject);
                    Debugger.LogError("模型加载错误，加载id不匹配");
                }
            }
            else
            {
                Destroy(assetLoaderContext.RootGameObject);
                Debugger.LogError("模型加载错误，加载列表为空，已被清理掉");
            }
            TryLoadModel();
        }

        /// <summary>
        /// Only logs; the model is registered in OnMaterialsLoad once its materials are loaded too.
        /// </summary>
        private void OnLoad(AssetLoaderContext assetLoaderContext)
        {
            Debugger.Log("Model loaded. Loading materials.");
        }

        /// <summary>
        /// Replaces the last three characters with Const.MTL_EXTENSION, so "dir/car.obj" becomes
        /// "dir/car." followed by that constant. With an asset, the stem comes from the asset's
        /// name and the directory from modelPath. Any string shorter than three characters makes
        /// Substring throw.
        /// </summary>
        public string GetMTLFilePath(string modelPath, ModelAsset modelAsset = null)
        {
            if (modelAsset == null)
            {
                return modelPath.Substring(0, modelPath.Length - 3) + Const.MTL_EXTENSION;
            }
            else
            {
                string name = modelAsset.name.Substring(0, modelAsset.name.Length - 3);
                FileInfo fileInfo = new FileInfo(modelPath);
                string dir = fileInfo.Directory.FullName;
                return dir + "/" + name + Const.MTL_EXTENSION;
            }
        }

        /// <summary>
        /// Returns true when the MTL file is missing, or when any map_Kd texture exists neither at
        /// its given path nor relative to the MTL directory; an MTL with no map_Kd lines returns
        /// false.
        /// </summary>
        public bool IsMissMTLOrTexture(string modelPath)
        {
            string mtlPath = GetMTLFilePath(modelPath);
            if (File.Exists(mtlPath))
            {
                FileInfo fileInfo = new FileInfo(mtlPath);
                string mtlDir = fileInfo.Directory.FullName;
                var texturePaths = GetTexturePathFromMTLFile(mtlPath);
                foreach (var texturePath in texturePaths)
                {
                    if (!File.Exists(texturePath))
                    {
                        var relativePath = Path.Combine(mtlDir, texturePath);
                        if (!File.Exists(relativePath))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Only lines that begin exactly with "map_Kd " are read, so indented lines are skipped;
        /// the text after those seven characters is trimmed, e.g. "map_Kd  tex/wood.png " yields
        /// "tex/wood.png". Paths are returned in file order, duplicates included.
        /// </summary>
        public List<string> GetTexturePathFromMTLFile(string mtlFilePath)
        {
            List<string> texturePaths = new List<string>();
            using (StreamReader reader = new StreamReader(mtlFilePath))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // 检查是否为贴图源路径行
                    if (line.StartsWith("map_Kd "))
                    {
                        // 提取贴图源路径
                        string texturePath = line.Substring(7).Trim();
                        Debugger.Log("mtlFilePath texture path:" + texturePath);
                        texturePaths.Add(texturePath);
                    }
                }
            }
            return texturePaths;
        }

        /// <summary>
        /// On each map_Kd line the first pair whose Key occurs in the line is applied, and Replace
        /// changes every occurrence of that key in the line; all other lines are kept unchanged.
        /// The whole file is rewritten, and read or write errors are logged instead of thrown.
        /// </summary>
        public void CorrectTexturePathInMTL(string mtlFilePath, List<KeyValuePair<string, string>> texturePaths)
        {
            Debugger.Log("correct texture path in mtl file " + mtlFilePath);
            // 读取输入的 MTL 文件
            if (!File.Exists(mtlFilePath)) return;
            if (texturePaths == null) return;
            try
            {
                string[] lines = File.ReadAllLines(mtlFilePath);
                // 创建一个新的列表用于添加修改后的行
                List<string> modifiedLines = new List<string>(lines.Length);
                // 遍历文件中的每一行
                foreach (string line in lines)
                {
                    // 检查是否为贴图源路径行
                    if (line.StartsWith("map_Kd "))
                    {
                        bool correctedPath = false;
                        // 检查行中是否包含待替换的贴图路径
                        foreach (KeyValuePair<string, string> pair in texturePaths)
                        {
                            if (line.Contains(pair.Key))
                            {
                                // 将贴图源路径修改为输出贴图路径
                                string modifiedLine = line.Replace(pair.Key, pair.Value);
                                modifiedLines.Add(modifiedLine);
                                correctedPath = true;
                                break;
                            }
                        }
                        if (!correctedPath)
                        {
                            modifiedLines.Add(line);
                        }
                    }
                    else
                    {
                        modifiedLines.Add(line);
                    }
                }
                // 将修改后的 MTL 数据写回文件
                File.WriteAllLines(mtlFilePath, modifiedLines.ToArray());
            }
            catch (Exception e)
            {
                Debugger.LogError("correct texture path in mtl file " + mtlFilePath + " fail!");
                Debugger.LogException(e);
            }
        }

        /// <summary>
        /// Checks only when LCCAttrs already lists models, so a first import is never rejected
        /// here; ExceedSingleFileSize covers a single file. The sum is the new file plus every
        /// listed model with its textures; for example 300 MB + 500 MB + 300 MB = 1100 MB, which is
        /// over the default 1024 MB and returns true.
        /// </summary>
        public bool ExceedMaxSize(string filePath)
        {
            if (HasModels)
            {
                long size = GetModelFullSize(filePath);
                Debugger.Log($"{filePath}:{size}----{m_MaxSize}");
                var models = LCCCtrlMgr.Instance.LCCAttrs.models;
                foreach (var modelAsset in models)
                {
                    // Resolved as TryLoadModel does: only paths starting with "assets" are relative.
                    var modelPath = modelAsset.path.StartsWith(Const.ASSETS_DIR) ? LCCCtrlMgr.Instance.BaseDir + "/" + modelAsset.path : modelAsset.path;
                    size += GetModelFullSize(modelPath, modelAsset);
                    Debugger.Log($"{modelPath}:{size}----{m_MaxSize}");
                }
                if (size > (double)m_MaxSize)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The limit 100 * 1024 * 1024 is 104,857,600 bytes and fits in int; for .obj files the
        /// size includes the textures listed in the MTL file.
        /// </summary>
        public bool ExceedSingleFileSize(string filePath)
        {
            long size = GetModelFullSize(filePath);
            return size > 100 * 1024 * 1024;
        }

        /// <summary>
        /// Starts from the model file's own size. When the extension ends with the OBJ constant
        /// (compared case-insensitively), it adds the size of each map_Kd texture in the matching
        /// MTL file, taken from the path as written if that file exists and otherwise resolved
        /// against the MTL directory. Passing modelAsset makes the MTL path come from the asset's
        /// name rather than the model file name.
        /// </summary>
        private long GetModelFullSize(string modelPath, ModelAsset modelAsset = null)
        {
            long size = 0;
            string extensions = Path.GetExtension(modelPath);
            size = ResUtil.GetFileSize(modelPath);
            Debugger.Log($"file:{modelPath}:{size}");
            if (extensions.ToLower().EndsWith(Const.OBJ_EXTENSION))
            {
                string mtlPath = GetMTLFilePath(modelPath, modelAsset);
                if (File.Exists(mtlPath))
                {
                    FileInfo fileInfo = new FileInfo(mtlPath);
                    string mtlDir = fileInfo.Directory.FullName;
                    var texturePaths = GetTexturePathFromMTLFile(mtlPath);
                    foreach (var texturePath in texturePaths)
                    {
                        if (File.Exists(texturePath))
                        {
                            long textureSize = ResUtil.GetFileSize(texturePath);
                            size += textureSize;
                            Debugger.Log($"file:{texturePath}:{textureSize}");
                        }
                        else
                        {
                            string file = Path.Combine(mtlDir, texturePath);
                            long textureSize = ResUtil.GetFileSize(file);
                            size += textureSize;
                            Debugger.Log($"file:{texturePath}:{textureSize}");
                        }
                    }
                }
            }
            Debugger.Log($"GetModelFullSize:{modelPath}:{size}");
            return size;
        }
    }
}
