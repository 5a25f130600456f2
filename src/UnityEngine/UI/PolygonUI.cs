/*
 * Draws a filled polygon as a UI graphic and limits raycast hits to that polygon. DrawPolygon
 * stores the vertices, keeps an x/y copy in _points for hit testing, and marks the mesh dirty.
 * OnPopulateMesh then builds a triangle fan from the stored vertices. IsRaycastLocationValid maps
 * the screen point through the event camera and scaleFactor before testing it against _points.
 */
using DordaTra.Common.Utils;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(CanvasRenderer))]
    public class PolygonUI : MaskableGraphic, ICanvasRaycastFilter
    {
        [SerializeField]
        private Vector3[] m_Vertexs;

        private Vector2[] _points;

        public float scaleFactor { get; set; } = 1f;

        public void DrawPolygon(Vector3[] vertexs)
        {
            m_Vertexs = vertexs;
            // _points is filled only here, so it stays null until the first DrawPolygon call.
            _points = new Vector2[m_Vertexs.Length];
            for (int i = 0, l = this._points.Length; i < l; i++)
            {
                _points[i] = m_Vertexs[i];
            }

            SetVerticesDirty();
        }

        /// <summary>
        /// 根据顶点计算锚点和尺寸
        /// </summary>
        void RecalcBounds()
        {
            var inf = Vector3.one * float.MaxValue;
            var minus_inf = Vector3.one * float.MinValue;
            var min = inf;
            var max = minus_inf;
            foreach (var vertex in m_Vertexs)
            {
                min = Vector3.Min(min, vertex);
                max = Vector3.Max(max, vertex);
            }
            // Example: vertices (0,0), (10,0) and (10,4) give min (0,0), max (10,4) and a
            // sizeDelta of (10,4); z is dropped by the Vector2 assignment.
            var anchor = max * 0.5f + min * 0.5f;
            var size = max - min;

            rectTransform.sizeDelta = size;
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            Color32 color32 = color;
            vh.Clear();
            for (int i = 0, l = m_Vertexs.Length; i < l; i++)
            {
                vh.AddVert(m_Vertexs[i], color32, new Vector2(0, 0));
            }

            // Builds a fan around vertex 0: n vertices give n - 2 triangles, so four vertices give
            // (1,2,0) and (2,3,0), and fewer than three give none. All UVs are zero.
            for (int i = 0, l = m_Vertexs.Length; i < l - 2; i++)
            {
                vh.AddTriangle(i + 1, i + 2, 0);
            }
        }
        void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            for (int i = 0, l = this.m_Vertexs.Length; i < l; i++)
            {
                Gizmos.DrawSphere(m_Vertexs[i], 0.1f);
            }
        }

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            Vector3 ep = eventCamera.ScreenToWorldPoint(sp); //这一句太牛逼了
            // Example: with scaleFactor 2, the world point (6, 4) is tested as (3, 2) with z set
            // to 0.
            ep /= scaleFactor;
            ep.z = 0;
            return GeometryUtil.ContainsPoint(_points, ep);
        }
    }
}
