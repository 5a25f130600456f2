/*
 * Draws a two-point line with a LineRenderer and keeps a LineItemArea aligned over it so the line
 * can be clicked. Callers store the endpoints through SetPos and then call Draw. Draw pushes
 * width, color and positions to the renderer, recomputes the midpoint and the area's angle and
 * length, and raises centerPosUpdateHandler. Clicks on the area come back through selectedHandler
 * and are raised again as lineItemSelectedHandler with this item.
 */
namespace DordaTra.LCC.UI.View {
    using System;
    using System.Collections;
    using UnityEngine;

    public class LineItem : GeometryBase<LineItem> {
        [SerializeField] private Material m_SolidMat;
        [SerializeField] private Material m_DashMat;
        [Header("每米虚线的段数"), SerializeField] private float m_DashCount = 10f;
        [SerializeField] private LineRenderer m_LineRenderer;
        [SerializeField] private LineItemArea m_LineItemArea;

        private Vector3 _start;
        private Vector3 _end;
        private Color _color = Color.white;
        private bool _isDash;

        public event Action<LineItem> lineItemSelectedHandler;
        public event Action<LineItem, Vector3> centerPosUpdateHandler;

        public override App.GeometryType geometryType => App.GeometryType.Line;

        public int index { get; set; }
        public float width { get; set; } = .1f;
        public Color color {
            get => _color;
            set {
                _color = value;
                m_LineRenderer.startColor = m_LineRenderer.endColor = _color;
            }
        }
        public int startIndex { get; set; }
        public int endIndex { get; set; }
        public Vector3 center { get; private set; }
        public bool isDash {
            get => _isDash;
            set {
                _isDash = value;

                // Each assignment instantiates a fresh material copy, so the previous copy is
                // destroyed first rather than left behind.
                if (m_LineRenderer.material) {
                    Destroy(m_LineRenderer.material);
                }

                // Dashed lines hide the area's Image, so only solid lines show the click target.
                m_LineItemArea.interactable = !_isDash;

                if (value) {
                    m_LineRenderer.material = Instantiate(m_DashMat);

                    // This uses the endpoints stored at this moment; Draw computes the same scale
                    // again, so SetPos calls made later are picked up on the next Draw.
                    float distance = Vector3.Distance(_start, _end);
                    float scale = distance / m_DashCount;

                    m_LineRenderer.material.SetTextureScale(MAIN_TEX, new Vector2(scale, 1));
                } else {
                    m_LineRenderer.material = Instantiate(m_SolidMat);
                }
            }
        }

        private void Start() {
            m_LineItemArea.selectedHandler += OnLineItemSelectedHandler;
        }

        private void OnDestroy() {
            m_LineItemArea.selectedHandler -= OnLineItemSelectedHandler;
        }

        private void OnLineItemSelectedHandler() {
            lineItemSelectedHandler?.Invoke(this);
        }
        public override bool Draw() {
            m_LineRenderer.positionCount = 2;
            m_LineRenderer.startWidth = m_LineRenderer.endWidth = width;
            m_LineRenderer.startColor = m_LineRenderer.endColor = color;
            m_LineRenderer.SetPosition(0, _start);
            m_LineRenderer.SetPosition(1, _end);

            // The endpoints may have moved since isDash was set, so the dash tiling is refreshed
            // against the current length.
            if (_isDash) {
                float distance = Vector3.Distance(_start, _end);
                float scale = distance / m_DashCount;

                m_LineRenderer.material.SetTextureScale(MAIN_TEX, new Vector2(scale, 1));
            }

            center = (_start + _end) / 2f;
            m_LineItemArea.center = center;
            centerPosUpdateHandler?.Invoke(this, center);

            // Vector3.Angle is unsigned (0 to 180), so the sign comes from the y comparison below:
            // start (0,0) to end (1,-1) gives 45, then -45 because the end is lower.
            float angle = Vector3.Angle(_end - _start, Vector3.right);

            if (_end.y > _start.y) {
                m_LineItemArea.angle = angle;
            } else {
                m_LineItemArea.angle = -angle;
            }

            m_LineItemArea.length = Vector3.Distance(_start, _end);

            // A disabled renderer is turned on only after one frame has passed, and only when the
            // object is active, because coroutines cannot start on inactive objects.
            if (gameObject.activeInHierarchy && !m_LineRenderer.enabled) {
                StartCoroutine(nameof(WaitNextFrameCoroutine));
            }

            return true;
        }

        private IEnumerator WaitNextFrameCoroutine() {
            yield return null;

            m_LineRenderer.enabled = true;
        }

        public override void SetPos(int index, Vector3 pos) {
            // startIndex is checked first, so if both indices match, only the start point changes.
            // An index matching neither is ignored, and nothing is redrawn until Draw.
            if (startIndex == index) {
                _start = pos;
                return;
            }

            if (endIndex == index) {
                _end = pos;
            }
        }
    }
}
