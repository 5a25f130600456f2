/*
 * Drives a Unity timeline panel where camera keyframes are placed on a ruler of graduation items,
 * a cursor is dragged or stepped across it, and a smoothed camera path is previewed or recorded.
 * Keyframes sit in _frameItemDic under (item, second) indices. Every add, delete, move, undo or
 * load calls CalcSmoothCurve, which rebuilds _fixedTimeFrameDatas as one pose sample per fixed
 * step after the first keyframe. Cursor moves and the playback coroutine turn an index into
 * seconds past the first keyframe and pick a sample to pose the camera. RecordStatus decides which
 * controls are live, and keyframes plus the start..end range are saved to and loaded from the LCC
 * attributes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debugger = UnityEngine.Debugger;

namespace DordaTra.LCC.UI.View
{
    /// <summary>
    /// Timeline view for camera keyframes. Indices are (item, second), kept sorted in
    /// _frameItemDic, and the smoothed path is resampled at Time.fixedDeltaTime.
    /// </summary>
    public class RecordView : BaseView
    {
        /// <summary>
        /// Returned by uiPath and passed to Open by OpenView, so the two always agree.
        /// </summary>
        public const string PATH = "ui/record/record_view";
        [Header("总时长")]
        [SerializeField] 
        private int m_TotalDuration = 600;
        [Header("每个刻度对象时长")]
        [SerializeField] 
        private int m_PerGraduationItemDuration = 5;
        [Header("每个刻度对象长度")]
        [SerializeField] 
        private float m_PerGraduationItemLength = 75f;
        [Header("1刻度长度")]
        [SerializeField] 
        private float m_PerGraduationLength = 15f;
        [Header("左右Padding")]
        [SerializeField]
        private Vector2Int m_Padding = new Vector2Int(20,145);
        [Header("播放/录制时游标相对两侧偏移")] 
        [SerializeField] 
        private float m_MiddleNoniusOffset = 200f;
        [Header("每段的分割数")] 
        [SerializeField] 
        private int m_SegmentCount = 50;
        [SerializeField]
        private Button m_AddFrameBtn;
        [SerializeField]
        private Button m_RecordBtn;
        [SerializeField]
        private Button m_CaptureBtn;
        [SerializeField]
        private Button m_DeleteBtn;
        [SerializeField]
        private Button m_FirstFrameBtn;
        [SerializeField]
        private Button m_LastFrameBtn;
        [SerializeField]
        private Button m_PlayBtn;
        [SerializeField]
        private Button m_PauseBtn;
        [SerializeField]
        private TextMeshProUGUI m_CurrentTimeTmp;
        [SerializeField]
        private GraduationItem m_GraduationItemTemplate;
        [SerializeField]
        private RectTransform m_GraduationItemContent;
        [SerializeField]
        private ScrollRect m_GraduationItemScrollRect;
        /// <summary>
        /// The cursor. Its parent changes: while idle it sits under the last graduation item so
        /// that it scrolls with the content, and while dragged it sits under m_NoniusRoot.
        /// </summary>
        [SerializeField]
        private RectTransform m_MiddleNonius;
        /// <summary>
        /// Drag handle for the cursor. Its pointer-down, drag and pointer-up events drive the
        /// reparenting, the realtime camera update and the final snap in the MiddleNonius Event
        /// region.
        /// </summary>
        [SerializeField]
        private DragButton m_MiddleNoniusBtn;
        [SerializeField]
        private FrameItem m_FrameItemTemplate;
        /// <summary>
        /// Fixed root outside the scrolling content. The cursor and frame items move under it while
        /// dragged, released frame items are parked here, and _rangeOnScreen is compared in its
        /// local space.
        /// </summary>
        [SerializeField]
        private RectTransform m_NoniusRoot;
        [SerializeField]
        private TMP_InputField m_StartTimeMinuteIf;
        [SerializeField]
        private TMP_InputField m_StartTimeSecondIf;
        [SerializeField]
        private TMP_InputField m_EndTimeMinuteIf;
        [SerializeField]                
        private TMP_InputField m_EndTimeSecondIf;
       
        
        
        
        /// <summary>
        /// Graduation items by 1-based index, 1 to _total. The key is the x of every (item, second)
        /// pair.
        /// </summary>
        private readonly Dictionary<int, GraduationItem> _graduationItemDic = new();
        /// <summary>
        /// The comparer orders keys by time, which First and Last depend on.
        /// </summary>
        private readonly SortedDictionary<Vector2Int,FrameItem> _frameItemDic = new SortedDictionary<Vector2Int,FrameItem>(new Vector2IntComparer());
        /// <summary>
        /// Pool of released frame items. GenerateFrameItem dequeues from it before instantiating a
        /// new copy.
        /// </summary>
        private readonly Queue<FrameItem> _frameItemCacheQueue = new();
        /// <summary>
        /// Undo stack. Add, Delete and Move push onto it, and Revocate pops one entry per Ctrl+Z,
        /// newest first.
        /// </summary>
        private readonly Stack<FrameItemCommand> _frameItemCommands = new();
        /// <summary>
        /// Resampled path: entry k holds a position and rotation about k × Time.fixedDeltaTime
        /// seconds after the first keyframe. It is empty when there are fewer than two keyframes.
        /// </summary>
        private readonly List<Model.FixedFrameData> _fixedTimeFrameDatas = new();
        //时间范围
        private int _startTimeMinute;
        private int _startTimeSecond;
        private int _endTimeMinute;
        private int _endTimeSecond;
        //刻度条目总数
        private int _total;
        //游标可活动的范围
        private Vector2 _rangeOnScreen;

        /// <summary>
        /// Cursor position as (item, second). The second runs 0..duration-1 on every item except
        /// the last, where it may also equal the duration to mark the timeline's end ((120,5) with
        /// the defaults).
        /// </summary>
        private Vector2Int _middleNoniusIndex;
        //选中的帧索引,-1代表没有选中任何一帧
        private Vector2Int _selectedFrameIndex;
        /// <summary>
        /// When false, UpdateScrollRectPosition does nothing. A manual scroll clears it for 2 s,
        /// and keyboard steps, first/last jumps and playback set it back before scrolling.
        /// </summary>
        private bool _autoUpdateRect = true;
        
        
        //视频预览状态
        private DordaTra.LCC.App.VideoStatus _videoStatus;

        /// <summary>
        /// Polyline length of the straight two-keyframe path. Only that branch of
        /// CalcSmoothCurveCoroutine writes it.
        /// </summary>
        private float _totalPathLength;
        
        public static RecordView OpenView()
        {
            return Open<RecordView>(PATH, App.LayerType.UI);
        }
        
        public override string uiPath => PATH;


        /// <summary>
        /// The status is stored in RecordController, so other code reads the same value. Setting it
        /// also reapplies which buttons, inputs, frame items, camera controls and toolbar
        /// relocation are enabled. A value the switch does not handle leaves them as they were.
        /// </summary>
        public App.RecordStatus RecordStatus
        {
            get => Controller.RecordController.Instance.RecordStatus;
            set
            {
                // Logged before the write, so the getter still returns the old status here.
                Debugger.Log($"RecordStatus:{RecordStatus}====>{value}");
                Controller.RecordController.Instance.RecordStatus = value;
                switch (value)
                {
                    case App.RecordStatus.None:
                    case App.RecordStatus.Editing:
                        m_AddFrameBtn.interactable = true;
                        m_RecordBtn.interactable = true;
                        m_CaptureBtn.interactable = true;
                        m_DeleteBtn.interactable = true;
                        m_FirstFrameBtn.interactable = true;
                        m_LastFrameBtn.interactable = true;
                        m_PlayBtn.interactable = true;
                        m_PauseBtn.interactable = true;
                        m_MiddleNoniusBtn.Interactable = true;
                        SetFrameItemInteractable(true);
                        App.AppMgr.Instance.CameraOperateEnable = true;
                        m_StartTimeMinuteIf.interactable = true;
                        m_StartTimeSecondIf.interactable = true;
                        m_EndTimeMinuteIf.interactable = true;
                        m_EndTimeSecondIf.interactable = true;
                        UI.Controller.ToolBarController.Instance.Relocatable = true;
                        break;
                    case App.RecordStatus.Preview:
                        m_AddFrameBtn.interactable = false;
                        m_CaptureBtn.interactable = false;
                        m_RecordBtn.interactable = false;
                        m_DeleteBtn.interactable = false;
                        m_FirstFrameBtn.interactable = false;
                        m_LastFrameBtn.interactable = false;
                        // Preview keeps play and pause live so that the user can stop playback.
                        // Everything that edits keyframes or the range is locked.
                        m_PlayBtn.interactable = true;
                        m_PauseBtn.interactable = true;
                        m_MiddleNoniusBtn.Interactable = false;
                        SetFrameItemInteractable(false);
                        App.AppMgr.Instance.CameraOperateEnable = false;
                        m_StartTimeMinuteIf.interactable = false;
                        m_StartTimeSecondIf.interactable = false;
                        m_EndTimeMinuteIf.interactable = false;
                        m_EndTimeSecondIf.interactable = false;
                        UI.Controller.ToolBarController.Instance.Relocatable = false;
                        break;
                    case App.RecordStatus.Recording:
                        // Recording locks every control here, play and pause included. A recording
                        // ends when the preview loop completes, or through CancelRecord, which
                        // OnRecordBtnClickHandler hands to the loading view as its cancel action.
                        m_AddFrameBtn.interactable = false;
                        m_RecordBtn.interactable = false;
                        m_CaptureBtn.interactable = false;
                        m_DeleteBtn.interactable = false;
                        m_FirstFrameBtn.interactable = false;
                        m_LastFrameBtn.interactable = false;
                        m_PlayBtn.interactable = false;
                        m_PauseBtn.interactable = false;
                        m_MiddleNoniusBtn.Interactable = false;
                        SetFrameItemInteractable(false);
                        App.AppMgr.Instance.CameraOperateEnable = false;
                        m_StartTimeMinuteIf.interactable = false;
                        m_StartTimeSecondIf.interactable = false;
                        m_EndTimeMinuteIf.interactable = false;
                        m_EndTimeSecondIf.interactable = false;
                        UI.Controller.ToolBarController.Instance.Relocatable = false;
                        break;
                }
            }
        }

        /// <summary>
        /// The setter writes the two-digit text and then runs VerifyEndTime. That call may push the
        /// end time forward or clamp startTimeSecond.
        /// </summary>
        private int startTimeMinute
        {
            get => _startTimeMinute;
            set
            {
                _startTimeMinute = value;
                // Single digits are zero-padded, so 5 shows as "05".
                if (_startTimeMinute <= 9)
                {
                    m_StartTimeMinuteIf.text = $"0{_startTimeMinute}";
                }
                else
                {
                    m_StartTimeMinuteIf.text = $"{_startTimeMinute}";
                }

                // Every change to the start re-checks that the end is still after it.
                VerifyEndTime();
            }
        }

        private int startTimeSecond
        {
            get => _startTimeSecond;
            // VerifyEndTime can assign startTimeSecond = 58 from inside this setter. The nested
            // call runs the setter again, finds 9:58 allowed and stops recursing.
            set
            {
                _startTimeSecond = value;
                if (_startTimeSecond <= 9)
                {
                    m_StartTimeSecondIf.text = $"0{_startTimeSecond}";
                }
                else
                {
                    m_StartTimeSecondIf.text = $"{_startTimeSecond}";
                }
                VerifyEndTime();
            }
        }

        private int endTimeMinute
        {
            get => _endTimeMinute;
            set
            {
                // The end setters never call VerifyEndTime, so VerifyEndTime can assign them
                // without re-entering itself. Callers that change the end must keep it after the
                // start themselves.
                _endTimeMinute = value;
                if (_endTimeMinute <= 9)
                {
                    m_EndTimeMinuteIf.text = $"0{_endTimeMinute}";
                }
                else
                {
                    m_EndTimeMinuteIf.text = $"{_endTimeMinute}";
                    // Minutes of 10 or more force seconds to 0, so the end can never pass 10:00.
                    endTimeSecond = 0;
                }
            }
        }

        private int endTimeSecond
        {
            get => _endTimeSecond;
            set
            {
                _endTimeSecond = value;
                if (_endTimeSecond <= 9)
                {
                    m_EndTimeSecondIf.text = $"0{_endTimeSecond}";
                }
                else
                {
                    m_EndTimeSecondIf.text = $"{_endTimeSecond}";
                }
            }
        }

        private Vector2Int startTimeIndex
        {
            get
            {
                var startTimeSec = startTimeMinute * 60 + startTimeSecond;
                // The item is 1-based and the sub-index is the second inside it. For example, 67 s
                // with 5 s per item gives (14,2).
                var item = startTimeSec / m_PerGraduationItemDuration + 1;
                var subItem = startTimeSec % m_PerGraduationItemDuration;
                return new Vector2Int(item, subItem);
            }
        }

        /// <summary>
        /// Same split as startTimeIndex. The default end of 1:55 is 115 s, so 115 / 5 + 1 = 24 and
        /// 115 % 5 = 0, giving (24,0).
        /// </summary>
        private Vector2Int endTimeIndex
        {
            get
            {
                var endTimeSec = endTimeMinute * 60 + endTimeSecond;
                var item = endTimeSec / m_PerGraduationItemDuration + 1;
                var subItem = endTimeSec % m_PerGraduationItemDuration;
                return new Vector2Int(item, subItem);
            }
        }
        /// <summary>
        /// Subscribes the listeners, builds the ruler, schedules keyframe loading, applies a
        /// default range and enters Editing. OnDestroy undoes the subscriptions made on the toolbar
        /// and record controllers.
        /// </summary>
        private void Start()
        {
            m_AddFrameBtn.onClick.AddListener(OnAddFrameBtnClickHandler);
            m_RecordBtn.onClick.AddListener(OnRecordBtnClickHandler);
            m_CaptureBtn.onClick.AddListener(OnCaptureBtnClickHandler);
            m_DeleteBtn.onClick.AddListener(OnDeleteFrameBtnClickHandler);
            m_FirstFrameBtn.onClick.AddListener(OnFirstFrameBtnClickHandler);
            m_LastFrameBtn.onClick.AddListener(OnLastFrameBtnClickHandler);
            m_PlayBtn.onClick.AddListener(OnPlayBtnClickHandler);
            m_PauseBtn.onClick.AddListener(OnPauseBtnClickHandler);
            
            
            m_MiddleNoniusBtn.onDrag.AddListener(OnMiddleNoniusBtnDragHandler);
            m_MiddleNoniusBtn.onPointerDown.AddListener(OnMiddleNoniusBtnPointDownHandler);
            m_MiddleNoniusBtn.onPointerUp.AddListener(OnMiddleNoniusBtnPointUpHandler);
            m_GraduationItemScrollRect.onValueChanged.AddListener(GraduationItemScrollRectValueChangeHandler);
            m_StartTimeMinuteIf.onEndEdit.AddListener(OnStartTimeMinuteInputFieldEndEditHandler);
            m_StartTimeMinuteIf.onValidateInput += OnStartTimeMinuteValidateInput;
            m_StartTimeSecondIf.onEndEdit.AddListener(OnStartTimeSecondInputFieldEndEditHandler);
            m_StartTimeSecondIf.onValidateInput += OnStartTimeSecondValidateInput;
            m_EndTimeMinuteIf.onEndEdit.AddListener(OnEndTimeMinuteInputFieldEndEditHandler);
            m_EndTimeMinuteIf.onValidateInput += OnEndTimeMinuteValidateInput;
            m_EndTimeSecondIf.onEndEdit.AddListener(OnEndTimeSecondInputFieldEndEditHandler);
            m_EndTimeSecondIf.onValidateInput += OnEndTimeSecondValidateInput;
            
            // Hides the toolbar's bottom area while the timeline is open. OnDestroy shows it
            // again.
            UI.Controller.ToolBarController.Instance.ShowBottomRoot(false);
            // Must run before GenerateFrameItems, because it sets _total and _rangeOnScreen, which
            // frame placement and new frame items read.
            GenerateGraduationItems();
            GenerateFrameItems();
            //指定开始结束时间 00:00~01:55
            startTimeMinute = 0;
            startTimeSecond = 0;
            endTimeMinute = 1;
            endTimeSecond = 55;
            // Setting the status applies the button and input states immediately.
            RecordStatus = App.RecordStatus.Editing;
            Controller.RecordController.Instance.OnRecordCompleteHandler += OnRecordCompleteHandler;
            // Keyframes are saved when the app quits as well as on close.
            UI.Controller.ToolBarController.Instance.BeforeQuitAppHandler += SaveFrameData;
        }

        /// <summary>
        /// Undoes what Start registered on the toolbar and record controllers. In debug mode it
        /// also removes the path markers drawn by CalculateRotationCoroutine.
        /// </summary>
        private void OnDestroy()
        {
            UI.Controller.ToolBarController.Instance.ShowBottomRoot(true);
            Controller.RecordController.Instance.OnRecordCompleteHandler -= OnRecordCompleteHandler;
            UI.Controller.ToolBarController.Instance.BeforeQuitAppHandler -= SaveFrameData;
            if (DordaTra.LCC.App.AppMgr.Instance.IsDebug)
            {
                Controller.RecordController.Instance.ClearPoints();
                Controller.RecordController.Instance.ClearArrows();
            }
        }

        /// <summary>
        /// The else-if chain handles at most one shortcut per frame. Arrow keys, Delete and Tab act
        /// only in Editing, while Space also works during Preview to toggle playback.
        /// </summary>
        private void Update()
        {
            // Keyboard shortcuts are ignored while recording.
            if(RecordStatus == App.RecordStatus.Recording) return;
            // Ctrl+Z undoes and consumes the frame.
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                if (Input.GetKeyDown(KeyCode.Z))
                {
                    Revocate();
                    return;
                }
            }
            // Uses GetKeyUp, so one press moves exactly one second and holding the key does not
            // repeat.
            if(RecordStatus == App.RecordStatus.Editing && Input.GetKeyUp(KeyCode.LeftArrow))
            {
                MiddleNoniusIndexMoveLeftOneFrame();
            }
            else if (RecordStatus == App.RecordStatus.Editing && Input.GetKeyUp(KeyCode.RightArrow))
            {
                MiddleNoniusIndexMoveRightOneFrame();
            }else if (Input.GetKeyUp(KeyCode.Space))
            {
                // Pause and Resume are not listed, so Space does nothing in those states.
                switch (_videoStatus)
                {
                    case App.VideoStatus.Playing:
                        OnPauseBtnClickHandler();
                        break;
                    case App.VideoStatus.None:
                    case App.VideoStatus.Stop:
                    case App.VideoStatus.Complete:
                        OnPlayBtnClickHandler();
                        break;
                }
            }else if(RecordStatus == App.RecordStatus.Editing && Input.GetKeyUp(KeyCode.Delete))
            {
                OnDeleteFrameBtnClickHandler();
            }else if (RecordStatus == App.RecordStatus.Editing && Input.GetKeyUp(KeyCode.Tab))
            {
                // Tab cycles start min, start sec, end min, end sec. Re-assigning the text forces
                // a commit before focus moves.
                if(m_StartTimeMinuteIf.isFocused)
                {
                    m_StartTimeMinuteIf.text = m_StartTimeMinuteIf.text;
                    m_StartTimeSecondIf.ActivateInputField();
                    StartCoroutine(ResetInputFieldCaret(m_StartTimeSecondIf));
                    
                }else if (m_StartTimeSecondIf.isFocused)
                {
                    m_StartTimeSecondIf.text = m_StartTimeSecondIf.text;
                    //当开始时间录入完成后将光标转移到结束时间
                    m_EndTimeMinuteIf.ActivateInputField();
                    StartCoroutine(ResetInputFieldCaret(m_EndTimeMinuteIf));
                }else if (m_EndTimeMinuteIf.isFocused)
                {
                    m_EndTimeMinuteIf.text = m_EndTimeMinuteIf.text;
                    m_EndTimeSecondIf.ActivateInputField();
                    StartCoroutine(ResetInputFieldCaret(m_EndTimeSecondIf));

                }else if (m_EndTimeSecondIf.isFocused)
                {
                    m_EndTimeSecondIf.text = m_EndTimeSecondIf.text;
                    m_StartTimeMinuteIf.ActivateInputField();
                    StartCoroutine(ResetInputFieldCaret(m_StartTimeMinuteIf));

                }
                else
                {
                    // With no time field focused, Tab starts the cycle at the start minute.
                    m_StartTimeMinuteIf.ActivateInputField();
                    StartCoroutine(ResetInputFieldCaret(m_StartTimeMinuteIf));
                }
                
            }
        }

        /// <summary>
        /// The base close runs first. Then any recording is stopped, the status is reset and the
        /// keyframes are saved.
        /// </summary>
        public override void OnClose()
        {
            base.OnClose();
            // An ongoing recording is stopped before the view closes.
            if (RecordStatus == App.RecordStatus.Recording)
            {
                Controller.RecordController.Instance.StopRecord();
                Controller.LoadingController.Instance.CloseLoadingView();
            }
            // Resetting the status re-enables the camera and toolbar.
            RecordStatus = App.RecordStatus.None;
            SaveFrameData();
        }

        /// <summary>
        /// Writes the range as total seconds and every keyframe in dictionary order, which is time
        /// order. For example, 1:55 is stored as 115. The record object is written back and
        /// SaveLCCAtts persists it.
        /// </summary>
        void SaveFrameData()
        {
            var data = LCCCtrlMgr.Instance.LCCAttrs.recordFrameInfo;
            // Otherwise the saved list is reused and cleared, so removed keyframes do not persist.
            if (data == null) data = new Model.RecordFrameInfo();
            else data.recordFrameDatas.Clear();
            data.startTime = startTimeMinute * 60 + startTimeSecond;
            data.endTime = endTimeMinute * 60 + endTimeSecond;
            foreach (var kv in _frameItemDic)
            {
                var frameData = kv.Value.FrameData;
                var recordFrame = new Model.RecordFrameData();
                recordFrame.frameIndexX = frameData.FrameIndex.x;
                recordFrame.frameIndexY = frameData.FrameIndex.y;
                // Poses are stored in the scene object's space, so keyframes stay valid if the
                // object moves. GenerateFrameItemsCoroutine converts them back.
                recordFrame.pos = LCCCtrlMgr.Instance.WorldToLCCObjectSpace(frameData.Pos).ToArray();
                recordFrame.rotation = LCCCtrlMgr.Instance.WorldToLCCObjectSpace(frameData.Rotation).ToArray();
                data.recordFrameDatas.Add(recordFrame);
            }
            LCCCtrlMgr.Instance.LCCAttrs.recordFrameInfo = data;
            LCCCtrlMgr.Instance.SaveLCCAtts();
            Debugger.Log("保存漫游帧数据");
        }

        /// <summary>
        /// Undo pops one command. Add removes the frame, Delete recreates it and Move restores the
        /// previous index and pose.
        /// </summary>
        void Revocate()
        {
            if (_frameItemCommands.Count > 0)
            {
                var command = _frameItemCommands.Pop();
                Debugger.Log($"撤销一次操作:{command}");
                switch (command.OperationType)
                {
                    case App.OperationType.Add:
                        // Found by the index recorded when the frame was added. If the frame was
                        // moved afterwards, that Move command sits above this one on the stack and
                        // is undone first, so by now the frame is back at this index.
                        if (_frameItemDic.TryGetValue(command.FrameData.FrameIndex, out var frameItem))
                        {
                            Debugger.Log($"删除帧:{command.FrameData.FrameIndex}");
                            _frameItemDic.Remove(command.FrameData.FrameIndex);
                            ReleaseFrameItem(frameItem);
                            //重新计算平滑曲线 
                            CalcSmoothCurve();
                        }
                        break;
                    case App.OperationType.Delete:
                        // An occupied index stops the restore. The command has already been
                        // popped, so the next Ctrl+Z moves on to the command beneath it.
                        if (_frameItemDic.TryGetValue(command.FrameData.FrameIndex, out var restoredItem))
                        {
                            //已存在了
                            Debugger.Log($"{command.FrameData.FrameIndex} already exist!");
                            return;
                        }
                        // May hand back a pooled item, possibly the very object released by the
                        // delete being undone.
                        restoredItem = GenerateFrameItem();
                        restoredItem.CameraPos = command.FrameData.Pos;
                        restoredItem.CameraRotation = command.FrameData.Rotation;
                        restoredItem.FrameIndex = command.FrameData.FrameIndex;
                        // FixedFrameTime is recomputed from the index, not stored in the command.
                        restoredItem.FixedFrameTime = CalcFixedFrameTime(restoredItem.FrameIndex);
                        FindFrameIndexOnGraduationItem(restoredItem);
                        //保证中间游标永远处于最上层
                        m_MiddleNonius.SetAsLastSibling();
                        _frameItemDic.Add(command.FrameData.FrameIndex, restoredItem);
                        //重新计算平滑曲线 
                        CalcSmoothCurve();
                        break;
                    case App.OperationType.Move:
                        // The moved frame is looked up by its post-move index stored in the
                        // command.
                        if (_frameItemDic.TryGetValue(command.FrameData.FrameIndex, out var movedItem))
                        {
                            _frameItemDic.Remove(command.FrameData.FrameIndex);
                            // Restores the index, pose and derived time together, then re-inserts
                            // the item under the old key so that dictionary order follows time
                            // again.
                            movedItem.FrameIndex = command.Previous.FrameIndex;
                            movedItem.FixedFrameTime = CalcFixedFrameTime(movedItem.FrameIndex);
                            movedItem.CameraPos = command.Previous.Pos;
                            movedItem.CameraRotation = command.Previous.Rotation;
                            FindFrameIndexOnGraduationItem(movedItem);
                            //保证中间游标永远处于最上层
                            m_MiddleNonius.SetAsLastSibling();
                            _frameItemDic.Add(movedItem.FrameIndex, movedItem);
                            //重新计算平滑曲线 
                            CalcSmoothCurve();
                        }
                        break;
                }
            }
            else
            {
                Debugger.Log("没有记录了，无法撤销");
            }
        }

        void ClearAllOperateRecord()
        {
            _frameItemCommands.Clear();
        }

        /// <summary>
        /// RecordController calls this when a recording finishes, passing the file path and the
        /// duration.
        /// </summary>
        void OnRecordCompleteHandler(string path, double duration)
        {
            Debugger.Log($"视频录制完成：{path}=====duration:{duration}");
            // Only a recording still in progress is saved. A cancel has already reset the status.
            if (RecordStatus == App.RecordStatus.Recording)
            {
                SaveVideo(path);
                // Going back to Editing re-enables every control through the RecordStatus setter.
                RecordStatus = App.RecordStatus.Editing;
                Controller.LoadingController.Instance.CloseLoadingView();
            }
        }

        /// <summary>
        /// The recorded file at origiPath is moved, not copied, to the chosen path. Because the
        /// method is async void, OnRecordCompleteHandler does not wait for the save to finish.
        /// </summary>
        private async void SaveVideo(string origiPath)
        {
            var info = new FileInfo(origiPath);
            // Strips the extension to suggest a default name in the save dialog.
            var fileName = info.Name.Replace(info.Extension, string.Empty);
            // A null or empty result leaves the recording at origiPath.
            var path = await DordaTra.LCC.Res.ResUtil.BrowserSaveAsFile(fileName,"Select Path",new[]{App.Const.MP4});
            if (!string.IsNullOrEmpty(path))
            {
                var saveInfo = new FileInfo(path);
                fileName = saveInfo.Name.Replace(saveInfo.Extension, string.Empty);
                //文件已存在，提示覆盖
                if (File.Exists(path))
                {
                    // The overwrite happens only when the user confirms. Declining leaves both
                    // files in place.
                    MessageBoxView.ShowWhetherMessage(LocalizationManager.GetTranslation("FILE_OVERWRITTEN"),
                        LocalizationManager.GetTranslation("FILE_OVERWRITE_FILE"), () =>
                        {
                            // File.Move throws when the destination exists, so the old file is
                            // deleted first.
                            File.Delete(path);
                            File.Move(origiPath, path);
                            MessageBoxView.ShowPrompt(LocalizationManager.GetTranslation("FILE_SAVED"));
                        });
                }
                else
                {
                    File.Move(origiPath, path);
                    MessageBoxView.ShowPrompt(LocalizationManager.GetTranslation("FILE_SAVED"));
                }
            }
          
        }

        /// <summary>
        /// Builds _total items in index order, where item i starts at (i - 1) × duration seconds,
        /// so item 3 starts at 10 s. It then computes the cursor's screen range, places the cursor
        /// at the far left and snaps it.
        /// </summary>
        void GenerateGraduationItems()
        {
            // Integer division: any remainder of m_TotalDuration that does not fill a whole item
            // is dropped.
            _total = m_TotalDuration / m_PerGraduationItemDuration;
            for (int i = 1; i <= _total; i++)
            {
                var graduationItem = m_GraduationItemTemplate.gameObject.GenerateCopy<GraduationItem>(m_GraduationItemContent);
                graduationItem.gameObject.SetActive(true);
                graduationItem.Index = i;
                graduationItem.name = $"graduation_item_{i}";
                graduationItem.StartTime = (i - 1) * m_PerGraduationItemDuration;
                graduationItem.PerGraduationItemDuration = m_PerGraduationItemDuration;
                graduationItem.PerGraduationLength = m_PerGraduationLength;
                graduationItem.PerGraduationItemLength = m_PerGraduationItemLength;
                graduationItem.IsLast = i == _total;
                _graduationItemDic.Add(i,graduationItem);
            }

            // Cursor and frame items may move between the padded left and right edges of this
            // view.
            float minX = -(transform as RectTransform).sizeDelta.x / 2 + m_Padding.x;
            // With a view 1920 wide and the default padding, minX = -960 + 20 = -940 and maxX =
            // 960 - 145 = 815.
            float maxX = (transform as RectTransform).sizeDelta.x / 2 - m_Padding.y;
            _rangeOnScreen = new Vector2(minX, maxX);
            //时间刻度面板分辨率匹配屏幕分辨率
            m_MiddleNoniusBtn.Resolution = (transform as RectTransform).sizeDelta;
            m_MiddleNoniusBtn.XRange = _rangeOnScreen;
            //中间游标默认置于最左侧
            var localPosition = m_MiddleNonius.localPosition;
            localPosition.x = minX;
            m_MiddleNonius.localPosition = localPosition;
            // (-1,-1) means no selection. The code tests only x < 0.
            _selectedFrameIndex = -Vector2Int.one;
            FindMiddleNoniusOnGraduationItem();//更新中间游标位置以及设置相机角度和位置
        }
        
        void GenerateFrameItems()
        {
            StartCoroutine(nameof(GenerateFrameItemsCoroutine));
        }

        IEnumerator GenerateFrameItemsCoroutine()
        {
            // A one-frame delay lets the cursor's initial placement run first.
            yield return null;//这里等初始化中间游标的位置后,这样设置相机时会一次性更新相机的位置
            // With no saved info, the defaults set in Start remain.
            var info = LCCCtrlMgr.Instance.LCCAttrs.recordFrameInfo;
            if (info != null)
            {
                // The null-conditional test treats a missing list like an empty one. The saved
                // range below is restored either way.
                if (info.recordFrameDatas?.Count > 0)
                {
                    for (int i = 0, count = info.recordFrameDatas.Count; i < count; i++)
                    {
                        var recordFrame = info.recordFrameDatas[i];
                        var frameIndex = new Vector2Int(recordFrame.frameIndexX, recordFrame.frameIndexY);
                        // Duplicate saved indices are skipped, because the dictionary keys must be
                        // unique.
                        if (_frameItemDic.ContainsKey(frameIndex))
                        {
                            //已存在了
                            Debugger.Log($"{_middleNoniusIndex} already exist!");
                            continue;
                        }
                        var frameItem = GenerateFrameItem();
                        // The item is placed at the cursor first, because
                        // FindFrameIndexOnGraduationItem keeps the vertical and depth coordinates
                        // of this position and replaces only x.
                        frameItem.transform.position = m_MiddleNonius.position;
                        frameItem.CameraPos = LCCCtrlMgr.Instance.LCCObjectToWorldSpace(recordFrame.pos.ToVector3());
                        frameItem.CameraRotation = LCCCtrlMgr.Instance.LCCObjectToWorldSpace(recordFrame.rotation.ToQuaternion());
                        frameItem.FrameIndex = frameIndex;
                        frameItem.FixedFrameTime = CalcFixedFrameTime(frameItem.FrameIndex);
                        FindFrameIndexOnGraduationItem(frameItem);
                        // Loaded frames push no undo command, so Ctrl+Z cannot remove them one by
                        // one.
                        _frameItemDic.Add(frameIndex, frameItem);
                    }
                    // The curve is rebuilt once, after all frames are in place, not once per
                    // frame.
                    CalcSmoothCurve();
                }
                // The range is restored after the frames. The setters re-run VerifyEndTime in
                // between.
                startTimeMinute = info.startTime / 60;
                startTimeSecond = info.startTime % 60;
                endTimeMinute = info.endTime / 60;
                endTimeSecond = info.endTime % 60;
                RefreshSectionArea();
                //置于顶层
                m_MiddleNonius.SetAsLastSibling();
            }
        }

        /// <summary>
        /// Marks which graduation items show the selected range. For example, a start of 0:07 gives
        /// (2,2) and an end of 1:55 gives (24,0). Item 1 is off, item 2 covers (2,5), items 3 to 23
        /// cover (0,5), item 24 covers (0,0) and items above 24 are off.
        /// </summary>
        void RefreshSectionArea()
        {
            Debugger.Log($"RefreshSectionArea,startTimeIndex:{startTimeIndex},endTimeIndex:{endTimeIndex}");
            for (int i = 1; i <= _total; i++)
            {
                var graduationItem = _graduationItemDic[i];
                if (i < startTimeIndex.x||i > endTimeIndex.x)
                {
                    graduationItem.SectionAreaEnable = false;
                }
                else
                {
                    graduationItem.SectionAreaEnable = true;
                    if (i == startTimeIndex.x)
                    {
                        // Partial items: the start item is shaded from its second to the end (or to
                        // the end second when both fall in it), and the end item from 0 to its
                        // second. The width 5 is hard-coded.
                        graduationItem.SectionArea = new Vector2Int(startTimeIndex.y, i == endTimeIndex.x ? endTimeIndex.y : 5);
                    }else if (i == endTimeIndex.x)
                    {
                        graduationItem.SectionArea = new Vector2Int(0, endTimeIndex.y);
                    }
                    else
                    {
                        graduationItem.SectionArea = new Vector2Int(0, 5);
                    }
                }
            }
        }

        /// <summary>
        /// Used while the cursor is dragged. With no keyframes there is no path, so the camera is
        /// left alone.
        /// </summary>
        void FindMiddleNoniusOnGraduationItemRealtime()
        {
            if(_frameItemDic.Count == 0) return;
            // Restarting the coroutine drops stale queued updates, so only the latest drag
            // position is applied.
            StopCoroutine(nameof(FindMiddleNoniusOnGraduationItemRealtimeExecutor));
            StartCoroutine(nameof(FindMiddleNoniusOnGraduationItemRealtimeExecutor));
        }

        IEnumerator FindMiddleNoniusOnGraduationItemRealtimeExecutor()
        {
            // The realtime variant passes fractional seconds to the camera while dragging, rather
            // than snapping to a mark.
            yield return new WaitForEndOfFrame();
            // Camera time is counted from the first keyframe, as is every sample in
            // _fixedTimeFrameDatas.
            var firstFrame = _frameItemDic.First().Value;
            // The cursor's x in the content's space, which is the space the items' local positions
            // are in, so it compares directly with each item's range.
            var pos = m_GraduationItemContent.InverseTransformPoint(m_MiddleNonius.position);
            for (int i = 1; i <= _total; i++)
            {
                var item = _graduationItemDic[i];
                var localPosition = item.transform.localPosition;
                var itemRange = new Vector2(localPosition.x - m_PerGraduationItemLength / 2,
                    localPosition.x + m_PerGraduationItemLength / 2);
                var cachedPos = item.transform.InverseTransformPoint(m_MiddleNonius.position);
                if (Mathf.Abs(pos.x - itemRange.x) < 0.01f || pos.x > itemRange.x)
                { 
                    if (pos.x < itemRange.y)
                    {
                        var index = new Vector2Int(i, 0);
                        float distanceX = 0;
                        // Seconds into item i, counted from the item's left edge. cachedPos.x is
                        // measured from the item centre, so the centre gives 37.5 / 15 = 2.5.
                        var rightPos = (cachedPos.x +  m_PerGraduationItemLength / 2) / m_PerGraduationLength;
                        if (i == firstFrame.FrameIndex.x)
                        {
                            distanceX = rightPos - firstFrame.FrameIndex.y;
                        }
                        else if (i > firstFrame.FrameIndex.x)
                        {
                            // Example: with the first keyframe at (2,3) and the cursor on item 4
                            // at 2.5 s, CalcFrameCount((2,3),(4,0)) = 5 + 2 + 0 = 7, so distanceX
                            // is 9.5. Items before the first keyframe leave distanceX at 0.
                            distanceX = CalcFrameCount(firstFrame.FrameIndex, index) + rightPos;
                        }

                        // A negative value (cursor left of the first keyframe inside its item)
                        // clamps to the path start.
                        distanceX = Mathf.Max(distanceX, 0);
                        SetCamera2FixedFrameData(distanceX);
                        break;
                    }
                }
                if (i == _total && pos.x >= itemRange.y)
                {
                    var index = new Vector2Int(i, m_PerGraduationItemDuration - 1);
                    float distanceX = CalcFrameCount(firstFrame.FrameIndex, index);
                    if (i == firstFrame.FrameIndex.x)
                    {
                        // On the first keyframe's own item, the item end lies duration minus that
                        // keyframe's second away. Otherwise the whole last item is added.
                        distanceX = m_PerGraduationItemDuration - firstFrame.FrameIndex.y;
                    }
                    else
                    {
                        distanceX = CalcFrameCount(firstFrame.FrameIndex, index) + m_PerGraduationItemDuration ;
                    }
                    distanceX = Mathf.Max(distanceX, 0);
                    SetCamera2FixedFrameData(distanceX);
                    break;
                }
            }
        }

        /// <summary>
        /// Snapping variant. It places the cursor exactly on a second mark, stores it in
        /// _middleNoniusIndex and poses the camera. It runs at the end of the frame, so
        /// _middleNoniusIndex changes after the caller has returned.
        /// </summary>
        void FindMiddleNoniusOnGraduationItem()
        {
            StartCoroutine(nameof(FindMiddleNoniusOnGraduationItemExecutor));
        }

        IEnumerator FindMiddleNoniusOnGraduationItemExecutor()
        {
            // Waits for end of frame so that layout has placed the items before positions are
            // read.
            yield return new WaitForEndOfFrame();
            var pos = m_GraduationItemContent.InverseTransformPoint(m_MiddleNonius.position);
            for (int i = 1; i <= _total; i++)
            {
                var item = _graduationItemDic[i];
                var localPosition = item.transform.localPosition;
                var itemRange = new Vector2(localPosition.x - m_PerGraduationItemLength / 2,
                    localPosition.x + m_PerGraduationItemLength / 2);
                var cachedPos = item.transform.InverseTransformPoint(m_MiddleNonius.position);
                if (Mathf.Abs(pos.x - itemRange.x) < 0.01f || pos.x > itemRange.x)
                {
                    if (pos.x < itemRange.y)
                    {
                        // A position two graduations past the item's left edge counts as the next
                        // item's second 0. On the last item it becomes the end mark, second =
                        // duration.
                        if (cachedPos.x >= m_PerGraduationLength * 2)
                        {
                            // cachedPos.x is measured from the item centre. The threshold 2 × 15 =
                            // 30 is therefore 67.5 past the left edge, midway between second 4
                            // (22.5) and the right edge (37.5). Beyond it, the nearer mark is the
                            // next item's second 0.
                            if (i < _total)
                            {
                                Debugger.Log("离下一个刻度对象更近，放到下一个刻度对象");
                                i++;
                                var nextItem = _graduationItemDic[i];
                                _middleNoniusIndex.y = 0;
                                cachedPos.x = -m_PerGraduationItemLength / 2;
                            }
                            else
                            {
                                // Only the last item has a mark at second = duration, and it is
                                // the timeline's end.
                                _middleNoniusIndex.y = m_PerGraduationItemDuration;
                                cachedPos.x = -m_PerGraduationItemLength / 2 +
                                              m_PerGraduationItemDuration * m_PerGraduationLength;
                                Debugger.Log("最后一帧");
                            }
                        }
                        else
                        {
                            // Only 5 snap slots are checked, matching the 5 used by
                            // RefreshSectionArea. This assumes m_PerGraduationItemDuration is 5.
                            for (int index = 0; index < 5; index++)
                            {
                                // With the defaults the marks sit at -37.5, -22.5, -7.5, 7.5 and
                                // 22.5, each catching ±7.5. For example, cachedPos.x = -10 misses
                                // second 1 (12.5 away) and snaps to second 2 (2.5 away).
                                float length = -m_PerGraduationItemLength / 2 + index * m_PerGraduationLength;
                                if (Mathf.Abs(cachedPos.x - length) <= m_PerGraduationLength / 2)
                                {
                                    _middleNoniusIndex.y = index;
                                    cachedPos.x = length;
                                    break;
                                }
                            }
                        }

                        // x is written after the loop may have advanced i, so a roll-over stores
                        // (i + 1, 0).
                        _middleNoniusIndex.x = i;
                        CalcMiddleNoniusRelativePosition(_middleNoniusIndex);
                        SetCamera2FixedFrameData(_middleNoniusIndex);

                        Debugger.Log(
                            $"middleNoniusIndex:{_middleNoniusIndex},pos1:{pos},pos2:{localPosition},pos3:{cachedPos}");
                        break;
                    }
                }
                // Past the right edge of the last item, the cursor clamps to the final mark.
                if (i == _total && pos.x >= itemRange.y)
                {
                    cachedPos.x = -m_PerGraduationItemLength / 2 + m_PerGraduationItemDuration * m_PerGraduationLength;
                    _middleNoniusIndex.x = i;
                    _middleNoniusIndex.y = m_PerGraduationItemDuration;
                    CalcMiddleNoniusRelativePosition(_middleNoniusIndex);
                    SetCamera2FixedFrameData(_middleNoniusIndex);

                    Debugger.Log(
                        $"最后一帧 middleNoniusIndex:{_middleNoniusIndex},pos1:{pos},pos2:{localPosition},pos3:{cachedPos}");
                    break;
                }
            }
        }

        /// <summary>
        /// Keyboard step of one second to the left. The cursor is repositioned and the camera
        /// posed, and the content scrolls only if the cursor has left the visible range.
        /// </summary>
        void MiddleNoniusIndexMoveLeftOneFrame()
        {
            // Measured in m_NoniusRoot's space, the space _rangeOnScreen is defined in.
            var pos = m_NoniusRoot.InverseTransformPoint(m_MiddleNonius.position);
            // (1,0) is the leftmost mark. Only the scroll is refreshed there.
            if (_middleNoniusIndex.x == 1 && _middleNoniusIndex.y == 0)
            {
                if (pos.x < _rangeOnScreen.x || pos.x > _rangeOnScreen.y)
                {
                    // Clears any manual-scroll hold so that the forced scroll is not skipped.
                    ResetAutoUpdateRect();
                    UpdateScrollRectPosition();
                }
                Debugger.LogRed("中间游标已经到最左边了");
            }
            else
            {
                if (_middleNoniusIndex.y == 0)
                {
                    // Stepping left past second 0 wraps to the previous item's last second.
                    _middleNoniusIndex.x -= 1;
                    // For example, (4,0) becomes (3,4) with 5 s items.
                    _middleNoniusIndex.y = m_PerGraduationItemDuration - 1;
                }
                else
                {
                    _middleNoniusIndex.y -= 1;
                }
                FindMiddleNoniusIndexOnGraduationItem();
                pos = m_NoniusRoot.InverseTransformPoint(m_MiddleNonius.position);
                if (pos.x < _rangeOnScreen.x || pos.x > _rangeOnScreen.y)
                {
                    ResetAutoUpdateRect();
                    UpdateScrollRectPosition();
                }
            }
        }

        /// <summary>
        /// Keyboard step of one second to the right, stopping at (_total, duration). With the
        /// defaults, (3,4) becomes (4,0), (120,4) becomes (120,5), and at (120,5) nothing moves.
        /// </summary>
        void MiddleNoniusIndexMoveRightOneFrame()
        {
            var pos = m_NoniusRoot.InverseTransformPoint(m_MiddleNonius.position);
            if (_middleNoniusIndex.x == _total && _middleNoniusIndex.y == m_PerGraduationItemDuration)
            {
                if (pos.x < _rangeOnScreen.x || pos.x > _rangeOnScreen.y)
                {
                    ResetAutoUpdateRect();
                    UpdateScrollRectPosition();
                }
                Debugger.LogRed("中间游标已经到最右边了");
            }
            else
            {
                // Only the last item may reach second == duration, which is the end mark. Other
                // items roll over to the next item's 0.
                if (_middleNoniusIndex.x == _total && _middleNoniusIndex.y == m_PerGraduationItemDuration - 1)
                {
                    _middleNoniusIndex.y = m_PerGraduationItemDuration;
                }else if (_middleNoniusIndex.y == m_PerGraduationItemDuration - 1)
                {
                    _middleNoniusIndex.x += 1;
                    _middleNoniusIndex.y = 0;
                }
                else
                {
                    _middleNoniusIndex.y += 1;
                }
                FindMiddleNoniusIndexOnGraduationItem();
                pos = m_NoniusRoot.InverseTransformPoint(m_MiddleNonius.position);
                if (pos.x < _rangeOnScreen.x || pos.x > _rangeOnScreen.y)
                {
                    ResetAutoUpdateRect();
                    UpdateScrollRectPosition();
                }
            }
        }
        
        
        
        /// <summary>
        /// Applies _middleNoniusIndex directly: it places the cursor for that index and poses the
        /// camera, without snapping from the current position.
        /// </summary>
        void FindMiddleNoniusIndexOnGraduationItem()
        {
            CalcMiddleNoniusRelativePosition(_middleNoniusIndex);
            SetCamera2FixedFrameData(_middleNoniusIndex);
            Debugger.Log($"FindMiddleNoniusIndexOnGraduationItem middleNoniusIndex:{_middleNoniusIndex}");
        }

        void CalcMiddleNoniusRelativePosition(Vector2Int frameIndex)
        {
            // An index whose item does not exist leaves the cursor where it is.
            if (_graduationItemDic.TryGetValue(frameIndex.x, out var graduationItem))
            {
                var cachedPos = graduationItem.transform.InverseTransformPoint(m_MiddleNonius.position);
                // Offset of the second inside its own item. (118,2) gives -37.5 + 2 × 15 = -7.5,
                // and the next step shifts it back by 2 × 75 to -157.5 when _total is 120.
                float posX = -m_PerGraduationItemLength / 2 + frameIndex.y * m_PerGraduationLength;
                // The cursor is always parented to the last graduation item. The offset counts
                // back whole items from that item's origin, so one parent serves the whole
                // timeline.
                cachedPos.x = posX - (_total - frameIndex.x) * m_PerGraduationItemLength;
                // Reparenting makes the cursor scroll with the content.
                m_MiddleNonius.SetParent(_graduationItemDic[_total].transform, false);
                m_MiddleNonius.localPosition = cachedPos;
                //保证中间游标永远处于最上层
                m_MiddleNonius.SetAsLastSibling();
            }
        }

        void GraduationItemScrollRectValueChangeHandler(Vector2 value)
        {
            // After a manual scroll, auto-follow is suspended for 2 s. Each scroll restarts that
            // delay.
            _autoUpdateRect = false;
            CancelInvoke(nameof(ResetAutoUpdateRect));
            Invoke(nameof(ResetAutoUpdateRect),2f);
        }

        void ResetAutoUpdateRect()
        {
            _autoUpdateRect = true;
        }

        /// <summary>
        /// Reads the frame item's current world position, finds the graduation item under it, snaps
        /// to the nearest second, reparents the frame item there and returns the new index. It does
        /// not touch _frameItemDic; OnFrameItemPointerUp decides whether the move stands. A point
        /// left of item 1 matches no branch, so the old index is returned and the frame item is not
        /// reparented.
        /// </summary>
        Vector2Int FindFrameItemOnGraduationItem(FrameItem frameItem)
        {
            var pos = m_GraduationItemContent.InverseTransformPoint(frameItem.transform.position);
            var frameIndex = frameItem.FrameIndex;
            for (int i = 1; i <= _total; i++)
            {
                var item = _graduationItemDic[i];
                var localPosition = item.transform.localPosition;
                var itemRange = new Vector2(localPosition.x - m_PerGraduationItemLength / 2,
                    localPosition.x + m_PerGraduationItemLength / 2);
                var cachedPos = item.transform.InverseTransformPoint(frameItem.transform.position);
                if (Mathf.Abs(pos.x - itemRange.x) < 0.01f || pos.x > itemRange.x)
                {
                    if (pos.x < itemRange.y)
                    {
                        // As for the cursor, x is measured from the item centre, so 30 is midway
                        // between second 4 and the right edge. Past it, the frame rolls to the
                        // next item's second 0.
                        if (cachedPos.x >= m_PerGraduationLength * 2)
                        {
                            if (i < _total)
                            {
                                Debugger.Log("离下一个刻度对象更近，放到下一个刻度对象");
                                i++;
                                // item is reassigned so that the reparenting below uses the next
                                // item.
                                item = _graduationItemDic[i];
                                frameIndex.y = 0;
                                cachedPos.x = -m_PerGraduationItemLength / 2;
                            }
                            else
                            {
                                frameIndex.y = m_PerGraduationItemDuration;
                                cachedPos.x = -m_PerGraduationItemLength / 2 +
                                              m_PerGraduationItemDuration * m_PerGraduationLength;
                                Debugger.Log("最后一帧");
                            }
                        }
                        else
                        {
                            for (int index = 0; index < 5; index++)
                            {
                                float length = -m_PerGraduationItemLength / 2 + index * m_PerGraduationLength;
                                if (Mathf.Abs(cachedPos.x - length) <= m_PerGraduationLength / 2)
                                {
                                    frameIndex.y = index;
                                    cachedPos.x = length;
                                    break;
                                }
                            }
                        }

                        frameIndex.x = i;
                        // Parenting to the item means the frame scrolls with the timeline.
                        frameItem.transform.SetParent(item.transform, false);
                        frameItem.transform.localPosition = cachedPos;
                        Debugger.Log(
                            $"frameIndex:{frameIndex},pos1:{pos},pos2:{localPosition},pos3:{cachedPos}");
                        break;
                    }
                }
                // The final branch handles a drop beyond the right end of the last item.
                if (i == _total && pos.x >= itemRange.y)
                {
                    frameIndex.x = i;
                    frameIndex.y = m_PerGraduationItemDuration;
                    frameItem.transform.SetParent(item.transform, false);
                    frameItem.transform.localPosition = cachedPos;
                    Debugger.Log(
                        $"最后一帧 frameIndex:{frameIndex},pos1:{pos},pos2:{localPosition},pos3:{cachedPos}");
                }
            }

            return frameIndex;
        }
        
        /// <summary>
        /// Inverse of FindFrameItemOnGraduationItem: moves the item to its stored index. (3,2) puts
        /// it under item 3 at x = -37.5 + 2 × 15 = -7.5. y and z keep their values from the item's
        /// current world position.
        /// </summary>
        void FindFrameIndexOnGraduationItem(FrameItem frameItem)
        {
            var frameIndex = frameItem.FrameIndex;
            if (_graduationItemDic.TryGetValue(frameIndex.x, out var graduationItem))
            {
                var cachedPos = graduationItem.transform.InverseTransformPoint(frameItem.transform.position);
                float posX = -m_PerGraduationItemLength / 2 + frameIndex.y * m_PerGraduationLength;
                cachedPos.x = posX;
                frameItem.transform.SetParent(graduationItem.transform, false);
                frameItem.transform.localPosition = cachedPos;
                Debugger.Log($"Set2GraduationItem frameIndex:{frameIndex},pos:{cachedPos}");
            }
        }

        /// <summary>
        /// Jumps the cursor to the range start and updates _middleNoniusIndex. The camera is posed
        /// later by the playback loop, not here.
        /// </summary>
        void MiddleNoniusIndexSkipStartTime()
        {
            CalcMiddleNoniusRelativePosition(startTimeIndex);
            _middleNoniusIndex = startTimeIndex;
            Debugger.Log($"MiddleNoniusIndexSkipStartTime:{_middleNoniusIndex}");
        }

        FrameItem GenerateFrameItem()
        {
            // Pooled items only need reactivation. Their handlers were subscribed when they were
            // first created.
            if (_frameItemCacheQueue.Count > 0)
            {
                var item = _frameItemCacheQueue.Dequeue();
                item.gameObject.SetActive(true);
                item.Interactable = true;
                return item;
            }

            // New copies get no parent. Every caller reparents them onto a graduation item or onto
            // the cursor's parent.
            var frameItem = m_FrameItemTemplate.gameObject.GenerateCopy<FrameItem>(null);
            frameItem.gameObject.SetActive(true);
            // Resolution and XRange are set only at creation, so pooled items keep the values from
            // then.
            frameItem.Resolution = (transform as RectTransform).sizeDelta;
            frameItem.XRange = _rangeOnScreen;
            frameItem.BeginDragHandler += OnFrameItemBeginDrag;
            frameItem.DragHandler += OnFrameItemDrag;
            frameItem.EndDragHandler += OnFrameItemEndDrag;
            frameItem.PointerDownHandler += OnFrameItemPointerDown;
            frameItem.PointerUpHandler += OnFrameItemPointerUp;
            return frameItem;
        }

        void ReleaseFrameItem(FrameItem frameItem)
        {
            // Clears the selection highlight so that a reused item starts unselected.
            frameItem.Selected = false;
            // Released items are parked under the cursor root, out of the graduation layout.
            frameItem.transform.SetParent(m_NoniusRoot,true);
            frameItem.gameObject.SetActive(false);
            _frameItemCacheQueue.Enqueue(frameItem);
        }

        public void OnFrameItemDrag(Vector2Int frameIndex, Vector3 pos)
        {
        }

        /// <summary>
        /// Marks the item as selected on screen only. _selectedFrameIndex is left as the
        /// pointer-down handler set it.
        /// </summary>
        public void OnFrameItemBeginDrag(Vector2Int frameIndex, Vector3 pos)
        {
            Debugger.Log($"OnFrameItemBeginDrag:{frameIndex}");
            if (_frameItemDic.TryGetValue(frameIndex, out var frameItem))
            {
                frameItem.Selected = true;
            }
        }

        void OnFrameItemEndDrag(Vector2Int frameIndex, Vector3 pos)
        {
        }

        void OnFrameItemPointerDown(Vector2Int frameIndex)
        {
            Debugger.Log($"OnFrameItemPointerDown:{frameIndex}");
            // Unknown indices are ignored, so a stale index from a released item does nothing.
            if (_frameItemDic.TryGetValue(frameIndex, out var frameItem))
            {
                        
                // A pointer down selects the item, switches the selection, or deselects on a
                // second press of the same item.
                if (_selectedFrameIndex.x < 0)
                {
                    frameItem.Selected = true;
                    _selectedFrameIndex = frameIndex;
                }
                else
                {
                    if (_selectedFrameIndex != frameIndex)
                    {
                        // The previously selected key may have been moved or deleted, in which
                        // case there is nothing to clear.
                        if (_frameItemDic.TryGetValue(_selectedFrameIndex, out var previousItem))
                        {
                            previousItem.Selected = false;
                        }
                        frameItem.Selected = true;

                        _selectedFrameIndex = frameIndex;
                    }
                    else
                    {
                        frameItem.Selected = false;
                        _selectedFrameIndex = -Vector2Int.one;
                    }
                }
                // Detaches from the graduation item while the pointer is down. On release, the
                // item's world position decides its new index.
                frameItem.transform.SetParent(m_NoniusRoot, true);
            }
        }
        void OnFrameItemPointerUp(Vector2Int frameIndex)
        {
            if (_frameItemDic.TryGetValue(frameIndex, out var frameItem))
            {
                // This call already reparents and snaps the item to the slot under the pointer.
                // The branches below then accept or undo that placement.
                var curFrameIndex = FindFrameItemOnGraduationItem(frameItem);
                Debugger.Log($"OnFrameItemPointerUp previous:{frameIndex}=====>now:{curFrameIndex}");
                // A changed index is a move. Moving onto an occupied index reverts to the old slot
                // and records nothing.
                if (curFrameIndex != frameIndex)
                {
                    //已存在帧，不能覆盖
                    if(_frameItemDic.ContainsKey(curFrameIndex))
                    {
                        // Puts the item back at its unchanged FrameIndex. The selection state
                        // stays as pointer down left it.
                        FindFrameIndexOnGraduationItem(frameItem);
                        Debugger.Log("已存在帧，不能覆盖");
                        return;
                    }
                    // The old index and pose are kept so that Revocate can restore them.
                    var frameItemCommand = new FrameItemCommand
                    {
                        OperationType = App.OperationType.Move,
                        Previous = new Model.FrameData
                        {
                            FrameIndex = frameIndex,
                            Pos = frameItem.FrameData.Pos,
                            Rotation = frameItem.FrameData.Rotation,
                        }
                    };
                    // Remove and re-add, because the dictionary key must match FrameIndex to keep
                    // the ordering.
                    _frameItemDic.Remove(frameIndex);
                    frameItem.FrameIndex = curFrameIndex;
                    frameItem.FixedFrameTime = CalcFixedFrameTime(frameItem.FrameIndex);
                    _frameItemDic.Add(curFrameIndex, frameItem);
                    // Read after FrameIndex changed, so FrameData carries the new index, which
                    // Revocate uses to find the moved item.
                    frameItemCommand.FrameData = frameItem.FrameData;
                    _frameItemCommands.Push(frameItemCommand);
                    frameItem.Selected = false;
                    _selectedFrameIndex = -Vector2Int.one;
                    //重新计算平滑曲线 
                    CalcSmoothCurve();
                    // The camera jumps to the keyframe's new time.
                    SetCamera2FixedFrameData(curFrameIndex);
                }
                else
                {
                    // Index unchanged: if the press selected the key rather than deselecting it,
                    // the camera also moves to that keyframe.
                    if (_selectedFrameIndex.x >= 0)
                    {
                        SetCamera2FixedFrameData(frameIndex);
                    }
                }
            }
        }
        
        
        /// <summary>
        /// Only frames in _frameItemDic are touched. Pooled items are made interactable again when
        /// GenerateFrameItem reuses them.
        /// </summary>
        void SetFrameItemInteractable(bool interactable)
        {
            foreach (var kv in _frameItemDic)
            {
                kv.Value.Interactable = interactable;
            }
        }
        /// <summary>
        /// Entry point for both preview and recording. PlayPreviewCoroutine reads RecordStatus to
        /// choose between them.
        /// </summary>
        void PlayPreview()
        {
            switch (_videoStatus)
            {
                case  App.VideoStatus.Pause:
                    // Resume is not handled by the preview loop, so playback continues only if
                    // Pause is cleared.
                    _videoStatus = App.VideoStatus.Resume;
                    break;
                case App.VideoStatus.None:
                case App.VideoStatus.Stop:
                case App.VideoStatus.Complete:
                    _videoStatus = App.VideoStatus.Playing;
                    // Restarting the coroutine prevents two preview loops running at once.
                    StopCoroutine(nameof(PlayPreviewCoroutine));
                    StartCoroutine(nameof(PlayPreviewCoroutine));
                    break;
            }
        }

        /// <summary>
        /// PausePreview and StopPreview only set a flag, which the playback loop reads at its next
        /// fixed step.
        /// </summary>
        void PausePreview()
        {
            _videoStatus = App.VideoStatus.Pause;
        }

        void StopPreview()
        {
            _videoStatus = App.VideoStatus.Stop;
        }

        /// <summary>
        /// Moves the cursor one graduation per second and poses the camera from the sample list at
        /// every fixed step. currentFrame counts whole seconds played since the range start, and
        /// the run ends when it reaches the range length.
        /// </summary>
        IEnumerator PlayPreviewCoroutine()
        {
            ResetAutoUpdateRect();
            int currentFrame = 0;
            // Both callers require at least two keyframes, so First() has a value.
            var frameItem = _frameItemDic.First().Value;
            // Range start in seconds on the timeline, not relative to the first keyframe.
            var startFrameTime = startTimeMinute * 60 + startTimeSecond;
            // Seconds of the first keyframe on the timeline. For example, (3,2) gives 12.
            var validStartFrameTime = ConvertFrameTime(frameItem.FrameIndex);
            // Range length in seconds. The default 0:00 to 1:55 gives 115.
            var totalFrame = CalcRangeFrameCount();
            var endFrameTime = startFrameTime + totalFrame;//分钟也全转换成秒
            // Cursor pixels per fixed step, chosen so that one graduation (one second) is crossed
            // in one second of fixed updates.
            var speed = m_PerGraduationLength / (1/Time.fixedDeltaTime);
            Debugger.Log($"totalFrame:{totalFrame}");
            // Example: a fixedDeltaTime of 0.02 gives 15 / 50 = 0.3 units per step. Preview may
            // resume mid-range, while recording always starts from the range start.
            switch (RecordStatus)
            {
                case App.RecordStatus.Preview:
                    // Cursor position in seconds on the timeline, on the same scale as
                    // startFrameTime.
                    var frameTime = ConvertFrameTime(_middleNoniusIndex);
                    // In preview, the cursor jumps to the start time when it is outside [start,
                    // end). Otherwise playback resumes from the cursor.
                    if (frameTime < startFrameTime || frameTime >= endFrameTime)
                    {
                        Debugger.Log($"不在范围内跳转到首帧:{_middleNoniusIndex}----frameTime:{frameTime}");
                        MiddleNoniusIndexSkipStartTime();
                    }
                    else
                    {
                        // Example: with the range starting at 10 s and the cursor at 25 s,
                        // playback resumes with currentFrame = 15.
                        currentFrame = frameTime - startFrameTime;
                        Debugger.Log($"从当前位置开始:{_middleNoniusIndex}----currentFrame:{currentFrame}");
                    }
                    break;
                case App.RecordStatus.Recording:
                    MiddleNoniusIndexSkipStartTime();
                    // Recording always begins at the start time. The frame between PrepareRecord
                    // and StartRecord lets the camera settle at the first pose.
                    Controller.RecordController.Instance.PrepareRecord();
                    yield return null;
                    Controller.RecordController.Instance.StartRecord();
                    break;
            }
            yield return null;
            // Sample index reached by the previous lookup. Passing it back lets each lookup
            // continue instead of scanning from 0.
            var lastIndex = 0;
            var wait = new WaitForFixedUpdate();
            while (true)
            {
                // Pause spins on fixed updates. Stop and Complete end the coroutine and restore
                // the editing state, or stop the recording.
                switch (_videoStatus)
                {
                    case App.VideoStatus.Pause:
                        yield return wait;
                        continue;
                    case App.VideoStatus.Stop:
                    case App.VideoStatus.Complete:
                        switch (RecordStatus)
                        {
                            case App.RecordStatus.Preview:
                                m_PlayBtn.gameObject.SetActive(true);
                                m_PauseBtn.gameObject.SetActive(false);
                                RecordStatus = App.RecordStatus.Editing;
                                break;
                            case App.RecordStatus.Recording:
                                // While recording, the status stays Recording here.
                                // OnRecordCompleteHandler or CancelRecord moves it back to
                                // Editing.
                                Controller.RecordController.Instance.StopRecord();
                                break;
                        }
                        // Snaps the cursor to the nearest mark, since a stop can leave it between
                        // two marks.
                        FindMiddleNoniusOnGraduationItem();
                        yield break;
                    case App.VideoStatus.Playing:
                        break;
                }
                
                // Base position for this second. Each step sets the cursor to base + distance, so
                // rounding does not build up within the second.
                var pos = m_MiddleNonius.localPosition;
                float distance = 0;
                // Path time is measured from the first keyframe, not from the range start, because
                // the samples begin there.
                float elapsedTime = startFrameTime + currentFrame - validStartFrameTime;//秒
                Debugger.Log($"播放第{currentFrame}s");
                // Example: with the range starting at 10 s and the first keyframe at 12 s, the
                // first second asks for time -2. That finds sample 0, so the camera holds the
                // first pose until the path begins.
                while (true)
                {
                    if (_videoStatus == App.VideoStatus.Pause)
                    {
                        yield return wait;
                        continue;
                    }
                    distance += speed;
                    m_MiddleNonius.localPosition = pos + new Vector3(distance, 0, 0);
                    // If a lookup fails, lastIndex comes back as 0 and the next lookup scans from
                    // the start again.
                    SetCamera2FixedFrameDataOptimize(elapsedTime,lastIndex, out lastIndex);
                    // Snaps to exactly one graduation per second, so float drift does not
                    // accumulate across seconds.
                    if (Mathf.Abs(distance - m_PerGraduationLength) < speed || distance - m_PerGraduationLength > 0)
                    {
                        Debugger.Log($"{currentFrame}s最后一帧播放完成");
                        m_MiddleNonius.localPosition = pos + new Vector3(m_PerGraduationLength, 0, 0);
                        break;
                    }
                    yield return wait;
                    elapsedTime += Time.fixedDeltaTime;
                }
                currentFrame++;
                // Once per second, the content may scroll to keep the cursor in view.
                UpdateScrollRectPosition();
                // Shows the absolute time on the timeline: the range start plus the seconds
                // played.
                m_CurrentTimeTmp.text = DordaTra.Common.Utils.StringUtil.ConvertSec2MS(currentFrame + startFrameTime);//分秒显示
                if (RecordStatus == App.RecordStatus.Recording)
                {
                    // totalFrame is the range length in seconds. It is at least 1 because
                    // VerifyEndTime keeps end after start.
                    var progress = (float)currentFrame / (float)totalFrame;
                    Controller.LoadingController.Instance.progress = progress;
                    // The text shows the percentage with two decimals and the elapsed recording
                    // time.
                    Controller.LoadingController.Instance.progressTxt = $"{progress * 100:0.00}% {DordaTra.Common.Utils.StringUtil.ConvertSec2MAndS(currentFrame)}";
                }

                // Complete is acted on at the top of the outer loop on the next pass.
                if (currentFrame >= totalFrame)
                {
                    _videoStatus = App.VideoStatus.Complete;
                }
            }
        }


        /// <summary>
        /// Scrolls by the distance between the cursor and m_NoniusRoot's origin, measured in the
        /// cursor's parent space, then converts the new content x to a normalized position. With
        /// _rangeOnScreen.y = 815 and the default offset of 200, scrolling starts once the cursor
        /// passes 615.
        /// </summary>
        void UpdateScrollRectPosition()
        {
            // Auto-follow is skipped while the user is scrolling.
            if(!_autoUpdateRect) return;
            var localPos = m_NoniusRoot.InverseTransformPoint(m_MiddleNonius.position);
            // Near either edge, the content scrolls so that the cursor lands at the origin of
            // m_NoniusRoot.
            if (localPos.x > _rangeOnScreen.y - m_MiddleNoniusOffset)
            {
                var pos1 = m_NoniusRoot.TransformPoint(Vector3.zero);
                var pos2 = m_MiddleNonius.parent.InverseTransformPoint(pos1);
                var distance = m_MiddleNonius.localPosition.x - pos2.x;
                Debugger.Log($"需要往左移动的距离:{distance}");
                var contentLocalPos = m_GraduationItemContent.localPosition;
                contentLocalPos.x -= distance;
                Debugger.Log($"UpdateScrollRectPosition  pos:{localPos},pos1:{pos1},pos2:{pos2},pos4:{contentLocalPos}");
                ScrollToHorizontalNormalizedPosition(contentLocalPos.x);
            }else if (localPos.x < _rangeOnScreen.x + m_MiddleNoniusOffset)
            {
                var pos1 = m_NoniusRoot.TransformPoint(Vector3.zero);
                var pos2 = m_MiddleNonius.parent.InverseTransformPoint(pos1);
                var distance = pos2.x - m_MiddleNonius.localPosition.x;
                Debugger.Log($"需要往右移动的距离:{distance}");
                var contentLocalPos = m_GraduationItemContent.localPosition;
                contentLocalPos.x += distance;
                Debugger.Log($"UpdateScrollRectPosition  pos:{localPos},,pos1:{pos1},pos2:{pos2},,pos4:{contentLocalPos}");
                ScrollToHorizontalNormalizedPosition(contentLocalPos.x);
            }
        }
        
        /// <summary>
        /// Example: with content 9000 wide, a viewport 1600 wide and a target x of -3700, the
        /// result is 3700 / 7400 = 0.5.
        /// </summary>
        void ScrollToHorizontalNormalizedPosition(float targetX)
        {
            // 内容的总宽度
            float contentWidth = m_GraduationItemScrollRect.content.rect.width;
            // 视窗的宽度
            float viewportWidth = m_GraduationItemScrollRect.viewport.rect.width;
            // Content x is non-positive when scrolled right. The value maps to normalized 0..1
            // over the scrollable width, which must be greater than 0.
            targetX = Mathf.Min(0, targetX);
            // 计算滚动到某个位置时的归一化值（0到1之间）
            float normalizedPosition = Mathf.Clamp01((Mathf.Abs(targetX)) / (contentWidth - viewportWidth));
            Debugger.Log($"ScrollToHorizontalNormalizedPosition:{normalizedPosition},targetX:{targetX},contentWidth:{contentWidth},viewportWidth:{viewportWidth}");
            // 执行滚动
            m_GraduationItemScrollRect.horizontalNormalizedPosition= normalizedPosition;
        }
        
        
        /// <summary>
        /// Converts a timeline index to seconds after the first keyframe, clamped to the span from
        /// the first to the last keyframe, and poses the camera from that time. For example, a
        /// first keyframe at (2,3) and an index of (4,1) give 8 s.
        /// </summary>
        void SetCamera2FixedFrameData(Vector2Int frameIndex)
        {
            if ( _frameItemDic.Count <= 0)
                return;
            var first = _frameItemDic.First().Value;
            Debugger.Log($"SetCamera2FixedFrameData:{frameIndex}---firstFrameItem:{first.FrameIndex}");
            // At or before the first keyframe, the camera takes the path start.
            if (frameIndex.x < first.FrameIndex.x || (frameIndex.x == first.FrameIndex.x && frameIndex.y <= first.FrameIndex.y))
            {
                Debugger.Log("frame Index位移首帧的左边或与首帧一样");
                // The int argument binds to the float overload, because int converts implicitly to
                // float but not to Vector2Int.
                SetCamera2FixedFrameData(0);
                return;
            }
            int frameCount = 0;
            var last = _frameItemDic.Last().Value;
            // At or past the last keyframe, the camera clamps to the path end.
            if (frameIndex.x > last.FrameIndex.x || (frameIndex.x == last.FrameIndex.x && frameIndex.y >= last.FrameIndex.y))
            {
                //到达最大值了
                frameCount = CalcFrameCount(first.FrameIndex, last.FrameIndex);
                Debugger.Log($"frame Index位移尾帧的右边或与尾帧一样:{frameCount}");
                SetCamera2FixedFrameData(frameCount);
                return;
            }
            frameCount = CalcFrameCount(first.FrameIndex, frameIndex);
            SetCamera2FixedFrameData(frameCount);

        }

        /// <summary>
        /// Takes float seconds after the first keyframe. Nothing happens while the sample list is
        /// empty.
        /// </summary>
        void SetCamera2FixedFrameData(float elapsedTime)
        {
            if (TryGetFixedFrameData(elapsedTime, out var fixedFrameData))
            {
                App.AppMgr.Instance.SetCameraTransform(fixedFrameData.Pos,
                    fixedFrameData.Rotation);
            }
        }
        /// <summary>
        /// Playback variant. It continues the sample search from lastIndex and returns the sample
        /// index it reached, or 0 if nothing was found.
        /// </summary>
        void SetCamera2FixedFrameDataOptimize(float elapsedTime,int lastIndex, out int index)
        {
            index = 0;
            if (TryGetFixedFrameDataOptimize(elapsedTime,lastIndex, out var fixedFrameData))
            {
                index = fixedFrameData.Index;
                App.AppMgr.Instance.SetCameraTransform(fixedFrameData.Pos,
                  fixedFrameData.Rotation);
            }
        }
        

        //计算帧是播放的第几秒
        int CalcFixedFrameTime(Vector2Int frameIndex)
        {
            // Converts a (item, second) index into absolute seconds. Item 1 starts at 0, so (3,2)
            // with 5 seconds per item gives 12.
            return (frameIndex.x - 1) * m_PerGraduationItemDuration + frameIndex.y;
        }
        
        //计算两个帧之间的帧数
        int CalcFrameItemFrameCount(FrameItem startFrameItem, FrameItem endFrameItem)
        {
            // Gap in seconds between two keyframes, taken from their stored FixedFrameTime and
            // never negative. For example, 12 and 20 give 8.
            return Mathf.Max(0, endFrameItem.FixedFrameTime - startFrameItem.FixedFrameTime);
        }
        int CalcFrameCount(Vector2Int startIndex, Vector2Int endIndex)
        {
            // Frame count from start to end index, where x is a 1-based graduation item and y is a
            // second inside it. The result is 0 when end is not after start. For example, with 5
            // seconds per item, (2,3) to (4,1) gives one full item (5), plus 5-3=2 to finish item
            // 2, plus 1, which is 8.
            if (endIndex.x < startIndex.x || (endIndex.x == startIndex.x && endIndex.y <= startIndex.y))
                return 0;
            // Only counts the whole items strictly between the two indices. Adjacent items
            // contribute 0 here because of the Max.
            int frameCount = Mathf.Max(0, endIndex.x - startIndex.x - 1) * m_PerGraduationItemDuration;
            if ( endIndex.x > startIndex.x)
            {
                frameCount += (m_PerGraduationItemDuration - startIndex.y);
                frameCount += endIndex.y;
            }
            else
            {
                // On the same item the gap is just the difference in seconds, which overwrites the
                // zero set above.
                frameCount = endIndex.y - startIndex.y;
            }
            return frameCount;
        }

        /// <summary>
        /// Range length in seconds. A negative difference in seconds borrows from the minutes: 0:50
        /// to 1:10 is 60 - 40 = 20.
        /// </summary>
        int CalcRangeFrameCount()
        {
            var min = endTimeMinute - startTimeMinute;
            var sec = endTimeSecond - startTimeSecond;
            return min * 60 + sec;
        }

        /// <summary>
        /// Same formula as CalcFixedFrameTime. With 5 s items, (1,0) is 0 s and (24,0) is 115 s.
        /// </summary>
        int ConvertFrameTime(Vector2Int frameIndex)
        {
            return (frameIndex.x - 1) * m_PerGraduationItemDuration + frameIndex.y;
        }
        
        void CalcSmoothCurve()
        {
            // All three coroutines are stopped before restarting, so a stale rotation or speed
            // pass never writes into a list that is being rebuilt.
            StopCoroutine(nameof(CalcSmoothCurveCoroutine));
            StopCoroutine(nameof(CalculateRotationCoroutine));
            StopCoroutine(nameof(CalcFrameItemSpeedFactorCoroutine));
            StartCoroutine(nameof(CalcSmoothCurveCoroutine));
        }

        IEnumerator CalcSmoothCurveCoroutine()
        {
            // The list is cleared first. With fewer than two keyframes it stays empty, and camera
            // lookups then return false.
            _fixedTimeFrameDatas.Clear();
            if (DordaTra.LCC.App.AppMgr.Instance.IsDebug)
            {
                Controller.RecordController.Instance.ClearPoints();
                Controller.RecordController.Instance.ClearArrows();
            }
            
            if (_frameItemDic.Count <= 1)
            {
                yield break;
            }
            // The timing is only used for the log at the end.
            var watch = Stopwatch.StartNew();
            watch.Start();
            List<Vector3> curve = new List<Vector3>();
            // With two keyframes, the path is the straight segment between their positions,
            // sampled at constant speed.
            if (_frameItemDic.Count == 2)
            {
                
                var frameItem1 = _frameItemDic.First().Value;
                var frameItem2 = _frameItemDic.Last().Value;
                var frameData1 = new Model.FrameData()
                {
                    FrameIndex = frameItem1.FrameIndex,
                    Pos = frameItem1.FrameData.Pos,
                    Rotation = frameItem1.FrameData.Rotation 
                };
                var frameData2 = new Model.FrameData()
                {
                    FrameIndex = frameItem2.FrameIndex,
                    Pos = frameItem2.FrameData.Pos,
                    Rotation = frameItem2.FrameData.Rotation 
                };
                curve.Add(frameData1.Pos);
                curve.Add(frameData2.Pos);
                //计算总时长
                var totalFrame = Mathf.Max(0, frameItem2.FrameIndex.x - frameItem1.FrameIndex.x - 1) * m_PerGraduationItemDuration;
                if (frameItem2.FrameIndex.x > frameItem1.FrameIndex.x)
                {
                    totalFrame += (m_PerGraduationItemDuration - frameItem1.FrameIndex.y);
                    totalFrame += frameItem2.FrameIndex.y;
                }
                else
                {
                    totalFrame = (frameItem2.FrameIndex.y - frameItem1.FrameIndex.y);
                }

                _totalPathLength = CalculatePathLength(curve);
                float elapsedTime = 0;//时间分割
                var curFrameDataIndex = 0;//秒
                var startIndex = 0;
                var accumulatedDistance = 0f;
                var speed = _totalPathLength / totalFrame;
                var fixedDeltaTime = Time.fixedDeltaTime;
                // One sample per fixed step from 0 to totalFrame inclusive. Sample i sits at
                // roughly i*fixedDeltaTime seconds, which the lookups below rely on.
                while (elapsedTime <= totalFrame)
                {
                    // The index and distance are carried into the next call, so the walk along the
                    // points never restarts.
                    var currentPosition = GetPositionAtTimeOptimize(curve,  _totalPathLength,  elapsedTime,  totalFrame,startIndex,accumulatedDistance, out var idx,out var distance);
                    startIndex = idx;
                    accumulatedDistance = distance;
                    _fixedTimeFrameDatas.Add(new Model.FixedFrameData()
                    {
                        Index = curFrameDataIndex,
                        FixedTime =elapsedTime,
                        Pos =currentPosition,
                    }); 
                    // Accumulating fixedDeltaTime means 8 s at 0.02 produces about 401 samples.
                    // Rounding decides whether the last one, at exactly 8, is included.
                    elapsedTime += fixedDeltaTime;
                    if (++curFrameDataIndex % 5000 == 0)
                        yield return null;
                }
                // The rotation and speed passes start only after all positions are in the list.
                CalculateRotation();
                CalcFrameItemSpeedFactor();
            }else if (_frameItemDic.Count >= 3)
            {
                // With three or more keyframes there is one Catmull-Rom span per pair of
                // neighbours. The list repeats the first and last keyframe, so 4 keyframes K0..K3
                // become K0,K0,K1,K2,K3,K3, which gives 3 spans.
                var frameDatas = new List<Model.FrameData>();
                //添加线段起点
                var frameItem1 = _frameItemDic.First().Value;
                frameItem1.SpeedFactor = 1;
                frameDatas.Add(frameItem1.FrameData);
                foreach (var kv in _frameItemDic)
                {
                    var frameData = new Model.FrameData()
                    {
                        FrameIndex = kv.Value.FrameIndex,
                        Pos = kv.Value.FrameData.Pos,
                        Rotation = kv.Value.FrameData.Rotation 
                    };
                    frameDatas.Add(frameData);
                }
                //添加线段结尾点
                var frameItem2 = _frameItemDic.Last().Value;
                frameDatas.Add(frameItem2.FrameData);
                // Points and arc length per span, keyed by the span's end keyframe and ordered by
                // time like _frameItemDic.
                SortedDictionary<Vector2Int, List<Vector3>> framePointOnCurveDic= new SortedDictionary<Vector2Int, List<Vector3>>(new Vector2IntComparer());
                SortedDictionary<Vector2Int, float> frameIndexDistanceDic = new SortedDictionary<Vector2Int, float>(new Vector2IntComparer());
                //起点衔接
                framePointOnCurveDic.Add(frameItem1.FrameIndex,null);
                frameIndexDistanceDic.Add(frameItem1.FrameIndex,0);
                // Catmull-Rom needs four control points per span. The first and last keyframes are
                // duplicated in frameDatas so that every real pair of neighbours gets a span,
                // giving keyframe count minus 1 spans.
                for (int i = 0, count = frameDatas.Count - 3; i < count; i++)
                {
                    // Yields once per span so that long paths spread their work across frames.
                    yield return null;
                    var points = new List<Vector3>(m_SegmentCount + 1);
                    var bestDistance  = float.PositiveInfinity;
                    var bestIndex = 0;
                    var bestSegmentCount = 0;
                    // j runs from 0 to m_SegmentCount inclusive, so each span's last point equals
                    // the next span's first point.
                    for (int j = 0; j <= m_SegmentCount; j++)
                    {
                        var t = j / (float)m_SegmentCount;
                        // Span i runs from frameDatas[i+1] at t = 0 to frameDatas[i+2] at t = 1.
                        // The outer two points only guide the tangents.
                        var p0 = frameDatas[i].Pos;
                        var p1 = frameDatas[i+1].Pos;
                        var p2 = frameDatas[i+2].Pos;
                        var p3 = frameDatas[i+3].Pos;
                        var curPos = CatmullRom(p0,p1,p2,p3,t);
                        if (i <= count - 2)
                        {
                            var distance = Vector3.Distance(frameDatas[i+2].Pos, curPos);
                            if (distance < bestDistance)
                            {
                                bestDistance = distance;
                                bestIndex = i;
                                bestSegmentCount = m_SegmentCount;
                            }
                        }
                        points.Add(curPos);
                    }

                    // Each span is keyed by its end keyframe. The first keyframe maps to null and
                    // is skipped by the startIndex>0 check below.
                    framePointOnCurveDic[frameDatas[i+2].FrameIndex] = points;
                    // The per-span arc length is measured on the sampled polyline, so accuracy
                    // depends on m_SegmentCount.
                    frameIndexDistanceDic[frameDatas[i+2].FrameIndex] = CalculatePathLength(points);
                    curve.AddRange(points);
                }

                if (DordaTra.LCC.App.AppMgr.Instance.IsDebug)
                {
                    var sb = new StringBuilder();
                    sb.Append("framePointOnCurveDic:[");
                    foreach (var kv in framePointOnCurveDic)
                    {
                        sb.Append( $"{kv.Key}-----{kv.Value?.Count},");
                    }

                    sb.Append( "]\n" );
                    sb.Append("frameIndexDistanceDic:[");
                    foreach (var kv in frameIndexDistanceDic)
                    {
                        sb.Append( $"{kv.Key}-----{kv.Value},");
                    }
                    sb.Append( ']');
                    Debugger.Log(sb.ToString());
                }
                //计算每一小段的曲线
                {
                    // startIndex only counts entries, so that the first key, which has no span, is
                    // skipped.
                    int startIndex = 0;
                    var startFrameIndex = frameItem1.FrameIndex;
                    var curFrameDataIndex = 0;
                    var totalFrame = 0;
                    foreach (var kvp in framePointOnCurveDic)
                    {
                        if (startIndex > 0)
                        {
                            float spanTime = 0;//时间分割
                            var segmentIndex = 0;
                            float spanDistance = 0;//距离分割
                            // Span duration in seconds from the previous keyframe to this one.
                            // Because the two keyframes are distinct, it is at least 1.
                            var curTotalFrame = CalcFrameCount(startFrameIndex, kvp.Key);

                            var pathLength = frameIndexDistanceDic[kvp.Key];
                            var points = framePointOnCurveDic[kvp.Key];
                            var fixedDeltaTime = Time.fixedDeltaTime;
                            // spanTime is the time in seconds inside
                            // this span. It steps by fixedDeltaTime up to the span's frame count,
                            // so each span yields about count/fixedDeltaTime samples.
                            while (spanTime <= curTotalFrame)
                            {
                                //根据时间计算位置
                                var currentPosition = GetPositionAtTimeOptimize(points,  pathLength,  spanTime,  curTotalFrame,segmentIndex,spanDistance, out var idx,out var distance);
                                segmentIndex = idx;
                                spanDistance = distance;
                                // FixedTime adds the lengths of the earlier spans, giving seconds
                                // after the first keyframe.
                                _fixedTimeFrameDatas.Add(new Model.FixedFrameData()
                                {
                                    Index = curFrameDataIndex,
                                    FixedTime =totalFrame +  spanTime ,
                                    Pos =currentPosition,
                                }); 
                                spanTime += fixedDeltaTime;
                                // Yields every 5000 samples to keep the UI responsive on long
                                // timelines.
                                if (++curFrameDataIndex % 5000 == 0)
                                    yield return null;
                            }

                            startFrameIndex = kvp.Key;
                            totalFrame += curTotalFrame;
                        }
                        startIndex++;
                    }
                    CalculateRotation();
                    CalcFrameItemSpeedFactor();
                }

            }
            watch.Stop();
            Debugger.Log($"CalcSmoothCurve cost:{watch.Elapsed.Minutes:00}:{watch.Elapsed.Seconds:00}:{watch.Elapsed.Milliseconds}");
        }
        
        //计算曲路的距离
        private float CalculatePathLength(List<Vector3> points)
        {
            float length = 0;
            for (int i = 0; i < points.Count - 1; i++)
            {
                length += Vector3.Distance(points[i], points[i + 1]);
            }
            return length;
        }
        //根据动画时间计算位置
        private Vector3 GetPositionAtTimeOptimize(List<Vector3> points, float totalPathLength, float elapsedTime, float duration, int startIndex, float accumulatedDistance,out int index, out float distance)
        {
            // 计算当前应该到达的曲线长度
            float targetLength = (elapsedTime / duration) * totalPathLength;
            // The search resumes from the segment and the distance returned by the previous call.
            // Callers must therefore ask for non-decreasing times on the same point list.
            for (int i = startIndex; i < points.Count - 1; i++)
            {
                float segmentLength = Vector3.Distance(points[i], points[i + 1]);
                if (accumulatedDistance + segmentLength >= targetLength)
                {
                    // A segment of zero length (two keyframes at one place) is taken from its start.
                    float startPortion = segmentLength > 0 ? (targetLength - accumulatedDistance) / segmentLength : 0;
                    index = i;
                    distance = accumulatedDistance;
                    return Vector3.Lerp(points[i], points[i + 1], startPortion);
                }
                accumulatedDistance += segmentLength;
            }
            // Past the end, this returns the last point with index set to the final point.
            index = points.Count-1;
            distance = accumulatedDistance;
            return points[points.Count - 1]; // 如果没有计算出应该在中间部分，返回最后一个点
        }
        /// <summary>
        /// Same as GetPositionAtTimeOptimize, but it always walks from the first point.
        /// </summary>
        private Vector3 GetPositionAtTime(List<Vector3> points, float totalPathLength, float elapsedTime, float duration)
        {
            // 计算当前应该到达的曲线长度
            float targetLength = (elapsedTime / duration) * totalPathLength;
            float accumulatedDistance = 0;
            for (int i = 0; i < points.Count - 1; i++)
            {
                float segmentLength = Vector3.Distance(points[i], points[i + 1]);
                if (accumulatedDistance + segmentLength >= targetLength)
                {
                    // A segment of zero length (two keyframes at one place) is taken from its start.
                    float startPortion = segmentLength > 0 ? (targetLength - accumulatedDistance) / segmentLength : 0;
                    return Vector3.Lerp(points[i], points[i + 1], startPortion);
                }
                accumulatedDistance += segmentLength;
            }

            return points[points.Count - 1]; // 如果没有计算出应该在中间部分，返回最后一个点
        }
        

        /// <summary>
        /// Uniform Catmull-Rom: t = 0 returns p1 and t = 1 returns p2, so the curve passes through
        /// every keyframe, with p0 and p3 shaping the tangents.
        /// </summary>
        public Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float t2 = t * t;
            float t3 = t2 * t;
            return 0.5f * ((2f * p1) +
                           (-p0 + p2) * t +
                           (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 +
                           (-p0 + 3f * p1 - 3f * p2 + p3) * t3);
        }

        /// <summary>
        /// Started by name so that CalcSmoothCurve can stop it by the same name.
        /// </summary>
        void CalculateRotation()
        {
            StartCoroutine(nameof(CalculateRotationCoroutine));
        }

        IEnumerator CalculateRotationCoroutine()
        {
            var watch = Stopwatch.StartNew();
            watch.Start();
            // Iterates over a snapshot. Results are written back by index, so this assumes the
            // list is not rebuilt while the pass yields.
            List<Model.FixedFrameData> snapshot = new List<Model.FixedFrameData>( _fixedTimeFrameDatas);
            List<Vector3> points = new List<Vector3>();
            List<Quaternion> rotations = new List<Quaternion>();
            for (int i = 0, count = snapshot.Count; i < count; i++)
            {
                var fixedFrame = snapshot[i];
                // The endpoints take the exact keyframe rotations. Interior samples are slerped
                // between the keyframes that bracket their time.
                if (i == 0)
                {
                    var frameItem = _frameItemDic.First().Value;
                    fixedFrame.Rotation = frameItem.CameraRotation;
                    Debugger.Log($"首帧角度:{fixedFrame.Rotation}----{fixedFrame.Rotation.eulerAngles}---{frameItem.FrameIndex}---{frameItem.CameraRotation}---{frameItem.CameraRotation.eulerAngles}");
                }
                else if (i == count - 1)
                {
                    var frameItem = _frameItemDic.Last().Value;
                    fixedFrame.Rotation = frameItem.CameraRotation;
                    Debugger.Log($"尾帧角度:{fixedFrame.Rotation}----{fixedFrame.Rotation.eulerAngles}---{frameItem.FrameIndex}---{frameItem.CameraRotation}---{frameItem.CameraRotation.eulerAngles}");
                    
                }
                else
                {
                    //计算当前fixedFrame属于哪一帧之间
                    if (ContainsFrame(fixedFrame.FixedTime,out var startFrame, out var endFrame,out var relative,out var duration))
                    {
                        Quaternion start =startFrame.Rotation;
                        Quaternion end = endFrame.Rotation;
                        // 如果点积为负数，则反转end四元数以确保最短旋转路径
                        if (Quaternion.Dot(start, end) < 0)
                        {
                            end = new Quaternion(-end.x, -end.y, -end.z, -end.w);
                        }
                        // 计算slerp的时间比例
                        float t = Mathf.Clamp01(relative / duration);
                        // 球面插值两个四元数
                        fixedFrame.Rotation = Quaternion.Slerp(start, end, t);
                    }
                }
                rotations.Add(fixedFrame.Rotation);
                _fixedTimeFrameDatas[i] = fixedFrame;
                if (DordaTra.LCC.App.AppMgr.Instance.IsDebug)
                {
                    points.Add(fixedFrame.Pos);
                }
                // Also yields at i==0, so the first pass always spends one frame.
                if(i%5000==0) yield return  null;
            }
            watch.Stop();
            Debugger.Log($"CalculateRotation cost:{watch.Elapsed.Minutes:00}:{watch.Elapsed.Seconds:00}:{watch.Elapsed.Milliseconds}");
            if (DordaTra.LCC.App.AppMgr.Instance.IsDebug)
            {
                // Debug only: draws each sample's position and rotation.
                Controller.RecordController.Instance.DrawPointsAndArrows(points,rotations);
            }
        }
        
        
        void CalcFrameItemSpeedFactor()
        {
            StartCoroutine(nameof(CalcFrameItemSpeedFactorCoroutine));
        }
        
        

        IEnumerator CalcFrameItemSpeedFactorCoroutine()
        {
            var watch = Stopwatch.StartNew();
            watch.Start();
            List<Model.FixedFrameData> snapshot = new List<Model.FixedFrameData>( _fixedTimeFrameDatas);
            // pointIndex is not reset between keyframes, so each search starts where the previous
            // one stopped. The samples are in time order, so the keyframes are met in order.
            int pointIndex = 0;
            int count = snapshot.Count;
            int index = 0;
            var firstFrameItem = _frameItemDic.First().Value;
            // Walks the samples forward to the one that coincides with each keyframe position,
            // within 0.001.
            foreach (var kv in _frameItemDic)
            {
                if (index > 0)
                {
                    var endFrameItem =  kv.Value;
                    while (pointIndex < count)
                    {
                        if (Vector3.Distance(snapshot[pointIndex].Pos, endFrameItem.CameraPos) < 0.001f)
                        {
                            Debugger.Log($"找到离{endFrameItem.FrameIndex}最近的帧索引{pointIndex}");
                            break;
                        }
                        pointIndex++;
                    }
                }
                // Yields only when pointIndex lands on a multiple of 5000.
                if(pointIndex % 5000==0) yield return  null;
            }
            watch.Stop();
            Debugger.Log($"CalcFrameItemSpeedFactor cost:{watch.Elapsed.Minutes:00}:{watch.Elapsed.Seconds:00}:{watch.Elapsed.Milliseconds}");
            
        }
        /// <summary>
        /// Maps a time in seconds after the first keyframe to the pair of keyframes around it. For
        /// example, keys at 12, 20 and 35 s give the intervals [0,8) and [8,23). A time of 10
        /// returns the 20 s and 35 s keys, with relative 2 and duration 15. Fewer than two
        /// keyframes, a negative time, or a time at or past the end returns false with default
        /// outputs.
        /// </summary>
        private bool ContainsFrame(float elapsedTime,out Model.FrameData startFrame,out Model.FrameData endFrame,out float relative,out float duration)
        {
            if (_frameItemDic.Count >= 2)
            {
                FrameItem first = _frameItemDic.First().Value;
                int index = 0;
                int startElapsedTime = 0;
                foreach (var kv in _frameItemDic)
                {
                    // The first keyframe only seeds first. Intervals begin at the second entry.
                    if (index > 0)
                    {
                        var endFrameItem =  kv.Value;
                        // Each interval's end time is the previous end plus the gap between
                        // neighbouring keyframes. first is advanced every loop, so the intervals
                        // are contiguous.
                        int endElapsedTime = startElapsedTime + CalcFrameItemFrameCount(first, endFrameItem);
                        // The interval is half-open, so a time exactly on the last keyframe
                        // matches nothing and returns false.
                        if (elapsedTime >= startElapsedTime && elapsedTime < endElapsedTime)
                        {
                            startFrame = first.FrameData;
                            endFrame =  endFrameItem.FrameData;
                            relative = elapsedTime - startElapsedTime;
                            duration = endElapsedTime - startElapsedTime;
                            return true;
                        }
                        first = endFrameItem;
                        startElapsedTime = endElapsedTime;
                    }
                    index++;
                }
            }
            endFrame = startFrame = default;
            duration = relative = 0;
            return false;
        }
        /// <summary>
        /// Converts an index to a sample by counting fixed steps until the time passes the index's
        /// seconds after the first keyframe. Beyond the end of the list it returns default.
        /// </summary>
        private Model.FixedFrameData GetFixedFrameData(Vector2Int frameIndex)
        {
            if (_frameItemDic.Count == 0)
            {
                return default;
            }
            FrameItem first = _frameItemDic.First().Value;
            int frameCount = CalcFrameCount(first.FrameIndex, frameIndex);
            float elapsedTime =0;
            int index = 0;
            while (elapsedTime<=frameCount)
            {
                elapsedTime += Time.fixedDeltaTime;
                index++;
            }
 
            if (index < _fixedTimeFrameDatas.Count)
            {
                return _fixedTimeFrameDatas[index];
            }
            return default;
        }

        /// <summary>
        /// Returns the last sample for times past the end. It returns false only when the list is
        /// empty, as it is with fewer than two keyframes. A negative time gives index 0, and 1.5 s
        /// with steps of 0.02 gives an index near 76.
        /// </summary>
        private bool TryGetFixedFrameData(float elapsedTime,out Model.FixedFrameData fixedFrameData)
        {
            var index = 0;
            float time = 0;
            // Linear scan. The index ends up at the first step strictly after elapsedTime: a time
            // of 0 gives index 1.
            while (time<=elapsedTime)
            {
                time += Time.fixedDeltaTime;
                index++;
            }
            //可以取到
            if (index < _fixedTimeFrameDatas.Count)
            {
                fixedFrameData = _fixedTimeFrameDatas[index];
                return true;
            }
            //取不到取尾帧
            if (_fixedTimeFrameDatas.Count > 0 && index >= _fixedTimeFrameDatas.Count)
            {
                fixedFrameData = _fixedTimeFrameDatas[^1];
                return true;
            }

            fixedFrameData = default;
            return false;
        }

        /// <summary>
        /// Example: lastIndex 100 with steps of 0.02 starts the count at 2.0 s, so a time of 2.01
        /// moves one step, to index 101.
        /// </summary>
        private bool TryGetFixedFrameDataOptimize(float elapsedTime,int lastIndex,out Model.FixedFrameData fixedFrameData)
        {
            var index = lastIndex;
            // Restarts from lastIndex, assuming time moves forward during playback. Passing a
            // larger lastIndex than needed skips ahead.
            float time = lastIndex * Time.fixedDeltaTime;
            while (time<=elapsedTime)
            {
                time += Time.fixedDeltaTime;
                index++;
            }
            //可以取到
            if (index < _fixedTimeFrameDatas.Count)
            {
                fixedFrameData = _fixedTimeFrameDatas[index];
                return true;
            }
            //取不到取尾帧
            if (_fixedTimeFrameDatas.Count > 0 && index >= _fixedTimeFrameDatas.Count)
            {
                fixedFrameData = _fixedTimeFrameDatas[^1];
                return true;
            }

            fixedFrameData = default;
            return false;
        }

        /// <summary>
        /// Examples: a start of 1:30 with an end of 1:20 moves the end to 1:31, and a start of 2:59
        /// with an end of 2:00 moves it to 3:00.
        /// </summary>
        private void VerifyEndTime()
        {
            // 09:59 is not allowed as a start time, so that one second remains before the 10:00
            // limit.
            if (startTimeMinute == 9 && startTimeSecond >= 59)
            {
                startTimeSecond = 58;
            }
            // The end is pushed to one second after the start, carrying into the next minute from
            // second 59.
            if (endTimeMinute < startTimeMinute || (endTimeMinute == startTimeMinute && endTimeSecond <= startTimeSecond))
            {
                // Setting the end minute and then the second is required. The minute setter resets
                // the second to 0 for values above 9.
                if (startTimeSecond == 59)
                {
                    endTimeMinute = startTimeMinute + 1;
                    endTimeSecond = 0;
                }
                else
                {
                    endTimeMinute = startTimeMinute;
                    endTimeSecond = startTimeSecond + 1;
                }
            }
        }
        /// <summary>
        /// The selection is hidden for one frame, so activating the field does not flash full-text
        /// selection before the caret moves to the end.
        /// </summary>
        private IEnumerator ResetInputFieldCaret(TMP_InputField inputField)
        {
            var color = inputField.selectionColor;
            color.a = 0;
            inputField.selectionColor = color;
            yield return new WaitForEndOfFrame();
            // Moves the caret after the last character, so typing appends to the current value.
            inputField.caretPosition = inputField.text.Length;
            inputField.ForceLabelUpdate();
            color.a = 1;
	        inputField.selectionColor = color;
        }
        /// <summary>
        /// Receives the captured image bytes from CaptureCamera4Bytes. Null bytes save nothing.
        /// </summary>
        private async void CaptureHandler(byte[] bytes)
        {
           string path;
           // The default file name is a timestamp down to the second.
           string fileName = System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");
            if (bytes != null)
            {
                // A null or empty path from the dialog saves nothing.
                path = await DordaTra.LCC.Res.ResUtil.BrowserSaveAsFile(fileName,"Select Path",new[]{App.Const.PNG});
                if (!string.IsNullOrEmpty(path))
                {
                    var saveInfo = new FileInfo(path);
                    fileName = saveInfo.Name.Replace(saveInfo.Extension, string.Empty);
                    //文件已存在，提示覆盖
                    if (File.Exists(path))
                    {
                        // The file is overwritten only after confirmation. File.WriteAllBytes
                        // replaces an existing file, so no delete is needed here.
                        MessageBoxView.ShowWhetherMessage(LocalizationManager.GetTranslation("FILE_OVERWRITTEN"),LocalizationManager.GetTranslation("FILE_OVERWRITE_FILE"),()=>
                        {
                            File.WriteAllBytes(path,bytes);
                            MessageBoxView.ShowPrompt(LocalizationManager.GetTranslation("FILE_SAVED"));
                        });
                        
                    }
                    else
                    {
                        File.WriteAllBytes(path,bytes);
                        MessageBoxView.ShowPrompt(LocalizationManager.GetTranslation("FILE_SAVED"));
                    }
                    
                }
            }
        }

        /// <summary>
        /// Cancel action for the loading view. StopPreview makes the playback loop exit on its next
        /// step. With the status already Editing, neither Preview nor Recording matches there, so
        /// only the cursor snap runs.
        /// </summary>
        void CancelRecord()
        {
            Controller.RecordController.Instance.StopRecord();
            RecordStatus = App.RecordStatus.Editing;
            StopPreview();
            Controller.LoadingController.Instance.CloseLoadingView();
        }
        #region Button Event

        #region 时间轴按钮事件
        void OnAddFrameBtnClickHandler()
        {
            // Each index holds at most one keyframe.
            if (_frameItemDic.TryGetValue(_middleNoniusIndex, out var frameItem))
            {
                //已存在了
                Debugger.Log($"{_middleNoniusIndex} already exist!");
                return;
            }

            frameItem = GenerateFrameItem();
            // Captures the camera's current pose for this keyframe.
            frameItem.CameraPos = App.AppMgr.Instance.CameraPos;
            frameItem.CameraRotation = App.AppMgr.Instance.CameraRotation;
            frameItem.FrameIndex = _middleNoniusIndex;
            frameItem.FixedFrameTime = CalcFixedFrameTime(frameItem.FrameIndex);
            // The frame shares the cursor's parent and local position, so it appears exactly under
            // the cursor.
            frameItem.transform.SetParent(m_MiddleNonius.parent,false);
            frameItem.transform.localPosition = m_MiddleNonius.localPosition;
           
            //保证中间游标永远处于最上层
            m_MiddleNonius.SetAsLastSibling();
            _frameItemDic.Add(_middleNoniusIndex, frameItem);
            //重新计算平滑曲线 
            CalcSmoothCurve();

            // The command stores the frame's data for undo.
            var command = new FrameItemCommand
            {
                OperationType = App.OperationType.Add,
                FrameData = frameItem.FrameData
            };
            _frameItemCommands.Push(command);
        }

        /// <summary>
        /// Deletes the selected keyframe, returns its item to the pool, clears the selection and
        /// pushes an undo command. With no selection it only logs.
        /// </summary>
        void OnDeleteFrameBtnClickHandler()
        {
            if (_selectedFrameIndex.x < 0)
            {
                Debugger.LogRed("未选中任何帧");
                return;
            }
            // A selected index that is no longer in the dictionary is ignored, and the selection
            // stays as it is.
            if (_frameItemDic.TryGetValue(_selectedFrameIndex, out var frameItem))
            {
                Debugger.Log($"删除帧:{_selectedFrameIndex}");
                _frameItemDic.Remove(_selectedFrameIndex);
                // The item goes back to the pool and is reused by GenerateFrameItem.
                ReleaseFrameItem(frameItem);
                _selectedFrameIndex = -Vector2Int.one;
                //重新计算平滑曲线 
                CalcSmoothCurve();

                var command = new FrameItemCommand
                {
                    OperationType = App.OperationType.Delete,
                    FrameData = frameItem.FrameData
                };
                _frameItemCommands.Push(command);
            }
        }
        #endregion

        #region 录制按钮事件

        void OnRecordBtnClickHandler()
        {
            // A path needs at least two keyframes.
            if (_frameItemDic.Count < 2)
            {
                Debugger.LogError("少于两帧，不能录制");
                return;
            }

            RecordStatus = App.RecordStatus.Recording;
            // PlayPreview reads RecordStatus, so the status has to be set to Recording first.
            PlayPreview();
            // CancelRecord is the loading view's cancel action.
            Controller.LoadingController.Instance.OpenLoadingView(LocalizationManager.GetTranslation("RECORD_RECORDING"), App.PivotType.LeftMiddle, CancelRecord);
            // Progress starts at zero, and the playback loop raises it once per second while
            // recording.
            Controller.LoadingController.Instance.progress = 0;
            Controller.LoadingController.Instance.progressTxt = $"{0:0.00}% 0m0s";
        }
        /// <summary>
        /// The capture is delivered to CaptureHandler, which offers a save dialog.
        /// </summary>
        void OnCaptureBtnClickHandler()
        {
            App.AppMgr.Instance.CaptureCamera4Bytes(CaptureHandler);
        }
        /// <summary>
        /// Moves the cursor to the first keyframe and poses the camera there. The content is forced
        /// to scroll if the cursor is near an edge or off screen.
        /// </summary>
        void OnFirstFrameBtnClickHandler()
        {
            if (_frameItemDic.Count > 0)
            {
                var firstFrame = _frameItemDic.First().Value;
                _middleNoniusIndex = firstFrame.FrameIndex;
                FindMiddleNoniusIndexOnGraduationItem();
                ResetAutoUpdateRect();
                UpdateScrollRectPosition();
                Debugger.Log($"OnFirstFrameBtnClickHandler:{_middleNoniusIndex}");
            }
        }
        /// <summary>
        /// Same as the first-frame jump, but using the last keyframe.
        /// </summary>
        void OnLastFrameBtnClickHandler()
        {
            if (_frameItemDic.Count > 0)
            {
                var lastFrame = _frameItemDic.Last().Value;
                _middleNoniusIndex = lastFrame.FrameIndex;
                FindMiddleNoniusIndexOnGraduationItem();
                ResetAutoUpdateRect();
                UpdateScrollRectPosition();
                Debugger.Log($"OnLastFrameBtnClickHandler:{_middleNoniusIndex}");
            }
        }
        /// <summary>
        /// Swaps the play button for pause and enters Preview, which locks editing. It then starts
        /// playback, from the cursor when the cursor is inside the range.
        /// </summary>
        void OnPlayBtnClickHandler()
        {
            if (_frameItemDic.Count < 2)
            {
                Debugger.LogError("少于两帧，不能播放");
                return;
            }
            m_PlayBtn.gameObject.SetActive(false);
            m_PauseBtn.gameObject.SetActive(true);
            RecordStatus = App.RecordStatus.Preview;
            PlayPreview();
        }
        void OnPauseBtnClickHandler()
        {
            m_PlayBtn.gameObject.SetActive(true);
            m_PauseBtn.gameObject.SetActive(false);
            // Pause stops the preview. A later play starts again from the cursor position.
            StopPreview();
        }

        #endregion

        #endregion

        #region MiddleNonius Event
        /// <summary>
        /// Moves the cursor under the fixed root, keeping its world position. Drag positions are
        /// then in root space, and scrolling no longer carries the cursor.
        /// </summary>
        void OnMiddleNoniusBtnPointDownHandler()
        {
            m_MiddleNonius.SetParent(m_NoniusRoot,true);
        }
        /// <summary>
        /// On release, the cursor snaps to the nearest second and the camera moves there.
        /// </summary>
        void OnMiddleNoniusBtnPointUpHandler()
        {
            FindMiddleNoniusOnGraduationItem();
        }
        /// <summary>
        /// pos is applied as a local position under m_NoniusRoot, where pointer down put the
        /// cursor. The camera follows with fractional seconds.
        /// </summary>
        void OnMiddleNoniusBtnDragHandler(Vector3 pos)
        {
            m_MiddleNonius.localPosition = pos;
            FindMiddleNoniusOnGraduationItemRealtime();
        }
        #endregion
        
        #region StartTimeMinuteInputField Event
        /// <summary>
        /// Start minutes run from 0 to 9. Typing '0' then '9' gives 09 and is accepted, while '1'
        /// then '0' would be 10 and is rejected.
        /// </summary>
        private char OnStartTimeMinuteValidateInput(string text, int charIndex, char addedChar)
        {
            Debugger.Log($"OnStartTimeMinuteValidateInput:{text}---{addedChar}");
            // Rejected characters return '\0', which the input field drops.
            if (!char.IsDigit(addedChar) || text.Length >= 2)
            {
                return '\0';
            }
            if (int.TryParse($"{text}{addedChar}",out var value) && value <= 9)
            {
                return addedChar;
            }
            return '\0';
        }
        
        private char OnStartTimeSecondValidateInput(string text, int charIndex, char addedChar)
        {
            Debugger.Log($"OnStartTimeSecondValidateInput:{text}---{addedChar}");
            if (!char.IsDigit(addedChar) || text.Length >= 2)
            {
                return '\0';
            }
            if (int.TryParse($"{text}{addedChar}",out var value) && value <= 59)
            {
                // 09:59 cannot be a start time, which matches VerifyEndTime.
                if (startTimeMinute >= 9 && value >= 59) return '\0';
                return addedChar;
            }
            return '\0';
        }
        
        private char OnEndTimeMinuteValidateInput(string text, int charIndex, char addedChar)
        {
            Debugger.Log($"OnEndTimeMinuteValidateInput:{text}---{addedChar}");
            if (!char.IsDigit(addedChar) || text.Length >= 2)
            {
                return '\0';
            }
            // The end minute accepts values up to 10, meaning up to 10:00.
            if (int.TryParse($"{text}{addedChar}",out var value) && value <= 10)
            {
                // A first 1 may still become 10; VerifyEndTime corrects an end before the start.
                if (startTimeMinute < value || (startTimeMinute == value && startTimeSecond < endTimeSecond) || (text.Length == 0 && value == 1))
                {
                    return addedChar;
                }
            }
            return '\0';
        }
        
        private char OnEndTimeSecondValidateInput(string text, int charIndex, char addedChar)
        {
            Debugger.Log($"OnEndTimeSecondValidateInput:{text}---{addedChar}");
            if (!char.IsDigit(addedChar) || text.Length >= 2)
            {
                return '\0';
            }

            // At 10:00 the seconds are fixed at 0.
            if (endTimeMinute == 10)
            {
                return '\0';
            }
            if (int.TryParse($"{text}{addedChar}",out var value) && value <= 59)
            {
                return addedChar;
            }
            return '\0';
        }
        #endregion
        
        #region Set Time
        
        /// <summary>
        /// Parsing fails on empty text, which leaves the value unchanged. Otherwise the setter runs
        /// VerifyEndTime and the shading is redrawn.
        /// </summary>
        void OnStartTimeMinuteInputFieldEndEditHandler(string value)
        {
            Debugger.Log($"OnStartTimeMinuteInputFieldEndEditHandler:{value}");
            if (int.TryParse(value, out var v))
            {
                startTimeMinute = v;
                RefreshSectionArea();
            }
        }
        void OnStartTimeSecondInputFieldEndEditHandler(string value)
        {
            Debugger.Log($"OnStartTimeSecondInputFieldEndEditHandler:{value}");
            if (int.TryParse(value, out var v))
            {
                startTimeSecond = v;
                RefreshSectionArea();
            }
        }
        void OnEndTimeMinuteInputFieldEndEditHandler(string value)
        {
            Debugger.Log($"OnEndTimeMinuteInputFieldEndEditHandler:{value}");
            if (int.TryParse(value, out var v))
            {
                endTimeMinute = v;
                RefreshSectionArea();
            }
        }
        void OnEndTimeSecondInputFieldEndEditHandler(string value)
        {
            Debugger.Log($"OnEndTimeSecondInputFieldEndEditHandler:{value}");
            if (int.TryParse(value, out var v))
            {
                // Keeps the end at least one second after the start, rolling 60 over into the next
                // minute.
                if (endTimeMinute == startTimeMinute && v <= startTimeSecond)
                {
                    v = startTimeSecond + 1;
                    // A start of 2:59 gives 60 here, which is stored as an end of 3:00. A start of
                    // 2:40 with 30 typed gives 2:41.
                    if (v == 60)
                    {
                        endTimeMinute += 1;
                        v = 0;
                    }
                }
                endTimeSecond = v;
                RefreshSectionArea();
            }
        }
        #endregion
        
        #region 撤销记录
        

        /// <summary>
        /// Undo record. FrameData holds the keyframe after the operation, and its index is how
        /// Revocate finds the item. Previous is filled only for Move and holds the index and pose
        /// from before the move.
        /// </summary>
        public struct FrameItemCommand
        {
            public Model.FrameData FrameData { get; set; }
            public Model.FrameData Previous { get; set; }
            public App.OperationType OperationType { get; set; }

            /// <summary>
            /// Previous is left out of the text.
            /// </summary>
            public override string ToString()
            {
                return $"OperationType:{OperationType},FrameData:{FrameData}";
            }
        }

        #endregion

    }
}
