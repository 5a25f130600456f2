/*
 * Runs the screen for adding, editing and deleting marks on the loaded model, along with their
 * list rows and the points drawn over the 3D view. ShowEditMode(true) builds rows and points from
 * MarkController's stored marks and enters WaitAdd. A model click (RAYCAST_LCC) calls
 * AddNewMarkPoint and enters Adding, a row's edit button enters Edit, and OK or Cancel returns to
 * WaitAdd through the markStatus setter. The item, point and canvas-position code share four
 * dictionaries keyed by mark id, and a mark not yet saved sits under key -1. Saving writes
 * MarkController's data, copies chosen media under BaseDir and persists through
 * LCCCtrlMgr.SaveLCCAtts.
 */
using Cinemachine;
using DG.Tweening;
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;
using DordaTra.Common.Observers;
using DordaTra.Common.Observers.Interfaces;
using DordaTra.LCC.App;
using DordaTra.LCC.Localization;
using DordaTra.LCC.Model;
using DordaTra.LCC.Res;
using DordaTra.LCC.UI.Controller;
using Debug = UnityEngine.Debugger;

namespace DordaTra.LCC.UI.View
{
    /// <summary>
    /// The view does little until ShowEditMode(true) sets markType to Edit, because RecalcPointsPos
    /// returns at once while markType is None and RaycastLCCHandler ignores clicks outside Edit.
    /// </summary>
    public class MarkView : BaseView
    {
        /// <summary>
        /// Panel state of the editor. Only the markStatus setter applies the side effects of a
        /// value, so assign through the property rather than the field whenever crosshair, camera
        /// and raycasting must follow.
        /// </summary>
        private enum MarkStatus
        {
            None = 0,
            /// <summary>
            /// 等待添加
            /// </summary>
            WaitAdd,
            /// <summary>
            /// 添加中
            /// </summary>
            Adding,
            /// <summary>
            /// 编辑中
            /// </summary>
            Edit
        }

        /// <summary>
        /// Passes PATH and LayerType.UI to the base class's Open&lt;T&gt;, so this path and uiPath
        /// must name the same prefab.
        /// </summary>
        public static MarkView OpenView()
        {
            return Open<MarkView>(PATH, LayerType.UI);
        }

        #region UI Components
        /// <summary>
        /// uiPath returns this same constant.
        /// </summary>
        public const string PATH = "ui/mark/mark_view";

        /// <summary>
        /// Shown and hidden together with edit mode in ShowEditMode. The point items themselves are
        /// parented to m_MarkPointRoot, not to this object.
        /// </summary>
        [SerializeField] private RectTransform m_MarkPointItemRoot;
        /// <summary>
        /// Its pointer enter and exit events show and hide the crosshair while no panel is open.
        /// The object is active only while edit mode is shown.
        /// </summary>
        [SerializeField] private Hover m_Hover;

        /// <summary>
        /// GenerateMarkItem clones this template for every list row. In Edit mode each clone is
        /// moved under m_MarkItemEditRoot.
        /// </summary>
        [Header("Mark List")]
        [SerializeField] private MarkItem m_MarkItemTemplate;

        /// <summary>
        /// Parent of every point cloned from m_MarkPointItemTemplate in GenerateMarkPointItem.
        /// </summary>
        [Header("Mark Point")]
        [SerializeField] private RectTransform m_MarkPointRoot;
        [SerializeField] private MarkPointItem m_MarkPointItemTemplate;

        /// <summary>
        /// Hint to add a first mark. ShowEditMode, AddMarkItem and DeleteMarkItem switch it from
        /// the number of rows in _markItemDic.
        /// </summary>
        [Header("Add Mark Tip")]
        [SerializeField] private RectTransform m_AddMarkTip;

        /// <summary>
        /// Shown only while edit mode is on.
        /// </summary>
        [Header("Mark Edit")]
        [SerializeField] private RectTransform m_EditRoot;
        /// <summary>
        /// The add/edit form. AddNewMarkPoint and OnMarkItemEditHandler open it. A successful OK,
        /// Cancel, a delete and ShowEditMode close it.
        /// </summary>
        [SerializeField] private RectTransform m_EditPanelRoot;
        /// <summary>
        /// List rows are parented here in Edit mode, and m_MarkTipRoot is kept as the last child
        /// after each new row.
        /// </summary>
        [SerializeField] private RectTransform m_MarkItemEditRoot;
        [SerializeField] private RectTransform m_MarkTipRoot;

        /// <summary>
        /// Holds the add-media button. Of this and m_EditMediaRoot, the first is shown when the
        /// mark has no media and the second when it has media.
        /// </summary>
        [Header("Edit/Add Mark Media")]
        [SerializeField] private RectTransform m_AddMediaRoot;
        [SerializeField] private RectTransform m_EditMediaRoot;
        [SerializeField] private Button m_AddMediaBtn;
        [SerializeField] private Button m_ReplaceMediaBtn;
        /// <summary>
        /// Preview target. mainTexture fits its rect inside m_MaxEditSize, and its starting
        /// sizeDelta sets the size of the video render texture in Start.
        /// </summary>
        [SerializeField] private RawImage m_EditMainImg;
        /// <summary>
        /// Bounding box, in UI units, that previews are scaled to fit.
        /// </summary>
        [SerializeField] private Vector2 m_MaxEditSize = new Vector2(585, 345);
        /// <summary>
        /// Renders into _renderTexture. The markStatus setter stops it when entering None or
        /// WaitAdd.
        /// </summary>
        [SerializeField] private VideoPlayer m_VideoPlayer;

        /// <summary>
        /// Each of these fields has a length validator and an end-edit handler, wired in Start only
        /// when editable.
        /// </summary>
        [Header("Edit/Add Mark")]
        [SerializeField] private InputField m_TitleInputField;
        [SerializeField] private InputField m_DescriptionField;
        [SerializeField] private InputField m_LinkInputField;
        /// <summary>
        /// Interactable only while the link field holds non-whitespace text. Tab navigation in
        /// Update skips it when it is disabled.
        /// </summary>
        [SerializeField] private InputField m_LinkNameInputField;

        /// <summary>
        /// Both buttons are wired in Start only when marks are editable.
        /// </summary>
        [SerializeField] private Button m_CancelBtn;
        [SerializeField] private Button m_OKBtn;
        #endregion

        #region Status
        /// <summary>
        /// List rows keyed by mark id. Saved marks only, so key -1 never appears here.
        /// </summary>
        private Dictionary<int, MarkItem> _markItemDic = new Dictionary<int, MarkItem>();
        /// <summary>
        /// Point items keyed by mark id. During an add it also holds the unsaved point under -1.
        /// </summary>
        private Dictionary<int, MarkPointItem> _markPointItemDic = new Dictionary<int, MarkPointItem>();
        /// <summary>
        /// World-space position of each point. RecalcPointsPosOnCanvas iterates this dictionary,
        /// not the item dictionary.
        /// </summary>
        private Dictionary<int, Vector3> _pointDic = new Dictionary<int, Vector3>();
        /// <summary>
        /// Last canvas position for each id. Entries are written only while a point faces the
        /// camera and are kept while it is turned away.
        /// </summary>
        private Dictionary<int, Vector3> _canvasPosDic = new Dictionary<int, Vector3>();

        /// <summary>
        /// World hit point of the mark being added. AddMarkItem converts it to LCC object space for
        /// markPosition.
        /// </summary>
        private Vector3 _point;
        /// <summary>
        /// Id of the mark being edited or last selected. -1 means none, and during Adding it is
        /// also the key of the unsaved point.
        /// </summary>
        private int _selectedId = -1;
        /// <summary>
        /// The point created by the latest AddNewMarkPoint. After a save the same object is also
        /// stored under the new id, and this reference is kept.
        /// </summary>
        private MarkPointItem _tempMarkPointItem;
        /// <summary>
        /// Full path of a media file chosen in the dialog but not yet copied. Empty means none
        /// chosen. Save, Cancel and entering WaitAdd clear it.
        /// </summary>
        private string _tempPath = "";

        /// <summary>
        /// Shared decode buffer for image previews, created in Start and destroyed in OnDestroy.
        /// </summary>
        private Texture2D _cacheTexture2D;
        /// <summary>
        /// Video target taken from the temporary render texture pool, released in OnDestroy.
        /// </summary>
        private RenderTexture _renderTexture;
        #endregion

        /// <summary>
        /// The image is fitted inside m_MaxEditSize while keeping its aspect ratio. Example: a
        /// 1170x345 image against 585x345 gives ratios 2 and 1, so the width is scaled to 585 and
        /// the height to 345/2 = 172.5. Nothing is applied outside Edit mode.
        /// </summary>
        private Texture mainTexture
        {
            set
            {
                // Guards against null, so callers may pass a texture without checking it first.
                if (value == null)
                    return;

                var currSize = m_MaxEditSize;
                // Copied into floats so the ratios below are not integer divisions of the int
                // width and height.
                float width = value.width;
                float height = value.height;
                if (markType == MarkType.Edit)
                {
                    var rect = m_EditMainImg.rectTransform;
                    m_EditMainImg.texture = value;
                    currSize = m_MaxEditSize;
                    //根据图片的长宽比来计算图片在展示区域的显示大小
                    float ratioWidth = width / currSize.x;
                    float ratioHeight = height / currSize.y;
                    // The side with the larger ratio overflows more, so it is clamped to the
                    // maximum and the other side is scaled by the same factor.
                    if (ratioWidth >= ratioHeight) //以最大比例为基准调整另一边
                    {
                        rect.sizeDelta = new Vector2(currSize.x, height / ratioWidth);
                    }
                    else
                    {
                        rect.sizeDelta = new Vector2(width / ratioHeight, currSize.y);
                    }
                }
            }
        }

        /// <summary>
        /// Set by ShowEditMode to Edit when shown and to None when hidden. GenerateMarkItem,
        /// RaycastLCCHandler, RecalcPointsPos and OnMarkPointItemSelectedHandler branch on it.
        /// </summary>
        public MarkType markType { get; set; }

        /// <summary>
        /// Read from MarkController on each access rather than cached, and both Start and OnDestroy
        /// test it.
        /// </summary>
        public bool editable => SingletonMono<MarkController>.Instance.editable;

        /// <summary>
        /// Icon for the mark in the form. OnMarkItemEditHandler seeds it from stored data,
        /// SetDefaultIconCategory recomputes it, and saving writes it through SetIconCategory.
        /// </summary>
        private IconCategory _iconCategory;
        /// <summary>
        /// Backing field. The pointer handlers and OK/Cancel read it directly, which has no side
        /// effects.
        /// </summary>
        private MarkStatus _markStatus;
        /// <summary>
        /// Each state sets the crosshair, camera control and model raycasting together. WaitAdd is
        /// the only state that accepts model clicks. Adding and Edit lock the camera while the
        /// panel is open.
        /// </summary>
        private MarkStatus markStatus
        {
            get => _markStatus;
            set
            {
                // The field is stored first. Assigning the value it already holds still runs the
                // case and reapplies its side effects.
                _markStatus = value;
                Debug.Log($"mark status:{value}");
                switch (_markStatus)
                {
                    case MarkStatus.None:
                        {
                            SingletonMono<CrosspointerController>.Instance.HideCrosspointer();
                            SingletonMono<AppMgr>.Instance.CameraOperateEnable = true;
                            SingletonMono<LCCCtrlMgr>.Instance.Raycastable = false;
                            // Covers a preview left paused by PauseVideoPlayerCoroutine as well as
                            // one still playing.
                            if (m_VideoPlayer.isPlaying || m_VideoPlayer.isPaused)
                            {
                                m_VideoPlayer.Stop();
                            }
                        }
                        break;
                    case MarkStatus.WaitAdd:
                        {
                            // Entering WaitAdd drops any unsaved media choice and the current
                            // selection.
                            _tempPath = string.Empty;
                            _selectedId = -1;
                            // WaitAdd is the state that shows the crosshair, matching the raycast
                            // that lets the next model click start an add.
                            SingletonMono<CrosspointerController>.Instance.ShowCrosspointer();
                            SingletonMono<AppMgr>.Instance.CameraOperateEnable = true;
                            SingletonMono<LCCCtrlMgr>.Instance.Raycastable = true;
                            if (m_VideoPlayer.isPlaying || m_VideoPlayer.isPaused)
                            {
                                m_VideoPlayer.Stop();
                            }

                            Debug.Log("设置为等待添加状态");
                        }
                        break;
                    case MarkStatus.Adding:
                        {
                            SingletonMono<CrosspointerController>.Instance.HideCrosspointer();
                            // The camera is locked while the form is open, so the view recorded by
                            // AddMarkItem as viewPosition and viewRotation is the one at click
                            // time.
                            SingletonMono<AppMgr>.Instance.CameraOperateEnable = false;
                            SingletonMono<LCCCtrlMgr>.Instance.Raycastable = false;
                            Debug.Log("设置为添加中状态");
                        }
                        break;
                    case MarkStatus.Edit:
                        {
                            SingletonMono<CrosspointerController>.Instance.HideCrosspointer();
                            SingletonMono<AppMgr>.Instance.CameraOperateEnable = false;
                            SingletonMono<LCCCtrlMgr>.Instance.Raycastable = false;
                            Debug.Log("设置为编辑状态");
                        }
                        break;
                }
            }
        }

        #region MonoBehaviour
        private void Start()
        {
            // One 2048x2048 RGBA32 texture is reused for every image preview, and LoadImage
            // resizes it to the picture. It is destroyed in OnDestroy.
            _cacheTexture2D = new Texture2D(2048, 2048, TextureFormat.RGBA32, false);
            // Reinitialize keeps the same Texture2D object at 2048x2048. LoadImage later resizes
            // it to each picture.
            ReinitializeCacheTexture2D();

            // The render target is sized once from the preview's starting size. Later fits by
            // mainTexture change the image rect, not this texture.
            var size = m_EditMainImg.rectTransform.sizeDelta;
            // A temporary RenderTexture the size of the preview image is the video target. It is
            // released in OnDestroy.
            _renderTexture = RenderTexture.GetTemporary((int)size.x, (int)size.y);
            m_VideoPlayer.targetTexture = _renderTexture;

            // Input handlers and the model-click observer are wired only when marks are editable.
            // OnDestroy unhooks under the same condition, so the two must stay paired.
            if (editable)
            {
                m_Hover.onPointerEnter.AddListener(OnPointEnterHandler);
                m_Hover.onPointerExit.AddListener(OnPointExitHandler);

                m_AddMediaBtn.onClick.AddListener(OnAddMediaBtnClickHandler);
                m_ReplaceMediaBtn.onClick.AddListener(OnReplaceMediaBtnClickHandler);

                m_OKBtn.onClick.AddListener(OnOKBtnClickHandler);
                m_CancelBtn.onClick.AddListener(OnCancelBtnClickHandler);

                // Returning '\0' from onValidateInput makes the InputField drop the typed
                // character, which is how the length limits below stop input.
                m_TitleInputField.onValidateInput += OnTitleValidateInput;
                m_DescriptionField.onValidateInput += OnDescriptionValidateInput;
                m_LinkInputField.onValidateInput += OnLinkValidateInput;

                // Link name starts disabled. OnLinkValidateInput and OnInputFieldEndEditHandler
                // enable it once the link has text.
                m_LinkNameInputField.interactable = false;
                m_LinkNameInputField.onValidateInput += OnLinkNameValidateInput;

                // One handler serves all four fields, so leaving any field refreshes the icon
                // category and the link-name state.
                m_TitleInputField.onEndEdit.AddListener(OnInputFieldEndEditHandler);
                m_DescriptionField.onEndEdit.AddListener(OnInputFieldEndEditHandler);
                m_LinkInputField.onEndEdit.AddListener(OnInputFieldEndEditHandler);
                m_LinkNameInputField.onEndEdit.AddListener(OnInputFieldEndEditHandler);

                //注册指向模型的事件
                Facade.Instance.RegisterObserver(Const.RAYCAST_LCC, RaycastLCCHandler);
            }

            //注册相机运动观察模式改変時のコールバック
            SingletonMono<AppMgr>.Instance.OnCameraOperateHandler += CameraOperateHandler;
        }

        /// <summary>
        /// Undoes Start under the same editable test, then frees the two textures. Facade may
        /// already be gone at teardown, hence its null-conditional call.
        /// </summary>
        private void OnDestroy()
        {
            if (editable)
            {
                m_Hover.onPointerEnter.RemoveListener(OnPointEnterHandler);
                m_Hover.onPointerExit.RemoveListener(OnPointExitHandler);

                m_AddMediaBtn.onClick.RemoveListener(OnAddMediaBtnClickHandler);
                m_ReplaceMediaBtn.onClick.RemoveListener(OnReplaceMediaBtnClickHandler);

                m_OKBtn.onClick.RemoveListener(OnOKBtnClickHandler);
                m_CancelBtn.onClick.RemoveListener(OnCancelBtnClickHandler);

                m_TitleInputField.onValidateInput -= OnTitleValidateInput;
                m_DescriptionField.onValidateInput -= OnDescriptionValidateInput;
                m_LinkInputField.onValidateInput -= OnLinkValidateInput;
                m_LinkNameInputField.onValidateInput -= OnLinkNameValidateInput;

                m_TitleInputField.onEndEdit.RemoveListener(OnInputFieldEndEditHandler);
                m_DescriptionField.onEndEdit.RemoveListener(OnInputFieldEndEditHandler);
                m_LinkInputField.onEndEdit.RemoveListener(OnInputFieldEndEditHandler);
                m_LinkNameInputField.onEndEdit.RemoveListener(OnInputFieldEndEditHandler);

                //删除指向模型的事件
                Facade.Instance?.RemoveObserver(Const.RAYCAST_LCC, RaycastLCCHandler);
            }

            //解除相机运动观察模式改変時のコールバック
            SingletonMono<AppMgr>.Instance.OnCameraOperateHandler -= CameraOperateHandler;

            //丢弃缓存图片资源(防止内存泄漏)
            Destroy(_cacheTexture2D);
            // The render texture is released only if it was created.
            if (_renderTexture)
            {
                RenderTexture.ReleaseTemporary(_renderTexture);
            }
        }
        #endregion

        /// <summary>
        /// Returns to None, which hides the crosshair, frees the camera, turns raycasting off and
        /// stops the video. Rows and points are cleared by ShowEditMode(false), not here.
        /// </summary>
        public override void OnClose()
        {
            markStatus = MarkStatus.None;
        }

        #region UI事件
        /// <summary>
        /// Refuses a character once the current text is already MARK_TITLE_MAX long. With a limit
        /// of N, the Nth character is accepted and the (N+1)th is dropped.
        /// </summary>
        private char OnTitleValidateInput(string text, int charIndex, char addedChar)
        {
            if (text.Length >= Const.MARK_TITLE_MAX)
            {
                return '\0';
            }
            return addedChar;
        }

        /// <summary>
        /// Same rule as the title, with MARK_DESCRIPTION_MAX as the limit.
        /// </summary>
        private char OnDescriptionValidateInput(string text, int charIndex, char addedChar)
        {
            if (text.Length >= Const.MARK_DESCRIPTION_MAX)
            {
                return '\0';
            }
            return addedChar;
        }

        /// <summary>
        /// Runs before the character is inserted, so text is the old value and the enable state set
        /// here can trail by one keystroke. OnInputFieldEndEditHandler sets it again from the final
        /// text. Typing the first character into an empty link field leaves the name field disabled
        /// until editing ends.
        /// </summary>
        private char OnLinkValidateInput(string text, int charIndex, char addedChar)
        {
            //链接不为空时才允许修改链接名
            m_LinkNameInputField.interactable = text.Trim().Length > 0;
            //没有字数限制
            return addedChar;
        }

        /// <summary>
        /// Fixed 20-character limit. SaveMarkItem repeats the same number for the link name.
        /// </summary>
        private char OnLinkNameValidateInput(string text, int charIndex, char addedChar)
        {
            if (text.Length >= 20)
            {
                return '\0';
            }
            return addedChar;
        }

        /// <summary>
        /// Called when any of the four fields ends editing. The icon is recomputed from the fields
        /// as they now stand.
        /// </summary>
        private void OnInputFieldEndEditHandler(string value)
        {
            //刷新icon类型
            SetDefaultIconCategory();

            //链接不为空时才允许修改链接名
            m_LinkNameInputField.interactable = m_LinkInputField.text.Trim().Length > 0;
        }

        /// <summary>
        /// Clicks on the model are used only in Edit mode. The notification body is the hit point
        /// in world space.
        /// </summary>
        private void RaycastLCCHandler(INotification arg)
        {
            if (markType != MarkType.Edit)
                return;

            // The notification must be a Notification<Vector3>, because its Body is used without a
            // null check.
            var notification = arg as Notification<Vector3>;
            Debug.Log($"raycast:{notification.Body}");
            // The markStatus setter turns raycasting on only for WaitAdd, so a click normally
            // arrives from WaitAdd. The Adding state then blocks a second click.
            AddNewMarkPoint(notification.Body);
        }

        /// <summary>
        /// Subscribed to camera movement in Start, so every move reprojects the points.
        /// </summary>
        private void CameraOperateHandler()
        {
            RecalcPointsPos();
        }
        #endregion

        /// <summary>
        /// Switching edit mode on rebuilds the list and points from the stored marks. Switching it
        /// off destroys them, so the dictionaries are empty outside edit mode.
        /// </summary>
        public void ShowEditMode(bool show)
        {
            m_EditRoot.gameObject.SetActive(show);
            m_MarkPointItemRoot.gameObject.SetActive(show);
            m_Hover.gameObject.SetActive(show);
            // The form always starts closed, whichever way edit mode is switched.
            m_EditPanelRoot.gameObject.SetActive(false);

            // Must be set before GenerateMarkItems and GenerateMarkPointItems. GenerateMarkItem
            // parents rows only in Edit, and RecalcPointsPos returns while markType is None.
            markType = show ? MarkType.Edit : MarkType.None;

            markStatus = show ? MarkStatus.WaitAdd : MarkStatus.None;
            SingletonMono<LCCCtrlMgr>.Instance.Raycastable = show;

            if (show)
            {
                // Rows are built before the tip check below, which counts _markItemDic.
                GenerateMarkItems();
                GenerateMarkPointItems();

                // The hint to add a first mark is shown only while there are no marks.
                m_AddMarkTip.gameObject.SetActive(_markItemDic.Count <= 0);
            }
            else
            {
                ClearMarkItems();
                ClearMarkPointItems();
            }
        }

        #region Mark Item
        /// <summary>
        /// One row per stored mark, in list order. Mark ids must be unique, because Dictionary.Add
        /// throws on a repeated key.
        /// </summary>
        private void GenerateMarkItems()
        {
            var markDataList = SingletonMono<MarkController>.Instance.markInfo.marks;
            if (markDataList == null || markDataList.Count <= 0)
                return;

            for (int i = 0, n = markDataList.Count; i < n; i++)
            {
                var markData = markDataList[i];
                var markItem = GenerateMarkItem();
                markItem.selected = false;
                // Only the last item hides its separator line.
                markItem.showLine = i < (n - 1);
                markItem.markData = markData;
                // Keyed by id so the later lookups in select, edit, save and delete work without
                // searching.
                _markItemDic.Add(markData.id, markItem);
            }
        }

        /// <summary>
        /// Clones the template and subscribes this view to the row's select, delete and edit
        /// events. Outside Edit the clone keeps the template's parent.
        /// </summary>
        private MarkItem GenerateMarkItem()
        {
            var markItem = m_MarkItemTemplate.gameObject.GenerateCopy<MarkItem>();
            markItem.gameObject.SetActive(true);
            switch (markType)
            {
                case MarkType.Edit:
                    {
                        markItem.transform.SetParent(m_MarkItemEditRoot, false);
                        // Keeps the tip element after the newly added list items.
                        m_MarkTipRoot.transform.SetAsLastSibling();
                    }
                    break;
            }

            // The subscriptions are not removed before ClearMarkItems and DeleteMarkItem destroy
            // the rows.
            markItem.onSelectedHandler += OnMarkItemSelectedHandler;
            markItem.onDeleteHandler += OnMarkItemDeleteHandler;
            markItem.onEditHandler += OnMarkItemEditHandler;

            return markItem;
        }

        /// <summary>
        /// on mark item selected
        /// </summary>
        /// <param name="id"></param>
        private void OnMarkItemSelectedHandler(int id)
        {
            // Returns early when the id has no stored data, so a stale row changes neither the
            // selection nor the camera.
            Debug.Log($"OnMarkItemSelectedHandler:{id}");
            var markData = SingletonMono<MarkController>.Instance.markInfo.GetMarkData(id);
            if (markData == null)
                return;

            // Only the other rows are cleared here. The clicked row's own selected flag is left as
            // the row set it.
            foreach (var item in _markItemDic)
            {
                if (item.Key != id && item.Value.selected)
                {
                    item.Value.selected = false;
                }
            }

            _selectedId = id;
            // Moves the camera to the mark's saved view. The reprojection that follows is delayed
            // 0.1 s by the Invoke below.
            SetDefaultViewPoint(markData);
            //延迟重新计算当前点击的坐标和其他点击的坐标(不然第一帧的计算指向摄像机将抛出异常)
            Invoke(nameof(RecalcPointsPos), 0.1f);
        }

        /// <summary>
        /// Marks exactly the row whose key equals id. An id with no row leaves every row
        /// unselected.
        /// </summary>
        private void SelectMarkItem(int id)
        {
            foreach (var item in _markItemDic)
            {
                item.Value.selected = item.Key == id;
            }
        }

        /// <summary>
        /// Fills the form from stored data, enters Edit and shows either the current media or the
        /// add-media button.
        /// </summary>
        private void OnMarkItemEditHandler(int id)
        {
            Debug.Log($"OnMarkItemEditHandler:{id}");
            //编辑标注信息
            var markData = SingletonMono<MarkController>.Instance.markInfo.GetMarkData(id);
            if (markData == null)
                return;

            m_EditPanelRoot.gameObject.SetActive(true);
            #region 设置初始信息
            m_TitleInputField.text = markData.title;
            m_DescriptionField.text = markData.description;
            m_LinkInputField.text = markData.link;
            m_LinkNameInputField.text = markData.linkTitle;
            // Seeded from the stored data, so saving without touching a field keeps the icon.
            // SetDefaultIconCategory may override it at end-edit.
            _iconCategory = markData.GetIconCategory();

            //设置标注名和描述字符输入
            m_TitleInputField.ActivateInputField();
            // ActivateInputField selects all text. The coroutine hides that selection and moves
            // the caret to the end.
            StartCoroutine(ResetInputFieldCaret(m_TitleInputField));
            #endregion

            // Set before entering Edit. The Edit branches of SaveMarkItem and
            // SetDefaultIconCategory look the mark up through _selectedId.
            _selectedId = id;
            var mediaItem = markData.GetFirstMediaItem();
            markStatus = MarkStatus.Edit;
            // A null media item or an unknown type falls into default and shows the add-media
            // button.
            switch (mediaItem?.mediaType)
            {
                default:
                    {
                        m_AddMediaRoot.gameObject.SetActive(true);
                        m_EditMediaRoot.gameObject.SetActive(false);
                    }
                    break;
                case "image":
                    {
                        // Stored media paths are relative to BaseDir.
                        var bytes = SingletonMono<ResMgr>.Instance.LoadBytes(SingletonMono<LCCCtrlMgr>.Instance.BaseDir + "/" + mediaItem.path);
                        // If LoadImage fails, mainTexture is not assigned, but the media panel
                        // below still switches to the preview.
                        ReinitializeCacheTexture2D();
                        if (_cacheTexture2D.LoadImage(bytes))
                        {
                            mainTexture = _cacheTexture2D;
                        }
                        m_AddMediaRoot.gameObject.SetActive(false);
                        m_EditMediaRoot.gameObject.SetActive(true);
                    }
                    break;
                case "video":
                    {
                        // Stored video paths are resolved against BaseDir, as images are. Newly
                        // picked files in AddMedia play from their own full path instead.
                        m_VideoPlayer.url = SingletonMono<LCCCtrlMgr>.Instance.BaseDir + "/" + mediaItem.path;
                        mainTexture = _renderTexture;
                        m_VideoPlayer.Play();
                        // Started by method name, so renaming PauseVideoPlayerCoroutine needs this
                        // string changed too.
                        StartCoroutine(nameof(PauseVideoPlayerCoroutine));
                        m_AddMediaRoot.gameObject.SetActive(false);
                        m_EditMediaRoot.gameObject.SetActive(true);
                    }
                    break;
            }
        }

        /// <summary>
        /// Deletion waits for the Whether message box to confirm. The id is captured by the
        /// callback, so a later change to _selectedId does not alter which mark is deleted.
        /// </summary>
        private void OnMarkItemDeleteHandler(int id)
        {
            Debug.Log($"OnMarkItemDeleteHandler:{id}");
            if (id < 0)
                return;

            // Nothing is removed if the box is dismissed without confirming.
            SingletonMono<MessageBoxController>.Instance.ShowMessage(MessageBoxType.Whether, ScriptLocalization.COMMON_TIP
    , LocalizationManager.GetTranslation("MARK_DELETE_COMFIRMATION"), () =>
    {
        DeleteMarkItem(id);
    });
        }

        /// <summary>
        /// Destroy only queues removal until the end of the frame, while the dictionary is emptied
        /// at once.
        /// </summary>
        private void ClearMarkItems()
        {
            foreach (var item in _markItemDic)
            {
                Destroy(item.Value.gameObject);
            }
            // Clearing here keeps _markItemDic empty outside edit mode, as ShowEditMode relies on.
            _markItemDic.Clear();
        }
        #endregion

        #region Mark Point
        private void GenerateMarkPointItems()
        {
            var markDataList = SingletonMono<MarkController>.Instance.markInfo.marks;
            if (markDataList == null || markDataList.Count <= 0)
                return;

            // A mark whose position fails to convert is logged and skipped, so one bad mark does
            // not stop the rest from showing.
            for (int i = 0, n = markDataList.Count; i < n; i++)
            {
                var markData = markDataList[i];
                try
                {
                    // Stored positions are in LCC object space and become world space here, before
                    // they are projected to the canvas.
                    var pos = SingletonMono<LCCCtrlMgr>.Instance.LCCObjectToWorldSpace(markData.markPosition.ToVector3());
                    var markPointItem = GenerateMarkPointItem(pos);
                    markPointItem.markData = markData;
                    _pointDic.Add(markData.id, pos);
                    _markPointItemDic.Add(markData.id, markPointItem);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"generate mark point {markData.id} fail!");
                    Debug.LogException(ex);
                }
            }

            // Runs once after all points exist, so points facing away from the camera are hidden
            // from the start.
            RecalcPointsPos();
        }

        /// <summary>
        /// Clones a point, places it at the projected position at once and subscribes to its
        /// selection. Callers still run RecalcPointsPos for the facing test.
        /// </summary>
        private MarkPointItem GenerateMarkPointItem(Vector3 point)
        {
            Debug.Log($"GenerateMarkPointItem:{point}");

            var markPointItem = m_MarkPointItemTemplate.gameObject.GenerateCopy<MarkPointItem>(m_MarkPointRoot);
            markPointItem.gameObject.SetActive(true);
            markPointItem.worldPos = point;
            // Placed before any angle test, so a point created behind the camera sits at this
            // first projection until it turns toward the view.
            markPointItem.SetPos(SingletonMono<UIMgr>.Instance.WorldToUIPos(point));
            markPointItem.RefreshScale();
            // Only selection is subscribed. Points have no delete or edit events here.
            markPointItem.onSelectedHandler += OnMarkPointItemSelectedHandler;

            return markPointItem;
        }

        /// <summary>
        /// Works like row selection, except the matching row is highlighted only in Edit mode.
        /// </summary>
        private void OnMarkPointItemSelectedHandler(int id)
        {
            Debug.Log($"OnMarkPointItemSelectedHandler:{id}");
            var markData = SingletonMono<MarkController>.Instance.markInfo.GetMarkData(id);
            if (markData == null)
                return;
            // SelectMarkItem sets every row's flag, so the point's row ends up the only one
            // selected.
            if (markType == MarkType.Edit)
            {
                SelectMarkItem(id);
            }
            SetDefaultViewPoint(markData);
            //延迟重新计算当前选中的点和其他的点的坐标(防止计算指向摄像机时出现异常)
            Invoke(nameof(RecalcPointsPos), 0.1f);
        }

        /// <summary>
        /// Empties all three position and point dictionaries, so a later ShowEditMode(true) starts
        /// from scratch.
        /// </summary>
        private void ClearMarkPointItems()
        {
            foreach (var item in _markPointItemDic)
            {
                Destroy(item.Value.gameObject);
            }
            _markPointItemDic.Clear();
            // Positions go with their items, so no orphan ids remain for RecalcPointsPosOnCanvas
            // to project.
            _pointDic.Clear();
            _canvasPosDic.Clear();

            // The temporary point may also be held in _markPointItemDic. Destroying an object
            // twice is ignored by Unity.
            if (_tempMarkPointItem != null)
            {
                Destroy(_tempMarkPointItem.gameObject);
            }
        }
        #endregion

        #region Mark Edit/Add
        /// <summary>
        /// Starts an unsaved mark at a world point: it clears the form, opens it and registers a
        /// temporary point under key -1.
        /// </summary>
        private void AddNewMarkPoint(Vector3 point)
        {
            Debug.Log($"AddNewMarkPoint:{point}");

            // Must come first. The Adding case disables raycasting and locks the camera before the
            // form appears.
            markStatus = MarkStatus.Adding;
            _tempPath = string.Empty;
            _selectedId = -1;

            // _iconCategory is not reset, so SetDefaultIconCategory keeps the previous category
            // until one of its conditions holds.
            m_TitleInputField.text = string.Empty;
            m_DescriptionField.text = string.Empty;
            m_LinkInputField.text = string.Empty;
            m_LinkNameInputField.text = string.Empty;
            // No caret coroutine is needed, since the title was just emptied and there is nothing
            // to select.
            m_TitleInputField.ActivateInputField();
            m_EditPanelRoot.gameObject.SetActive(true);

            m_AddMediaRoot.gameObject.SetActive(true);
            m_EditMediaRoot.gameObject.SetActive(false);

            _point = point;
            // The reference is kept so Cancel can destroy it and AddMarkItem can re-key it.
            _tempMarkPointItem = GenerateMarkPointItem(point);
            // A new mark is held under key -1 (the value of _selectedId just set) until it is
            // saved, when AddMarkItem moves it to its real id. A second click while still Adding
            // would throw on a duplicate key, which is why Adding turns raycasting off.
            _markPointItemDic.Add(_selectedId, _tempMarkPointItem);
            _pointDic.Add(_selectedId, point);
            RecalcPointsPos();
        }

        /// <summary>
        /// Trims and checks the form, then either creates a mark (Adding) or rewrites the selected
        /// one (Edit). It returns false with a message box on validation errors, and only logs or
        /// returns quietly when storage steps fail.
        /// </summary>
        private bool SaveMarkItem()
        {
            // TrimStart then TrimEnd removes leading and trailing whitespace, so "  abc " is
            // checked and stored as "abc" and a title of only spaces counts as empty.
            string title = m_TitleInputField.text
                .TrimStart()
                .TrimEnd();
            string description = m_DescriptionField.text
                .TrimStart()
                .TrimEnd();
            string linkUrl = m_LinkInputField.text
                .TrimStart()
                .TrimEnd();
            string linkName = m_LinkNameInputField.text
                .TrimStart()
                .TrimEnd();

            // The input validators already limit typing to 20 / 500 / 20 characters. These checks
            // cover text that was set by code, such as loaded data.
            if (title.Length > Const.MARK_TITLE_MAX)
            {
                SingletonMono<MessageBoxController>.Instance.ShowOKMessage(ScriptLocalization.COMMON_TIP
                        , LocalizationManager.GetTranslation("MARK_TITLE_TOO_LONG"));
                return false;
            }

            if (description.Length > Const.MARK_DESCRIPTION_MAX)
            {
                SingletonMono<MessageBoxController>.Instance.ShowOKMessage(ScriptLocalization.COMMON_TIP
                        , LocalizationManager.GetTranslation("MARK_DESCRIPTION_TOO_LONG"));
                return false;
            }

            if (linkName.Length > 20)
            {
                SingletonMono<MessageBoxController>.Instance.ShowOKMessage(ScriptLocalization.COMMON_TIP
                        , LocalizationManager.GetTranslation("MARK_LINK_NAME_TOO_LONG"));
                return false;
            }

            // Any status other than Adding or Edit skips both branches and returns true after the
            // clears at the end.
            switch (markStatus)
            {
                case MarkStatus.Adding:
                    {
                        // A new mark needs at least one of title, description, link or media. The
                        // link name alone does not count.
                        if (string.IsNullOrEmpty(title)
                        && string.IsNullOrEmpty(description)
                        && string.IsNullOrEmpty(linkUrl)
                        && string.IsNullOrEmpty(_tempPath))
                        {
                            SingletonMono<MessageBoxController>.Instance.ShowOKMessage(ScriptLocalization.COMMON_TIP
                                , LocalizationManager.GetTranslation("MARK_TITLE_DESCRIPTION_NOT_ALL_EMPTY"));
                            return false;
                        }

                        if (AddMarkItem(title, description, linkUrl, linkName))
                        {
                            Debug.Log($"add mark success!");
                        }
                        else
                        {
                            Debug.LogError($"add mark fail!");
                            return false;
                        }
                    }
                    break;
                case MarkStatus.Edit:
                    {
                        // _selectedId was set by OnMarkItemEditHandler, and returning false here
                        // leaves the form open.
                        var markData = SingletonMono<MarkController>.Instance.markInfo.GetMarkData(_selectedId);
                        if (markData == null)
                            return false;

                        // A mark that already has media may be saved with every text field empty.
                        // Only marks with no media need some content.
                        if (markData.GetFirstMediaItem() == null)
                        {
                            if (string.IsNullOrEmpty(title)
                                && string.IsNullOrEmpty(description)
                                && string.IsNullOrEmpty(linkUrl)
                                && string.IsNullOrEmpty(_tempPath))
                            {
                                SingletonMono<MessageBoxController>.Instance.ShowOKMessage(ScriptLocalization.COMMON_TIP
                                    , LocalizationManager.GetTranslation("MARK_TITLE_DESCRIPTION_NOT_ALL_EMPTY"));
                                return false;
                            }
                        }

                        // Read before medias is replaced, because the old file can only be deleted
                        // once the new copy has succeeded.
                        var firstMediaPath = markData.GetFirstMediaItem()?.path;

                        markData.title = title;
                        markData.description = description;
                        markData.link = linkUrl;
                        markData.linkTitle = linkName;
                        markData.SetIconCategory(_iconCategory);

                        if (!string.IsNullOrEmpty(_tempPath))
                        {
                            var tempFileInfo = new FileInfo(_tempPath);
                            var mediaType = "image";
                            // Comparing in lower case makes ".MP4" count as video. Every other
                            // extension is saved as image.
                            if (tempFileInfo.Extension.ToLower() == ".mp4")
                            {
                                mediaType = "video";
                            }

                            //新增/或者替换媒体文件
                            if (CopyFile(markData.id, $"{mediaType}s", tempFileInfo.Extension, out string fileName, out string path))
                            {
                                markData.medias = new MediaItem[]
                                {
                                    new MediaItem
                                    {
                                        mediaName = fileName,
                                        mediaType = mediaType,
                                        path = path
                                    }
                                };

                                // Runs only after a successful copy. Skipping this would leave the
                                // old file in BaseDir with nothing referring to it.
                                if (!string.IsNullOrEmpty(firstMediaPath))
                                {
                                    Debug.Log($"delete file:{firstMediaPath}");
                                    // Only the first media item is ever stored, so this is the
                                    // only file to delete.
                                    File.Delete(SingletonMono<LCCCtrlMgr>.Instance.BaseDir + '/' + firstMediaPath);
                                    Debug.Log($"delete file:{firstMediaPath} success!");
                                }
                            }
                        }

                        //替换原标注
                        SingletonMono<MarkController>.Instance.markInfo.RemoveMarkData(markData.id, out int index);
                        // Reinserted at the index it was removed from, so the list order and the
                        // rows' order stay as they were.
                        SingletonMono<MarkController>.Instance.markInfo.AddMarkData(markData, index);
                        // Pushes the changed data to the row and the point so their display
                        // matches what was saved.
                        if (_markItemDic.TryGetValue(_selectedId, out MarkItem markItem))
                        {
                            markItem.markData = markData;
                        }
                        if (_markPointItemDic.TryGetValue(_selectedId, out MarkPointItem markPointItem))
                        {
                            markPointItem.markData = markData;
                        }

                        // When this fails, the in-memory data and any copied media have already
                        // changed. The caller only keeps the form open.
                        if (!SingletonMono<LCCCtrlMgr>.Instance.SaveLCCAtts())
                            return false;
                    }
                    break;
            }

            _tempPath = string.Empty;
            _selectedId = -1;
            return true;
        }

        /// <summary>
        /// Creates the mark from the form and the current camera pose, copies media, stores and
        /// saves it, then re-keys the temporary -1 point and appends a row.
        /// </summary>
        private bool AddMarkItem(string title, string description, string linkUrl, string linkName)
        {
            //添加新标注
            int id = SingletonMono<MarkController>.Instance.markInfo.GetNextId();
            // markPosition is the clicked point in LCC object space. viewPosition and viewRotation
            // record the camera, which SetDefaultViewPoint restores when the mark is selected.
            // viewEuler is not set here. medias has one slot, left null when no file was chosen.
            MarkData markData = new MarkData
            {
                id = id,
                title = title,
                description = description,
                link = linkUrl,
                linkTitle = linkName,
                markPosition = SingletonMono<LCCCtrlMgr>.Instance.WorldToLCCObjectSpace(_point).ToArray(),
                viewPosition = SingletonMono<AppMgr>.Instance.CameraPosRightUpZ.ToArray(),
                viewRotation = SingletonMono<AppMgr>.Instance.CameraRotationRightUpZ.ToArray(),
                medias = new MediaItem[1],
            };
            // Uses whatever SetDefaultIconCategory last computed for this form.
            markData.SetIconCategory(_iconCategory);

            //复制媒体文件，儲存并修改路径
            if (!string.IsNullOrEmpty(_tempPath))
            {
                var fileInfo = new FileInfo(_tempPath);
                var mediaType = "image";
                if (fileInfo.Extension.ToLower() == ".mp4")
                {
                    mediaType = "video";
                }
                // A failed copy returns before the mark is added, so nothing is stored or saved.
                if (CopyFile(id, $"{mediaType}s", fileInfo.Extension, out string fileName, out string path))
                {
                    markData.medias[0] = new MediaItem
                    {
                        mediaName = fileName,
                        mediaType = mediaType,
                        path = path
                    };
                }
                else
                {
                    return false;
                }
            }

            // GetNextId was called before this add, so the id is taken as soon as the data is
            // stored.
            SingletonMono<MarkController>.Instance.markInfo.AddMarkData(markData);

            // A failed save takes the mark out of the model again, so a retry does not add it twice.
            if (!SingletonMono<LCCCtrlMgr>.Instance.SaveLCCAtts())
            {
                SingletonMono<MarkController>.Instance.markInfo.RemoveMarkData(id);
                return false;
            }

            // Move the temporary point from key -1 to the new mark's id. This runs only after the
            // save succeeded, so a failed save leaves the -1 entry for Cancel to remove.
            _markPointItemDic.Remove(_selectedId);
            _pointDic.Remove(_selectedId);
            _canvasPosDic.Remove(_selectedId);
            // The temporary point now carries the saved data, so selecting it finds the new mark.
            _tempMarkPointItem.markData = markData;
            _markPointItemDic.Add(id, _tempMarkPointItem);
            _pointDic.Add(id, _point);

            // Every existing row shows its separator, because the new row becomes the last one and
            // hides its own.
            foreach (var item in _markItemDic)
            {
                item.Value.showLine = true;
            }

            var markItem = GenerateMarkItem();
            markItem.selected = false;
            markItem.showLine = false;
            markItem.markData = markData;
            _markItemDic.Add(markData.id, markItem);

            if (m_AddMarkTip.gameObject.activeInHierarchy)
            {
                m_AddMarkTip.gameObject.SetActive(false);
            }
            return true;
        }

        /// <summary>
        /// The copied file is named from the id plus a new GUID, so replacing media never
        /// overwrites a file still referenced. Example: id 3 with an image gives
        /// assets/images/3_&lt;guid&gt;.png under BaseDir. An empty _tempPath returns false with
        /// empty outputs.
        /// </summary>
        private bool CopyFile(int id, string rootDir, string extension, out string fileName, out string path)
        {
            if (string.IsNullOrEmpty(_tempPath))
            {
                fileName = string.Empty;
                path = string.Empty;
                return false;
            }

            // The extension goes only into path, so mediaName is the bare "<id>_<guid>" string.
            fileName = $"{id}_{Guid.NewGuid()}";
            path = $"assets/{rootDir}/{fileName}{extension}";
            var dest = SingletonMono<LCCCtrlMgr>.Instance.BaseDir + '/' + path;

            Debug.Log($"copy file from {_tempPath} to {dest}");
            try
            {
                // GetDirectoryByPath gives dest's folder, which is created the first time an
                // images or videos folder is needed.
                var directory = ResUtil.GetDirectoryByPath(dest);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // The copy overwrites any existing file at the destination.
                File.Copy(_tempPath, dest, true);
            }
            catch (Exception e)
            {
                Debug.LogError($"copy file from {_tempPath} to {dest} fail!");
                Debug.LogException(e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// UI items are removed even when no data exists for the id. The media file is deleted
        /// before the data is removed and the change saved.
        /// </summary>
        private bool DeleteMarkItem(int id)
        {
            // Row and point are removed first, whether or not stored data still exists for the id.
            if (_markItemDic.TryGetValue(id, out MarkItem item))
            {
                Destroy(item.gameObject);
                _markItemDic.Remove(id);
            }

            if (_markPointItemDic.TryGetValue(id, out MarkPointItem pointItem))
            {
                Destroy(pointItem.gameObject);
                _markPointItemDic.Remove(id);
            }

            // With no stored data it returns false, and the form, selection and raycast state
            // below are left unchanged.
            var markData = SingletonMono<MarkController>.Instance.markInfo.GetMarkData(id);
            if (markData == null)
                return false;

            //先删除相关的文件
            var path = markData.GetFirstMediaItem()?.path;
            if (!string.IsNullOrEmpty(path))
            {
                Debug.Log($"delete file:{path}");
                File.Delete(SingletonMono<LCCCtrlMgr>.Instance.BaseDir + '/' + path);
                Debug.Log($"delete file:{path} finish");
            }

            SingletonMono<MarkController>.Instance.markInfo.RemoveMarkData(id);

            // The row was removed above, so the count already excludes this mark.
            m_AddMarkTip.gameObject.SetActive(_markItemDic.Count <= 0);
            m_EditPanelRoot.gameObject.SetActive(false);
            _pointDic.Remove(id);
            _canvasPosDic.Remove(id);
            _selectedId = -1;
            // The form is closed, so clicks on the model may start a new add again.
            SingletonMono<LCCCtrlMgr>.Instance.Raycastable = true;

            // The save result is not checked, so the method returns true once the data is removed.
            SingletonMono<LCCCtrlMgr>.Instance.SaveLCCAtts();
            return true;
        }

        /// <summary>
        /// In SelfMode the camera takes the saved pose directly. In PivotMode the saved position is
        /// the orbit centre and the camera is placed at that point plus the forward direction times
        /// the current orbit radius. viewEuler takes priority over viewRotation when present.
        /// </summary>
        private void SetDefaultViewPoint(MarkData markData)
        {
            // Perspective types other than SelfMode and PivotMode leave the camera where it is.
            switch (SingletonMono<AppMgr>.Instance.PerspectiveType)
            {
                case PerspectiveType.SelfMode:
                    {
                        var position = SingletonMono<LCCCtrlMgr>.Instance.LCCObjectToWorldSpace(markData.viewPosition.ToVector3());
                        Quaternion rotation = Quaternion.identity;
                        // A stored viewEuler wins over viewRotation. Both are converted from LCC
                        // object space to world space.
                        if (markData.viewEuler != null)
                        {
                            rotation = SingletonMono<LCCCtrlMgr>.Instance.LCCObjectToWorldSpace(Quaternion.Euler(markData.viewEuler.ToVector3()));
                        }
                        else
                        {
                            rotation = SingletonMono<LCCCtrlMgr>.Instance.LCCObjectToWorldSpace(markData.viewRotation.ToQuaternion());
                        }
                        SingletonMono<AppMgr>.Instance.SetCameraTransform(position, rotation);
                    }
                    break;
                case PerspectiveType.PivotMode:
                    {
                        var point = SingletonMono<LCCCtrlMgr>.Instance.LCCObjectToWorldSpace(markData.viewPosition.ToVector3());

                        // The orbit radius in use now is kept, so only the centre and direction
                        // come from the mark.
                        var radius = SingletonMono<AppMgr>.Instance.OrbitRadius;
                        Quaternion rotation = Quaternion.identity;
                        if (markData.viewEuler != null)
                        {
                            rotation = SingletonMono<LCCCtrlMgr>.Instance.LCCObjectToWorldSpace(Quaternion.Euler(markData.viewEuler.ToVector3()));
                        }
                        else
                        {
                            rotation = SingletonMono<LCCCtrlMgr>.Instance.LCCObjectToWorldSpace(markData.viewRotation.ToQuaternion());
                        }
                        // The camera sits on the forward side of the point and looks along the
                        // same direction.
                        var dir = (rotation * Vector3.forward).normalized;
                        // Point (0,0,0), forward (0,0,1) and radius 5 put the camera at (0,0,5),
                        // facing +z with LookRotation(dir).
                        var translate = point + dir * radius;

                        var rot = Quaternion.LookRotation(dir);
                        SingletonMono<AppMgr>.Instance.SetOrbitCameraTransform(translate, rot, radius);
                    }
                    break;
            }
        }
        #endregion

        #region operations
        /// <summary>
        /// Two passes: the first fills _canvasPosDic from _pointDic, and the second moves the
        /// items. The second reads what the first wrote, so their order matters.
        /// </summary>
        private void RecalcPointsPos()
        {
            if (markType == MarkType.None)
                return;

            // Skipped while markType is None, which covers camera-move callbacks when edit mode is
            // off.
            RecalcPointsPosOnCanvas();
            UpdateCanvasPos();
        }

        /// <summary>
        /// Points at 90 degrees or more from the camera view are hidden by zero scale, and their
        /// canvas position is left as it was.
        /// </summary>
        private void RecalcPointsPosOnCanvas()
        {
            // Iterates positions, not items, so an id with a position but no item still gets a
            // canvas position.
            foreach (var item in _pointDic)
            {
                // The TryGetValue result is not checked. A missing item comes out null and is
                // tested for below.
                _markPointItemDic.TryGetValue(item.Key, out MarkPointItem markPointItem);

                // The angle is in degrees. At 30 the point is shown and reprojected, and at 120 it
                // is scaled to zero.
                var angle = SingletonMono<AppMgr>.Instance.CalcIncludedAngleWithCamera(item.Value);
                if (angle >= 90)
                {
                    if (markPointItem != null)
                    {
                        markPointItem.transform.SetScaleZero();
                    }
                }
                else
                {
                    if (markPointItem != null)
                    {
                        markPointItem.transform.SetScaleOne();
                    }
                    // The indexer, not Add, is used because the position is refreshed on every
                    // camera move.
                    _canvasPosDic[item.Key] = SingletonMono<UIMgr>.Instance.WorldToUIPos(item.Value);
                }
            }
        }

        /// <summary>
        /// Moves each item that has a canvas position. An item first seen facing away stays at the
        /// spot GenerateMarkPointItem gave it.
        /// </summary>
        private void UpdateCanvasPos()
        {
            foreach (var item in _markPointItemDic)
            {
                // RefreshScale runs after SetPos and only when a position exists.
                if (_canvasPosDic.TryGetValue(item.Key, out Vector3 pos))
                {
                    item.Value.SetPos(pos);
                    item.Value.RefreshScale();
                }
            }
        }

        /// <summary>
        /// async void: the callback runs after the file dialog returns. An empty or null result is
        /// ignored by AddMedia and ReplaceMedia.
        /// </summary>
        private async void UploadMedia(Action<string> callback)
        {
            // Offers PNG, JPG, JPEG and MP4. The await resumes through Unity's synchronization
            // context, so the callback runs on the main thread and may touch UI.
            string url = await ResUtil.BrowserSelectFile("Select Image/Video", new string[] { Const.PNG, Const.JPG, Const.JPEG, Const.MP4 });
            Debug.Log("selected file:" + url);

            // The callback gets the result unchanged, even when it is null or empty.
            callback?.Invoke(url);
        }

        private void AddMedia(string path)
        {
            // Limits are 50 MB for mp4 and 5 MB for images. Any extension that is not .mp4 is
            // treated as an image.
            if (!string.IsNullOrEmpty(path))
            {
                // Choosing the same file again is a no-op.
                if (_tempPath == path)
                {
                    return;
                }

                // Both branches check size before touching the preview, so a rejected file leaves
                // the previous choice and preview in place.
                var fileInfo = new FileInfo(path);
                if (fileInfo.Extension.ToLower() == ".mp4")
                {
                    // 50f * 1024 * 1024 is 52,428,800 bytes.
                    if (ResUtil.ExceedMaxSize(path, 50f * 1024 * 1024))
                    {
                        SingletonMono<MessageBoxController>.Instance.ShowOKMessage(ScriptLocalization.COMMON_TIP
                            , LocalizationManager.GetTranslation("MARK_EXCEED_MAX_SIZE"));
                        return;
                    }

                    m_VideoPlayer.url = path;
                    mainTexture = _renderTexture;
                    m_VideoPlayer.Play();
                    //强制等待1帧，再暂停，就会显示视频的第一帧
                    StartCoroutine(nameof(PauseVideoPlayerCoroutine));
                }
                else
                {
                    // 5f * 1024 * 1024 is 5,242,880 bytes.
                    if (ResUtil.ExceedMaxSize(path, 5f * 1024 * 1024))
                    {
                        SingletonMono<MessageBoxController>.Instance.ShowOKMessage(ScriptLocalization.COMMON_TIP
                            , LocalizationManager.GetTranslation("MARK_EXCEED_MAX_SIZE"));
                        return;
                    }

                    // Reads the full path picked in the dialog, not a path under BaseDir.
                    var bytes = SingletonMono<ResMgr>.Instance.LoadBytes(path);
                    ReinitializeCacheTexture2D();
                    if (_cacheTexture2D.LoadImage(bytes))
                    {
                        mainTexture = _cacheTexture2D;
                    }
                }

                // Set only after the checks pass. The file is copied into BaseDir later, in
                // SaveMarkItem.
                _tempPath = path;
                m_AddMediaRoot.gameObject.SetActive(false);
                m_EditMediaRoot.gameObject.SetActive(true);

                //刷新icon类型
                SetDefaultIconCategory();
            }
        }

        /// <summary>
        /// Same as AddMedia but does not switch the add/edit media panels, since the edit panel is
        /// already shown.
        /// </summary>
        private void ReplaceMedia(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                // Same no-op for re-picking the file already chosen.
                if (_tempPath == path)
                {
                    return;
                }

                var fileInfo = new FileInfo(path);
                if (fileInfo.Extension.ToLower() == ".mp4")
                {
                    if (ResUtil.ExceedMaxSize(path, 50f * 1024 * 1024))
                    {
                        SingletonMono<MessageBoxController>.Instance.ShowOKMessage(ScriptLocalization.COMMON_TIP
                            , LocalizationManager.GetTranslation("MARK_EXCEED_MAX_SIZE"));
                        return;
                    }

                    m_VideoPlayer.url = path;
                    mainTexture = _renderTexture;
                    m_VideoPlayer.Play();
                    //强制等待1帧，再暂停，就会显示视频的第一帧
                    StartCoroutine(nameof(PauseVideoPlayerCoroutine));
                }
                else
                {
                    if (ResUtil.ExceedMaxSize(path, 5f * 1024 * 1024))
                    {
                        SingletonMono<MessageBoxController>.Instance.ShowOKMessage(ScriptLocalization.COMMON_TIP
                            , LocalizationManager.GetTranslation("MARK_EXCEED_MAX_SIZE"));
                        return;
                    }

                    var bytes = SingletonMono<ResMgr>.Instance.LoadBytes(path);
                    ReinitializeCacheTexture2D();
                    if (_cacheTexture2D.LoadImage(bytes))
                    {
                        mainTexture = _cacheTexture2D;
                    }
                }

                // Only the pending path changes. The stored media is replaced and the old file
                // deleted on OK.
                _tempPath = path;
                //刷新icon类型
                SetDefaultIconCategory();
            }
        }

        /// <summary>
        /// Play then Pause one frame later, so the RenderTexture shows the first frame instead of
        /// staying blank.
        /// </summary>
        private IEnumerator PauseVideoPlayerCoroutine()
        {
            // Waits one frame after Play, so the player has produced a frame before it is paused.
            yield return null;
            m_VideoPlayer.Pause();
        }

        /// <summary>
        /// Icon priority: link, then newly chosen media, then existing media (Edit only), then
        /// text. If none applies, the previous category is kept.
        /// </summary>
        private void SetDefaultIconCategory()
        {
            // None and WaitAdd leave the category unchanged.
            switch (markStatus)
            {
                case MarkStatus.Adding:
                    {
                        // Tests the raw field text, while SaveMarkItem trims, so a link of spaces
                        // gives the Link icon but is stored empty.
                        if (!string.IsNullOrEmpty(m_LinkInputField.text))
                        {
                            //链接
                            _iconCategory = IconCategory.Link;
                        }
                        else if (!string.IsNullOrEmpty(_tempPath))
                        {
                            var fileInfo = new FileInfo(_tempPath);
                            if (fileInfo.Extension.ToLower() == ".mp4")
                            {
                                //视频
                                _iconCategory = IconCategory.Video;
                            }
                            else
                            {
                                //图片
                                _iconCategory = IconCategory.Image;
                            }
                        }
                        else if (!string.IsNullOrEmpty(m_TitleInputField.text) || !string.IsNullOrEmpty(m_DescriptionField.text))
                        {
                            //文本
                            _iconCategory = IconCategory.Text;
                        }
                    }
                    break;
                case MarkStatus.Edit:
                    {
                        // Assumes the selected mark still exists, because GetMarkData is not
                        // null-checked here.
                        var mediaItem = SingletonMono<MarkController>.Instance.markInfo.GetMarkData(_selectedId).GetFirstMediaItem();
                        if (!string.IsNullOrEmpty(m_LinkInputField.text))
                        {
                            //链接
                            _iconCategory = IconCategory.Link;
                        }
                        else if (!string.IsNullOrEmpty(_tempPath))
                        {
                            var fileInfo = new FileInfo(_tempPath);
                            if (fileInfo.Extension.ToLower() == ".mp4")
                            {
                                //视频
                                _iconCategory = IconCategory.Video;
                            }
                            else
                            {
                                //图片
                                _iconCategory = IconCategory.Image;
                            }
                        }
                        else if (mediaItem != null)
                        {
                            // Any stored type other than "video" is treated as an image.
                            if (mediaItem.mediaType == "video")
                            {
                                //视频
                                _iconCategory = IconCategory.Video;
                            }
                            else
                            {
                                //图片
                                _iconCategory = IconCategory.Image;
                            }
                        }
                        else if (!string.IsNullOrEmpty(m_TitleInputField.text) || !string.IsNullOrEmpty(m_DescriptionField.text))
                        {
                            //文本
                            _iconCategory = IconCategory.Text;
                        }
                    }
                    break;
            }
        }
        #endregion

        #region 自动帮助功能
        /// <summary>
        /// Key handling is polled each frame by state. None does nothing.
        /// </summary>
        void Update()
        {
            switch (markStatus)
            {
                // Delete acts on the mark last chosen from a row or point, after a confirmation
                // box.
                case MarkStatus.WaitAdd:
                    {
                        //WaitAdd状态下
                        //按Delete可以删除上次的添加标注
                        if (Input.GetKeyUp(KeyCode.Delete))
                        {
                            // _selectedId is -1 unless a mark was picked, and
                            // OnMarkItemDeleteHandler ignores negative ids, so Delete does nothing
                            // with no selection.
                            OnMarkItemDeleteHandler(_selectedId);
                        }
                    }
                    break;
                // Adding and Edit share Tab navigation and Esc cancel.
                case MarkStatus.Adding:
                case MarkStatus.Edit:
                    {
                        //按TAB可以进行跳转
                        if (Input.GetKeyUp(KeyCode.Tab))
                        {
                            Debug.Log($"process tab key");
                            //进入编辑模式后，可以按TAB键表示自动切换到其他输入框输入
                            if (m_TitleInputField.isFocused)
                            {
                                string content = m_TitleInputField.text;
                                // caretPosition - 1 indexes the character just before the caret,
                                // which is where the tab was inserted.
                                if (!string.IsNullOrEmpty(content) && content[m_TitleInputField.caretPosition - 1] == '\t')
                                {
                                    // Tab has already been typed into the field by the time
                                    // GetKeyUp fires, so the character just before the caret is
                                    // removed when it is that tab. This assumes the caret sits
                                    // right after it; a tab refused at the length limit leaves
                                    // the text as it is.
                                    content = content.Remove(m_TitleInputField.caretPosition - 1, 1);
                                }
                                m_TitleInputField.text = content;

                                // Moving focus triggers select-all, which the coroutine hides
                                // before placing the caret at the end.
                                m_DescriptionField.ActivateInputField();
                                StartCoroutine(ResetInputFieldCaret(m_DescriptionField));
                            }
                            else if (m_DescriptionField.isFocused)
                            {
                                string content = m_DescriptionField.text;
                                if (!string.IsNullOrEmpty(content) && content[m_DescriptionField.caretPosition - 1] == '\t')
                                {
                                    content = content.Remove(m_DescriptionField.caretPosition - 1, 1);
                                }
                                m_DescriptionField.text = content;

                                m_LinkInputField.ActivateInputField();
                                StartCoroutine(ResetInputFieldCaret(m_LinkInputField));
                            }
                            else if (m_LinkInputField.isFocused)
                            {
                                string content = m_LinkInputField.text;
                                if (!string.IsNullOrEmpty(content) && content[m_LinkInputField.caretPosition - 1] == '\t')
                                {
                                    content = content.Remove(m_LinkInputField.caretPosition - 1, 1);
                                }
                                m_LinkInputField.text = content;

                                // The link name is skipped while it is disabled, which happens
                                // whenever the link is empty.
                                if (m_LinkNameInputField.interactable)
                                {
                                    m_LinkNameInputField.ActivateInputField();
                                    StartCoroutine(ResetInputFieldCaret(m_LinkNameInputField));
                                }
                                else
                                {
                                    // With the link name disabled, Tab wraps straight back to the
                                    // title.
                                    m_TitleInputField.ActivateInputField();
                                    StartCoroutine(ResetInputFieldCaret(m_TitleInputField));
                                }
                            }
                            else if (m_LinkNameInputField.isFocused)
                            {
                                string content = m_LinkNameInputField.text;
                                if (!string.IsNullOrEmpty(content) && content[m_LinkNameInputField.caretPosition - 1] == '\t')
                                {
                                    content = content.Remove(m_LinkNameInputField.caretPosition - 1, 1);
                                }
                                m_LinkNameInputField.text = content;

                                // Tab order is title, description, link, link name (when enabled),
                                // then title again.
                                m_TitleInputField.ActivateInputField();
                                StartCoroutine(ResetInputFieldCaret(m_TitleInputField));
                            }
                        }
                        //按ESC可以取消编辑
                        else if (Input.GetKeyUp(KeyCode.Escape))
                        {
                            // Esc runs the same path as the Cancel button, including discarding an
                            // unsaved point.
                            OnCancelBtnClickHandler();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Selection is made transparent for one frame, so the select-all done by
        /// ActivateInputField is not seen. The caret is then moved to the end once the field has
        /// finished activating.
        /// </summary>
        private IEnumerator ResetInputFieldCaret(InputField inputField)
        {
            // The original alpha is saved so the selection colour can be restored after one frame.
            var color = inputField.selectionColor;
            var alpha = color.a;
            color.a = 0;
            inputField.selectionColor = color;

            // Waits until the end of the frame so ActivateInputField has finished its select-all.
            yield return new WaitForEndOfFrame();

            // The caret is placed after the last character, so typing appends to existing text.
            inputField.caretPosition = inputField.text.Length;
            inputField.ForceLabelUpdate();

            color.a = alpha;
            inputField.selectionColor = color;
        }
        #endregion

        /// <summary>
        /// 设置标注状态-等待添加状态
        /// </summary>
        private void SetMarkAddStatus()
        {
            Debug.Log("set to MarkStatus.WaitAdd");
            markStatus = MarkStatus.WaitAdd;
        }

        /// <summary>
        /// Returns Reinitialize's result, which callers ignore. The same Texture2D object is kept,
        /// so the preview image still refers to it.
        /// </summary>
        private bool ReinitializeCacheTexture2D()
        {
            return _cacheTexture2D.Reinitialize(2048, 2048);
        }

        public override string uiPath => PATH;

        #region UI事件响应
        /// <summary>
        /// Reads the field directly. The crosshair is shown only when the form is closed.
        /// </summary>
        private void OnPointEnterHandler(UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (_markStatus == MarkStatus.Adding || _markStatus == MarkStatus.Edit)
                return;

            SingletonMono<CrosspointerController>.Instance.ShowCrosspointer();
        }

        private void OnPointExitHandler(UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (_markStatus == MarkStatus.Adding || _markStatus == MarkStatus.Edit)
                return;
            SingletonMono<CrosspointerController>.Instance.HideCrosspointer();
        }

        /// <summary>
        /// AddMedia switches the add/edit media panels, while ReplaceMedia leaves them as they are.
        /// </summary>
        private void OnAddMediaBtnClickHandler()
        {
            UploadMedia(AddMedia);
        }

        private void OnReplaceMediaBtnClickHandler()
        {
            UploadMedia(ReplaceMedia);
        }

        /// <summary>
        /// Cancelling an add discards the temporary -1 point. Cancelling an edit changes no data.
        /// </summary>
        private void OnCancelBtnClickHandler()
        {
            // Closing comes first for both cases. An edit being cancelled leaves stored data and
            // files alone.
            m_EditPanelRoot.gameObject.SetActive(false);
            if (_markStatus == MarkStatus.Adding)
            {
                _tempPath = string.Empty;
                // _selectedId is -1 during Adding, so these remove the temporary entries.
                _markPointItemDic.Remove(_selectedId);
                _pointDic.Remove(_selectedId);
                _canvasPosDic.Remove(_selectedId);
                if (_tempMarkPointItem != null)
                {
                    Destroy(_tempMarkPointItem.gameObject);
                }
            }
            // Entering WaitAdd also clears _tempPath and _selectedId and stops any preview video.
            markStatus = MarkStatus.WaitAdd;
        }

        private void OnOKBtnClickHandler()
        {
            // On failure the panel stays open and the status is kept, so the user can correct the
            // input.
            if (SaveMarkItem())
            {
                _tempPath = string.Empty;
                // Returning to WaitAdd re-enables raycasting and the crosshair for the next mark.
                markStatus = MarkStatus.WaitAdd;
                m_EditPanelRoot.gameObject.SetActive(false);

                Debug.Log("添加标注成功!");
            }
            else
            {
                // The log is chosen by the status that was active when saving failed, which is
                // still current because it was not changed.
                switch (_markStatus)
                {
                    case MarkStatus.Adding:
                        Debug.Log("添加失败！");
                        break;
                    case MarkStatus.Edit:
                        Debug.Log("修改失败！");
                        break;
                }
            }
        }
        #endregion
    }
}
