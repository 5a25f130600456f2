/*
 * Polygon built from vertices given one by one through SetPos and drawn by PolygonUI once there
 * are at least three. While unfinished, the last vertex is drawn but left out of the center.
 * Setting finished removes that vertex, makes the shape clickable and redraws. Each successful
 * Draw recomputes the center and raises centerPosUpdateHandler, and clicks are raised again as
 * polygonItemSelectedHandler.
 */
namespace DordaTra.LCC.UI.View {
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    public class PolygonItem : GeometryBase<PolygonItem> {
        [SerializeField] private PolygonUI m_PolygonUI;
        [SerializeField] private Button m_SelectBtn;

        private bool _finished = false;
        private readonly List<Vector3> _points = new List<Vector3>();

        public event Action<PolygonItem> polygonItemSelectedHandler;
        public event Action<PolygonItem, Vector3> centerPosUpdateHandler;

        public override App.GeometryType geometryType => App.GeometryType.Polygon;

        public Vector3 center { get; private set; }
        public bool finished {
            get => _finished;
            set {
                _finished = value;
                m_PolygonUI.raycastTarget = value;

                // Every assignment removes the last vertex, whether the value is true or false,
                // before redrawing.
                _points.RemoveAt(_points.Count - 1);

                Draw();
            }
        }

        private void Awake() {
            m_PolygonUI.raycastTarget = false;
        }

        private void Start() {
            m_PolygonUI.scaleFactor = SingletonMono<UIMgr>.Instance.CanvasScaleFactor;
            m_SelectBtn.onClick.AddListener(OnSelectBtnClickHandler);
        }

        private Vector3 CalculateCenterPoint() {
            int count = _points.Count;

            // While unfinished, the last point is skipped: for (0,0), (2,0), (2,2), (5,5) the
            // first three average to (4/3, 2/3).
            if (!finished) {
                count -= 1;
            }

            float x = 0f, y = 0f;
            for (int i = 0; i < count; i++) {
                Vector3 point = _points[i];

                x += point.x;
                y += point.y;
            }

            x /= count;
            y /= count;

            // Only x and y are averaged; z is set to 0.
            center = new Vector3(x, y, 0);
            centerPosUpdateHandler?.Invoke(this, center);

            return center;
        }

        public override bool Draw() {
            // With fewer than three points nothing is drawn, and neither the center nor its event
            // is updated.
            if (_points.Count < 3) {
                return false;
            }

            m_PolygonUI.DrawPolygon(_points.ToArray());

            CalculateCenterPoint();

            return true;
        }

        public override void SetPos(int index, Vector3 pos) {
            if (index < 0) {
                return;
            }

            // An index equal to Count appends and a smaller index overwrites. A larger index makes
            // the List indexer throw.
            if (index == _points.Count) {
                UnityEngine.Debugger.Log($"添加新点-{index}：{pos}");
                _points.Add(pos);
            } else {
                _points[index] = pos;
            }
        }

        private void OnSelectBtnClickHandler() {
            polygonItemSelectedHandler?.Invoke(this);
        }
    }
}
