/*
 * Draws one measurement over the 3D view as UI items: either a distance polyline or an area
 * polygon, with a marker per point, a line per edge and length or area labels. Points arrive from
 * clicks through DrawExecutor or as replayed sets through DrawFixedPointExecutor. ReadyDraw must
 * set Waiting first, and FinishDraw drops the trailing mouse-following line or closes the polygon.
 * While Drawing, a coroutine drags that line after the mouse and Update reprojects points each
 * frame; once Complete, camera events hide or reproject them. Shared integer keys tie points,
 * lines and labels together, and hovering a label opens an operation panel for delete or archive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DordaTra.Common.Utils;
using DordaTra.LCC.App;
using DordaTra.LCC.UI.Controller;

namespace DordaTra.LCC.UI.View
{
    /// <summary>
    /// 测量元素管理
    /// </summary>
    public class MeasurerItem : MonoBehaviour
    {
        #region 元素

        /// <summary>
        /// Point markers keyed by point index. GeneratePoint adds them and ClearOnePoint removes
        /// them together with the stored world point.
        /// </summary>
        private readonly Dictionary<int, PointItem> _pointItemDic = new Dictionary<int, PointItem>();

        /// <summary>
        /// Line segments keyed by line index. The line with index k normally joins point k to point
        /// k+1; the polygon's closing edge built in FinishDraw instead ends at point 0.
        /// </summary>
        private readonly Dictionary<int, LineItem> _lineItemDic = new Dictionary<int, LineItem>();

        /// <summary>
        /// Edge length labels keyed by the line index of the segment they measure. The polygon's
        /// area label is not stored here; it lives in _polygonAreaNumberItem.
        /// </summary>
        private readonly Dictionary<int, NumberItem> _numberItemDic = new Dictionary<int, NumberItem>();

        /// <summary>
        /// World positions of placed points keyed by point index. Keys are assigned consecutively
        /// from 0 while drawing, which is what lets the area code read _pointDic[0] through
        /// _pointDic[Count-1] by key.
        /// </summary>
        private readonly Dictionary<int, Vector3> _pointDic = new Dictionary<int, Vector3>();

        /// <summary>
        /// Latest UI-space position for each point index, filled by reprojection or by
        /// HidePointsOnCanvas and applied to markers, lines and the polygon by UpdateCanvasPos.
        /// </summary>
        private readonly Dictionary<int, Vector3> _canvasPosDic = new Dictionary<int, Vector3>();

        /// <summary>
        /// World points from DrawRightHandPoints that were not all facing the camera when supplied;
        /// Update retries them through TryDrawWaitingPoints while the state is None.
        /// </summary>
        private readonly List<Vector3> _waitingDrawPoints = new List<Vector3>();

        #endregion

        #region 面板

        /// <summary>
        /// Parent of every generated marker, line, polygon and label. RecalcPointsPosOnCanvas
        /// deactivates it as a whole when no point lies inside the camera frustum.
        /// </summary>
        [SerializeField] private Transform m_Root;

        [SerializeField] private PointItem m_PointItemTemplate;
        [SerializeField] private LineItem m_LineItemTemplate;
        [SerializeField] private PolygonItem m_PolygonItemTemplate;
        [SerializeField] private NumberItem m_NumberItemTemplate;
        /// <summary>
        /// Shared panel shown while a segment or the polygon is selected. Its archive, delete and
        /// cancel events are routed back into this component in Start.
        /// </summary>
        [SerializeField] private OperationItem m_OperationItem;

        /// <summary>
        /// Raised with GroupIndex when the first point of an interactive measurement is placed.
        /// </summary>
        public event Action<int> OnDrawStartHandler;
        /// <summary>
        /// Raised with the point index and world position for each interactively placed point.
        /// Points replayed through DrawFixedPointExecutor do not raise it.
        /// </summary>
        public event Action<int, Vector3> OnPointSelectedHandler;
        /// <summary>
        /// Raised with GroupIndex when no stored points remain, and also when the polygon is
        /// deleted through ClearPolygon.
        /// </summary>
        public event Action<int> OnPointsEmptyHandler;
        /// <summary>
        /// Raised with true when the operation panel opens on a segment or polygon, and with false
        /// when it closes after a cancel or delete.
        /// </summary>
        public event Action<bool> OnGeometryItemOperationHandler;

        #endregion

        #region 属性

        /// <summary>
        /// Lifecycle of one measurement. None is idle and also marks queued waiting points; Waiting
        /// accepts the first point; Drawing accepts further points and follows the mouse; Complete
        /// ignores new points and reacts to camera events.
        /// </summary>
        private enum DrawStatus
        {
            None = 0,
            Waiting = 1,
            Drawing = 2,
            Complete = 3,
        }

        public MeasurerMgr MeasurerMgr { get; set; }

        public MeasureType MeasureType { get; set; }

        private LineItem _currentLineItem;
        private PolygonItem _currentPolygonItem;
        private NumberItem _polygonAreaNumberItem;
        /// <summary>
        /// Next point index to assign. After a point is placed and the counter increments, it
        /// equals the endIndex of the current dashed line (start + 1), which is why
        /// SyncCurrentPointPos moves that line end using _pointIndex.
        /// </summary>
        private int _pointIndex;
        private int _lineIndex;
        /// <summary>
        /// World position of the previously placed point. Each new point measures its edge length
        /// from here.
        /// </summary>
        private Vector3 _lastPoint;
        /// <summary>
        /// True only while the operation panel is open for a segment or polygon.
        /// </summary>
        private bool _isOperating;

        private DrawStatus _drawStatus;

        /// <summary>
        /// Private wrapper that ignores assignments of the current value and logs each real
        /// transition.
        /// </summary>
        private DrawStatus drawStatus
        {
            get => _drawStatus;
            set
            {
                if (_drawStatus == value) return;
                Debugger.Log($"{_drawStatus} ===> {value}");
                _drawStatus = value;
            }
        }

        public bool IsDrawing => drawStatus == DrawStatus.Drawing;

        public bool IsOperating => _isOperating;

        /// <summary>
        /// True until a point marker exists, that is, before the first point or after ResetItem.
        /// </summary>
        public bool IsBeforeDraw => _pointItemDic.Count == 0;

        /// <summary>
        /// Builds a fresh list on each read, converting every stored world point with
        /// WorldToLCCObjectSpace. This is the counterpart of the LCCObjectToWorldSpace call in
        /// DrawRightHandPoints. Order follows dictionary enumeration.
        /// </summary>
        public List<float[]> RightHandPoints
        {
            get
            {
                var rightPoints = new List<float[]>(_pointDic.Count);
                foreach (var pair in _pointDic)
                {
                    var point = LCCCtrlMgr.Instance.WorldToLCCObjectSpace(pair.Value).ToArray();
                    rightPoints.Add(point);
                }

                return rightPoints;
            }
        }

        private Color _lineColor = Color.white;

        /// <summary>
        /// Setting the colour recolours every existing line at once. Lines created later read
        /// _lineColor in GenerateLineItem.
        /// </summary>
        public Color LineColor
        {
            get => _lineColor;
            set
            {
                _lineColor = value;
                foreach (var pair in _lineItemDic) pair.Value.color = value;
            }
        }

        #endregion

        #region 生命周期

        /// <summary>
        /// Each subscription made here is removed in OnDestroy with the same handler.
        /// </summary>
        void Start()
        {
            m_OperationItem.OnArchivingHandler += OnArchivingHandler;
            m_OperationItem.OnDeleteHandler += OnDeleteHandler;
            m_OperationItem.OnCancelHandler += OnCancelHandler;

            AppMgr.Instance.OnCameraSetHandler += CameraSetHandler;
            AppMgr.Instance.OnCameraOperateHandler += CameraOperateHandler;

            ToolBarController.Instance.MeasurementUnitCategoryChangeHandler += RefreshMeasureUnit;
        }

        private void OnDestroy()
        {
            m_OperationItem.OnArchivingHandler -= OnArchivingHandler;
            m_OperationItem.OnDeleteHandler -= OnDeleteHandler;
            m_OperationItem.OnCancelHandler -= OnCancelHandler;

            AppMgr.Instance.OnCameraSetHandler -= CameraSetHandler;
            AppMgr.Instance.OnCameraOperateHandler -= CameraOperateHandler;

            ToolBarController.Instance.MeasurementUnitCategoryChangeHandler -= RefreshMeasureUnit;
        }

        #endregion

        #region 事件

        /// <summary>
        /// Only completed measurements react to camera events; while drawing, Update already
        /// reprojects every frame. A camera set moves every point's UI position off screen through
        /// HidePointsOnCanvas.
        /// </summary>
        private void CameraSetHandler()
        {
            if (drawStatus != DrawStatus.Complete) return;
            HidePointsOnCanvas();
        }

        /// <summary>
        /// After completion, camera movement reprojects the points into UI space and redraws lines
        /// and polygon.
        /// </summary>
        private void CameraOperateHandler()
        {
            if (drawStatus != DrawStatus.Complete) return;
            RecalcPointsPos();
        }

        /// <summary>
        /// Updates the unit of every edge label, and of the area label when this item measures
        /// area.
        /// </summary>
        private void RefreshMeasureUnit(MeasurementUnitCategory measurementUnitCategory)
        {
            foreach (var pair in _numberItemDic) pair.Value.RefreshMeasureUnit(measurementUnitCategory);
            if (MeasureType == MeasureType.Area && _polygonAreaNumberItem != null)
                _polygonAreaNumberItem.RefreshMeasureUnit(measurementUnitCategory);
        }

        #endregion

        #region 公开接口

        /// <summary>
        /// 组合索引
        /// </summary>
        public int GroupIndex { get; set; } = -1;

        /// <summary>
        /// 重置
        /// </summary>
        public void ResetItem()
        {
            // Destroys every generated UI object and empties all maps and counters, so a later
            // ReadyDraw starts from a blank measurement. GroupIndex goes back to -1 as well.
            _isOperating = false;
            // Set to None before clearing so Update does not re-project stale points. Queued
            // waiting points are dropped too, so they are not drawn into the cleared item.
            drawStatus = DrawStatus.None;
            _waitingDrawPoints.Clear();

            _pointIndex = 0;
            _lineIndex = 0;
            _lastPoint = Vector3.zero;
            GroupIndex = -1;

            // The current line is only dropped here, not destroyed, because it is also in
            // _lineItemDic and is destroyed by the loop below.
            _currentLineItem = null;

            // The polygon and the area label are in no dictionary, so they are destroyed
            // separately.
            if (_polygonAreaNumberItem) Destroy(_polygonAreaNumberItem.gameObject);
            if (_currentPolygonItem) Destroy(_currentPolygonItem.gameObject);

            foreach (var kv in _pointItemDic) Destroy(kv.Value.gameObject);
            foreach (var kv in _lineItemDic) Destroy(kv.Value.gameObject);
            foreach (var kv in _numberItemDic) Destroy(kv.Value.gameObject);

            _pointDic.Clear();
            _pointItemDic.Clear();
            _lineItemDic.Clear();
            _numberItemDic.Clear();

            _canvasPosDic.Clear();
        }

        /// <summary>
        /// Removes one point marker and its stored positions through ClearOnePoint and reports
        /// whether it existed.
        /// </summary>
        private bool DeletePoint(int index)
        {
            return ClearOnePoint(index);
        }

        /// <summary>
        /// Entry for interactive picks. It toggles the crosspointer animation, then hands the point
        /// to DrawExecutor, which ignores it unless the state is Waiting or Drawing.
        /// </summary>
        public void DrawPoint(Vector3 point)
        {
            CrosspointerController.Instance.CrosspointerToggleAnim();
            DrawExecutor(point);
        }

        /// <summary>
        /// 右手撒画点
        /// </summary>
        /// <param name="points"></param>
        public void DrawRightHandPoints(List<float[]> points)
        {
            // A null or empty list does nothing.
            if (points != null && points.Count > 0)
            {
                var realPoints = new List<Vector3>(points.Count);
                for (int i = 0, iMax = points.Count; i < iMax; i++)
                {
                    var lccPoint = points[i];
                    // Each incoming float triple is converted from LCC object space to world space
                    // before drawing.
                    var realPoint = LCCCtrlMgr.Instance.LCCObjectToWorldSpace(lccPoint.ToVector3());
                    realPoints.Add(realPoint);
                }

                // Every point must pass the camera-angle test. If any fails, the whole set is
                // queued and the state drops to None, so Update keeps retrying until all of them
                // face the camera.
                if (PointsVisible(realPoints))
                {
                    InternalDrawPoints(realPoints);
                }
                else
                {
                    Debugger.Log("some points are invisible, add points to waiting draw list");
                    drawStatus = DrawStatus.None;
                    // AddRange appends, so repeated calls made while earlier points are still
                    // queued accumulate into one set.
                    _waitingDrawPoints.AddRange(realPoints);
                }
            }
        }

        /// <summary>
        /// Replays a point set without user input. It forces Waiting so the first point starts the
        /// shape, feeds each point through DrawFixedPointExecutor, then calls FinishDraw. For
        /// example, three area points end as a closed triangle with three edge labels and an area
        /// label.
        /// </summary>
        private void InternalDrawPoints(List<Vector3> points)
        {
            drawStatus = DrawStatus.Waiting;
            for (int i = 0, iMax = points.Count; i < iMax; i++)
            {
                DrawFixedPointExecutor(points[i]);
            }

            FinishDraw();
        }

        /// <summary>
        /// ui上取消操作
        /// </summary>
        /// <param name="index"></param>
        public void CancelOperation(int index)
        {
            // Closes the operation panel for the given index, as if the hover had ended.
            OnCancelHandler(index);
        }

        /// <summary>
        /// 绘制点
        /// </summary>
        /// <param name="point"></param>
        private void DrawExecutor(Vector3 point)
        {
            // Distance: Waiting stores the first point; each click in Drawing makes the current
            // dashed line solid, labels its length and starts a new dashed line from the new point
            // to the mouse. Area: the second point also creates the polygon and the third creates
            // the area label. From the fourth point on, a point is kept only if IsHollow returns
            // false and PointsAreCoplanar(points, 0.2f) returns true; otherwise it is only logged.
            // Points arriving in Complete or None are ignored.
            switch (MeasureType)
            {
                case MeasureType.Distance:
                    switch (drawStatus)
                    {
                        case DrawStatus.Waiting:
                            Debugger.Log($"绘制第一个点:{point}");
                            // The start event goes out with GroupIndex before anything is stored.
                            OnDrawStartHandler?.Invoke(GroupIndex);
                            OnPointSelectedHandler?.Invoke(_pointIndex, point);

                            _lastPoint = point;
                            drawStatus = DrawStatus.Drawing;
                            _pointDic.Add(_pointIndex, point);
                            GeneratePoint(_pointIndex, point);
                            // The new line starts dashed at this point with its free end at the
                            // mouse's UI position, and becomes _currentLineItem.
                            GenerateLineItem(_pointIndex, _lineIndex, point,
                                UIMgr.Instance.ScreenToUIPos(Input.mousePosition));

                            _pointIndex++;
                            _lineIndex++;

                            // Restarting by name keeps a single follower coroutine running. It
                            // exits by itself once the state leaves Drawing.
                            StopCoroutine(nameof(MouseListenerCoroutine));
                            StartCoroutine(nameof(MouseListenerCoroutine));
                            break;
                        case DrawStatus.Drawing:
                            // The line being completed stops being dashed; the line created below
                            // starts dashed.
                            _currentLineItem.isDash = false;
                            _pointDic.Add(_pointIndex, point);
                            // The current line's free end is pinned to the clicked point before
                            // the label is created at that line's center.
                            SyncCurrentPointPos(UIMgr.Instance.WorldToUIPos(point));
                            var numberitem =
                                GenerateNumberItem(_lineIndex - 1, _currentLineItem.center, MeasureType.Distance);
                            _numberItemDic.Add(_lineIndex - 1, numberitem);
                            // Edge length is the world-space distance from the previous point to
                            // this one.
                            numberitem.Number = Vector3.Distance(_lastPoint, point);
                            // In distance mode edge labels are hoverable; hovering one opens the
                            // operation panel for the line with the same key.
                            numberitem.Hoverable = true;
                            numberitem.OnHoverHandler += NumberItem_OnHoverHandler;
                            OnPointSelectedHandler?.Invoke(_pointIndex, point);
                            _lastPoint = point;

                            GeneratePoint(_pointIndex, point);
                            GenerateLineItem(_pointIndex, _lineIndex, point,
                                UIMgr.Instance.ScreenToUIPos(Input.mousePosition));

                            _pointIndex++;
                            _lineIndex++;
                            StopCoroutine(nameof(MouseListenerCoroutine));
                            StartCoroutine(nameof(MouseListenerCoroutine));
                            break;
                        case DrawStatus.Complete:
                            break;
                    }

                    break;
                case MeasureType.Area:
                    switch (drawStatus)
                    {
                        case DrawStatus.Waiting:
                            Debugger.Log($"绘制第一个点:{point}");
                            OnDrawStartHandler?.Invoke(GroupIndex);
                            OnPointSelectedHandler?.Invoke(_pointIndex, point);

                            _lastPoint = point;
                            drawStatus = DrawStatus.Drawing;
                            _pointDic.Add(_pointIndex, point);
                            GeneratePoint(_pointIndex, point);
                            GenerateLineItem(_pointIndex, _lineIndex, point,
                                UIMgr.Instance.ScreenToUIPos(Input.mousePosition));

                            _pointIndex++;
                            _lineIndex++;

                            StopCoroutine(nameof(MouseListenerCoroutine));
                            StartCoroutine(nameof(MouseListenerCoroutine));
                            break;
                        case DrawStatus.Drawing:
                            // Second area point: edge 0 gets a non-hoverable length label, and the
                            // polygon is created from points 0 and 1 plus the mouse position.
                            if (_pointDic.Count <= 1) //生成第二个点
                            {
                                _pointDic.Add(_pointIndex, point);
                                SyncCurrentPointPos(UIMgr.Instance.WorldToUIPos(point));
                                var numberitem =
                                    GenerateNumberItem(_lineIndex - 1, _currentLineItem.center, MeasureType.Distance);
                                _numberItemDic.Add(_lineIndex - 1, numberitem);
                                numberitem.Number = Vector3.Distance(_lastPoint, point);
                                OnPointSelectedHandler?.Invoke(_pointIndex, point);
                                _lastPoint = point;

                                GeneratePoint(_pointIndex, point);
                                GenerateLineItem(_pointIndex, _lineIndex, point,
                                    UIMgr.Instance.ScreenToUIPos(Input.mousePosition));

                                // The polygon's third vertex follows the mouse until the next
                                // point is placed.
                                GeneratePolygonItem(UIMgr.Instance.ScreenToUIPos(Input.mousePosition));
                                _pointIndex++;
                                _lineIndex++;
                                StopCoroutine(nameof(MouseListenerCoroutine));
                                StartCoroutine(nameof(MouseListenerCoroutine));
                            }
                            else if (_pointDic.Count == 2) //生成第三个点-多边形
                            {
                                // Third area point: the triangle is complete, so the hoverable
                                // area label is created below.
                                _pointDic.Add(_pointIndex, point);
                                SyncCurrentPointPos(UIMgr.Instance.WorldToUIPos(point));
                                var numberitem =
                                    GenerateNumberItem(_lineIndex - 1, _currentLineItem.center, MeasureType.Distance);
                                _numberItemDic.Add(_lineIndex - 1, numberitem);
                                numberitem.Number = Vector3.Distance(_lastPoint, point);
                                OnPointSelectedHandler?.Invoke(_pointIndex, point);
                                _lastPoint = point;

                                GeneratePoint(_pointIndex, point);
                                GenerateLineItem(_pointIndex, _lineIndex, point,
                                    UIMgr.Instance.ScreenToUIPos(Input.mousePosition));

                                // The area label is keyed by GroupIndex, not by a line index, and
                                // is created at the polygon's center. Its first value is the area
                                // of points 0, 1 and 2.
                                _polygonAreaNumberItem = GenerateNumberItem(GroupIndex, _currentPolygonItem.center,
                                    MeasureType.Area);
                                _polygonAreaNumberItem.Hoverable = true;
                                _polygonAreaNumberItem.OnHoverHandler += NumberItem_OnHoverHandler;
                                _polygonAreaNumberItem.Number = GeometryUtil.CalculateArea(new[]
                                    {_pointDic[0], _pointDic[1], _pointDic[2]});

                                _pointIndex++;
                                _lineIndex++;

                                // After the increment, the vertex at the new _pointIndex (3 after
                                // the third point) is set to the mouse, so the preview polygon
                                // already includes the pending point.
                                _currentPolygonItem.SetPos(_pointIndex,
                                    UIMgr.Instance.ScreenToUIPos(Input.mousePosition));

                                StopCoroutine(nameof(MouseListenerCoroutine));
                                StartCoroutine(nameof(MouseListenerCoroutine));
                            }
                            else
                            {
                                // The candidate outline is the stored points read by keys
                                // 0..Count-1 plus the click. With 3 stored points the array has 4
                                // entries, and points[3] is the new point.
                                var pointCount = _pointDic.Count + 1;
                                var points = new Vector3[pointCount];
                                for (int i = 0; i < pointCount - 1; i++)
                                {
                                    points[i] = _pointDic[i];
                                }

                                points[pointCount - 1] = point;
                                if (!GeometryUtil.IsHollow(points))
                                {
                                    if (GeometryUtil.PointsAreCoplanar(points, 0.2f)) //新增点在多边形内部且与原平面共面
                                    {
                                        _pointDic.Add(_pointIndex, point);
                                        SyncCurrentPointPos(UIMgr.Instance.WorldToUIPos(point));
                                        var numberitem = GenerateNumberItem(_lineIndex - 1, _currentLineItem.center,
                                            MeasureType.Distance);
                                        _numberItemDic.Add(_lineIndex - 1, numberitem);
                                        numberitem.Number = Vector3.Distance(_lastPoint, point);
                                        OnPointSelectedHandler?.Invoke(_pointIndex, point);
                                        _lastPoint = point;

                                        GeneratePoint(_pointIndex, point);
                                        GenerateLineItem(_pointIndex, _lineIndex, point,
                                            UIMgr.Instance.ScreenToUIPos(Input.mousePosition));

                                        // The area is recomputed from the candidate array, which
                                        // already includes the accepted point.
                                        _polygonAreaNumberItem.Number = GeometryUtil.CalculateArea(points);
                                        _pointIndex++;
                                        _lineIndex++;

                                        _currentPolygonItem.SetPos(_pointIndex,
                                            UIMgr.Instance.ScreenToUIPos(Input.mousePosition));

                                        StopCoroutine(nameof(MouseListenerCoroutine));
                                        StartCoroutine(nameof(MouseListenerCoroutine));
                                    }
                                    else
                                    {
                                        // A rejected point leaves all state and counters
                                        // unchanged, so the dashed line keeps following the mouse.
                                        Debugger.Log($"新增点:{point} 与原平面不共面");
                                    }
                                }
                                else
                                {
                                    Debugger.Log($"新增点:{point} 与原多边形不能形成凸多边形");
                                }
                            }

                            break;
                        case DrawStatus.Complete:
                            break;
                    }

                    break;
            }
        }

        /// <summary>
        /// 绘制固定点
        /// </summary>
        /// <param name="point"></param>
        private void DrawFixedPointExecutor(Vector3 point)
        {
            // Same state transitions as DrawExecutor, but no selection or start events are raised,
            // no mouse coroutine is started and area edge labels stay non-hoverable. From the
            // fourth area point on there is no IsHollow or coplanarity test, so every replayed
            // point is kept. The dashed line left after the last point is removed or turned into
            // the closing edge by FinishDraw.
            switch (MeasureType)
            {
                case MeasureType.Distance:
                    switch (drawStatus)
                    {
                        case DrawStatus.Waiting:
                            _lastPoint = point;
                            drawStatus = DrawStatus.Drawing;
                            _pointDic.Add(_pointIndex, point);
                            GeneratePoint(_pointIndex, point);
                            // Even for replayed points the trailing line's free end is placed at
                            // the current mouse position. The next point or FinishDraw replaces
                            // it.
                            GenerateLineItem(_pointIndex, _lineIndex, point,
                                UIMgr.Instance.ScreenToUIPos(Input.mousePosition));

                            _pointIndex++;
                            _lineIndex++;
                            break;
                        case DrawStatus.Drawing:
                            _currentLineItem.isDash = false;
                            _pointDic.Add(_pointIndex, point);
                            SyncCurrentPointPos(UIMgr.Instance.WorldToUIPos(point));
                            var numberitem =
                                GenerateNumberItem(_lineIndex - 1, _currentLineItem.center, MeasureType.Distance);
                            _numberItemDic.Add(_lineIndex - 1, numberitem);
                            numberitem.Number = Vector3.Distance(_lastPoint, point);
                            numberitem.Hoverable = true;
                            numberitem.OnHoverHandler += NumberItem_OnHoverHandler;
                            _lastPoint = point;

                            GeneratePoint(_pointIndex, point);
                            GenerateLineItem(_pointIndex, _lineIndex, point,
                                UIMgr.Instance.ScreenToUIPos(Input.mousePosition));

                            _pointIndex++;
                            _lineIndex++;
                            break;
                        case DrawStatus.Complete:
                            break;
                    }

                    break;
                case MeasureType.Area:
                    switch (drawStatus)
                    {
                        case DrawStatus.Waiting:
                            _lastPoint = point;
                            drawStatus = DrawStatus.Drawing;
                            _pointDic.Add(_pointIndex, point);
                            GeneratePoint(_pointIndex, point);
                            GenerateLineItem(_pointIndex, _lineIndex, point,
                                UIMgr.Instance.ScreenToUIPos(Input.mousePosition));

                            _pointIndex++;
                            _lineIndex++;
                            break;
                        case DrawStatus.Drawing:
                            if (_pointDic.Count <= 1) //生成第二个点
                            {
                                //生成第二个点
                                _pointDic.Add(_pointIndex, point);
                                SyncCurrentPointPos(UIMgr.Instance.WorldToUIPos(point));
                                var numberitem =
                                    GenerateNumberItem(_lineIndex - 1, _currentLineItem.center, MeasureType.Distance);
                                _numberItemDic.Add(_lineIndex - 1, numberitem);
                                numberitem.Number = Vector3.Distance(_lastPoint, point);
                                _lastPoint = point;

                                GeneratePoint(_pointIndex, point);
                                GenerateLineItem(_pointIndex, _lineIndex, point,
                                    UIMgr.Instance.ScreenToUIPos(Input.mousePosition));

                                GeneratePolygonItem(UIMgr.Instance.ScreenToUIPos(Input.mousePosition));
                                _pointIndex++;
                                _lineIndex++;
                            }
                            else if (_pointDic.Count == 2) //生成第三个点-多边形
                            {
                                _pointDic.Add(_pointIndex, point);
                                SyncCurrentPointPos(UIMgr.Instance.WorldToUIPos(point));
                                var numberitem =
                                    GenerateNumberItem(_lineIndex - 1, _currentLineItem.center, MeasureType.Distance);
                                _numberItemDic.Add(_lineIndex - 1, numberitem);
                                numberitem.Number = Vector3.Distance(_lastPoint, point);
                                _lastPoint = point;

                                GeneratePoint(_pointIndex, point);
                                GenerateLineItem(_pointIndex, _lineIndex, point,
                                    UIMgr.Instance.ScreenToUIPos(Input.mousePosition));

                                _polygonAreaNumberItem = GenerateNumberItem(GroupIndex, _currentPolygonItem.center,
                                    MeasureType.Area);
                                _polygonAreaNumberItem.Hoverable = true;
                                _polygonAreaNumberItem.OnHoverHandler += NumberItem_OnHoverHandler;
                                _polygonAreaNumberItem.Number = GeometryUtil.CalculateArea(new[]
                                    {_pointDic[0], _pointDic[1], _pointDic[2]});

                                _pointIndex++;
                                _lineIndex++;

                                _currentPolygonItem.SetPos(_pointIndex,
                                    UIMgr.Instance.ScreenToUIPos(Input.mousePosition));
                            }
                            else
                            {
                                // Same candidate array as in DrawExecutor, used here only to
                                // compute the area.
                                var pointCount = _pointDic.Count + 1;
                                var points = new Vector3[pointCount];
                                for (int i = 0; i < pointCount - 1; i++)
                                {
                                    points[i] = _pointDic[i];
                                }

                                points[pointCount - 1] = point;

                                _pointDic.Add(_pointIndex, point);
                                SyncCurrentPointPos(UIMgr.Instance.WorldToUIPos(point));
                                var numberitem =
                                    GenerateNumberItem(_lineIndex - 1, _currentLineItem.center, MeasureType.Distance);
                                _numberItemDic.Add(_lineIndex - 1, numberitem);
                                numberitem.Number = Vector3.Distance(_lastPoint, point);
                                _lastPoint = point;

                                GeneratePoint(_pointIndex, point);
                                GenerateLineItem(_pointIndex, _lineIndex, point,
                                    UIMgr.Instance.ScreenToUIPos(Input.mousePosition));

                                _polygonAreaNumberItem.Number = GeometryUtil.CalculateArea(points);
                                _pointIndex++;
                                _lineIndex++;

                                _currentPolygonItem.SetPos(_pointIndex,
                                    UIMgr.Instance.ScreenToUIPos(Input.mousePosition));
                            }

                            break;
                        case DrawStatus.Complete:
                            break;
                    }

                    break;
            }
        }

        #endregion

        #region 测绘方法集合

        private void GeneratePoint(int index, Vector3 point)
        {
            // A negative index, or one that already has a marker, creates nothing, so a repeated
            // index keeps the first marker.
            if (index < 0) return;
            if (!_pointItemDic.ContainsKey(index))
            {
                // The marker records group, index and world position and is placed at the point's
                // UI projection.
                var item = m_PointItemTemplate.gameObject.GenerateCopy<PointItem>(m_Root);
                item.groupIndex = GroupIndex;
                item.index = index;
                item.worldPos = point;
                item.SetPos(index, UIMgr.Instance.WorldToUIPos(point));
                _pointItemDic.Add(index, item);
            }
        }

        /// <summary>
        /// 创建数值项
        /// 长度或面积等测绘
        /// </summary>
        /// <param name="index"></param>
        /// <param name="center"></param>
        /// <param name="measureType"></param>
        /// <returns></returns>
        private NumberItem GenerateNumberItem(int index, Vector3 center, MeasureType measureType = MeasureType.Distance)
        {
            // The label is stamped with the current GroupIndex; callers set Number and decide
            // whether to store it in _numberItemDic.
            var item = m_NumberItemTemplate.gameObject.GenerateCopy<NumberItem>(m_Root);
            item.MeasureType = measureType;
            item.GroupIndex = GroupIndex;
            item.Index = index;
            item.Center = center;
            return item;
        }

        /// <summary>
        /// 创建线
        /// </summary>
        /// <param name="pointIndex"></param>
        /// <param name="lineIndex"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        private LineItem GenerateLineItem(int pointIndex, int lineIndex, Vector3 start, Vector3 end)
        {
            // The start is given in world space and converted here; the end is already in UI
            // space. A new line is dashed, 0.3 wide, uses _lineColor and joins pointIndex to
            // pointIndex + 1.
            var item = m_LineItemTemplate.gameObject.GenerateCopy<LineItem>(m_Root); //创建线段
            item.isDash = true;
            item.width = .3f;
            item.groupIndex = GroupIndex;
            item.index = lineIndex;
            item.startIndex = pointIndex;
            item.endIndex = pointIndex + 1;
            item.color = _lineColor;
            item.SetPos(item.startIndex, UIMgr.Instance.WorldToUIPos(start));
            item.SetPos(item.endIndex, end);
            // Keeps the matching distance label on the line's center whenever that center moves.
            item.centerPosUpdateHandler += OnLineItemCenterPosUpdateHandler;

            // Only a line whose Draw succeeds is registered and made current. Otherwise null is
            // returned and _currentLineItem still refers to the previous line.
            if (item.Draw())
            {
                _lineItemDic.Add(lineIndex, item);
                _currentLineItem = item;
                return item;
            }

            return null;
        }

        /// <summary>
        /// 创建面
        /// </summary>
        /// <param name="thirdPos"></param>
        private PolygonItem GeneratePolygonItem(Vector3 thirdPos)
        {
            var item = m_PolygonItemTemplate.gameObject.GenerateCopy<PolygonItem>(m_Root);
            // Moved to the first sibling so the filled polygon renders beneath the lines, markers
            // and labels under m_Root.
            item.transform.SetAsFirstSibling();
            item.groupIndex = GroupIndex;
            item.centerPosUpdateHandler += OnPolygonItemCenterPosUpdateHandler;
            // Vertices 0 and 1 come from the stored world points; vertex 2 is the UI-space
            // position passed in.
            item.SetPos(0, UIMgr.Instance.WorldToUIPos(_pointDic[0]));
            item.SetPos(1, UIMgr.Instance.WorldToUIPos(_pointDic[1]));
            item.SetPos(2, thirdPos);
            if (item.Draw())
            {
                _currentPolygonItem = item;
                return item;
            }

            return null;
        }

        /// <summary>
        /// 数值项Hover回调
        /// </summary>
        /// <param name="index"></param>
        /// <param name="hover"></param>
        private void NumberItem_OnHoverHandler(int index, bool hover)
        {
            // Hover enter selects the line with the label's key (distance) or the polygon (area).
            // Hover exit passes the same key to OnCancelHandler, which does not use it in area
            // mode.
            if (hover)
            {
                switch (MeasureType)
                {
                    case MeasureType.Distance:
                        if (_lineItemDic.TryGetValue(index, out var item))
                        {
                            OnLineItemSelectedHandler(item);
                        }

                        break;
                    case MeasureType.Area:
                        OnPolygonItemSelectedHandler(_currentPolygonItem);
                        break;
                }
            }
            else
            {
                OnCancelHandler(index);
            }
        }

        private void OnLineItemSelectedHandler(LineItem lineItem)
        {
            Debugger.Log($"select line item:{lineItem.index}--IsDrawing:{MeasurerMgr.IsDrawing}");
            // Selection is ignored while MeasurerMgr reports drawing, and for area measurements.
            if (MeasurerMgr.IsDrawing) return;
            if (MeasureType != MeasureType.Distance) return;
            // The selected line is switched to dashed to mark it; OnCancelHandler makes it solid
            // again.
            lineItem.isDash = true;

            // The label is raised and its hover bounds are shared with the panel.
            if (_numberItemDic.TryGetValue(lineItem.index, out var numberItem))
            {
                numberItem.SetHoverHeight();
                m_OperationItem.HoverBoundsGroup = numberItem.HoverBoundsGroup;
            }

            var center = lineItem.center;
            // The panel takes the line's group, index and center, which it later passes back to
            // the archive and delete handlers.
            m_OperationItem.GroupIndex = lineItem.groupIndex;
            m_OperationItem.Index = lineItem.index;
            m_OperationItem.Center = center;

            //绘制选中线效果
            m_OperationItem.TraceGeometry(lineItem);
            m_OperationItem.gameObject.SetActive(true);
            _isOperating = true;
            OnGeometryItemOperationHandler?.Invoke(true);
        }

        private void OnCancelHandler(int index)
        {
            // Undoes the selection. Distance undashes and untraces the one line and lowers its
            // label; area undashes every edge, untraces the polygon and lowers the area label. In
            // both cases the panel is hidden and the false event is raised.
            switch (MeasureType)
            {
                case MeasureType.Distance:
                    if (_lineItemDic.TryGetValue(index, out var lineItem))
                    {
                        lineItem.isDash = false;
                        m_OperationItem.UnTraceGeometry(lineItem);
                    }

                    if (_numberItemDic.TryGetValue(index, out var numberItem)) numberItem.SetNormalHeight();
                    break;
                case MeasureType.Area:
                    foreach (var pair in _lineItemDic) pair.Value.isDash = false;
                    m_OperationItem.UnTraceGeometry(_currentPolygonItem);
                    _polygonAreaNumberItem.SetNormalHeight();
                    break;
            }

            m_OperationItem.gameObject.SetActive(false);
            _isOperating = false;
            OnGeometryItemOperationHandler?.Invoke(false);
        }

        private void OnArchivingHandler(int groupIndex, int index)
        {
            // Archiving is handled by MeasurerMgr with the group and index from the panel.
            MeasurerMgr.ShowArchiving(groupIndex, index);
        }

        private void OnDeleteHandler(int index)
        {
            // Distance: deletes the segment, its label and any endpoint no other line uses. Area:
            // deletes the whole measurement through ClearPolygon, which raises
            // OnPointsEmptyHandler and resets this item.
            m_OperationItem.gameObject.SetActive(false);

            switch (MeasureType)
            {
                case MeasureType.Distance:
                    if (_lineItemDic.TryGetValue(index, out var lineItem))
                    {
                        m_OperationItem.UnTraceGeometry(lineItem);
                    }

                    DeleteLine(index);
                    break;
                case MeasureType.Area:
                    m_OperationItem.UnTraceGeometry(_currentPolygonItem);
                    ClearPolygon();
                    break;
            }

            _isOperating = false;
            OnGeometryItemOperationHandler?.Invoke(false);
        }

        private void OnLineItemCenterPosUpdateHandler(LineItem lineItem, Vector3 pos)
        {
            // Lines and their labels share a key, so the label is looked up by the line's index.
            if (_numberItemDic.TryGetValue(lineItem.index, out var numberItem))
            {
                numberItem.Center = pos;
            }
        }

        private void OnPolygonItemSelectedHandler(PolygonItem polygonItem)
        {
            Debugger.Log($"select polygon item:{polygonItem.groupIndex}--IsDrawing:{MeasurerMgr.IsDrawing}");
            // Every edge is dashed to show the whole polygon as selected.
            if (MeasurerMgr.IsDrawing) return;
            foreach (var pair in _lineItemDic)
            {
                pair.Value.isDash = true;
            }

            _polygonAreaNumberItem.SetHoverHeight();
            m_OperationItem.HoverBoundsGroup = _polygonAreaNumberItem.HoverBoundsGroup;

            var center = polygonItem.center;
            m_OperationItem.GroupIndex = polygonItem.groupIndex;
            // The panel index is set to the group index, which is also the area label's key; in
            // area mode the delete and cancel handlers do not use it.
            m_OperationItem.Index = polygonItem.groupIndex;
            m_OperationItem.Center = center;
            m_OperationItem.TraceGeometry(polygonItem); //绘制选中面效果
            m_OperationItem.gameObject.SetActive(true);
            _isOperating = true;
            OnGeometryItemOperationHandler?.Invoke(true);
        }

        private void OnPolygonItemCenterPosUpdateHandler(PolygonItem polygonItem, Vector3 pos)
        {
            // The area label may not exist yet, because it is only created with the third point.
            if (_polygonAreaNumberItem != null)
            {
                _polygonAreaNumberItem.Center = pos;
            }
        }

        #endregion

        #region 同步当前测绘点位置

        /// <summary>
        /// 同步当前测绘点位置
        /// </summary>
        /// <param name="pos"></param>
        private void SyncCurrentPointPos(Vector3 pos)
        {
            // Moves the current line's end whose index equals _pointIndex and redraws it; in area
            // mode it also moves the polygon vertex with the same index. In distance mode it
            // returns early when there is no current line.
            switch (MeasureType)
            {
                case MeasureType.Distance:
                    if (_currentLineItem == null) return;
                    _currentLineItem.SetPos(_pointIndex, pos);
                    _currentLineItem.Draw();
                    break;
                case MeasureType.Area:
                    _currentLineItem.SetPos(_pointIndex, pos);
                    _currentLineItem.Draw();

                    if (_currentPolygonItem == null) return;
                    _currentPolygonItem.SetPos(_pointIndex, pos);
                    break;
            }
        }

        #endregion

        #region 监视鼠标点击情况

        /// <summary>
        /// 鼠标监听协程
        /// </summary>
        /// <returns></returns>
        private IEnumerator MouseListenerCoroutine()
        {
            // Runs once per frame and ends as soon as the state is not Drawing, for example after
            // FinishDraw or ResetItem.
            while (true)
            {
                if (drawStatus != DrawStatus.Drawing) yield break;
                MouseFollow(Input.mousePosition);

                yield return null;
            }
        }

        /// <summary>
        /// 鼠标跟随
        /// </summary>
        /// <param name="screenPos"></param>
        private void MouseFollow(Vector2 screenPos)
        {
            // The mouse position is converted to UI space; both measure types then move the
            // current line end the same way.
            var pos = UIMgr.Instance.ScreenToUIPos(screenPos);
            switch (MeasureType)
            {
                case MeasureType.Distance:
                    SyncCurrentPointPos(pos);
                    break;
                case MeasureType.Area:
                    SyncCurrentPointPos(pos);
                    break;
            }
        }

        #endregion

        #region 删除元素

        /// <summary>
        /// 检测点是否为空
        /// </summary>
        private void CheckPointsEmpty()
        {
            // Raises the empty event only when no world point is stored, not when markers alone
            // remain.
            if (_pointDic.Count == 0)
            {
                OnPointsEmptyHandler?.Invoke(GroupIndex);
            }
        }

        /// <summary>
        /// 清除点
        /// </summary>
        /// <param name="index"></param>
        private bool ClearOnePoint(int index)
        {
            Debugger.Log($"delete point item:{index}");
            // A negative or unknown index returns false. Otherwise the marker is destroyed, its
            // world and canvas positions are dropped, and the empty check runs.
            if (index < 0) return false;
            if (_pointItemDic.TryGetValue(index, out var pointItem))
            {
                Destroy(pointItem.gameObject);
                _pointItemDic.Remove(index);
                _pointDic.Remove(index);
                _canvasPosDic.Remove(index);
                CheckPointsEmpty();
                return true;
            }

            return false;
        }

        /// <summary>
        /// 删除单线
        /// </summary>
        /// <param name="index"></param>
        private bool ClearOneLine(int index)
        {
            Debugger.Log($"delete line item:{index}");
            // The line is removed from the map first; CheckUselessPoint then deletes each endpoint
            // no other line uses. The label with the same key and the line itself are destroyed
            // afterwards.
            if (index >= 0 && _lineItemDic.TryGetValue(index, out var lineItem))
            {
                _lineItemDic.Remove(index);
                CheckUselessPoint(lineItem);

                if (_numberItemDic.TryGetValue(index, out var numberItem)) Destroy(numberItem.gameObject);
                _numberItemDic.Remove(index);
                Destroy(lineItem.gameObject);
                return true;
            }

            return false;
        }

        /// <summary>
        /// 清除面
        /// </summary>
        private bool ClearPolygon()
        {
            // Deleting the polygon discards the whole measurement: listeners are told it is empty,
            // then QuitDraw resets everything.
            Debugger.Log($"delete polygon item:{GroupIndex}");
            OnPointsEmptyHandler?.Invoke(GroupIndex);
            QuitDraw();
            return true;
        }

        /// <summary>
        /// 检测顶点是否有用
        /// </summary>
        /// <param name="lineItem"></param>
        private void CheckUselessPoint(LineItem lineItem)
        {
            var start = false;
            var end = false;
            foreach (var pair in _lineItemDic)
            {
                var isTargetLine = pair.Value == lineItem;
                if (isTargetLine) continue;
                if (pair.Value.startIndex == lineItem.startIndex || pair.Value.endIndex == lineItem.startIndex)
                {
                    start = true;
                }

                if (pair.Value.startIndex == lineItem.endIndex || pair.Value.endIndex == lineItem.endIndex)
                {
                    end = true;
                }
            }

            if (!start)
            {
                ClearOnePoint(lineItem.startIndex);
            }

            if (!end)
            {
                ClearOnePoint(lineItem.endIndex);
            }
        }

        #endregion

        #region 绘制结束

        /// <summary>
        /// 准备绘制
        /// </summary>
        public void ReadyDraw()
        {
            // Must be called before the first point is accepted; without it the state stays None
            // and both draw executors ignore points.
            drawStatus = DrawStatus.Waiting;
        }

        /// <summary>
        /// 绘制结束
        /// </summary>
        public void FinishDraw()
        {
            // Does nothing once Complete. Otherwise it stops the mouse follower before finalising
            // the shape.
            if (drawStatus == DrawStatus.Complete) return;
            StopCoroutine(nameof(MouseListenerCoroutine));
            drawStatus = DrawStatus.Complete;

            // No current line means no point was placed, so only the empty check runs.
            if (_currentLineItem == null)
            {
                CheckPointsEmpty();
                return;
            }

            var lineIndex = 0;
            switch (MeasureType)
            {
                case MeasureType.Distance:
                    lineIndex = _currentLineItem.index;
                    ClearOneLine(lineIndex);
                    if (lineIndex == 0)
                        ClearOnePoint(0);
                    break;
                case MeasureType.Area:
                    // Fewer than three points cannot form a polygon, so the stored points are
                    // cleared and CheckPointsEmpty raises OnPointsEmptyHandler.
                    if (_pointDic.Count < 3)
                    {
                        _pointDic.Clear();
                        CheckPointsEmpty();
                    }
                    else
                    {
                        _currentPolygonItem.finished = true;
                        var startIndex = _currentLineItem.startIndex;
                        var endIndex = 0;
                        lineIndex = _currentLineItem.index;
                        var firstPoint = _pointDic[endIndex];
                        ClearOneLine(_currentLineItem.index); //删除最后一个重合的点
                        var currentLineItem = GenerateLineItem(startIndex, lineIndex, _lastPoint,
                            UIMgr.Instance.ScreenToUIPos(Input.mousePosition));
                        // endIndex is reset to 0 after GenerateLineItem set it to startIndex + 1, so the
                        // closing edge shares point 0's index and UpdateCanvasPos moves it with
                        // that point.
                        currentLineItem.endIndex = endIndex;
                        currentLineItem.SetPos(startIndex, UIMgr.Instance.WorldToUIPos(_lastPoint));
                        currentLineItem.SetPos(endIndex, UIMgr.Instance.WorldToUIPos(firstPoint));
                        currentLineItem.Draw();

                        var numberitem = GenerateNumberItem(lineIndex, currentLineItem.center, MeasureType.Distance);
                        _numberItemDic.Add(lineIndex, numberitem);
                        numberitem.Number = Vector3.Distance(_lastPoint, firstPoint);

                        // Once closed, every edge is drawn solid.
                        foreach (var pair in _lineItemDic) pair.Value.isDash = false;

                        break;
                    }

                    break;
            }
        }

        /// <summary>
        /// 退出绘制
        /// 删除测绘项并重置
        /// </summary>
        public void QuitDraw()
        {
            // Sets None and then discards every generated item through ResetItem.
            drawStatus = DrawStatus.None;
            ResetItem();
        }

        #endregion

        #region Draw

        /// <summary>
        /// 删除数值项时对应移除测绘图形数据
        /// </summary>
        /// <param name="index"></param>
        public bool DeleteLine(int index)
        {
            // Public wrapper that reports whether a line with that index existed and was removed.
            return ClearOneLine(index);
        }

        #endregion

        #region 过滤不可见点-3DGS真实坐标与虚拟摄像机坐标差异较大

        private void Update()
        {
            // None retries queued points each frame; with an empty queue PointsVisible returns
            // false and nothing happens. Drawing reprojects every point each frame.
            switch (drawStatus)
            {
                case DrawStatus.None:
                    //如果有等待绘制的点则尝试绘制
                    TryDrawWaitingPoints();
                    break;
                case DrawStatus.Drawing:
                    //约定绘制过程中不会移动相机，加快绘制逻辑。
                    //结束绘制后若移动相机则会实时更新点与数值项的位置。
                    RecalcPointsPos();
                    break;
            }
        }

        /// <summary>
        /// 尝试绘制预设好的点
        /// </summary>
        private void TryDrawWaitingPoints()
        {
            //在右手撒画点及绘制完成后都可能存在点在可视范围外的可能性
            //若测绘点在镜头可见范围外则会无顶点渲染
            //故逻辑上测绘点根据镜头移动而更新位置
            if (PointsVisible(_waitingDrawPoints))
            {
                // The queue is copied and cleared before drawing, so InternalDrawPoints works on a
                // snapshot and the queue is empty again.
                var points = new List<Vector3>(_waitingDrawPoints);
                _waitingDrawPoints.Clear();
                InternalDrawPoints(points);
            }
        }

        /// <summary>
        /// 将UI放置到看不见的区域
        /// 但仍然具有交互能力及计算，便于操作
        /// 仅视觉不可见
        /// </summary>
        private void HidePointsOnCanvas()
        {
            foreach (var pair in _pointDic)
            {
                // Setting x to minus the screen width places each point's UI position beyond the
                // left edge. Only the canvas positions change; world points are kept, so the next
                // camera operation can reproject them.
                _canvasPosDic[pair.Key] = Vector3.left * Screen.width;
            }

            UpdateCanvasPos();
        }

        /// <summary>
        /// 再次测试并重新计算位置
        /// </summary>
        private void RecalcPointsPos()
        {
            // Computes fresh canvas positions, then applies them to markers, lines and polygon.
            RecalcPointsPosOnCanvas();
            UpdateCanvasPos();
        }

        /// <summary>
        /// 如果点超过可视范围则放置到屏幕外
        /// </summary>
        private void RecalcPointsPosOnCanvas()
        {
            // If at least one point is inside the camera frustum, the root is shown, and each
            // point at less than 90 degrees from the camera gets a new UI position. Points at 90
            // degrees or more keep their previous canvas position. If no point is inside, the root
            // is hidden and no position changes.
            var planes = GeometryUtility.CalculateFrustumPlanes(AppMgr.Instance.MainCamera);
            if (IsPointsInFrustum(_pointDic.GetValues(), planes))
            {
                if (!m_Root.gameObject.activeInHierarchy)
                    m_Root.gameObject.SetActive(true);
                foreach (var pair in _pointDic)
                {
                    var angle = AppMgr.Instance.CalcIncludedAngleWithCamera(pair.Value);
                    if (angle >= 90)
                        continue;
                    _canvasPosDic[pair.Key] = UIMgr.Instance.WorldToUIPos(pair.Value);
                }
            }
            else if (m_Root.gameObject.activeInHierarchy)
            {
                m_Root.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// 更新测绘点
        /// </summary>
        private void UpdateCanvasPos()
        {
            // Only positions present in _canvasPosDic are applied. Lines look up both ends by
            // point index, so a closing edge with endIndex 0 follows point 0.
            foreach (var pair in _pointItemDic)
            {
                if (_canvasPosDic.TryGetValue(pair.Key, out var pos))
                    pair.Value.SetPos(pair.Key, pos);
            }

            foreach (var pair in _lineItemDic)
            {
                if (_canvasPosDic.TryGetValue(pair.Value.startIndex, out var sPos))
                    pair.Value.SetPos(pair.Value.startIndex, sPos);
                if (_canvasPosDic.TryGetValue(pair.Value.endIndex, out var ePos))
                    pair.Value.SetPos(pair.Value.endIndex, ePos);
                pair.Value.Draw();
            }

            // Polygon vertices are set using the same point-index keys as the canvas positions.
            if (_currentPolygonItem != null)
            {
                foreach (var pair in _canvasPosDic)
                {
                    _currentPolygonItem.SetPos(pair.Key, pair.Value);
                }

                _currentPolygonItem.Draw();
            }
        }

        /// <summary>
        /// 测试点的可见性
        /// 右手撒画点时仅检测点与相机方向夹角是否大于90
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        private bool PointsVisible(List<Vector3> points)
        {
            // A null or empty list counts as not visible. Otherwise one point at 90 degrees or
            // more from the camera makes the whole set not visible.
            if (points != null && points.Count > 0)
            {
                for (int i = 0, iMax = points.Count; i < iMax; i++)
                {
                    var point = points[i];
                    var angle = AppMgr.Instance.CalcIncludedAngleWithCamera(point);
                    if (angle >= 90) return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// 测试点是否在视椎体内
        /// </summary>
        /// <param name="points"></param>
        /// <param name="planes"></param>
        /// <returns></returns>
        private bool IsPointsInFrustum(List<Vector3> points, Plane[] planes)
        {
            // The results are OR-ed, so the set counts as inside when any single point is inside
            // the frustum; an empty list gives false.
            var result = false;

            for (int i = 0, iMax = points.Count; i < iMax; i++)
            {
                result |= IsPointInFrustum(points[i], planes);
            }

            return result;
        }

        /// <summary>
        /// 测试点是否在视椎体内
        /// </summary>
        /// <param name="point"></param>
        /// <param name="planes"></param>
        /// <returns></returns>
        private bool IsPointInFrustum(Vector3 point, Plane[] planes)
        {
            // A point is inside only when GetSide is true for every frustum plane.
            for (int i = 0, iMax = planes.Length; i < iMax; i++)
            {
                if (!planes[i].GetSide(point)) return false;
            }

            return true;
        }

        #endregion
    }
}
