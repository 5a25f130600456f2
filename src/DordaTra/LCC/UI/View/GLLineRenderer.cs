/*
 * Draws a polyline over the rendered frame using GL immediate mode. World-space points are stored
 * through SetPosition and projected with Camera in each OnPostRender. Each consecutive pair is
 * then emitted as one GL.LINES segment in 0..1 orthographic coordinates. Both Material and Camera
 * have to be set, and a missing Material only logs and skips the frame.
 */
namespace DordaTra.LCC.UI.View
{
    using UnityEngine;

    public class GLLineRenderer : MonoBehaviour
    {
        public Material Material { get; set; }

        public Camera Camera { get; set; }

        private int _positionCount = 1;

        /// <summary>
        /// A value of 0 or less becomes 1. Every set reallocates both arrays and discards stored
        /// points, so the count must be set before SetPosition.
        /// </summary>
        public int PositionCount
        {
            get
            {
                return _positionCount;
            }
            set
            {
                if (value <= 0)
                {
                    _positionCount = 1;
                }
                else
                {
                    _positionCount = value;
                }
                _positions = new Vector3[_positionCount];
                _screenPositions = new Vector2[_positionCount];
            }
        }

        // Sized for the default count of 1 until PositionCount is set.
        private Vector3[] _positions { get; set; } = new Vector3[1];

        private Vector2[] _screenPositions { get; set; } = new Vector2[1];

        /// <summary>
        /// An out-of-range index is ignored.
        /// </summary>
        public void SetPosition(int index, Vector3 pos)
        {
            if (index < 0 || index >= _positionCount)
            {
                return;
            }
            _positions[index] = pos;
        }

        void OnPostRender()
        {
            if (!Material)
            {
                Debugger.Log("请给材质资源赋值");
                return;
            }
            Material.SetPass(0);
            GL.LoadOrtho();
            GL.Begin(GL.LINES);

            //转换数据到屏幕空间
            for (int i = 0; i < _positionCount; i++)
            {
                Vector3 pos = _positions[i];
                // A point 90° or more from the camera's forward is not projected. Its screen slot
                // keeps its last value (zero after allocation), and segments touching that point
                // still use it.
                if (CalcIncludedAngleWithCamera(pos) >= 90)
                {
                    continue;
                }
                _screenPositions[i] = Camera.WorldToScreenPoint(pos);
            }

            // n points give n−1 segments, so a count of 1 draws nothing.
            for (int i = 0; i < _positionCount - 1; i++)
            {
                Vector2 prevScreenPos = _screenPositions[i];
                Vector2 currentScreenPos = _screenPositions[i + 1];
                DrawLine(prevScreenPos.x, prevScreenPos.y, currentScreenPos.x, currentScreenPos.y);
            }

            GL.End();
        }

        /// <summary>
        /// 计算点位与相机的朝向的夹角
        /// </summary>
        /// <param name="worldPos">世界空间的点位</param>
        /// <returns>与相机朝向的夹角角度</returns>
        private float CalcIncludedAngleWithCamera(Vector3 worldPos)
        {
            // Acos of the dot product of two unit vectors gives the angle between them. A point
            // straight ahead gives 0°, and one straight behind gives 180°.
            Vector3 direction = Vector3.Normalize(worldPos - Camera.transform.position);
            return Mathf.Acos(Vector3.Dot(direction, Camera.transform.forward)) * Mathf.Rad2Deg;
        }

        /// <summary>
        /// Pixel coordinates are divided by screen size to fit LoadOrtho's 0..1 range. For example,
        /// (960,540) on a 1920×1080 screen becomes (0.5,0.5).
        /// </summary>
        private void DrawLine(float x1, float y1, float x2, float y2)
        {
            GL.Vertex(new Vector3(x1 / Screen.width, y1 / Screen.height, 0));
            GL.Vertex(new Vector3(x2 / Screen.width, y2 / Screen.height, 0));
        }
    }
}
