/*
 * Keeps one MeasurerItem per measurement group in a dictionary keyed by group index, with one of
 * them as the current group that receives scene points. On Start it subscribes to the raycast
 * notification and rebuilds items from every saved MeasureData. ReadyDraw adds a new group
 * numbered one past MeasureController's current index. FinishDraw closes the current group, writes
 * all groups' points back to MeasureController and saves. Item events are relayed through this
 * class's own events, and an item that loses all its points is deleted along with its saved
 * record.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DordaTra.LCC.App;
using DordaTra.LCC.Model;
using DordaTra.Common.Observers;
using DordaTra.Common.Observers.Interfaces;
using DordaTra.Common.Utils;
using DordaTra.LCC.UI.Controller;

namespace DordaTra.LCC.UI.View
{
    public class MeasurerMgr : MonoBehaviour
    {
        [SerializeField]
        MeasurerItem m_MeasurerItemTemplate;

        //测量类型
        MeasureType _measureType = MeasureType.None;

        /// <summary>
        /// Only stores the value; MeasureView sets it before ReadyDraw so new groups take the
        /// current tool type, and RaycastLCCHandler drops points while it is None.
        /// </summary>
        public MeasureType measureType
        {
            get { return _measureType; }
            set
            {
                _measureType = value;
            }
        }

        /// <summary>
        /// Maps group index to item, holding both restored groups and groups drawn in this session.
        /// </summary>
        readonly Dictionary<int, MeasurerItem> _measurerItemDic = new Dictionary<int, MeasurerItem>();

        //当前正执行操作的测量组
        MeasurerItem _currentMeasurerItem = null;

        //当前第几组
        int _currentGroupIndex = 0;

        public event Action<int> onDrawStartHandler;

        public event Action<int, Vector3> onPointSelectedHandler;

        public event Action<bool> onGeometryItemOperationHandler;//几何体开始操作/结束操作

        /// <summary>
        /// True if any group is drawing; false with no groups.
        /// </summary>
        public bool IsDrawing
        {
            get
            {
                bool result = false;
                foreach (var item in _measurerItemDic)
                {
                    result |= item.Value.IsDrawing;
                }
                return result;
            }
        }

        /// <summary>
        /// True if any group is operating; false when there are no groups.
        /// </summary>
        public bool IsOperating
        {
            get
            {
                bool result = false;
                foreach (var item in _measurerItemDic)
                {
                    result |= item.Value.IsOperating;
                }
                return result;
            }
        }

        /// <summary>
        /// With exactly one group this reads the current item; a single group only restored from
        /// saved data, with no current item, counts as drawn.
        /// </summary>
        public bool IsBeforeDraw
        {
            get
            {
                // Having no groups at all counts as before drawing.
                if (_measurerItemDic.Count == 0) return true;
                return _measurerItemDic.Count == 1 && _currentMeasurerItem != null && _currentMeasurerItem.IsBeforeDraw;
            }
        }

        public event Action<int, int> OnShowArchivingHandler;//int1:第几组 int2:第几个

        void Awake()
        {
           
        }

        void Start()
        {
            //监听射线碰撞
            Facade.Instance.RegisterObserver(Const.RAYCAST_LCC, RaycastLCCHandler);

            //转换已有归档数据
            GenerateArchivingMeasuresItems();
        }

        void OnDestroy()
        {
            // The ?. skips the removal when Facade.Instance is null.
            Facade.Instance?.RemoveObserver(Const.RAYCAST_LCC, RaycastLCCHandler);
        }

        void RaycastLCCHandler(INotification arg)
        {
            // Hits that arrive with no tool selected are dropped.
            if (measureType == MeasureType.None) return;

            // The body carries the hit point as a Vector3.
            var notification = arg as Notification<Vector3>;

            Debugger.Log(string.Format("raycast:{0}", notification.Body));

            // Only the current group receives picked points; restored groups are never drawn into,
            // nor is a current group destroyed after losing all its points.
            if (_currentMeasurerItem)
            {
                _currentMeasurerItem.DrawPoint(notification.Body);
            }
        }

        /// <summary>
        /// 生成几何体对象
        /// </summary>
        public void ReadyDraw()
        {
           

            // For example, if MeasureController reports 3, the new group is 4; the Dictionary.Add
            // below requires that this index is not already a key.
            _currentGroupIndex = SingletonMono<MeasureController>.Instance.GetCurrentGroupIndex() + 1;
            _currentMeasurerItem = GenerateMeasuresItem(_currentGroupIndex);
            // Owner, type and empty handler are set before the item's own ReadyDraw call.
            _currentMeasurerItem.MeasurerMgr = this;
            _currentMeasurerItem.MeasureType = measureType;
            // Only groups created here or restored in Start get this handler, which deletes the
            // group once its last point is gone.
            _currentMeasurerItem.OnPointsEmptyHandler += OnMeasurerItemPointsEmptyHandler;

            _currentMeasurerItem.ReadyDraw();
            // The group has no MeasureData yet; one is created on the next FinishDraw through
            // UpdateMeasureDatas.
            _measurerItemDic.Add(_currentGroupIndex, _currentMeasurerItem);
        }

        void OnMeasurerItemPointsEmptyHandler(int groupIndex)
        {
            DeleteMeasurerItem(groupIndex);
        }

        /// <summary>
        /// 完成本次绘制
        /// </summary>
        public void FinishDraw()
        {
            // With no current group nothing is stored; the Unity object test also treats a
            // destroyed item as absent.
            if (_currentMeasurerItem)
            {
                _currentMeasurerItem.FinishDraw();
                // Rewrites every group, not only the current one, then saves once.
                UpdateMeasureDatas();
            }

        }

        /// <summary>
        /// 退出绘制
        /// </summary>
        public void QuitDraw()
        {
            // Clears only the scene objects; saved MeasureData records stay in MeasureController.
            _currentGroupIndex = 0;
            foreach (var item in _measurerItemDic)
            {
                Destroy(item.Value.gameObject);
            }
            _measurerItemDic.Clear();

            measureType = MeasureType.None;
        }

        /// <summary>
        /// Removes the saved record and saves even when no item exists for the index.
        /// </summary>
        void DeleteMeasurerItem(int groupIndex)
        {
            Debugger.Log(string.Format("delete measurer item:{0}", groupIndex));

            if(_measurerItemDic.TryGetValue(groupIndex,out MeasurerItem measurerItem))
            {
                Destroy(measurerItem.gameObject);
                _measurerItemDic.Remove(groupIndex);
            }

            SingletonMono<MeasureController>.Instance.RemoveMeasureDataByGroupIndex(groupIndex);

            SingletonMono<LCCCtrlMgr>.Instance.SaveLCCAtts();
        }

        /// <summary>
        /// False when the group is unknown; otherwise the item's own result.
        /// </summary>
        public bool DeleteLine(int groupIndex, int index)
        {
          if(_measurerItemDic.TryGetValue(groupIndex,out MeasurerItem measurerItem))
            {
               return measurerItem.DeleteLine(index);
            }
            return false;
        }

        public bool DeletePolygon(int groupIndex)
        {
            if(_measurerItemDic.TryGetValue(groupIndex,out MeasurerItem measurerItem))
            {
                // The item is destroyed and dropped with its saved record, as an emptied group is.
                DeleteMeasurerItem(groupIndex);
                return true;
            }
            return false;
        }

        public void ShowArchiving(int groupIndex,int index)
        {
            OnShowArchivingHandler?.Invoke(groupIndex,index);
        }

        public void RefreshLineColor(int groupIndex, MeasureData measureData)
        {
            if (_measurerItemDic.TryGetValue(groupIndex, out MeasurerItem measurerItem))
            {
                measurerItem.LineColor = string.IsNullOrEmpty(measureData.description) ? Color.white : new Color(0, 0.8666667f, 0.4509804f);
            }
        }

        public void CancelOperation(int groupIndex, int index)
        {
            if (_measurerItemDic.TryGetValue(groupIndex, out MeasurerItem measurerItem))
            {
                measurerItem.CancelOperation(index);
            }
        }

        void UpdateMeasureDatas()
        {
            foreach (var item in _measurerItemDic)
            {
                var measureData = SingletonMono<MeasureController>.Instance.GetMeasureDataByGroupIndex(item.Key);
                if (measureData != null)
                {
                    // The record's points are replaced by the item's current points before
                    // anything is stored.
                    measureData.pos = item.Value.RightHandPoints;
                    var pos = measureData.pos;
                    // An existing record is stored again only when it still has at least one
                    // point.
                    if (pos != null && pos.Count > 0)
                    {
                        SingletonMono<MeasureController>.Instance.AddOrReplaceMeasureData(measureData, false);
                    }
                }
                else
                {
                    //新添加
                    measureData = new MeasureData()
                    {
                        group = item.Key,
                        pos = item.Value.RightHandPoints
                    };
                    // The type comes from the item, so a new area group is recorded as area.
                    measureData.SetMeasureType(item.Value.MeasureType);
                    // New groups are recorded even with no points yet, passing true where existing
                    // records pass false.
                    SingletonMono<MeasureController>.Instance.AddOrReplaceMeasureData(measureData, true);
                }
            }

            //保存lccatts
            SingletonMono<LCCCtrlMgr>.Instance.SaveLCCAtts();
        }

        MeasurerItem GenerateMeasuresItem(int groupIndex)
        {
            Debugger.Log(string.Format("当前第：{0}组", groupIndex));

            // Each group is a copy of the serialized template; GenerateCopy receives this
            // transform.
            MeasurerItem measurerItem = m_MeasurerItemTemplate.gameObject.GenerateCopy<MeasurerItem>(transform);
            measurerItem.GroupIndex = groupIndex;
            // New and restored items get the same relay subscriptions.
            measurerItem.OnDrawStartHandler += OnMeasurerItemDrawStartHandler;
            measurerItem.OnPointSelectedHandler += OnMeasurerItemPointSelectedHandler;
            measurerItem.OnGeometryItemOperationHandler += OnGeometryItemOperationHandler;
            return measurerItem;
        }

        void GenerateArchivingMeasuresItems()
        {
            // Runs once from Start; each saved record becomes an item keyed by its group, so group
            // values must be distinct for Add to succeed.
            var measureDatas = SingletonMono<MeasureController>.Instance.GetAllMeasureData();
            if (measureDatas != null && measureDatas.Count>0)
            {
                for (int i=0,length=measureDatas.Count;i<length;i++)
                {
                    MeasureData md = measureDatas[i];
                    {
                        MeasurerItem measurerItem = GenerateMeasuresItem(md.group);
                        measurerItem.MeasurerMgr = this;
                        measurerItem.MeasureType = md.GetMeasureType();
                        measurerItem.OnPointsEmptyHandler += OnMeasurerItemPointsEmptyHandler;

                        // Restored items are drawn from their saved points and do not become the
                        // current group.
                        measurerItem.DrawRightHandPoints(md.pos);
                        // White for an empty description and the marked colour otherwise, matching
                        // RefreshLineColor.
                        measurerItem.LineColor = string.IsNullOrEmpty(md.description) ? Color.white : new Color(0, 0.8666667f, 0.4509804f);
                        _measurerItemDic.Add(md.group, measurerItem);
                    }
                }
            }
        }

        /// <summary>
        /// Relays the start (true) and end (false) of an item operation; MeasureView hides or shows
        /// the crosspointer in response.
        /// </summary>
        void OnGeometryItemOperationHandler(bool status)
        {
            onGeometryItemOperationHandler?.Invoke(status);
        }

        void OnMeasurerItemDrawStartHandler(int groupIndex)
        {
            onDrawStartHandler?.Invoke(groupIndex);
        }

        void OnMeasurerItemPointSelectedHandler(int index, Vector3 point)
        {
            onPointSelectedHandler?.Invoke(index, point);
        }
    }
}
