// RuntimeGizmos stand-in: the transform gizmo moves, rotates or scales its targets by a left-button drag started near its pivot on screen (All: on a ring around it rotates).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RuntimeGizmos
{
    public class TransformGizmo : MonoBehaviour
    {
        private const float GrabPixels = 20f;
        // All: the rotate ring's screen radius around the pivot (a press on it rotates, near the pivot moves).
        private const float RingPixels = 100f;

        public TransformSpace space = TransformSpace.Global;
        public TransformType transformType = TransformType.Move;
        public TransformPivot pivot = TransformPivot.Pivot;
        public CenterType centerType = CenterType.All;
        public ScaleType scaleType = ScaleType.FromPoint;
        public bool OnlyAxisYRotatable;
        public bool Scalable = true;
        public bool EqualScale = true;
        public bool RotateViewDirOnAxisAny = true;

        public event Action OnAxisChangedHandler;
        public event Action OnOneOperateStartHandler;
        public event Action OnOneOperateFinishHandler;

        private readonly List<Transform> _targets = new List<Transform>();
        private Vector3 _pivotPoint;
        private bool _dragging;
        private TransformType _dragType;
        private Vector3 _lastMouse;
        private Vector3 _lastHit;

        /// <summary>
        /// The addCommand argument is ignored in this stub, while RuntimeGizmos records an undo
        /// command for the added target when it is true.
        /// </summary>
        public void AddTarget(Transform target, bool addCommand = true)
        {
            if (target != null && !_targets.Contains(target)) _targets.Add(target);
            SetPivotPoint();
        }

        /// <summary>
        /// As with AddTarget, addCommand is ignored here, while RuntimeGizmos records an undo
        /// command for the removal when it is true.
        /// </summary>
        public void RemoveTarget(Transform target, bool addCommand = true)
        {
            _targets.Remove(target);
            SetPivotPoint();
        }

        /// <summary>
        /// Only the target list is emptied here, and addCommand is ignored, while RuntimeGizmos
        /// records an undo command for the clear when it is true.
        /// </summary>
        public void ClearTargets(bool addCommand = true) => _targets.Clear();

        // Pivot: the first target's position; Center: the mean of the targets' positions.
        public void SetPivotPoint()
        {
            _targets.RemoveAll(t => t == null);
            if (_targets.Count == 0) return;
            if (pivot == TransformPivot.Pivot)
            {
                _pivotPoint = _targets[0].position;
                return;
            }
            var sum = Vector3.zero;
            foreach (var t in _targets) sum += t.position;
            _pivotPoint = sum / _targets.Count;
        }

        private void OnDisable() => EndDrag();

        private void Update()
        {
            var cam = Camera.main;
            if (!_dragging) SetPivotPoint();
            if (cam == null || _targets.Count == 0)
            {
                EndDrag();
                return;
            }
            var mouse = Input.mousePosition;
            if (!_dragging && Input.GetMouseButtonDown(0))
            {
                var screen = cam.WorldToScreenPoint(_pivotPoint);
                float dist = new Vector2(screen.x - mouse.x, screen.y - mouse.y).magnitude;
                bool ring = transformType == TransformType.All && Mathf.Abs(dist - RingPixels) <= GrabPixels;
                if (screen.z > 0f && (dist <= GrabPixels || ring))
                {
                    _dragging = true;
                    _dragType = ring ? TransformType.Rotate : transformType;
                    _lastMouse = mouse;
                    _lastHit = Hit(cam, mouse);
                    OnOneOperateStartHandler?.Invoke();
                }
            }
            else if (_dragging && Input.GetMouseButton(0) && Drag(cam, mouse))
            {
                OnAxisChangedHandler?.Invoke();
            }
            if (Input.GetMouseButtonUp(0)) EndDrag();
        }

        // Applies this frame's mouse motion; returns whether the targets changed.
        private bool Drag(Camera cam, Vector3 mouse)
        {
            var delta = mouse - _lastMouse;
            _lastMouse = mouse;
            switch (_dragType)
            {
                case TransformType.Rotate:
                    if (delta.x == 0f) return false;
                    var axis = OnlyAxisYRotatable ? Vector3.up : cam.transform.forward;
                    foreach (var t in _targets) t.RotateAround(_pivotPoint, axis, delta.x * 0.5f);
                    return true;
                case TransformType.Scale:
                    if (!Scalable || delta.y == 0f) return false;
                    float factor = Mathf.Max(0.01f, 1f + delta.y * 0.01f);
                    foreach (var t in _targets) t.localScale *= factor;
                    return true;
                default:
                    // Move (and All): along the camera-facing plane through the pivot.
                    var hit = Hit(cam, mouse);
                    var move = hit - _lastHit;
                    _lastHit = hit;
                    if (move == Vector3.zero) return false;
                    foreach (var t in _targets) t.position += move;
                    _pivotPoint += move;
                    return true;
            }
        }

        private Vector3 Hit(Camera cam, Vector3 mouse)
        {
            var ray = cam.ScreenPointToRay(mouse);
            return Geometry.LinePlaneIntersect(ray.origin, ray.direction, _pivotPoint, cam.transform.forward);
        }

        private void EndDrag()
        {
            if (!_dragging) return;
            _dragging = false;
            OnOneOperateFinishHandler?.Invoke();
        }
    }

    public static class Geometry
    {
        // The point where the line through linePoint along lineDir meets the plane; linePoint itself when they are parallel.
        public static Vector3 LinePlaneIntersect(Vector3 linePoint, Vector3 lineDir, Vector3 planePoint, Vector3 planeNormal)
        {
            float denom = Vector3.Dot(lineDir, planeNormal);
            if (Mathf.Abs(denom) < 1e-6f) return linePoint;
            return linePoint + lineDir * (Vector3.Dot(planePoint - linePoint, planeNormal) / denom);
        }
    }
}
