/*
 * Drives the measuring panel. Every tool change, whether distance, area or none, goes through the
 * measureType setter. The setter toggles the button highlights, LCCCtrlMgr raycasting, AppMgr UI
 * scrolling, the crosspointer and a per-frame right-click listener, then has MeasurerMgr finish
 * the group being drawn and start a new one. MeasurerMgr reports item operations, which hide or
 * show the crosspointer, and requests to edit a saved group's description, which open the
 * archiving panel. That panel disables camera control until OK or Cancel, both of which end the
 * item operation and reset the stored group and item indices to -1. Start selects the distance
 * tool.
 */
using System.Collections;
using UnityEngine;
using Transform = UnityEngine.Transform;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DordaTra.LCC.App;
using DordaTra.LCC.UI.Controller;
using DordaTra.LCC.Model;

namespace DordaTra.LCC.UI.View
{
    /// <summary>
    /// 测量工具类
    /// </summary>
    public class MeasureView : BaseView
    {
        /// <summary>
        /// Used both by OpenView and by the uiPath override, so both name the same resource.
        /// </summary>
        public const string PATH = "ui/measure/measure_view";

        /// <summary>
        /// Pointer enter and exit on this area show or hide the crosspointer, but only while a tool
        /// is active.
        /// </summary>
        [SerializeField]
        Hover m_Hover;

        [SerializeField]
        GameObject m_TipGO;

        [SerializeField]
        GameObject m_MeasureGO;
        [SerializeField]
        Button m_MeasureDistanceBtn;
        /// <summary>
        /// Background behind the distance button; it stays visible in the None state as well, and
        /// only the area tool hides it.
        /// </summary>
        [SerializeField]
        Image m_MeasureDistanceBgImg;

        [SerializeField]
        Button m_MeasureAreaBtn;
        [SerializeField]
        Image m_MeasureAreaBgImg;

        [SerializeField]
        Button m_EmptyBtn;

        /// <summary>
        /// Owns the measurement groups; this view sets its type, tells it when to finish and start
        /// drawing, and listens to its events.
        /// </summary>
        [SerializeField]
        MeasurerMgr m_MeasurerMgr;

        /// <summary>
        /// Panel for editing a saved group's description; ShowArchivingHandler opens it and OK or
        /// Cancel closes it.
        /// </summary>
        [SerializeField]
        Transform m_ArchivingRoot;

        [SerializeField]
        InputField m_DescriptionIF;

        [SerializeField]
        Button m_CancelBtn;
        [SerializeField]
        Button m_OKBtn;

        /// <summary>
        /// Starts at None, so the distance handler called from Start counts as a real change and
        /// runs the full Distance setup.
        /// </summary>
        MeasureType _measureType = MeasureType.None;

        public static MeasureView OpenView()
        {
           return Open<MeasureView>(PATH,LayerType.UI);
        }

        /// <summary>
        /// Tool changes should go through this setter; assigning the field directly would skip the
        /// raycast, scrolling, coroutine and crosspointer updates below.
        /// </summary>
        public MeasureType measureType
        {
            get { return _measureType; }
            set
            {
                // Re-selecting the same tool does nothing, except that None is still forwarded to
                // MeasureController, so closing while already idle still notifies it.
                if (value == _measureType)
                {
                    if (value == MeasureType.None)
                    {
                        SingletonMono<MeasureController>.Instance.SwitchMeasureType(_measureType);
                    }
                    return;
                }

                Debugger.Log(string.Format("MeasureType:{0} ---> {1}", _measureType, value));

                _measureType = value;

                // Set before FinishDraw and ReadyDraw below, because ReadyDraw copies this type
                // into the new group; switching from Distance to Area thus finishes the distance
                // group and opens an area group.
                m_MeasurerMgr.measureType = _measureType;


                switch (_measureType)
                {
                    case MeasureType.None:
                        {
                            m_MeasureDistanceBgImg.gameObject.SetActive(true);
                            m_MeasureAreaBgImg.gameObject.SetActive(false);

                            // Turns raycasting and UI scrolling off again; both tool cases below
                            // turn them on.
                            SingletonMono<LCCCtrlMgr>.Instance.Raycastable = false;
                            SingletonMono<AppMgr>.Instance.ScrollOnUI = false;

                            // Stopping by name works because the coroutine is always started with
                            // the same string; the coroutine also ends itself once it reads None.
                            StopCoroutine("MouseListenerCoroutine");

                            HideCrosspointer();
                            break;
                        }
                    case MeasureType.Distance:
                        {
                            //切换测距工具
                            m_MeasureDistanceBgImg.gameObject.SetActive(true);
                            m_MeasureAreaBgImg.gameObject.SetActive(false);

                            SingletonMono<LCCCtrlMgr>.Instance.Raycastable = true;
                            SingletonMono<AppMgr>.Instance.ScrollOnUI = true;

                            // Stopping before starting keeps exactly one listener running when
                            // switching between the two tools.
                            StopCoroutine("MouseListenerCoroutine");
                            StartCoroutine("MouseListenerCoroutine");

                            ShowCrosspointerDelay();

                            // Finishing first stores the group in progress, then ReadyDraw opens a
                            // fresh group with the next index.
                            m_MeasurerMgr.FinishDraw();
                            m_MeasurerMgr.ReadyDraw();
                            break;
                        }
                    case MeasureType.Area:
                        {
                            //切换测面积工具
                            m_MeasureDistanceBgImg.gameObject.SetActive(false);
                            m_MeasureAreaBgImg.gameObject.SetActive(true);

                            SingletonMono<LCCCtrlMgr>.Instance.Raycastable = true;
                            SingletonMono<AppMgr>.Instance.ScrollOnUI = true;

                            StopCoroutine("MouseListenerCoroutine");
                            StartCoroutine("MouseListenerCoroutine");

                            ShowCrosspointerDelay();

                            m_MeasurerMgr.FinishDraw();

                            m_MeasurerMgr.ReadyDraw();
                            break;
                        }
                    default:
                        break;
                }

                // Reached only on an actual change, after all local state has been updated.
                SingletonMono<MeasureController>.Instance.SwitchMeasureType(_measureType);
            }
        }

        /// <summary>
        /// True when nothing has been drawn yet: always in None, otherwise as MeasurerMgr judges
        /// it.
        /// </summary>
        public bool IsBeforeDraw
        {
            get
            {
                switch (_measureType)
                {
                    case MeasureType.None:
                        return true;
                    case MeasureType.Distance:
                        return m_MeasurerMgr.IsBeforeDraw;
                    case MeasureType.Area:
                        return m_MeasurerMgr.IsBeforeDraw;
                    default:
                        return true;
                }
            }
        }

        public override string uiPath
        {
            get
            {
                return PATH;
            }
        }

        /// <summary>
        /// Subscribes every UI and MeasurerMgr event, then selects the distance tool, which also
        /// shows the tip because it has not been shown yet.
        /// </summary>
        void Start()
        {
            m_TipGO.SetActive(false);

            HideCrosspointer();

            m_MeasureDistanceBtn.onClick.AddListener(OnMeasureDistanceBtnClickHandler);
            m_MeasureAreaBtn.onClick.AddListener(OnMeasureAreaBtnClickHandler);
            m_EmptyBtn.onClick.AddListener(OnEmptyBtnClickHandler);

            m_Hover.onPointerEnter.AddListener(OnPointEnterHandler);
            m_Hover.onPointerExit.AddListener(OnPointExitHandler);

            m_MeasurerMgr.onDrawStartHandler += OnDrawStartHandler;
            m_MeasurerMgr.onPointSelectedHandler += OnPointSelectedHandler;
            m_MeasurerMgr.onGeometryItemOperationHandler += OnGeometryItemOperationHandler;
            m_MeasurerMgr.OnShowArchivingHandler += ShowArchivingHandler;

            m_DescriptionIF.onValidateInput += OnDescriptionValidateInput;

            m_CancelBtn.onClick.AddListener(OnCancelBtnClickHandler);
            m_OKBtn.onClick.AddListener(OnOKBtnClickHandler);

            //默认切换到距离测量
            OnMeasureDistanceBtnClickHandler();
        }

        /// <summary>
        /// Removes each of the twelve subscriptions made in Start, one for one.
        /// </summary>
        void OnDestroy()
        {
            m_MeasureDistanceBtn.onClick.RemoveListener(OnMeasureDistanceBtnClickHandler);
            m_MeasureAreaBtn.onClick.RemoveListener(OnMeasureAreaBtnClickHandler);
            m_EmptyBtn.onClick.RemoveListener(OnEmptyBtnClickHandler);

            m_Hover.onPointerEnter.RemoveListener(OnPointEnterHandler);
            m_Hover.onPointerExit.RemoveListener(OnPointExitHandler);

            m_MeasurerMgr.onDrawStartHandler -= OnDrawStartHandler;
            m_MeasurerMgr.onPointSelectedHandler -= OnPointSelectedHandler;
            m_MeasurerMgr.onGeometryItemOperationHandler -= OnGeometryItemOperationHandler;
            m_MeasurerMgr.OnShowArchivingHandler -= ShowArchivingHandler;

            m_DescriptionIF.onValidateInput -= OnDescriptionValidateInput;
            m_CancelBtn.onClick.RemoveListener(OnCancelBtnClickHandler);
            m_OKBtn.onClick.RemoveListener(OnOKBtnClickHandler);
        }

        /// <summary>
        /// Time of the last right-button press, compared on release to tell a click from a hold.
        /// </summary>
        float _pressDownTime = 0;

        /// <summary>
        /// Set only by ShowTip and never cleared, so the tip appears at most once per view
        /// instance.
        /// </summary>
        bool _tipShowed = false;

        void Update()
        {
            // Any held left button dismisses the tip, including the first click into the scene.
            if (Input.GetMouseButton(0))
            {
                HideTip();
                
            }
        }

        /// <summary>
        /// Returning '\0' makes the InputField drop the character, so input stops at 500
        /// characters: at 499 one more is accepted, and at 500 the next is refused.
        /// </summary>
        char OnDescriptionValidateInput(string text, int charIndex, char addedChar)
        {
            if (text.Length >= 500)
            {
                return '\0';
            }
            return addedChar;
        }

        void OnDrawStartHandler(int groupIndex)
        {
        }

        /// <summary>
        /// Only logs; index and point arrive through MeasurerMgr's relay of the item event.
        /// </summary>
        void OnPointSelectedHandler(int index, Vector3 point)
        {
            Debugger.Log(string.Format("第{0}个点,位置：{1}", index, point));
        }

        /// <summary>
        /// True means an item operation began, so the crosspointer is hidden; false brings it back
        /// after the default 0.5 second delay.
        /// </summary>
        void OnGeometryItemOperationHandler(bool status)
        {
            if (status)
            {
                HideCrosspointer();
            }
            else
            {
                ShowCrosspointerDelay();
            }
        }

        /// <summary>
        /// 展示归档测量工具
        /// </summary>
        void ShowArchivingHandler(int groupIndex, int index)
        {
            // Camera control stays off while the panel is open and is turned back on by OK, Cancel
            // or OnClose.
            SingletonMono<AppMgr>.Instance.CameraOperateEnable = false;

            // Kept so OK and Cancel can tell MeasurerMgr which group and item to end the operation
            // on.
            _currentArchivingGroupIndex = groupIndex;
            _currentArchivingIndex = index;

            m_ArchivingRoot.gameObject.SetActive(true);

            // A group without a saved record opens with an empty description.
            var measureData = SingletonMono<MeasureController>.Instance.GetMeasureDataByGroupIndex(groupIndex);

            if(measureData!=null)
            {
                m_DescriptionIF.text = measureData.description;
            }
            else
            {
                m_DescriptionIF.text = string.Empty;
            }
        }

        public override void OnClose()
        {
            // The group being drawn is finished and saved first; closing then routes through
            // measureType so the raycast, scrolling and coroutine teardown in the None case
            // always runs.
            m_MeasurerMgr.FinishDraw();
            measureType = MeasureType.None;

            SingletonMono<AppMgr>.Instance.CameraOperateEnable = true;
        }

        #region 准星面板

        /// <summary>
        /// The delay in seconds goes straight to CrosspointerController; hovering uses 0 instead.
        /// </summary>
        void ShowCrosspointerDelay(float delay=0.5f)
        {
            SingletonMono<CrosspointerController>.Instance.ShowCrosspointer(delay);
        }

        void HideCrosspointer()
        {
            SingletonMono<CrosspointerController>.Instance.HideCrosspointer();
        }
        #endregion

        #region 鼠标监听
        /// <summary>
        /// Polls the right mouse button once per frame while a tool is active; a short right click
        /// finishes the current shape and starts the next group.
        /// </summary>
        IEnumerator MouseListenerCoroutine()
        {
            while (true)
            {
                // Reads the property, so any path to None, including OnClose, also ends the loop.
                if (measureType == MeasureType.None) yield break;

                // Right clicks are ignored while any group is operating, so finishing a shape
                // cannot interrupt an edit.
                if (!m_MeasurerMgr.IsOperating)
                {
                    if (Input.GetMouseButtonDown(1))
                    {
                        // The press time is recorded only while no group is operating.
                        _pressDownTime = Time.time;
                    }

                    // Hold time decides the outcome. A press at 3.00 and a release at 3.15 give
                    // 0.15 seconds, which counts as a click only if it is under
                    // Const.CLICK_INTERVAL_MAX; longer holds do nothing.
                    if (Input.GetMouseButtonUp(1))
                    {
                        //右键单击
                        if (Time.time - _pressDownTime < Const.CLICK_INTERVAL_MAX)
                        {
                            // Same finish-then-ready pair as a tool switch, keeping the current
                            // tool type.
                            m_MeasurerMgr.FinishDraw();
                            m_MeasurerMgr.ReadyDraw();
                        }
                    }
                }

                yield return null;
            }
        }

        void ShowTip()
        {
            m_TipGO.SetActive(true);
            _tipShowed = true;
        }

        void HideTip()
        {
            // Checks first so that holding the left button does not call SetActive every frame.
            if (m_TipGO.activeInHierarchy)
            {
                m_TipGO.SetActive(false);
            }
        }

        #endregion

        #region Listener

        /// <summary>
        /// Shared by the distance button and Start; the tip only shows on the first tool selection.
        /// </summary>
        void SwitchDistanceMeasureType()
        {
            measureType = MeasureType.Distance;

            if (!_tipShowed)
            {
                ShowTip();
            }
        }

        void SwitchAreaMeasureType()
        {
            measureType = MeasureType.Area;

            if (!_tipShowed)
            {
                ShowTip();
            }
        }

        void OnPointEnterHandler(PointerEventData eventData)
        {
            // With no tool selected, the crosspointer stays hidden whatever is hovered.
            if (measureType == MeasureType.None) return;

            // Zero delay shows it at once on entering, unlike the delayed show after a tool
            // switch.
            SingletonMono<CrosspointerController>.Instance.ShowCrosspointer(0f);
        }

        void OnPointExitHandler(PointerEventData eventData)
        {
            if (measureType == MeasureType.None) return;

            SingletonMono<CrosspointerController>.Instance.HideCrosspointer();
        }

        void OnMeasureDistanceBtnClickHandler()
        {
            // Clicking the tool that is already active does nothing, so the group being drawn is
            // not finished.
            switch (measureType)
            {
                case MeasureType.None:
                case MeasureType.Area:
                    SwitchDistanceMeasureType();
                    break;
                case MeasureType.Distance:
                default:
                    break;
            }
        }

        void OnMeasureAreaBtnClickHandler()
        {
            switch (measureType)
            {
                case MeasureType.None:
                case MeasureType.Distance:
                    SwitchAreaMeasureType();
                    break;
                case MeasureType.Area:
                default:
                    break;
            }
        }

        /// <summary>
        /// In None this button closes the view; with a tool active it only brings the crosspointer
        /// back after the delay.
        /// </summary>
        void OnEmptyBtnClickHandler()
        {
            switch (measureType)
            {
                case MeasureType.None:
                    Close();
                    return;
                case MeasureType.Distance:
                case MeasureType.Area:
                    break;
                default:
                    return;
            }

            ShowCrosspointerDelay();

        }
        /// <summary>
        /// -1 means no archiving panel is open; ShowArchivingHandler sets both.
        /// </summary>
        int _currentArchivingGroupIndex = -1;
        int _currentArchivingIndex = -1;
        /// <summary>
        /// Writes the edited description back, recolours the group's line and saves, then closes
        /// the panel as Cancel does; if the group has no saved record, only the closing steps run.
        /// </summary>
        void OnOKBtnClickHandler()
        {
            var measureData = SingletonMono<MeasureController>.Instance.GetMeasureDataByGroupIndex(_currentArchivingGroupIndex);
            if (measureData != null)
            {
                measureData.description = m_DescriptionIF.text;
                // An empty description turns the line white; any text gives it the marked colour.
                m_MeasurerMgr.RefreshLineColor(_currentArchivingGroupIndex, measureData);

                // Passes false here, whereas MeasurerMgr passes true when it creates a new record.
                SingletonMono<MeasureController>.Instance.AddOrReplaceMeasureData(measureData, false);

                //保存lccatts
                SingletonMono<LCCCtrlMgr>.Instance.SaveLCCAtts();
            }

            // Ends the operation on the item the panel was opened for, using the indices stored
            // when it opened.
            m_MeasurerMgr.CancelOperation(_currentArchivingGroupIndex, _currentArchivingIndex);

            _currentArchivingGroupIndex = -1;
            _currentArchivingIndex = -1;

            m_DescriptionIF.text = string.Empty;

            m_ArchivingRoot.gameObject.SetActive(false);

            SingletonMono<AppMgr>.Instance.CameraOperateEnable = true;
        }

        /// <summary>
        /// Discards the edit: the typed text is cleared without being stored, and the saved record
        /// stays unchanged.
        /// </summary>
        void OnCancelBtnClickHandler()
        {
            m_MeasurerMgr.CancelOperation(_currentArchivingGroupIndex, _currentArchivingIndex);

            _currentArchivingGroupIndex = -1;
            _currentArchivingIndex = -1;
            m_DescriptionIF.text = string.Empty;

            m_ArchivingRoot.gameObject.SetActive(false);

            SingletonMono<AppMgr>.Instance.CameraOperateEnable = true;
        }
        #endregion
    }
}
