/*
 * Tracks whether measuring is active and forwards measurement data to and from the scene
 * attributes held by the load manager. ShowMeasure hides the crosshair, opens the measure view and
 * sets the flag. QuitMeasure closes the view, clears the flag and then raises QuitMeasureHandler.
 * TryQuitMeasure quits at once before drawing starts and otherwise asks for confirmation. The data
 * methods only forward to LCCAttrs, with no checks of their own.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using DordaTra.LCC.App;
using DordaTra.LCC.Model;

using I2.Loc;

namespace DordaTra.LCC.UI.Controller
{
    /// <summary>
    /// 测量控制器
    /// </summary>
    public class MeasureController : SingletonMono<MeasureController>
    {
        /// <summary>
        /// 测量类型改变回调
        /// </summary>
        public event Action<MeasureType> OnMeasureTypeChangedHandler;

        /// <summary>
        /// 测量退出回调
        /// </summary>
        public event Action QuitMeasureHandler;

        /// <summary>
        /// Only ShowMeasure and QuitMeasure change this flag, so it follows those calls rather than
        /// whether the view is actually open.
        /// </summary>
        private bool _IsMeasuring = false;
        public bool IsMeasuring => _IsMeasuring;

        void Awake()
        {
            SingletonMono<MeasureController>.Instance = this;
        }

        public void SwitchMeasureType(MeasureType measureType)
        {
            // This only raises the event; the controller itself keeps no current type.
            OnMeasureTypeChangedHandler?.Invoke(measureType);
        }

        public void QuitMeasure()
        {
            BaseView.Close<View.MeasureView>(LayerType.UI);
            _IsMeasuring = false;
            // Subscribers run after the view is closed and the flag is cleared, so they see
            // IsMeasuring as false.
            QuitMeasureHandler?.Invoke();
        }

        public void ShowMeasure()
        {
            CrosspointerController.Instance.HideCrosspointer();
            View.MeasureView.OpenView();
            _IsMeasuring = true;
        }

        public void TryQuitMeasure()
        {
            View.MeasureView view = SingletonMono<UIMgr>.Instance.GetView<View.MeasureView>(LayerType.UI);
            // 开始测量之前 直接退出
            if (view != null && view.IsBeforeDraw)
            {
                QuitMeasure();
            }
            else
            {
                // QuitMeasure is passed as the OK action, so it runs only if the user confirms.
                MessageBoxController.Instance.ShowMessage(MessageBoxType.Whether,
                LocalizationManager.GetTranslation("MEASURE_QUIT"),
                LocalizationManager.GetTranslation("MEASURE_QUIT_TIP"),
                QuitMeasure);
            }
        }

        /// <summary>
        /// 团队共享 获取测量数据
        /// </summary>
        public MeasureData GetMeasureDataByGroupIndex(int groupIndex)
        {
            return LCCCtrlMgr.Instance.LCCAttrs.GetMeasureDataByGroupIndex(groupIndex);
        }

        /// <summary>
        /// 团队共享 更新测量数据
        /// </summary>
        /// <param name="forceAdd">强制新增一组</param>
        public void AddOrReplaceMeasureData(MeasureData target, bool forceAdd = false)
        {
            LCCCtrlMgr.Instance.LCCAttrs.AddOrReplaceMeasureData(target, forceAdd);
        }

        /// <summary>
        /// 团队共享 删除测量数据
        /// </summary>
        public void RemoveMeasureDataByGroupIndex(int groupIndex)
        {
            LCCCtrlMgr.Instance.LCCAttrs.RemoveMeasureDataByGroupIndex(groupIndex);
        }

        /// <summary>
        /// 团队共享 获取所有测量数据
        /// </summary>
        public List<MeasureData> GetAllMeasureData()
        {
            return LCCCtrlMgr.Instance.LCCAttrs.GetAllMeasureData();
        }

        /// <summary>
        /// 获取测量数据
        /// </summary>
        public List<MeasureData> GetMeasureDataByType(MeasureType measureType)
        {
            return LCCCtrlMgr.Instance.LCCAttrs.GetMeasureDataByType(measureType);
        }

        public int GetCurrentGroupIndex()
        {
            return LCCCtrlMgr.Instance.LCCAttrs.GetCurrentGroupIndex();
        }
    }
}
