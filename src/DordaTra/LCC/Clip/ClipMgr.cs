/*
 * Keeps one interactive clip box over the loaded LCC model and turns its pose into clip settings
 * on LCCCtrlMgr. The hidden m_EmptyBox transform mirrors the box's center, full size and rotation,
 * and its world-to-local matrix is what every Inner or Outer clip call sends, so it must be
 * updated before UpdateClipBox runs. Edits come from the spawned ClipBoxItem (dragging, drawing)
 * and from the AxisController gizmo. Before each edit a snapshot is pushed on an undo stack that
 * Revocate pops. Saving first writes the box as an OBB array into the model attributes, then a
 * second save either clips the model into a file or exports it unchanged, with progress coming
 * back through events.
 */
using I2.Loc;
using LCCCore;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Transform = UnityEngine.Transform;
using DordaTra.LCC.App;
using DordaTra.LCC.Axis.Controller;
using DordaTra.LCC.Model;
using DordaTra.LCC.Res;
using DordaTra.LCC.UI.Controller;
using DordaTra.LCC.UI.View;
using DordaTra.LCC.Localization;

namespace DordaTra.LCC.Clip
{

    /// <summary>
    /// 裁剪盒管理【唯一】
    /// </summary>
    public class ClipMgr : SingletonMono<ClipMgr>
    {

        /// <summary>
        /// Value stored in ClipBox.clipType; it maps to ClipCategory.Inner when a box is loaded and
        /// back again when one is saved.
        /// </summary>
        public const string INNER = "inner";

        /// <summary>
        /// Stored counterpart of ClipCategory.Outer, used the same way as INNER.
        /// </summary>
        public const string OUTER = "outer";

        /// <summary>
        /// Parent under which the clip_box_item prefab is instantiated each time the box is shown.
        /// </summary>
        [SerializeField]
        Transform m_ClipBoxRoot;

        [SerializeField, Header("坐标轴Y轴显示在裁切盒内的分位比")]
        float m_AxisYPercent = 0.2f;

        /// <summary>
        /// Mirror of the clip box: position is the box center, localScale the full size, rotation
        /// the box rotation. Its matrices are the ones passed to LCCCtrlMgr for clipping and read
        /// back when saving.
        /// </summary>
        [SerializeField]
        Transform m_EmptyBox;

        /// <summary>
        /// Written only through the ClipCategory property, so the clip state on LCCCtrlMgr follows
        /// every change.
        /// </summary>
        ClipCategory _clipCategory;

        /// <summary>
        /// UpdateClipBox pushes clip changes only while this is Edit.
        /// </summary>
        ClipBoxStatus _clipBoxStatus;

        /// <summary>
        /// Cleared when a model finishes loading or an LCC save completes, set when the clip box is
        /// written into the model attributes; SaveClipBox(dir, ...) uses it to choose between
        /// clip-saving and plain export.
        /// </summary>
        bool _modified;

        /// <summary>
        /// Instance spawned by InternalShowClipBox; other methods check it against null before
        /// touching the box.
        /// </summary>
        ClipBoxItem _clipBoxItem;

        /// <summary>
        /// Raised only when ClipBoxStatus actually changes value.
        /// </summary>
        public event Action<ClipBoxStatus> OnClipBoxStatusChangedHandler;

        /// <summary>
        /// Raised by Revocate with the category restored from the popped snapshot.
        /// </summary>
        public event Action<ClipCategory> OnRevocateHandler;

        /// <summary>
        /// Invoked with true whenever a snapshot is pushed, and with false when Revocate finds
        /// nothing left to undo.
        /// </summary>
        public event Action<bool> OnModifiedHandler;  //修改

        /// <summary>
        /// Reports the end of a clip save or export: file type, target directory and whether it
        /// succeeded.
        /// </summary>
        public event Action<DestFileType, string, bool> OnLCCClipSaveCompleteHandler;

        /// <summary>
        /// Setting the category at once reconfigures clipping on LCCCtrlMgr. None clears the
        /// selection highlight and the clip. Inner and Outer apply a box clip with the current
        /// m_EmptyBox matrix, the flag being true for Inner and false for Outer. DrawingBox turns
        /// clipping off while a new box is drawn, and Smear leaves it untouched. An unchanged value
        /// is not filtered out, so reassigning the same category sends the clip again.
        /// </summary>
        public ClipCategory ClipCategory
        {
            get { return _clipCategory; }

            set
            {
                Debugger.Log($"{_clipCategory} ==> {value}");
                _clipCategory = value;
                switch (_clipCategory)
                {
                    case ClipCategory.None:
                        SetBoxClipAreaSelected(false);
                        SingletonMono<LCCCtrlMgr>.Instance.SetClip(ClipType.None, Matrix4x4.zero, true);
                        break;
                    case ClipCategory.Inner:
                        SingletonMono<LCCCtrlMgr>.Instance.SetClip(ClipType.Box, WorldToLocalMatrix, true);
                        break;
                    case ClipCategory.Outer:
                        SingletonMono<LCCCtrlMgr>.Instance.SetClip(ClipType.Box, WorldToLocalMatrix, false);
                        break;
                    case ClipCategory.DrawingBox:
                        SingletonMono<LCCCtrlMgr>.Instance.SetClip(ClipType.None, Matrix4x4.zero, true);
                        break;
                    case ClipCategory.Smear:
                        break;
                }
            }
        }

        public ClipBoxStatus ClipBoxStatus
        {
            get
            {
                return _clipBoxStatus;
            }
            set
            {
                if (_clipBoxStatus == value)
                {
                    return;
                }
                _clipBoxStatus = value;
                OnClipBoxStatusChangedHandler?.Invoke(value);
            }
        }

        /// <summary>
        /// Because localScale holds the full box size, these matrices map between world space and
        /// the box's own frame scaled by its size.
        /// </summary>
        public Matrix4x4 LocalToWorldMatrix
        {
            get
            {
                return m_EmptyBox.localToWorldMatrix;
            }
        }

        public Matrix4x4 WorldToLocalMatrix
        {
            get
            {
                return m_EmptyBox.worldToLocalMatrix;
            }
        }

        public bool Modified { get => _modified; }

        /// <summary>
        /// True while the undo stack holds at least one snapshot.
        /// </summary>
        public bool Edited { get => _clipCommands.Count > 0; }

        /// <summary>
        /// Registers this component as the singleton in Awake, which Unity runs before any Start,
        /// so other components can reach it from their own Start.
        /// </summary>
        private void Awake()
        {
            SingletonMono<ClipMgr>.Instance = this;
        }

        /// <summary>
        /// Hooks model load, clip-save progress and export completion on LCCCtrlMgr; OnDestroy
        /// removes the same three handlers.
        /// </summary>
        private void Start()
        {
            SingletonMono<LCCCtrlMgr>.Instance.OnLCCLoadCompleteHandler += OnLCCLoadCompleteHandler;
            SingletonMono<LCCCtrlMgr>.Instance.OnLCCClipSaveProgressHandler += LCCClipSaveCompleteHandler;
            SingletonMono<LCCCtrlMgr>.Instance.OnExportCompleteHandler += ExportCompleteHandler;
        }

        private void OnDestroy()
        {
            SingletonMono<LCCCtrlMgr>.Instance.OnLCCLoadCompleteHandler -= OnLCCLoadCompleteHandler;
            SingletonMono<LCCCtrlMgr>.Instance.OnLCCClipSaveProgressHandler -= LCCClipSaveCompleteHandler;
            SingletonMono<LCCCtrlMgr>.Instance.OnExportCompleteHandler -= ExportCompleteHandler;
        }

        /// <summary>
        /// A freshly loaded model counts as unmodified, and any clip box stored in its attributes
        /// is applied straight away.
        /// </summary>
        private void OnLCCLoadCompleteHandler()
        {
            _modified = false;
            ApplyClip();
        }

        /// <summary>
        /// Maps save progress onto the loading view: progress at or below 0 means failure, at or
        /// above 1 means success, anything between moves the bar. Example: 0.4567 shows "45.67%".
        /// Only a successful LCC save resets the modified flag.
        /// </summary>
        async private void LCCClipSaveCompleteHandler(DestFileType destFileType, string dir, float progress)
        {
            if (progress <= 0)
            {
                SingletonMono<LoadingController>.Instance.CloseLoadingView();
                OnLCCClipSaveCompleteHandler?.Invoke(destFileType, dir, false);
            }
            else if (progress >= 1)
            {
                // The view is closed and the completion event raised 500 ms after the final
                // progress report, not with it.
                await Task.Delay(500);
                SingletonMono<LoadingController>.Instance.CloseLoadingView();
                if (destFileType == DestFileType.LCC)
                {
                    _modified = false;
                }
                OnLCCClipSaveCompleteHandler?.Invoke(destFileType, dir, true);
            }
            else
            {
                SingletonMono<LoadingController>.Instance.progress = progress;
                SingletonMono<LoadingController>.Instance.progressTxt = $"{progress * 100:0.00}%";
            }
        }

        /// <summary>
        /// Export results reuse the progress path: success is fed in as progress 1 and failure as
        /// 0, so both end with the loading view closed and the save-complete event raised.
        /// </summary>
        private void ExportCompleteHandler(DestFileType destFileType, string dir, bool result)
        {
            if (result)
            {
                Debugger.Log($"导出{destFileType} {dir} 成功！");
                LCCClipSaveCompleteHandler(destFileType, dir, 1);
            }
            else
            {
                Debugger.LogError($"导出{destFileType} {dir}失败！");
                LCCClipSaveCompleteHandler(destFileType, dir, 0);
            }
        }

        /// <summary>
        /// Collision silence is turned off while the box is shown and back on when it is hidden,
        /// but only if LCCCtrlMgr has collision enabled at all.
        /// </summary>
        public void ShowClipBox(bool show)
        {
            if (show)
            {
                InternalShowClipBox(true);
                if (SingletonMono<LCCCtrlMgr>.Instance.Collisionable)
                {
                    SingletonMono<LCCCtrlMgr>.Instance.SetCollisionSilence(false);
                }
            }
            else
            {
                InternalShowClipBox(false);
                if (SingletonMono<LCCCtrlMgr>.Instance.Collisionable)
                {
                    SingletonMono<LCCCtrlMgr>.Instance.SetCollisionSilence(true);
                }
            }
        }

        /// <summary>
        /// Showing spawns a new box item, attaches the gizmo to it (all transform modes, rotation
        /// only about Y, no scaling) and either restores the saved box or puts the item into
        /// drawing mode. Hiding detaches the gizmo, destroys the item and re-applies the saved
        /// clip. Both paths empty the undo stack, so history never spans two showings. Hiding
        /// expects an item from an earlier show.
        /// </summary>
        void InternalShowClipBox(bool show)
        {
            if (show)
            {
                GameObject pb = SingletonMono<ResMgr>.Instance.Load<GameObject>("prefabs/clip_box_item");
                _clipBoxItem = GameObjectExtension.GenerateCopy<ClipBoxItem>(pb, m_ClipBoxRoot);
                _clipBoxItem.OnBoundsChangedHandler += OnBoundsChangedHandler;
                _clipBoxItem.OnOneOperateStartHandler += OnOneOperateStartHandler;
                _clipBoxItem.OnOneOperateFinishHandler += OnOneOperateFinishHandler;

                SingletonMono<AxisController>.Instance.CreateAxis(_clipBoxItem.Root);
                SingletonMono<AxisController>.Instance.TransformType = RuntimeGizmos.TransformType.All;
                SingletonMono<AxisController>.Instance.OnlyAxisYRotatable = true;
                SingletonMono<AxisController>.Instance.Scalable = false;

                ClipBox clipBox = SingletonMono<LCCCtrlMgr>.Instance.LCCAttrs.clipBox;
                // A missing box and an empty obb array both count as no saved box and lead to the
                // drawing branch.
                float[] obb = clipBox?.obb;
                if (obb != null && obb.Length > 0)
                {
                    // A clipType other than inner or outer leaves the category as it was before
                    // showing.
                    if (clipBox.clipType == INNER)
                    {
                        ClipCategory = ClipCategory.Inner;
                    }
                    else if (clipBox.clipType == OUTER)
                    {
                        ClipCategory = ClipCategory.Outer;
                    }
                    // The stored box is in model space, so it goes through the model's
                    // LocalToWorldMatrix before decomposing. The decomposed size is treated as
                    // half-extents, hence the doubling to a full Bounds size.
                    MatrixExtension.DecomposeMatrix(SingletonMono<LCCCtrlMgr>.Instance.LocalToWorldMatrix * clipBox.GenerateTRS(), out var pos, out var rotate, out var size);
                    _clipBoxItem.Rotation = rotate;
                    _clipBoxItem.Bounds = new Bounds(pos, size * 2);
                    _clipBoxItem.ShowClipBox();
                }
                else
                {
                    ClipCategory = ClipCategory.DrawingBox;
                    _clipBoxItem.ReadyDrawClipBox();
                }
                SingletonMono<AxisController>.Instance.OnAxisChangedHandler += OnAxisChangedHandler;
                SingletonMono<AxisController>.Instance.OnAxisOperateStartHandler += OnAxisOperateStartHandler;
                SingletonMono<AxisController>.Instance.OnAxisOperateFinishHandler += OnAxisOperateFinishHandler;
                ClearAllOperateRecord();
            }
            else
            {
                SingletonMono<AxisController>.Instance.RemoveAxis(_clipBoxItem.Root);
                SingletonMono<AxisController>.Instance.OnAxisChangedHandler -= OnAxisChangedHandler;
                SingletonMono<AxisController>.Instance.OnAxisOperateStartHandler -= OnAxisOperateStartHandler;
                SingletonMono<AxisController>.Instance.OnAxisOperateFinishHandler -= OnAxisOperateFinishHandler;
                _clipBoxItem.OnBoundsChangedHandler -= OnBoundsChangedHandler;
                Destroy(_clipBoxItem.gameObject);
                ClearAllOperateRecord();
                // With the item gone, the clip falls back to the box stored in the model
                // attributes, or to none.
                ApplyClip();
            }
        }

        /// <summary>
        /// Pushes a snapshot of the box (bounds, rotation, category) taken before an edit changes
        /// it, so Revocate can restore the pre-edit state. Nothing is recorded when there is no
        /// item or the category is None.
        /// </summary>
        void OneOperateStartHandler()
        {
            if (_clipBoxItem != null && _clipCategory != ClipCategory.None)
            {
                // An edit that starts while drawing trims the stack back to just below its oldest
                // DrawingBox entry. Example: bottom-to-top [Inner A, Inner B, Drawing C, Drawing
                // D] becomes [Inner A, Inner B], then the new DrawingBox snapshot goes on top, so
                // repeated drawing attempts leave a single drawing entry.
                if (_clipCategory == ClipCategory.DrawingBox && _clipCommands.Count > 0)
                {
                    List<ClipCommand> list = new List<ClipCommand>(_clipCommands.Count);

                    // Popping and inserting at index 0 rebuilds the stack in bottom-to-top order,
                    // so the pushes below keep the original order.
                    while (_clipCommands.Count > 0)
                    {
                        list.Insert(0, _clipCommands.Pop());
                    }
                    
                    foreach (ClipCommand clipCommand in list)
                    {
                        if (clipCommand.ClipCategory == ClipCategory.DrawingBox)
                        {
                            break;
                        }
                        else
                        {
                            _clipCommands.Push(clipCommand);
                        }
                    }
                    list.Clear();
                    list = null;
                }

                ClipCommand c = new ClipCommand()
                {
                    Bounds = _clipBoxItem.Bounds,
                    ClipCategory = _clipCategory,
                    Rotate = _clipBoxItem.Rotation
                };
                _clipCommands.Push(c);
                OnModifiedHandler?.Invoke(true);
                Debugger.Log($"记录一次操作:{c.ToString()}");
            }
        }

        /// <summary>
        /// Edits on the box item itself: gizmo and camera control stay disabled until
        /// OnOneOperateFinishHandler turns them back on.
        /// </summary>
        void OnOneOperateStartHandler()
        {
            SingletonMono<AxisController>.Instance.TransformGizmoEnable = false;
            SingletonMono<AppMgr>.Instance.CameraOperateEnable = false;
            OneOperateStartHandler();
        }

        /// <summary>
        /// Re-enables both and resynchronises the gizmo with the box, which may have moved or
        /// resized during the edit.
        /// </summary>
        void OnOneOperateFinishHandler()
        {
            SingletonMono<AxisController>.Instance.TransformGizmoEnable = true;
            SingletonMono<AppMgr>.Instance.CameraOperateEnable = true;
            SingletonMono<AxisController>.Instance.SynchronousAxis();
        }

        /// <summary>
        /// Gizmo edits do the reverse: box dragging and camera control are disabled, and a snapshot
        /// is taken before the gizmo moves the box.
        /// </summary>
        void OnAxisOperateStartHandler()
        {
            if (_clipBoxItem != null)
            {
                _clipBoxItem.Dragable = false;
            }
            SingletonMono<AppMgr>.Instance.CameraOperateEnable = false;
            OneOperateStartHandler();
        }

        /// <summary>
        /// Restores dragging and camera control; no snapshot is taken at the end of a gizmo edit.
        /// </summary>
        void OnAxisOperateFinishHandler()
        {
            if (_clipBoxItem != null)
            {
                _clipBoxItem.Dragable = true;
            }
            SingletonMono<AppMgr>.Instance.CameraOperateEnable = true;
        }

        /// <summary>
        /// New bounds from the item give m_EmptyBox its center and full size; rotation is kept, and
        /// the clip is refreshed from the new matrix.
        /// </summary>
        void OnBoundsChangedHandler(Bounds bounds)
        {
            m_EmptyBox.position = bounds.center;
            m_EmptyBox.localScale = bounds.size;
            UpdateClipBox();
        }

        /// <summary>
        /// Gizmo changes apply position and rotation only: size comes from the current bounds and
        /// the scale argument is not used, matching the gizmo's disabled scaling.
        /// </summary>
        void OnAxisChangedHandler(Vector3 pos, Quaternion rotate, Vector3 scale)
        {
            if (_clipBoxItem != null)
            {
                _clipBoxItem.Rotation = rotate;
                Bounds b = _clipBoxItem.Bounds;
                b.center = pos;
                _clipBoxItem.Bounds = b;
                m_EmptyBox.rotation = _clipBoxItem.Rotation;
                m_EmptyBox.position = b.center;
                UpdateClipBox();
            }
        }

        /// <summary>
        /// Puts m_EmptyBox back to a stored pose for undo; it does not refresh the clip, which
        /// Revocate does afterwards through UpdateClipBox.
        /// </summary>
        public void SetAxis(Bounds bounds, Quaternion rotate)
        {
            SingletonMono<AxisController>.Instance.SynchronousAxis();
            m_EmptyBox.position = bounds.center;
            m_EmptyBox.localScale = bounds.size;
            m_EmptyBox.rotation = rotate;
        }

        /// <summary>
        /// 添加操作记录
        /// </summary>
        public void AddOperateRecord()
        {
            // Lets other code record a snapshot before an edit made outside the box item and
            // gizmo; the same None and null guards apply.
            OneOperateStartHandler();
        }

        /// <summary>
        /// 重新绘制裁剪盒
        /// </summary>
        public void ResetClipBox()
        {
            // The current box is recorded first so the reset can be undone; switching to
            // DrawingBox drops the clip until a new box is drawn.
            if (_clipBoxItem != null)
            {
                OneOperateStartHandler();

                ClipCategory = ClipCategory.DrawingBox;
                _clipBoxItem.ReadyDrawClipBox();
            }
        }

        public void SetBoxClipAreaSelected(bool selected)
        {
            SetClipAreaSelected(selected);
        }

        /// <summary>
        /// Selecting sends the current box matrix with ClipType.Selected to highlight the box area;
        /// deselecting sends ClipType.None with a zero matrix.
        /// </summary>
        public void SetClipAreaSelected(bool selected)
        {
            ClipType clipType = selected ? ClipType.Selected : ClipType.None;
            Matrix4x4 m = selected ? WorldToLocalMatrix : Matrix4x4.zero;
            Debugger.Log($"SetClipAreaSelected:{clipType},selected：{selected}");
            SingletonMono<LCCCtrlMgr>.Instance.SetClipAreaSelected(clipType, m);
        }

        /// <summary>
        /// 更新裁剪盒
        /// </summary>
        public void UpdateClipBox()
        {
            // While drawing, the area is highlighted on every update even with no item or outside
            // Edit status; the clip itself is pushed only for an existing item in Edit status.
            if (_clipCategory == ClipCategory.DrawingBox)
            {
                SetBoxClipAreaSelected(true);
            }

            if (_clipBoxItem == null)
            {
                return;
            }

            if (_clipBoxStatus != ClipBoxStatus.Edit)
            {
                return;
            }

            Matrix4x4 worldToLocalMatrix = WorldToLocalMatrix;
            Debugger.Log($"UpdateClipBox clip category:{_clipCategory}");
            // DrawingBox and Smear change nothing here; None highlights the area instead of
            // clipping.
            switch (_clipCategory)
            {
                case ClipCategory.None:
                    SetBoxClipAreaSelected(true);
                    break;
                case ClipCategory.Inner:
                    SingletonMono<LCCCtrlMgr>.Instance.SetClip(ClipType.Box, worldToLocalMatrix, true);
                    break;
                case ClipCategory.Outer:
                    SingletonMono<LCCCtrlMgr>.Instance.SetClip(ClipType.Box, worldToLocalMatrix, false);
                    break;
            }
        }

        /// <summary>
        /// 应用裁剪盒
        /// </summary>
        public void ApplyClip()
        {
            // Rebuilds m_EmptyBox from the box stored in the model attributes and sets its
            // category, which applies the clip; with no stored box the clip is cleared. A stored
            // clipType other than inner or outer moves m_EmptyBox but leaves the category
            // unchanged.
            ClipBox clipBox = SingletonMono<LCCCtrlMgr>.Instance.LCCAttrs.clipBox;
            if (clipBox != null)
            {
                MatrixExtension.DecomposeMatrix(SingletonMono<LCCCtrlMgr>.Instance.LocalToWorldMatrix * clipBox.GenerateTRS(), out var pos, out var quaternion, out var size);
                m_EmptyBox.position = pos;
                m_EmptyBox.localScale = size * 2;
                m_EmptyBox.rotation = quaternion;
                switch (clipBox.clipType)
                {
                    case INNER:
                        ClipCategory = ClipCategory.Inner;
                        break;
                    case OUTER:
                        ClipCategory = ClipCategory.Outer;
                        break;
                }
            }
            else
            {
                ClipCategory = ClipCategory.None;
            }
        }

        /// <summary>
        /// 保存裁剪盒
        /// </summary>
        [ContextMenu("SaveClipBox")]
        public void SaveClipBox(Action successAction, Action failAction)
        {
            // Without a live item there is nothing to save and neither callback runs.
            if (_clipBoxItem == null)
            {
                return;
            }
            // Reverse of loading: m_EmptyBox's world pose is taken into model space and the full
            // size halved, so obb holds center, half-extents and quaternion x, y, z, w, ten floats
            // in that order. Example: a box 4 units wide stores 2.
            MatrixExtension.DecomposeMatrix(SingletonMono<LCCCtrlMgr>.Instance.WorldToLocalMatrix * LocalToWorldMatrix, out var pos, out var rotate, out var size);

            float[] obb = new float[]
            {
                    pos.x, pos.y, pos.z,
                    size.x / 2, size.y / 2, size.z / 2,
                    rotate.x, rotate.y, rotate.z, rotate.w
            };
            // Any other category, such as DrawingBox, saves an empty clipType, which ApplyClip
            // later matches as neither inner nor outer.
            string type = string.Empty;
            switch (ClipCategory)
            {
                case ClipCategory.Inner:
                    type = INNER;
                    break;
                case ClipCategory.Outer:
                    type = OUTER;
                    break;
                default:
                    break;
            }
            ClipBox clipBox = new ClipBox() { type = "box", clipType = type, obb = obb };
            SingletonMono<LCCCtrlMgr>.Instance.LCCAttrs.clipBox = clipBox;
            // On success _modified is set, which makes the later SaveClipBox(dir, ...) clip the
            // model instead of exporting it unchanged; the callbacks run from the message box.
            if (SingletonMono<LCCCtrlMgr>.Instance.SaveLCCAtts())
            {
                MessageBoxView.ShowOKMessage(ScriptLocalization.COMMON_TIP, LocalizationManager.GetTranslation("CLIP_SAVE_SUCCESS"), successAction);
                _modified = true;
            }
            else
            {
                MessageBoxView.ShowOKMessage(ScriptLocalization.COMMON_TIP, LocalizationManager.GetTranslation("CLIP_SAVE_FAIL"), failAction);
            }
        }

        /// <summary>
        /// A saved clip makes this compute the box's eight world corners and axes and ask
        /// LCCCtrlMgr to write the clipped model; otherwise the model is exported directly.
        /// Completion in both cases comes back through the progress or export handlers.
        /// </summary>
        async public void SaveClipBox(string dir, string fileName = null, DestFileType destFileType = DestFileType.LCC)
        {
            if (Modified)
            {
                Vector3[] vertices = new Vector3[8];
                ClipBox clipBox = SingletonMono<LCCCtrlMgr>.Instance.LCCAttrs.clipBox;
                // Corners come from the stored box, while the axes below come from m_EmptyBox;
                // both describe the same pose only while the box has not moved since the earlier
                // save.
                MatrixExtension.DecomposeMatrix(SingletonMono<LCCCtrlMgr>.Instance.LocalToWorldMatrix * clipBox.GenerateTRS(), out var pos, out var quaternion, out var size);
                Bounds bounds = new Bounds(pos, size * 2);

                // The eight corners of the box come from the extents of the saved box, built
                // around the origin. They are then moved into world space by the saved box's
                // position and rotation (the extents already carry its size).
                Matrix4x4 boxToWorld = Matrix4x4.TRS(pos, quaternion, Vector3.one);
                // Indices 0 to 3 form the -z face and 4 to 7 the +z face, each ordered (-x,+y),
                // (+x,+y), (+x,-y), (-x,-y).
                vertices[0] = new Vector3(-bounds.extents.x, bounds.extents.y, -bounds.extents.z);
                vertices[1] = new Vector3(bounds.extents.x, bounds.extents.y, -bounds.extents.z);
                vertices[2] = new Vector3(bounds.extents.x, -bounds.extents.y, -bounds.extents.z);
                vertices[3] = new Vector3(-bounds.extents.x, -bounds.extents.y, -bounds.extents.z);
                vertices[4] = new Vector3(-bounds.extents.x, bounds.extents.y, bounds.extents.z);
                vertices[5] = new Vector3(bounds.extents.x, bounds.extents.y, bounds.extents.z);
                vertices[6] = new Vector3(bounds.extents.x, -bounds.extents.y, bounds.extents.z);
                vertices[7] = new Vector3(-bounds.extents.x, -bounds.extents.y, bounds.extents.z);
                vertices[0] = boxToWorld.MultiplyPoint(vertices[0]);
                vertices[1] = boxToWorld.MultiplyPoint(vertices[1]);
                vertices[2] = boxToWorld.MultiplyPoint(vertices[2]);
                vertices[3] = boxToWorld.MultiplyPoint(vertices[3]);
                vertices[4] = boxToWorld.MultiplyPoint(vertices[4]);
                vertices[5] = boxToWorld.MultiplyPoint(vertices[5]);
                vertices[6] = boxToWorld.MultiplyPoint(vertices[6]);
                vertices[7] = boxToWorld.MultiplyPoint(vertices[7]);
                // World-space unit directions of the box's local x, y and z axes.
                Vector3[] axis = new Vector3[] {
                    m_EmptyBox.right,
                    m_EmptyBox.up,
                    m_EmptyBox.forward
                    };

                // Defaults to inner when the stored clipType is neither value.
                bool isInner = true;
                switch (clipBox.clipType)
                {
                    case INNER:
                        isInner = true;
                        break;
                    case OUTER:
                        isInner = false;
                        break;
                }
                // The view opens at 0% and gets 500 ms before ClipSave starts; from then on
                // LCCClipSaveCompleteHandler drives the bar.
                SingletonMono<LoadingController>.Instance.OpenLoadingView(LocalizationManager.GetTranslation("FILE_SAVING"));
                SingletonMono<LoadingController>.Instance.progress = 0;
                SingletonMono<LoadingController>.Instance.progressTxt = string.Format("{0:0.00}%", 0);
                await Task.Delay(500);
                SingletonMono<LCCCtrlMgr>.Instance.ClipSave(WorldToLocalMatrix, vertices, axis, dir, fileName, destFileType, isInner);
            }
            else
            {
                // Unmodified models go through Export with a spinning view and no percentage;
                // ExportCompleteHandler closes it.
                SingletonMono<LoadingController>.Instance.OpenLoadingViewRotating();
                SingletonMono<LCCCtrlMgr>.Instance.Export(dir, fileName, destFileType);
            }
        }

        /// <summary>
        /// Turns the view relative to the box: around its bounds in SelfMode, around the pivot
        /// center in PivotMode; other modes and a missing box do nothing.
        /// </summary>
        public void RotateWithClipBox(DirectionType directionType)
        {
            if (_clipBoxItem)
            {
                switch (SingletonMono<AppMgr>.Instance.PerspectiveType)
                {
                    case PerspectiveType.SelfMode:
                        SingletonMono<AppMgr>.Instance.RotateWithBounds(_clipBoxItem.Bounds, directionType, false);
                        break;
                    case PerspectiveType.PivotMode:
                        SingletonMono<AppMgr>.Instance.PivotModeRotateWithCenter(directionType);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Pops the latest snapshot and restores box pose, m_EmptyBox and category, then refreshes
        /// the clip. A restored DrawingBox state with older entries below recurses, so one undo
        /// skips drawing states. Example: [Inner A, Drawing B] pops B, finds A left, pops A and
        /// restores Inner. With an empty stack or no item it reports false through
        /// OnModifiedHandler.
        /// </summary>
        public void Revocate()
        {
            if (_clipCommands.Count > 0 && _clipBoxItem != null)
            {
                ClipCommand clipCommand = _clipCommands.Pop();
                Debugger.Log($"撤销一次操作:{clipCommand.ToString()}");
                _clipBoxItem.Rotation = clipCommand.Rotate;
                _clipBoxItem.Bounds = clipCommand.Bounds;
                SetAxis(clipCommand.Bounds, clipCommand.Rotate);
                ClipCategory = clipCommand.ClipCategory;
                OnRevocateHandler?.Invoke(ClipCategory);

                UpdateClipBox();
                // Only a DrawingBox entry that was the last one left puts the item back into
                // drawing mode.
                if (ClipCategory == ClipCategory.DrawingBox)
                {
                    if (_clipCommands.Count > 0)
                    {
                        Revocate();
                        return;
                    }
                    Debugger.Log($"最后一条记录为绘制裁剪盒，设置为开始绘制状态");
                    _clipBoxItem.ReadyDrawClipBox();
                }
            }
            else
            {
                Debugger.Log("没有记录了，无法撤销");
                OnModifiedHandler?.Invoke(false);
            }
        }

        /// <summary>
        /// Runs on every show and hide of the box, besides any outside caller.
        /// </summary>
        public void ClearAllOperateRecord()
        {
            _clipCommands.Clear();
        }

        /// <summary>
        /// Value snapshot of the item's bounds and rotation and of the category at the moment an
        /// edit begins.
        /// </summary>
        public struct ClipCommand
        {
            public string Name;
            public ClipCategory ClipCategory;   //当前
            public Bounds Bounds;
            public Quaternion Rotate;

            public override string ToString()
            {
                return $"Name:{Name},ClipCategory:{ClipCategory},Bounds:{Bounds},Rotate:{Rotate}";
            }
        }

        /// <summary>
        /// 操作记录
        /// </summary>
        readonly Stack<ClipCommand> _clipCommands = new Stack<ClipCommand>();

    }
}
