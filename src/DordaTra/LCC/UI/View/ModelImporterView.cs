/*
 * Imports FBX, GLB and OBJ files into the project's asset folder, loads them through
 * ModelImporterController and lists them as ModelAssetItem rows that can be selected, located,
 * hidden, deleted and moved, rotated or scaled with an axis gizmo. Start subscribes to loader,
 * texture, drop and axis events, then reloads every saved model; _loaded separates that batch,
 * which restores saved transforms, from later imports, which are placed before the camera, saved
 * and selected. An import passes Verification, which sets modelPath, then the OK button copies
 * files under assets/models/<new id> and requests the load. Gizmo edits are saved when each drag
 * finishes.
 */
using DG.Tweening;
using I2.Loc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using TMPro;
using TriLibCore.Samples;
using TriLibCore.Textures;
using TriLibCore.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DordaTra.Common.Observers;
using DordaTra.Common.Observers.Interfaces;
using DordaTra.Common.Utils;
using DordaTra.LCC.App;
using DordaTra.LCC.Axis.Controller;
using DordaTra.LCC.Localization;
using DordaTra.LCC.Model;
using DordaTra.LCC.Res;
using DordaTra.LCC.UI.Controller;
using Object = UnityEngine.Object;

namespace DordaTra.LCC.UI.View
{
    public class ModelImporterView : BaseView
    {
        #region field
        /// <summary>
        /// Resource path shared by OpenView, which opens the view on the UI layer, and by the
        /// uiPath override.
        /// </summary>
        public const string PATH = "ui/model_importer/model_importer_view";

        [SerializeField] private RectTransform m_ImporterRoot;
        [SerializeField] private Button m_ImportBtn;
        [SerializeField] private Button m_OKBtn;
        [SerializeField] private Button m_CancelBtn;
        /// <summary>
        /// Shows the chosen file's display name; the modelPath setter toggles it against
        /// m_ImportBtn so only one of the two is visible at a time.
        /// </summary>
        [SerializeField] private TextMeshProUGUI m_ImportPathTmp;
        [SerializeField] private RectTransform m_ModelListRoot;
        [SerializeField] private RectTransform m_ScrollRoot;
        [SerializeField] private RectTransform m_ModelListContentRoot;
        /// <summary>
        /// Hidden template row; LoadCompleteHandler clones it under m_ModelListContentRoot once for
        /// each loaded model.
        /// </summary>
        [SerializeField] private ModelAssetItem m_ModelAssetItemTemplate;
        [SerializeField] private Button m_CollapseBtn;
        [SerializeField] private Button m_UnfoldBtn;
        [SerializeField] private RectTransform m_TransformRoot;
        [SerializeField] private Button m_MoveBtn;
        /// <summary>
        /// The indicator images m_MoveSeletedImg, m_RotateSeletedImg and m_ScaleSeletedImg are
        /// shown while the matching tool id is set and hidden by
        /// RefreshModelAssetItemTransformStatus.
        /// </summary>
        [SerializeField] private Image m_MoveSeletedImg;
        [SerializeField] private Button m_RotateBtn;
        [SerializeField] private Image m_RotateSeletedImg;
        [SerializeField] private Button m_ScaleBtn;
        [SerializeField] private Image m_ScaleSeletedImg;
        /// <summary>
        /// Texture error panel, opened by LoadCompleteHandler after an import that collected failed
        /// or oversized textures; its two buttons either delete the imported model or keep it.
        /// </summary>
        [SerializeField] private RectTransform m_ImportErrorRoot;
        [SerializeField] private TextMeshProUGUI m_ImportErrorTmp;
        [SerializeField] private Button m_CancelImportBtn;
        [SerializeField] private Button m_IgnoreErrorBtn;

        /// <summary>
        /// Used as the distance ahead of the camera when a new import is placed, and as the
        /// horizontal gap between model and camera in ModelAssetItemLocateHandler; with 5, a locate
        /// puts the camera 5 units out along the model's flattened forward.
        /// </summary>
        [SerializeField, Tooltip("模型离相机正方向的距离")] private float m_ModelCameraDistance = 5.0f;
        /// <summary>
        /// Sets camera height and orbit distance when locating: with distance 5 and 15 degrees the
        /// camera rises 5 × tan 15° ≈ 1.34 units and the orbit distance is 5 / cos 15° ≈ 5.18, the
        /// straight-line gap to the model.
        /// </summary>
        [SerializeField, Tooltip("模型与相机俯视角度")] private float m_OverheadAngle = 15.0f;

        /// <summary>
        /// Source path picked by the user; written only through the modelPath property, which also
        /// derives _modelName and _modelDisplayName and updates the importer controls.
        /// </summary>
        private string _modelPath = string.Empty;
        private string _modelName = string.Empty;
        private string _modelDisplayName = string.Empty;
        /// <summary>
        /// Path relative to BaseDir of the last model copied by the OK button, for example
        /// assets/models/&lt;id&gt;/chair.fbx; empty until an import's copy succeeds.
        /// </summary>
        private string _loadModelPath = string.Empty;
        /// <summary>
        /// Set by ShowModelList; while true, LoadCompleteHandler reveals the list and transform bar
        /// even for models of the initial batch.
        /// </summary>
        private bool _showModelList = false;
        /// <summary>
        /// False while the saved models requested by LoadModels are still loading; becomes true
        /// once every one has completed or failed, or at once if there are none, and from then on
        /// every load is handled as a user import.
        /// </summary>
        private bool _loaded = false;
        /// <summary>
        /// Counts finished loads of the initial batch; both LoadCompleteHandler and LoadFailHandler
        /// raise it, so a failure still lets the batch reach models.Count.
        /// </summary>
        private int _loadedCount = 0;
        private bool _editable = true;
        private bool _transformable = true;
        /// <summary>
        /// Id of the selected model, null before any selection and empty after a deselect; the
        /// gizmo and the tool ids follow it.
        /// </summary>
        private string _selectedId;
        /// <summary>
        /// Each of the three tool ids holds the selected id while that tool is active and is empty
        /// otherwise; each tool button clears the other two, so at most one is set through them.
        /// </summary>
        private string _moveId;
        private string _rotateId;
        private string _scaleId;
        /// <summary>
        /// Rows keyed by ModelAsset.id; Add in LoadCompleteHandler throws if the same id is loaded
        /// twice.
        /// </summary>
        private readonly Dictionary<string, ModelAssetItem> _modelAssetItemDic = new Dictionary<string, ModelAssetItem>();
        /// <summary>
        /// Names of textures that failed to load or exceeded the resolution limit during a user
        /// import; filled only after _loaded, cleared before each import and whenever the error
        /// panel closes.
        /// </summary>
        private readonly List<string> _textureFailList = new List<string>();
        private readonly List<string> _textureOverflowList = new List<string>();
        #endregion

        #region public
        public static ModelImporterView OpenView()
        {
            return Open<ModelImporterView>(PATH, LayerType.UI);
        }

        public override string uiPath => PATH;

        /// <summary>
        /// The setter drives the importer panel: an empty value disables OK and shows the import
        /// button, while a file path enables OK and shows the file name in place of the button.
        /// </summary>
        private string modelPath
        {
            get => _modelPath;
            set
            {
                _modelPath = value;

                if (string.IsNullOrEmpty(_modelPath))
                {
                    _modelName = string.Empty;
                    _modelDisplayName = string.Empty;
                    m_OKBtn.interactable = false;
                    m_ImportBtn.gameObject.SetActive(true);
                    m_ImportPathTmp.gameObject.SetActive(false);
                }
                else
                {
                    FileInfo fileInfo = new FileInfo(value);
                    _modelName = fileInfo.Name;
                    _modelDisplayName = fileInfo.Name;

                    // Counts existing rows whose asset name equals this file name; ModelAsset.name
                    // keeps the bare file name, so each repeat counts every earlier copy, e.g. a
                    // third chair.fbx finds 2 matches.
                    int repeatCount = 0;
                    foreach (KeyValuePair<string, ModelAssetItem> kvp in _modelAssetItemDic)
                    {
                        if (kvp.Value.ModelAsset.name == _modelName)
                        {
                            Debugger.Log(_modelName + "名字已经存在!");
                            repeatCount++;
                        }
                    }
                    if (repeatCount > 0)
                    {
                        // Removes the extension and inserts the count before it: chair.fbx with
                        // extension .fbx (length 4) becomes chair, then chair_2.fbx.
                        int extensionLength = fileInfo.Extension.Length;
                        _modelDisplayName = _modelDisplayName.Substring(0, _modelDisplayName.Length - extensionLength);
                        _modelDisplayName = $"{_modelDisplayName}_{repeatCount}{fileInfo.Extension}";
                        Debugger.Log("新的模型名字:" + _modelDisplayName);
                    }

                    m_OKBtn.interactable = true;
                    m_ImportBtn.gameObject.SetActive(false);
                    m_ImportPathTmp.gameObject.SetActive(true);
                }
                // Runs for both branches, so clearing the path also blanks the label.
                m_ImportPathTmp.text = _modelDisplayName;
            }
        }

        /// <summary>
        /// Absolute path of the last import, built from BaseDir and _loadModelPath; before any
        /// import it is just BaseDir followed by a slash.
        /// </summary>
        public string ModelFullPath
        {
            get => LCCCtrlMgr.Instance.BaseDir + "/" + _loadModelPath;
        }

        /// <summary>
        /// Pushes the flag to every row currently in _modelAssetItemDic; rows created later by
        /// LoadCompleteHandler are not set here.
        /// </summary>
        public bool Editable
        {
            get => _editable;
            set
            {
                _editable = value;

                foreach (KeyValuePair<string, ModelAssetItem> kvp in _modelAssetItemDic)
                {
                    kvp.Value.Editable = value;
                }
            }
        }

        /// <summary>
        /// Turns the three tool buttons on or off together and attaches or detaches the axis on the
        /// selected model; with no selection both CreateAxis and RemoveAxis return early.
        /// </summary>
        public bool Transformable
        {
            get => _transformable;
            set
            {
                _transformable = value;

                m_MoveBtn.interactable = value;
                m_RotateBtn.interactable = value;
                m_ScaleBtn.interactable = value;

                if (value)
                {
                    CreateAxis();
                }
                else
                {
                    RemoveAxis();
                }
            }
        }
        #endregion

        #region override

        /// <summary>
        /// Starts with the path label, transform bar and texture error panel hidden; later code
        /// reveals each one as models load or errors arise.
        /// </summary>
        protected override void Initialize()
        {
            m_ImportPathTmp.gameObject.SetActive(false);
            m_TransformRoot.gameObject.SetActive(false);

            m_ImportErrorRoot.gameObject.SetActive(false);
        }

        private void Start()
        {
            // Loader events are hooked before LoadModels runs below, so completions and failures
            // of the initial batch reach this view.
            ModelImporterController.Instance.BeginLoadHandler += BeginLoadHandler;
            ModelImporterController.Instance.LoadProgressHandler += LoadProgressHandler;
            ModelImporterController.Instance.LoadFailHandler += LoadFailHandler;
            ModelImporterController.Instance.LoadCompleteHandler += LoadCompleteHandler;

            //注册纹理加载失败回调
            TextureLoadersExtension.LoadTextureFailHandler += OnLoadTextureFailHandler;
            TextureLoadersExtension.OverMaxTexturesResolutionHandler += OnOverMaxTexturesResolutionHandler;
            //注册拖拽监听
            DragDropHandler.instance.fileDropEvent += FileDragDropHandler;

            AxisController.Instance.OnAxisChangedHandler += OnAxisChangedHandler;
            AxisController.Instance.OnAxisOperateStartHandler += OnAxisOperateStartHandler;
            AxisController.Instance.OnAxisOperateFinishHandler += OnAxisOperateFinishHandler;

            m_ImportBtn.onClick.AddListener(OnImportBtnClickHandler);
            m_OKBtn.onClick.AddListener(OnOKBtnClickHandler);
            m_CancelBtn.onClick.AddListener(OnCancelBtnClickHandler);

            m_CollapseBtn.onClick.AddListener(OnCollapseBtnClickHandler);
            m_UnfoldBtn.onClick.AddListener(OnUnfoldBtnClickHandler);

            m_MoveBtn.onClick.AddListener(OnMoveBtnClickHandler);
            m_RotateBtn.onClick.AddListener(OnRotateBtnClickHandler);
            m_ScaleBtn.onClick.AddListener(OnScaleBtnClickHandler);

            m_CancelImportBtn.onClick.AddListener(OnCancelImportBtnClickHandler);
            m_IgnoreErrorBtn.onClick.AddListener(OnIgnoreImportBtnClickHandler);

            // Starts the initial batch after all subscriptions are in place; a missing file calls
            // LoadFailHandler directly from inside LoadModels.
            LoadModels();

            // Listens for RecordView notifications, handled in OnViewChangedHandler.
            Facade.Instance.RegisterObserver(RecordView.PATH, OnViewChangedHandler);
        }

        /// <summary>
        /// Undoes every subscription made in Start; RemoveAxis runs first, while the selected id
        /// and its row are still available.
        /// </summary>
        private void OnDestroy()
        {
            RemoveAxis();

            ModelImporterController.Instance.BeginLoadHandler -= BeginLoadHandler;
            ModelImporterController.Instance.LoadProgressHandler -= LoadProgressHandler;
            ModelImporterController.Instance.LoadFailHandler -= LoadFailHandler;
            ModelImporterController.Instance.LoadCompleteHandler -= LoadCompleteHandler;

            //纹理加载失败回调
            TextureLoadersExtension.LoadTextureFailHandler -= OnLoadTextureFailHandler;
            TextureLoadersExtension.OverMaxTexturesResolutionHandler -= OnOverMaxTexturesResolutionHandler;
            //监听拖拽
            DragDropHandler.instance.fileDropEvent -= FileDragDropHandler;

            AxisController.Instance.OnAxisChangedHandler -= OnAxisChangedHandler;
            AxisController.Instance.OnAxisOperateStartHandler -= OnAxisOperateStartHandler;
            AxisController.Instance.OnAxisOperateFinishHandler -= OnAxisOperateFinishHandler;

            Facade.Instance.RemoveObserver(RecordView.PATH, OnViewChangedHandler);
        }

        /// <summary>
        /// When RecordView opens, passing an empty id with selected false removes the gizmo, clears
        /// _selectedId and deselects every row; CLOSE does nothing.
        /// </summary>
        private void OnViewChangedHandler(INotification note)
        {
            switch (note.Type)
            {
                case Const.OPEN:

                    ModelAssetItemSelectedHandler(string.Empty, false);
                    break;
                case Const.CLOSE:
                    break;
            }
        }

        /// <summary>
        /// Attaches the axis to the selected model's transform but leaves the gizmo disabled, so
        /// only a tool button turns it on. Does nothing without a selection; EqualScale is set even
        /// when the id has no row.
        /// </summary>
        private void CreateAxis()
        {
            if (string.IsNullOrEmpty(_selectedId))
            {
                return;
            }
            if (_modelAssetItemDic.TryGetValue(_selectedId, out ModelAssetItem modelAssetItem))
            {
                AxisController.Instance.CreateAxis(modelAssetItem.Model.transform);

                AxisController.Instance.TransformGizmoEnable = false;
            }

            if (string.IsNullOrEmpty(_moveId) && string.IsNullOrEmpty(_rotateId) && string.IsNullOrEmpty(_scaleId))
            {
                AxisController.Instance.TransformGizmoEnable = false;
            }

            AxisController.Instance.EqualScale = true;
        }

        /// <summary>
        /// Left empty: nothing is written while dragging, and OnAxisOperateFinishHandler saves the
        /// result once the drag ends.
        /// </summary>
        private void OnAxisChangedHandler(Vector3 pos, Quaternion rotation, Vector3 scale)
        {
        }

        /// <summary>
        /// Camera operation is switched off for the length of a gizmo drag and switched back on by
        /// OnAxisOperateFinishHandler.
        /// </summary>
        private void OnAxisOperateStartHandler()
        {
            AppMgr.Instance.CameraOperateEnable = false;
        }

        /// <summary>
        /// Writes the dragged model's transform back to its ModelAsset and saves: position and
        /// rotation go through WorldToLCCObjectSpace, while scale is stored as the raw localScale.
        /// Nothing is saved if the selected id has no asset or no row.
        /// </summary>
        private void OnAxisOperateFinishHandler()
        {
            AppMgr.Instance.CameraOperateEnable = true;

            ModelAsset modelAsset = LCCCtrlMgr.Instance.LCCAttrs.GetModelAsset(_selectedId);
            if (modelAsset != null && _modelAssetItemDic.TryGetValue(_selectedId, out ModelAssetItem modelAssetItem))
            {
                modelAsset.position = LCCCtrlMgr.Instance.WorldToLCCObjectSpace(modelAssetItem.Model.transform.position).ToArray();
                modelAsset.rotation = LCCCtrlMgr.Instance.WorldToLCCObjectSpace(modelAssetItem.Model.transform.rotation).ToArray();
                modelAsset.scale = modelAssetItem.Model.transform.localScale.ToArray();
                LCCCtrlMgr.Instance.SaveLCCAtts();
            }
        }

        /// <summary>
        /// Detaches the axis from the selected model and resets EqualScale and the gizmo, doing
        /// nothing without a selection; _selectedId is left unchanged, so code that changes the
        /// selection must call this first.
        /// </summary>
        private void RemoveAxis()
        {
            if (string.IsNullOrEmpty(_selectedId))
            {
                return;
            }
            if (_modelAssetItemDic.TryGetValue(_selectedId, out ModelAssetItem modelAssetItem))
            {
                AxisController.Instance.RemoveAxis(modelAssetItem.Model.transform);
            }

            AxisController.Instance.EqualScale = false;
            AxisController.Instance.TransformGizmoEnable = false;
        }

        /// <summary>
        /// Only logs; the loading UI is driven by the progress, fail and complete handlers.
        /// </summary>
        private void BeginLoadHandler(ModelAsset modelAsset)
        {
            Debugger.Log("BeginLoadHandler:" + modelAsset.path);
        }

        /// <summary>
        /// After the initial batch the reported progress is shown as is. During the batch each
        /// model owns an equal slice: with 4 models, 1 finished and the current one at 0.5, the
        /// slice is 0.25 and the total 0.25 + 0.125 = 0.375, shown as 37.50%.
        /// </summary>
        private void LoadProgressHandler(float progress)
        {
            if (_loaded)
            {
                LoadingController.Instance.progress = progress;
                LoadingController.Instance.progressTxt = $"{progress * 100:0.00}%";
            }
            else
            {
                float subProgressDelta = 1.0f / LCCCtrlMgr.Instance.LCCAttrs.models.Count;
                float totalProgress = _loadedCount * subProgressDelta + progress * subProgressDelta;
                LoadingController.Instance.progress = totalProgress;
                LoadingController.Instance.progressTxt = $"{(totalProgress * 100):0.00}%";
            }
        }

        /// <summary>
        /// A message box is shown for every failure. For a user import the texture lists are
        /// dropped and the loading view closed; in the initial batch the failure is counted so the
        /// batch can still finish and close the loading view.
        /// </summary>
        private void LoadFailHandler(ModelAsset modelAsset)
        {
            MessageBoxController.Instance.ShowOKMessage(ScriptLocalization.COMMON_ERROR_TIP, LocalizationManager.GetTranslation("MODEL_IMPORTER_LOAD_FAIL"));

            if (_loaded)
            {
                _textureFailList.Clear();
                _textureOverflowList.Clear();
                LoadingController.Instance.CloseLoadingView();
            }
            else
            {
                _loadedCount++;
                if (_loadedCount == LCCCtrlMgr.Instance.LCCAttrs.models.Count)
                {
                    _loaded = true;
                    LoadingController.Instance.CloseLoadingView();
                    Debugger.Log("模型加载完成");
                }
            }
        }

        /// <summary>
        /// Builds a row for a loaded model. User imports (after _loaded) are placed in front of the
        /// camera, saved, selected and checked for texture problems; batch models get their saved
        /// transform back and are counted toward completion.
        /// </summary>
        private void LoadCompleteHandler(ModelAsset modelAsset, GameObject model)
        {
            Debugger.Log($"LoadCompleteHandler:{modelAsset.id},{_loaded},{gameObject.GetHashCode()}");

            // During a silent initial batch the rows are still created, but the list and transform
            // bar stay hidden unless ShowModelList has opened them.
            if (_showModelList || _loaded)
            {
                if (!m_ModelListRoot.gameObject.activeInHierarchy)
                {
                    m_ModelListRoot.gameObject.SetActive(true);
                }

                if (!m_TransformRoot.gameObject.activeInHierarchy)
                {
                    m_TransformRoot.gameObject.SetActive(true);
                }
            }
            ModelAssetItem modelAssetItem = m_ModelAssetItemTemplate.gameObject.GenerateCopy<ModelAssetItem>(m_ModelListContentRoot);
            modelAssetItem.gameObject.SetActive(true);

            // The model's meshes are adjusted against their combined center and given mesh
            // colliders before the model is handed to the row.
            GeometryUtil.AdjustMeshes(GeometryUtil.CalculateTotalCenter(model), model);
            GeometryUtil.AddMeshColliderOnMesh(model);

            // The row's object name uses the display name with its duplicate suffix, falling back
            // to the bare name when displayName is null.
            modelAssetItem.name = modelAsset.displayName ?? modelAsset.name;
            modelAssetItem.ModelAsset = modelAsset;
            modelAssetItem.SelectedHandler += ModelAssetItemSelectedHandler;
            modelAssetItem.LocateHandler += ModelAssetItemLocateHandler;
            modelAssetItem.ShowHandler += ModelAssetItemShowHandler;
            modelAssetItem.DeleteHandler += ModelAssetItemDeleteHandler;
            modelAssetItem.Model = model;
            // Handlers are hooked before the row is registered, so selection, locate, show and
            // delete events from it reach this view.
            _modelAssetItemDic.Add(modelAsset.id, modelAssetItem);

            if (_loaded)
            {
                // With m_ModelCameraDistance 5 the model is put 5 units along the camera's forward
                // and then lowered by tan 30° ≈ 0.577 units, a fixed drop that does not scale with
                // the distance.
                Vector3 pos = AppMgr.Instance.CameraPos + AppMgr.Instance.MainCamera.transform.forward * m_ModelCameraDistance;
                pos.y -= Mathf.Tan(30f * Mathf.Deg2Rad);
                model.transform.position = pos;
                {
                    // Turns the model to face the camera, keeping only the yaw so it stays
                    // upright.
                    Quaternion rotation = Quaternion.LookRotation(AppMgr.Instance.CameraPos - model.transform.position);
                    rotation = Quaternion.Euler(0, rotation.eulerAngles.y, 0);
                    model.transform.rotation = rotation;
                }
                // In pivot mode the orbit camera is centered on the new model at the slant
                // distance derived from m_OverheadAngle; other modes leave the camera where it is.
                switch (AppMgr.Instance.PerspectiveType)
                {
                    case PerspectiveType.PivotMode:
                        {
                            float distance = m_ModelCameraDistance / Mathf.Cos(m_OverheadAngle * Mathf.Deg2Rad);
                            Quaternion rotation = Quaternion.LookRotation(AppMgr.Instance.MainCamera.transform.forward);
                            AppMgr.Instance.SetOrbitCameraTransform(pos, rotation, distance);
                            break;
                        }
                }
                // The placed transform is converted to LCC object space, the asset is added to the
                // attributes and they are saved, so the import is found by LoadModels next time.
                modelAsset.position = LCCCtrlMgr.Instance.WorldToLCCObjectSpace(model.transform.position).ToArray();
                modelAsset.rotation = LCCCtrlMgr.Instance.WorldToLCCObjectSpace(model.transform.rotation).ToArray();
                modelAsset.scale = model.transform.localScale.ToArray();
                LCCCtrlMgr.Instance.LCCAttrs.AddModelAsset(modelAsset);
                LCCCtrlMgr.Instance.SaveLCCAtts();

                // Clears any active tool, then marks the new row and selects it, which moves the
                // axis onto the new model and deselects the others.
                RefreshModelAssetItemTransformStatus();

                modelAssetItem.Selected = true;
                ModelAssetItemSelectedHandler(modelAsset.id, true);

                // Texture problems collected during this load are listed under localized headings,
                // failures first and then oversized textures, one name per line.
                LoadingController.Instance.CloseLoadingView();
                //提示纹理加载错误
                if (_textureFailList.Count > 0 || _textureOverflowList.Count > 0)
                {
                    m_ImportErrorRoot.gameObject.SetActive(true);
                    StringBuilder sb = new StringBuilder();
                    if (_textureFailList.Count > 0)
                    {
                        sb.AppendLine(LocalizationManager.GetTranslation("MODEL_IMPORTER_LOAD_TEXTURE_ERROR"));
                        foreach (string textureName in _textureFailList)
                        {
                            sb.AppendLine(textureName);
                        }
                    }
                    if (_textureOverflowList.Count > 0)
                    {
                        sb.AppendLine(LocalizationManager.GetTranslation("MODEL_IMPORTER_TEXTURE_RESOLUTION_OVERFLOW"));
                        foreach (string textureName in _textureOverflowList)
                        {
                            sb.AppendLine(textureName);
                        }
                    }

                    m_ImportErrorTmp.text = sb.ToString();
                    //刷新布局以适配
                    LayoutRebuilder.ForceRebuildLayoutImmediate(m_ImportErrorTmp.rectTransform);
                }
            }
            else
            {
                // Batch models reuse the saved transform, converting position and rotation from
                // LCC object space to world space; the scale is applied unchanged.
                model.transform.position = LCCCtrlMgr.Instance.LCCObjectToWorldSpace(modelAsset.position.ToVector3());
                model.transform.rotation = LCCCtrlMgr.Instance.LCCObjectToWorldSpace(modelAsset.rotation.ToQuaternion());
                model.transform.localScale = modelAsset.scale.ToVector3();

                // When the count reaches the number of saved models, _loaded flips to true and
                // later loads take the import branch.
                _loadedCount++;
                if (_loadedCount == LCCCtrlMgr.Instance.LCCAttrs.models.Count)
                {
                    _loaded = true;
                    LoadingController.Instance.CloseLoadingView();
                    Debugger.Log("模型加载完成");
                }
            }
        }

        /// <summary>
        /// 纹理加载失败回调
        /// </summary>
        /// <param name="textureName"></param>
        private void OnLoadTextureFailHandler(string textureName)
        {
            // Failures are always logged but recorded only after _loaded, so textures missing from
            // the saved batch never open the error panel.
            Debug.LogError("Could not load texture [" + textureName + "]");
            if (_loaded)
            {
                _textureFailList.Add(textureName);
            }
        }

        /// <summary>
        /// 加载纹理超出最大限制回调
        /// </summary>
        /// <param name="textureName"></param>
        private void OnOverMaxTexturesResolutionHandler(string textureName, int width, int height)
        {
            // As with load failures, only textures of user imports are recorded; the width and
            // height appear only in the log.
            Debug.LogError($"Texture {textureName} resolution is too high: {width}x{height}");
            if (_loaded)
            {
                _textureOverflowList.Add(textureName);
            }
        }

        /// <summary>
        /// Asks for confirmation; the row, model, files and asset entry are removed only when the
        /// dialog's callback runs.
        /// </summary>
        private void ModelAssetItemDeleteHandler(string modelId)
        {
            MessageBoxView.ShowWhetherMessage(ScriptLocalization.COMMON_TIP, LocalizationManager.GetTranslation("MODEL_IMPORTER_DELETE_MODEL_CONFIRM"), () =>
            {
                InternalModelAssetItemDelete(modelId);
            });
        }

        /// <summary>
        /// Order matters: the selection and axis are released before the row's object is destroyed,
        /// then the dictionary entry, the controller's model, the files and last the saved asset
        /// entry are removed. An empty id skips the row part but still reaches the later steps.
        /// </summary>
        private void InternalModelAssetItemDelete(string modelId)
        {
            if (!string.IsNullOrEmpty(modelId) && _modelAssetItemDic.TryGetValue(modelId, out ModelAssetItem modelAssetItem))
            {
                if (_selectedId == modelId)
                {
                    // Deselecting runs RemoveAxis while _selectedId still names this model, then
                    // clears the selection.
                    ModelAssetItemSelectedHandler(modelId, false);
                    AxisController.Instance.RemoveAxis(modelAssetItem.Model.transform);
                }
                Destroy(modelAssetItem.gameObject);
            }
            _modelAssetItemDic.Remove(modelId);

            ModelImporterController.Instance.DeleteModel(modelId);

            ModelAsset modelAsset = LCCCtrlMgr.Instance.LCCAttrs.GetModelAsset(modelId);
            // The asset entry is deleted and saved only when RemoveFile returns true, which it
            // does whenever it finishes without throwing, including for a null asset.
            if (RemoveFile(modelAsset))
            {
                LCCCtrlMgr.Instance.LCCAttrs.DeleteModelAsset(modelId);
                LCCCtrlMgr.Instance.SaveLCCAtts();
            }
            // With the last row gone, the list and transform bar are hidden again.
            if (_modelAssetItemDic.Count == 0)
            {
                m_ModelListRoot.gameObject.SetActive(false);
                m_TransformRoot.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Visibility is passed to the controller; the row and the saved asset are not changed.
        /// </summary>
        private void ModelAssetItemShowHandler(string modelId, bool show)
        {
            ModelImporterController.Instance.ShowModel(modelId, show);
        }

        /// <summary>
        /// RemoveAxis must run before _selectedId changes, otherwise the axis would stay on the
        /// previous model. A select then attaches the axis to the new model and informs the
        /// controller; a deselect leaves no selection, so the refresh below unselects every row.
        /// </summary>
        private void ModelAssetItemSelectedHandler(string modelId, bool selected)
        {
            Debugger.Log($"ModelAssetItemSelectedHandler:{modelId},{selected}");

            RemoveAxis();

            if (selected)
            {
                _selectedId = modelId;

                CreateAxis();

                ModelImporterController.Instance.SelectModel(modelId, true);
            }
            else
            {
                _selectedId = string.Empty;
            }

            RefreshModelAssetItemSelectedStatus();
            // Any active tool is cleared on each selection change, so move, rotate or scale has to
            // be picked again.
            RefreshModelAssetItemTransformStatus();
        }

        /// <summary>
        /// Moves the camera to view the model from its front. Example: a model at the origin facing
        /// +Z, distance 5 and angle 15° give idealPos (0, 1.34, 5), looking back toward the model
        /// with yaw only.
        /// </summary>
        private void ModelAssetItemLocateHandler(string modelId)
        {
            Debugger.Log("ModelAssetItemLocateHandler:" + modelId);

            if (_modelAssetItemDic.TryGetValue(modelId, out ModelAssetItem modelAssetItem))
            {
                // The forward is flattened to the ground plane before scaling by the distance, so
                // the camera height comes only from the overhead term.
                Vector3 modelToCameraDirection = modelAssetItem.Model.transform.forward;
                modelToCameraDirection.y = 0;
                modelToCameraDirection = modelToCameraDirection.normalized;

                Vector3 idealPos = modelAssetItem.Model.transform.position + modelToCameraDirection * m_ModelCameraDistance;
                idealPos.y += Mathf.Tan(m_OverheadAngle * Mathf.Deg2Rad) * m_ModelCameraDistance;
                {
                    Quaternion targetRota = Quaternion.LookRotation(modelAssetItem.Model.transform.position - idealPos);
                    targetRota = Quaternion.Euler(0, targetRota.eulerAngles.y, 0);
                    switch (AppMgr.Instance.PerspectiveType)
                    {
                        // Self mode places the camera itself at idealPos; pivot mode orbits the
                        // model's position at 5 / cos 15° ≈ 5.18, matching the straight-line gap
                        // from idealPos to the model.
                        case PerspectiveType.SelfMode:
                            AppMgr.Instance.SetCameraTransform(idealPos, targetRota);
                            break;
                        case PerspectiveType.PivotMode:
                            {
                                float distance = m_ModelCameraDistance / Mathf.Cos(m_OverheadAngle * Mathf.Deg2Rad);
                                AppMgr.Instance.SetOrbitCameraTransform(modelAssetItem.Model.transform.position, targetRota, distance);
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Only rows other than the selected one are touched: each is unmarked and reported to the
        /// controller as unselected. The selected row's own flag is not changed here.
        /// </summary>
        private void RefreshModelAssetItemSelectedStatus()
        {
            foreach (KeyValuePair<string, ModelAssetItem> kvp in _modelAssetItemDic)
            {
                if (kvp.Key != _selectedId)
                {
                    kvp.Value.Selected = false;
                    ModelImporterController.Instance.SelectModel(kvp.Key, false);
                }
            }
        }

        /// <summary>
        /// Clears all three tool ids and indicators but leaves the gizmo alone; CreateAxis already
        /// keeps it disabled after a selection change.
        /// </summary>
        private void RefreshModelAssetItemTransformStatus()
        {
            _moveId = string.Empty;
            _rotateId = string.Empty;
            _scaleId = string.Empty;

            m_MoveSeletedImg.gameObject.SetActive(false);
            m_RotateSeletedImg.gameObject.SetActive(false);
            m_ScaleSeletedImg.gameObject.SetActive(false);
        }

        /// <summary>
        /// Starts the initial batch: opens the loading view and requests a load for each saved
        /// model whose file exists. The attribute list is copied first, so the loop is unaffected
        /// if the list changes while loads start. Without saved models _loaded is set at once.
        /// </summary>
        private void LoadModels()
        {
            _loadedCount = 0;
            if (ModelImporterController.Instance.HasModels)
            {
                LoadingController.Instance.OpenLoadingView(LocalizationManager.GetTranslation("MODEL_IMPORTER_LOADING"));
                LoadingController.Instance.progress = 0;
                LoadingController.Instance.progressTxt = $"{0:0.00}%";

                List<ModelAsset> models = new List<ModelAsset>(LCCCtrlMgr.Instance.LCCAttrs.models);
                foreach (ModelAsset modelAsset in models)
                {
                    string path = LCCCtrlMgr.Instance.BaseDir + "/" + modelAsset.path;
                    // A missing file is logged and counted as a failed load; no load is requested for it.
                    if (File.Exists(path))
                    {
                        Debugger.Log("load path:" + path);
                        ModelImporterController.Instance.LoadModel(modelAsset);
                    }
                    else
                    {
                        Debugger.LogError($"path:{path} not exist!");
                        LoadFailHandler(modelAsset);
                    }
                }
            }
            else
            {
                _loaded = true;
                Debugger.Log("无模型加载！");
            }
        }

        //拷贝文件
        private bool CopyFile(string originPath, string rootDir, string fileName, out string path)
        {
            string extension = Path.GetExtension(originPath);
            path = "assets/" + rootDir + "/" + fileName;
            string filePath = LCCCtrlMgr.Instance.BaseDir + "/" + path;
            Debugger.Log($"copy file from {originPath} to {filePath}");
            try
            {
                string directory = filePath.GetDirectoryByPath();
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                File.Copy(originPath, filePath, true);

                // OBJ files also bring their MTL and textures; that copy catches its own errors,
                // so its result does not change the return value here.
                if (extension.ToLower().EndsWith(Const.OBJ_EXTENSION))
                {
                    CopyMTLFiles(originPath, rootDir);
                }

                return true;
            }
            catch (Exception exp)
            {
                Debugger.LogError($"copy file from {originPath} to {filePath} fail!");
                Debugger.LogException(exp);
                return false;
            }
        }

        //拷贝mtl文件
        private bool CopyMTLFiles(string modelPath, string rootDir)
        {
            FileInfo fileInfo = new FileInfo(modelPath);
            string fileName = fileInfo.Name;
            // Drops the last three characters, so chair.obj becomes chair. and the MTL extension
            // constant is appended to that.
            fileName = fileName.Substring(0, fileName.Length - 3);

            string mtlPath = ModelImporterController.Instance.GetMTLFilePath(modelPath, null);
            string destPath = LCCCtrlMgr.Instance.BaseDir + "/assets/" + rootDir + "/" + fileName + Const.MTL_EXTENSION;

            Debugger.Log($"copy mtl files from {mtlPath} to {destPath}");
            try
            {
                string directory = destPath.GetDirectoryByPath();
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                File.Copy(mtlPath, destPath, true);

                //找到mtl文件中使用的有效的纹理
                string sourceDir = new FileInfo(mtlPath).Directory.FullName;
                Debugger.Log("sourceDir:" + sourceDir);
                // Each texture path is tried twice: first as written, where File.Exists resolves a
                // relative path against the process working directory, then relative to the MTL's
                // folder. Paths found by neither are skipped without a message.
                List<string> texturePaths = ModelImporterController.Instance.GetTexturePathFromMTLFile(mtlPath);
                bool correctTexturePath = false;
                List<KeyValuePair<string, string>> textureCorrectList = new List<KeyValuePair<string, string>>();
                foreach (string texturePath in texturePaths)
                {
                    if (File.Exists(texturePath))
                    {
                        Debugger.Log($"mtl 文件中图片地址使用了绝对路径：{texturePath}");
                        string originPath = texturePath;
                        FileInfo textureFileInfo = new FileInfo(originPath);
                        string targetTexturePath = LCCCtrlMgr.Instance.BaseDir + "/assets/" + rootDir + "/textures/" + textureFileInfo.Name;
                        Debugger.Log($"copy texture file from {originPath} to {targetTexturePath}");

                        string targetDir = targetTexturePath.GetDirectoryByPath();
                        if (!Directory.Exists(targetDir))
                        {
                            Directory.CreateDirectory(targetDir);
                        }
                        File.Copy(originPath, targetTexturePath, true);

                        KeyValuePair<string, string> kvp = new KeyValuePair<string, string>(originPath, "textures/" + textureFileInfo.Name);

                        textureCorrectList.Add(kvp);
                        correctTexturePath = true;
                    }
                    else
                    {
                        // Found beside the MTL: copied to the same relative location under the
                        // target root, keeping subfolders, so the MTL needs no change for it.
                        string originPath = Path.Combine(sourceDir, texturePath);
                        if (File.Exists(originPath))
                        {
                            //该路径有效，读取纹理文件
                            string targetRootDir = LCCCtrlMgr.Instance.BaseDir + "/assets/" + rootDir;
                            string targetTexturePath = Path.Combine(targetRootDir, texturePath);
                            // A relative path such as ../../x.png that resolves outside the target
                            // root is logged and skipped instead of copied.
                            if (!IsInsideDirectory(targetTexturePath, targetRootDir))
                            {
                                Debugger.LogError($"texture path {texturePath} is outside of {targetRootDir}!");
                                continue;
                            }
                            Debugger.Log($"copy texture file from {originPath} to {targetTexturePath}");

                            string targetDir = targetTexturePath.GetDirectoryByPath();
                            if (!Directory.Exists(targetDir))
                            {
                                Directory.CreateDirectory(targetDir);
                            }
                            File.Copy(originPath, targetTexturePath, true);
                        }
                    }
                }

                if (correctTexturePath) //如果有修正纹理路径，修改mtl文件
                {
                    ModelImporterController.Instance.CorrectTexturePathInMTL(destPath, textureCorrectList);
                }

                return true;

            }
            catch (Exception exp)
            {
                Debugger.LogError($"copy mtl files from {mtlPath} to {destPath} fail!");
                Debugger.LogException(exp);
                return false;
            }
        }

        //移除文件
        private bool RemoveFile(ModelAsset modelAsset)
        {
            if (modelAsset != null)
            {
                string filePath = LCCCtrlMgr.Instance.BaseDir + "/" + modelAsset.path;
                Debugger.Log("delete model file " + filePath);
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                if (modelAsset.path.EndsWith(Const.OBJ_EXTENSION))
                {
                    RemoveMTLFiles(filePath, modelAsset);
                }

                string modelFolder = LCCCtrlMgr.Instance.BaseDir + "/assets/models/" + modelAsset.id;
                if (Directory.Exists(modelFolder))
                {
                    Directory.Delete(modelFolder, true);
                }
            }
            return true;
        }

        //移除mtl文件
        private bool RemoveMTLFiles(string modelPath, ModelAsset modelAsset)
        {
            string mtlPath = ModelImporterController.Instance.GetMTLFilePath(modelPath, modelAsset);

            if (!File.Exists(mtlPath))
            {
                Debugger.Log($"mtl file {mtlPath} not exist!");
                return false;
            }
            Debugger.Log("delete mtl file " + mtlPath);

            string dir = new FileInfo(modelPath).Directory.FullName;
            Debugger.Log("dir:" + dir);

            List<string> textureList = ModelImporterController.Instance.GetTexturePathFromMTLFile(mtlPath);

            try
            {
                foreach (string texture in textureList)
                {
                    string texturePath = dir + "/" + texture;
                    if (!IsInsideDirectory(texturePath, dir))
                    {
                        Debugger.LogError($"texture path {texture} is outside of {dir}!");
                        continue;
                    }
                    Debugger.Log("delete texture file " + texturePath);
                    if (File.Exists(texturePath))
                    {
                        File.Delete(texturePath);
                    }
                }

                File.Delete(mtlPath);
            }
            catch (Exception exp)
            {
                Debugger.LogError($"delete mtl file {mtlPath} fail!");
                Debugger.LogException(exp);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Normalizes both paths and appends one separator to the base so a sibling with the same
        /// prefix fails: with base /data/m1, /data/m1/../m2/t.png becomes /data/m2/t.png and fails,
        /// and /data/m10/t.png fails too. The ordinal test is case-sensitive.
        /// </summary>
        private static bool IsInsideDirectory(string path, string baseDir)
        {
            string fullBase = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.Ordinal);
        }

        /// <summary>
        /// Opens the importer panel with an empty path, which disables OK, shows the list and
        /// transform bar only when models exist, and disables the toolbar until OK or Cancel turns
        /// it back on.
        /// </summary>
        public void ShowImporter()
        {
            m_ImporterRoot.gameObject.SetActive(true);

            if (ModelImporterController.Instance.HasModels)
            {
                m_ModelListRoot.gameObject.SetActive(true);
                ShowTransform(true);
            }
            else
            {
                m_ModelListRoot.gameObject.SetActive(false);
                ShowTransform(false);
            }

            modelPath = string.Empty;

            ToolBarController.Instance.Interactable = false;
        }

        /// <summary>
        /// Showing acts only when the list is not already shown: it hides the importer, shows the
        /// list and transform bar and attaches the axis to the current selection. Hiding always
        /// runs and detaches the axis.
        /// </summary>
        public void ShowModelList(bool show)
        {
            if (show)
            {
                if (!_showModelList)
                {
                    _showModelList = show;

                    m_ImporterRoot.gameObject.SetActive(false);

                    m_ModelListRoot.gameObject.SetActive(true);
                    ShowTransform(true);

                    CreateAxis();
                }
            }
            else
            {
                _showModelList = false;
                m_ModelListRoot.gameObject.SetActive(false);
                ShowTransform(false);

                RemoveAxis();
            }
        }

        public void ShowTransform(bool show)
        {
            m_TransformRoot.gameObject.SetActive(show);
        }

        /// <summary>
        /// Accepts an existing file whose lowercased path ends with one of the three model
        /// extensions and passes both size checks, then stores it in modelPath. A size failure
        /// returns false but leaves modelPath as it was; anything else, a folder included, clears
        /// modelPath and shows the supported-format message.
        /// </summary>
        private bool Verification(string path)
        {
            string lowPath = path.ToLower();
            //判断是文件还是文件夹
            if (File.Exists(path))
            {
                if (lowPath.EndsWith(Const.FBX_EXTENSION) || lowPath.EndsWith(Const.GLB_EXTENSION) || lowPath.EndsWith(Const.OBJ_EXTENSION))
                {
                    if (ModelImporterController.Instance.ExceedSingleFileSize(path))
                    {
                        MessageBoxController.Instance.ShowOKMessage(ScriptLocalization.COMMON_TIP, LocalizationManager.GetTranslation("MODEL_IMPORTER_SINGLE_FILE_EXCEED_MAX_SIZE"));
                        return false;
                    }

                    if (ModelImporterController.Instance.ExceedMaxSize(path))
                    {
                        MessageBoxController.Instance.ShowOKMessage(ScriptLocalization.COMMON_TIP, LocalizationManager.GetTranslation("MODEL_IMPORTER_EXCEED_MAX_SIZE"));
                        return false;
                    }
                    modelPath = path;
                    return true;
                }
            }

            modelPath = string.Empty;
            MessageBoxView.ShowOKMessage(ScriptLocalization.COMMON_ERROR_TIP, LocalizationManager.GetTranslation("COMMON_SUPPORT_MODEL_EXTENSION"));
            return false;
        }

        //拖拽文件加载回调
        private void FileDragDropHandler(string[] filePaths)
        {
            Debug.Log("FileDragDropHandler");
            if (filePaths != null && filePaths.Length > 0)
            {
                string path = filePaths[0];
                Debug.Log("path:" + path);
                if (Verification(path))
                {
                    // The OBJ test matches the extension constant only in its own case or fully
                    // upper case; Verification itself compares the lowercased path.
                    if (path.EndsWith(Const.OBJ_EXTENSION) || path.EndsWith(Const.OBJ_EXTENSION.ToUpper()))
                    {
                        if (ModelImporterController.Instance.IsMissMTLOrTexture(path))
                        {
                            MessageBoxView.ShowOKMessage(ScriptLocalization.COMMON_ERROR_TIP, LocalizationManager.GetTranslation("MODEL_IMPORTER_OBJ_FILE_MISS"));
                        }
                    }
                }
            }
        }
        #endregion

        #region button event

        /// <summary>
        /// Opens the file browser and awaits the result; an empty result, such as a cancelled
        /// dialog, clears modelPath.
        /// </summary>
        private async void OnImportBtnClickHandler()
        {
            string selectedFile = await ResUtil.BrowserSelectFile("Select a Model file", new string[] { Const.FBX_EXTENSION, Const.GLB_EXTENSION, Const.OBJ_EXTENSION });

            Debugger.Log("selected file:" + selectedFile);

            if (!string.IsNullOrEmpty(selectedFile))
            {
                // Verification runs first and sets modelPath; the missing-MTL check follows only
                // for a path ending in the OBJ constant as written, with no case folding.
                if (Verification(selectedFile) && selectedFile.EndsWith(Const.OBJ_EXTENSION))
                {
                    if (ModelImporterController.Instance.IsMissMTLOrTexture(selectedFile))
                    {
                        MessageBoxView.ShowOKMessage(ScriptLocalization.COMMON_ERROR_TIP, LocalizationManager.GetTranslation("MODEL_IMPORTER_OBJ_FILE_MISS"));

                    }
                }
            }
            else
            {
                modelPath = string.Empty;
            }
        }

        private void OnOKBtnClickHandler()
        {
            m_ImporterRoot.gameObject.SetActive(false);

            //添加文件到资源文件夹
            string id = Guid.NewGuid().ToString();
            ModelAsset modelAsset = new ModelAsset()
            {
                path = modelPath,
                name = _modelName,
                displayName = _modelDisplayName,
                id = id
            };

            // On success the stored path becomes the copy's relative path and the texture lists
            // are emptied, so the error panel reports only this import. The toolbar is re-enabled
            // in both branches.
            string localAsset;
            if (CopyFile(modelAsset.path, "models/" + modelAsset.id, modelAsset.name, out localAsset))
            {
                _loadModelPath = localAsset;
                modelAsset.path = localAsset;
                _textureFailList.Clear();
                _textureOverflowList.Clear();
                ModelImporterController.Instance.LoadModel(modelAsset);
                LoadingController.Instance.OpenLoadingView(LocalizationManager.GetTranslation("MODEL_IMPORTER_LOADING"));
                LoadingController.Instance.progress = 0;
                LoadingController.Instance.progressTxt = $"{0:0.00}%";
                ToolBarController.Instance.Interactable = true;
            }
            else
            {
                MessageBoxView.ShowOKMessage(ScriptLocalization.COMMON_ERROR_TIP, LocalizationManager.GetTranslation("MODEL_IMPORTER_LOAD_FAIL"));
                ToolBarController.Instance.Interactable = true;
            }
        }

        /// <summary>
        /// Clears only the label text; modelPath keeps its value until ShowImporter resets it on
        /// the next open.
        /// </summary>
        private void OnCancelBtnClickHandler()
        {
            m_ImportPathTmp.text = string.Empty;
            m_ImporterRoot.gameObject.SetActive(false);
            ToolBarController.Instance.Interactable = true;
        }

        /// <summary>
        /// The two buttons swap visibility; this one reveals m_ScrollRoot and the other hides it.
        /// </summary>
        private void OnCollapseBtnClickHandler()
        {
            m_CollapseBtn.gameObject.SetActive(false);
            m_UnfoldBtn.gameObject.SetActive(true);
            m_ScrollRoot.gameObject.SetActive(true);
        }

        private void OnUnfoldBtnClickHandler()
        {
            m_CollapseBtn.gameObject.SetActive(true);
            m_UnfoldBtn.gameObject.SetActive(false);
            m_ScrollRoot.gameObject.SetActive(false);
        }

        /// <summary>
        /// Toggles the move tool for the selected model and forces it off without a selection.
        /// Example: select A, press Move, _moveId becomes A and the gizmo turns on; press again and
        /// it turns off. With a selection, rotate and scale are cleared every time.
        /// </summary>
        private void OnMoveBtnClickHandler()
        {
            Debugger.Log("OnMoveBtnClickHandler:" + _selectedId + "---moveId:" + _moveId + "----rotateId:" + _rotateId + "----scaleId:" + _scaleId);

            if (string.IsNullOrEmpty(_selectedId))
            {
                _moveId = string.Empty;
                m_MoveSeletedImg.gameObject.SetActive(false);
                AxisController.Instance.TransformGizmoEnable = false;
                return;
            }

            if (string.IsNullOrEmpty(_moveId))
            {
                _moveId = _selectedId;
                m_MoveSeletedImg.gameObject.SetActive(true);
                AxisController.Instance.TransformType = RuntimeGizmos.TransformType.Move;
                AxisController.Instance.TransformGizmoEnable = true;
            }
            else
            {
                if (_moveId == _selectedId)
                {
                    _moveId = string.Empty;
                    m_MoveSeletedImg.gameObject.SetActive(false);
                    AxisController.Instance.TransformGizmoEnable = false;
                }
            }

            if (!string.IsNullOrEmpty(_rotateId))
            {
                _rotateId = string.Empty;
                m_RotateSeletedImg.gameObject.SetActive(false);
            }
            if (!string.IsNullOrEmpty(_scaleId))
            {
                _scaleId = string.Empty;
                m_ScaleSeletedImg.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Same toggle as move, for rotation: switching over from an active move sets TransformType
        /// to Rotate and then hides the move indicator.
        /// </summary>
        private void OnRotateBtnClickHandler()
        {
            Debugger.Log("OnRotateBtnClickHandler:" + _selectedId + "---moveId:" + _moveId + "----rotateId:" + _rotateId + "----scaleId:" + _scaleId);

            if (string.IsNullOrEmpty(_selectedId))
            {
                _rotateId = string.Empty;
                m_RotateSeletedImg.gameObject.SetActive(false);
                AxisController.Instance.TransformGizmoEnable = false;
                return;
            }

            if (string.IsNullOrEmpty(_rotateId))
            {
                _rotateId = _selectedId;
                m_RotateSeletedImg.gameObject.SetActive(true);

                AxisController.Instance.TransformType = RuntimeGizmos.TransformType.Rotate;
                AxisController.Instance.TransformGizmoEnable = true;
            }
            else
            {
                if (_rotateId == _selectedId)
                {
                    _rotateId = string.Empty;
                    m_RotateSeletedImg.gameObject.SetActive(false);
                    AxisController.Instance.TransformGizmoEnable = false;
                }
            }

            if (!string.IsNullOrEmpty(_moveId))
            {
                _moveId = string.Empty;
                m_MoveSeletedImg.gameObject.SetActive(false);
            }
            if (!string.IsNullOrEmpty(_scaleId))
            {
                _scaleId = string.Empty;
                m_ScaleSeletedImg.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Same toggle for scaling; activation also sets Scalable on the axis controller.
        /// </summary>
        private void OnScaleBtnClickHandler()
        {
            Debugger.Log("OnScaleBtnClickHandler:" + _selectedId + "---moveId:" + _moveId + "----rotateId:" + _rotateId + "----scaleId:" + _scaleId);

            if (string.IsNullOrEmpty(_selectedId))
            {
                _scaleId = string.Empty;
                m_ScaleSeletedImg.gameObject.SetActive(false);
                AxisController.Instance.TransformGizmoEnable = false;
                return;
            }

            if (string.IsNullOrEmpty(_scaleId))
            {
                _scaleId = _selectedId;
                m_ScaleSeletedImg.gameObject.SetActive(true);

                AxisController.Instance.TransformType = RuntimeGizmos.TransformType.Scale;
                AxisController.Instance.Scalable = true;
                AxisController.Instance.TransformGizmoEnable = true;
            }
            else
            {
                if (_scaleId == _selectedId)
                {
                    _scaleId = string.Empty;
                    m_ScaleSeletedImg.gameObject.SetActive(false);
                    AxisController.Instance.TransformGizmoEnable = false;
                }
            }

            if (!string.IsNullOrEmpty(_moveId))
            {
                _moveId = string.Empty;
                m_MoveSeletedImg.gameObject.SetActive(false);
            }
            if (!string.IsNullOrEmpty(_rotateId))
            {
                _rotateId = string.Empty;
                m_RotateSeletedImg.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// LoadCompleteHandler selects a newly imported model, so unless the selection changed
        /// meanwhile this deletes that model, without a confirmation dialog, then empties both
        /// texture lists.
        /// </summary>
        private void OnCancelImportBtnClickHandler()
        {
            m_ImportErrorRoot.gameObject.SetActive(false);
            InternalModelAssetItemDelete(_selectedId);
            _textureFailList.Clear();
            _textureOverflowList.Clear();
        }

        /// <summary>
        /// Keeps the imported model; only the panel closes and the texture lists are emptied.
        /// </summary>
        private void OnIgnoreImportBtnClickHandler()
        {
            m_ImportErrorRoot.gameObject.SetActive(false);
            _textureFailList.Clear();
            _textureOverflowList.Clear();
        }

        #endregion
    }
}
