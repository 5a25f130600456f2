/*
 * Implements a mouse-driven transform gizmo in Unity. Each frame it raycasts from the cursor to
 * light up the arrow or ring under it, but only for handles tagged as axis parts that sit under
 * this object. A left-button press on a known handle starts a drag. While the button is held, the
 * new pose is rebuilt from the pose saved at press time, and the position and rotation change
 * since the last report goes to OnAxisChangedHandler. Start and finish callbacks carrying Index
 * wrap each drag. Visibility flags pick between move arrows, three rotation rings or a single Y
 * ring, and SetWithoutNotify lets callers place the gizmo and reset the delta baseline without a
 * callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DordaTra.Common.Utils;
using DordaTra.LCC.App;

namespace DordaTra.LCC.Axis.View
{
    public class AxisItem : MonoBehaviour
    {
        /// <summary>
        /// Parent of the three move arrows; its position is the gizmo's pivot for both moving and
        /// rotating, and its right/up/forward give the move directions.
        /// </summary>
        [SerializeField] Transform m_MoveRoot;
        [SerializeField] Transform m_AxisX;
        [SerializeField] Transform m_AxisY;
        [SerializeField] Transform m_AxisZ;
        [SerializeField] MeshRenderer m_AxisXLineMR;
        [SerializeField] MeshRenderer m_AxisXArrowMR;
        [SerializeField] MeshRenderer m_AxisYLineMR;
        [SerializeField] MeshRenderer m_AxisYArrowMR;
        [SerializeField] MeshRenderer m_AxisZLineMR;
        [SerializeField] MeshRenderer m_AxisZArrowMR;

        /// <summary>
        /// Parent of both rotation layouts; Rotatable toggles it as a whole.
        /// </summary>
        [SerializeField] Transform m_RotateRoot;
        /// <summary>
        /// Holds the three-ring layout; it stays at the same position and rotation as m_MoveRoot
        /// and the Y-only root, so switching layouts keeps the pose.
        /// </summary>
        [SerializeField] Transform m_RotateAxisRoot;
        [SerializeField] Transform m_RotateX;
        [SerializeField] Transform m_RotateY;
        [SerializeField] Transform m_RotateZ;
        [SerializeField] Transform m_RotateCircleX;
        [SerializeField] Transform m_RotateCircleY;
        [SerializeField] Transform m_RotateCircleZ;
        [SerializeField] MeshRenderer m_RotateXMR;
        [SerializeField] MeshRenderer m_RotateYMR;
        [SerializeField] MeshRenderer m_RotateZMR;
        [SerializeField] MeshRenderer m_RotateCircleXMR;
        [SerializeField] MeshRenderer m_RotateCircleYMR;
        [SerializeField] MeshRenderer m_RotateCircleZMR;
        /// <summary>
        /// Holds the single Y ring ("circle" collider) used when only Y rotation is allowed.
        /// </summary>
        [SerializeField] Transform m_RotateAxisYRoot;
        [SerializeField] MeshRenderer m_RotateCircleMR;

        [Header("旋转速度")]
        [SerializeField] float m_RotateSpeed = 30;
        [Header("颜色变化")]
        [SerializeField] Color m_AxisXNormal = new Color(216 / 255.0f, 60 / 255.0f, 93 / 255.0f);
        [SerializeField]
        Color m_AxisXSelected = new Color(1, 1, 0);
        [SerializeField]
        Color m_AxisYNormal = new Color(51 / 255.0f, 100 / 255.0f, 1);
        [SerializeField] Color m_AxisYSelected = new Color(1, 1, 0);
        [SerializeField] Color m_AxisZNormal = new Color(219 / 255.0f, 170 / 255.0f, 44 / 255.0f);
        [SerializeField] Color m_AxisZSelected = new Color(1, 1, 0);
        /// <summary>
        /// Applied to every handle renderer in Awake so the gizmo can be drawn over other renderers
        /// that use a lower order.
        /// </summary>
        [SerializeField] int m_SortingOrder = 5;

        /// <summary>
        /// Identifies this gizmo in every callback, so one listener can serve several gizmos.
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// Receives Index, the position change and the rotation change since the previous report
        /// (or since the last SetWithoutNotify), not absolute values.
        /// </summary>
        public Action<int, Vector3, Quaternion> OnAxisChangedHandler;
        /// <summary>
        /// Raised once per press that lands on a recognised handle, before any OnAxisChangedHandler
        /// call for that drag.
        /// </summary>
        public Action<int> OnOneOperateStartHandler;
        /// <summary>
        /// Raised on every left-button release, including releases where no drag was started.
        /// </summary>
        public Action<int> OnOneOperateFinishHandler;


        AxisOperateType _AxisOperateType;
        /// <summary>
        /// Setting the operation also recolours the handles. None restores normal colours and the
        /// rest layout of the active rotation mode; the other values only highlight, so moving from
        /// one selection to another relies on a None in between.
        /// </summary>
        private AxisOperateType axisOperateType
        {
            get => _AxisOperateType;
            set
            {
                _AxisOperateType = value;
                switch (_AxisOperateType)
                {
                    case AxisOperateType.None:
                        m_AxisXLineMR.material.color = m_AxisXNormal;
                        m_AxisXArrowMR.material.color = m_AxisXNormal;
                        m_AxisYLineMR.material.color = m_AxisYNormal;
                        m_AxisYArrowMR.material.color = m_AxisYNormal;
                        m_AxisZLineMR.material.color = m_AxisZNormal;
                        m_AxisZArrowMR.material.color = m_AxisZNormal;
                        // The three-ring check comes first, so when both rotation flags are true
                        // the three-ring layout wins on reset.
                        if (_axisXYZRotatable)
                        {
                            m_RotateAxisYRoot.gameObject.SetActive(false);
                            m_RotateAxisRoot.gameObject.SetActive(true);

                            m_RotateXMR.enabled = true;
                            m_RotateYMR.enabled = true;
                            m_RotateZMR.enabled = true;

                            m_RotateXMR.material.color = m_AxisXNormal;
                            m_RotateYMR.material.color = m_AxisYNormal;
                            m_RotateZMR.material.color = m_AxisZNormal;

                            m_RotateCircleX.gameObject.SetActive(false);
                            m_RotateCircleY.gameObject.SetActive(false);
                            m_RotateCircleZ.gameObject.SetActive(false);

                        }
                        else if (_axisYRotatable)
                        {
                            m_RotateAxisYRoot.gameObject.SetActive(true);
                            m_RotateAxisRoot.gameObject.SetActive(false);
                            m_RotateCircleMR.material.color = m_AxisYNormal;
                        }
                        break;
                    case AxisOperateType.X:
                        m_AxisXLineMR.material.color = m_AxisXSelected;
                        m_AxisXArrowMR.material.color = m_AxisXSelected;
                        break;
                    case AxisOperateType.Y:
                        m_AxisYLineMR.material.color = m_AxisYSelected;
                        m_AxisYArrowMR.material.color = m_AxisYSelected;
                        break;
                    case AxisOperateType.Z:
                        m_AxisZLineMR.material.color = m_AxisZSelected;
                        m_AxisZArrowMR.material.color = m_AxisZSelected;
                        break;
                    // While a ring is dragged its hover mesh is hidden and the matching circle
                    // object is shown; the None case reverses this.
                    case AxisOperateType.XRotate:
                        m_RotateCircleX.gameObject.SetActive(true);
                        m_RotateXMR.enabled = false;
                        m_RotateXMR.material.color = m_AxisYSelected;
                        break;
                    case AxisOperateType.YRotate:
                        if (_axisXYZRotatable)
                        {
                            m_RotateCircleY.gameObject.SetActive(true);
                            m_RotateYMR.enabled = false;
                            m_RotateYMR.material.color = m_AxisXSelected;
                        }
                        else if (_axisYRotatable)
                        {
                            m_RotateCircleMR.material.color = m_AxisYSelected;
                        }
                        break;
                    case AxisOperateType.ZRotate:
                        m_RotateCircleZ.gameObject.SetActive(true);
                        m_RotateZMR.enabled = false;
                        m_RotateZMR.material.color = m_AxisZSelected;
                        break;
                }
            }
        }

        /// <summary>
        /// Defaults to true, so the Y ring is the rotation layout until AxisXYZRotatable is set.
        /// </summary>
        bool _axisYRotatable = true;
        /// <summary>
        /// Turning this on or off always hides the three-ring root, so the flag set last decides
        /// which layout is visible.
        /// </summary>
        public bool AxisYRotatable
        {
            get => _axisYRotatable;
            set
            {
                _axisYRotatable = value;
                m_RotateAxisYRoot.gameObject.SetActive(value);
                m_RotateAxisRoot.gameObject.SetActive(false);
            }
        }


        bool _axisXYZRotatable;
        /// <summary>
        /// Shows the three-ring root and always hides the Y-only root; the stored flag also steers
        /// the colour and axis choices made during hover and drag.
        /// </summary>
        public bool AxisXYZRotatable
        {
            get => _axisXYZRotatable;
            set
            {
                _axisXYZRotatable = value;
                m_RotateAxisYRoot.gameObject.SetActive(false);
                m_RotateAxisRoot.gameObject.SetActive(value);
            }
        }

        bool _movable;
        /// <summary>
        /// Only shows or hides the arrows; dragging a visible arrow still moves the whole gizmo.
        /// </summary>
        public bool Movable
        {
            get => _movable;
            set
            {
                _movable = value;
                m_MoveRoot.gameObject.SetActive(value);
            }
        }

        bool _rotatable = false;
        /// <summary>
        /// Defaults to false, so rings stay hidden until a caller enables them.
        /// </summary>
        public bool Rotatable
        {
            get => _rotatable;
            set
            {
                _rotatable = value;
                m_RotateRoot.gameObject.SetActive(value);
            }
        }

        /// <summary>
        /// Keys must equal the collider GameObject names exactly; a hit whose name is not listed is
        /// ignored for both hover and drag. The single Y ring ("circle") maps to the same operation
        /// as the Y ring of the three-ring layout.
        /// </summary>
        Dictionary<string, AxisOperateType> _colliderNameAxisOperateTypeDic = new Dictionary<string, AxisOperateType>()
        {
            {"x_axis",AxisOperateType.X },
            {"y_axis",AxisOperateType.Y },
            {"z_axis",AxisOperateType.Z },
            {"x_rotate",AxisOperateType.XRotate },
            {"y_rotate",AxisOperateType.YRotate },
            {"z_rotate",AxisOperateType.ZRotate },
            {"circle",AxisOperateType.YRotate },
        };

        /// <summary>
        /// Runs before any rendering, so the sorting order is in place from the first frame.
        /// </summary>
        private void Awake()
        {
            m_AxisXLineMR.sortingOrder = m_SortingOrder;
            m_AxisXArrowMR.sortingOrder = m_SortingOrder;
            m_AxisYLineMR.sortingOrder = m_SortingOrder;
            m_AxisYArrowMR.sortingOrder = m_SortingOrder;
            m_AxisZLineMR.sortingOrder = m_SortingOrder;
            m_AxisZArrowMR.sortingOrder = m_SortingOrder;

            m_RotateXMR.sortingOrder = m_SortingOrder;
            m_RotateYMR.sortingOrder = m_SortingOrder;
            m_RotateZMR.sortingOrder = m_SortingOrder;
            m_RotateCircleXMR.sortingOrder = m_SortingOrder;
            m_RotateCircleYMR.sortingOrder = m_SortingOrder;
            m_RotateCircleZMR.sortingOrder = m_SortingOrder;
            m_RotateCircleMR.sortingOrder = m_SortingOrder;
        }

        /// <summary>
        /// Moves the handle without calling OnAxisChangedHandler. It also updates _lastPos and
        /// _lastQua so the next drag's first change is not measured from a stale point.
        /// </summary>
        public void SetWithoutNotify(Vector3 pos)
        {
            m_MoveRoot.position = pos;
            m_RotateAxisRoot.position = pos;
            m_RotateAxisYRoot.position = pos;
            _lastPos = pos;
            _lastQua = m_RotateAxisRoot.rotation;
        }

        /// <summary>
        /// Same as the position-only overload, but it also gives all three roots the rotation and
        /// uses it as the rotation baseline.
        /// </summary>
        public void SetWithoutNotify(Vector3 pos, Quaternion quaternion)
        {
            m_MoveRoot.position = pos;
            m_RotateAxisRoot.position = pos;
            m_RotateAxisYRoot.position = pos;
            _lastPos = pos;
            m_MoveRoot.rotation = quaternion;
            m_RotateAxisRoot.rotation = quaternion;
            m_RotateAxisYRoot.rotation = quaternion;
            _lastQua = quaternion;
        }

        private void ResetRotateAxisToIdentity()
        {
            Matrix4x4 rotationMatrix = Matrix4x4.TRS(Vector3.zero, m_RotateRoot.rotation, Vector3.one);
            (m_RotateRoot.worldToLocalMatrix * rotationMatrix).DecomposeMatrixRotation(out Quaternion rotation);

            m_RotateAxisYRoot.rotation = rotation;
            m_RotateAxisRoot.rotation = rotation;
        }

        /// <summary>
        /// Called with false and then with true on every hover frame. A name that is not in the map
        /// returns early, so nothing is lit. Writing to material creates a per-renderer material
        /// copy, so colours change only on this gizmo.
        /// </summary>
        private void SetSelectedStatus(string colliderName, bool selected)
        {
            if (selected)
            {
                AxisOperateType axisOperateType;
                if (!_colliderNameAxisOperateTypeDic.TryGetValue(colliderName, out axisOperateType))
                {
                    return;
                }
                switch (axisOperateType)
                {
                    case AxisOperateType.X:
                        m_AxisXLineMR.material.color = m_AxisXSelected;
                        m_AxisXArrowMR.material.color = m_AxisXSelected;
                        break;
                    case AxisOperateType.Y:
                        m_AxisYLineMR.material.color = m_AxisYSelected;
                        m_AxisYArrowMR.material.color = m_AxisYSelected;
                        break;
                    case AxisOperateType.Z:
                        m_AxisZLineMR.material.color = m_AxisZSelected;
                        m_AxisZArrowMR.material.color = m_AxisZSelected;
                        break;
                    case AxisOperateType.XRotate:
                        m_RotateXMR.material.color = m_AxisXSelected;
                        break;
                    // The Y ring that is lit depends on the active layout: the three-ring Y mesh,
                    // or else the single circle.
                    case AxisOperateType.YRotate:
                        if (_axisXYZRotatable)
                        {
                            m_RotateYMR.material.color = m_AxisYSelected;
                        }
                        else if (_axisYRotatable)
                        {
                            m_RotateCircleMR.material.color = m_AxisYSelected;
                        }
                        break;
                    case AxisOperateType.ZRotate:
                        m_RotateZMR.material.color = m_AxisZSelected;
                        break;
                }
            }
            else
            {


                m_AxisXLineMR.material.color = m_AxisXNormal;
                m_AxisXArrowMR.material.color = m_AxisXNormal;
                m_AxisYLineMR.material.color = m_AxisYNormal;
                m_AxisYArrowMR.material.color = m_AxisYNormal;
                m_AxisZLineMR.material.color = m_AxisZNormal;
                m_AxisZArrowMR.material.color = m_AxisZNormal;
                // Mirrors the None case of axisOperateType, so hovering off restores the rest
                // layout of the current rotation mode.
                if (_axisXYZRotatable)
                {
                    m_RotateAxisYRoot.gameObject.SetActive(false);
                    m_RotateAxisRoot.gameObject.SetActive(true);

                    m_RotateXMR.enabled = true;
                    m_RotateYMR.enabled = true;
                    m_RotateZMR.enabled = true;

                    m_RotateXMR.material.color = m_AxisXNormal;
                    m_RotateYMR.material.color = m_AxisYNormal;
                    m_RotateZMR.material.color = m_AxisZNormal;

                    m_RotateCircleX.gameObject.SetActive(false);
                    m_RotateCircleY.gameObject.SetActive(false);
                    m_RotateCircleZ.gameObject.SetActive(false);
                }
                else if (_axisYRotatable)
                {
                    m_RotateAxisYRoot.gameObject.SetActive(true);
                    m_RotateAxisRoot.gameObject.SetActive(false);
                    m_RotateCircleMR.material.color = m_AxisYNormal;
                }

            }
        }

        /// <summary>
        /// Drag state shared between the press, hold and release branches of Update; it is set when
        /// the button goes down on a handle and read until it comes back up.
        /// </summary>
        bool _isMouseDrag;
        Vector3 _screenPosition;
        /// <summary>
        /// World vector from the point under the cursor at press time to the pivot; adding it back
        /// during the drag keeps the pivot from snapping to the cursor.
        /// </summary>
        Vector3 _offset;
        Vector3 _dragBeforeGameObjPos;
        Quaternion _dragBeforeGameObjRotate;
        RotateDirection _rotateDirection;
        /// <summary>
        /// Direction along which mouse motion is measured for rotation, found once at press time
        /// from the pivot, the clicked point and the ring axis.
        /// </summary>
        Vector3 _tangentDir;
        Vector3 _rotateAxisDir;
        Vector3 _hitPoint;
        /// <summary>
        /// Runs hover, press, hold and release in that order each frame, so a press and a release
        /// in the same frame both take effect.
        /// </summary>
        private void Update()
        {
            // Hover highlighting is skipped while dragging, so the colours chosen when the drag
            // started stay in place.
            if (!_isMouseDrag)
            {
                var selected = GetSelectedObj(Input.mousePosition);
                if (selected == null)
                {
                    SetSelectedStatus(string.Empty, false);
                }
                else
                {
                    // The other axes are reset first, so moving straight from one axis onto
                    // another leaves only the new one lit.
                    SetSelectedStatus(string.Empty, false);
                    SetSelectedStatus(selected.name, true);
                }
            }

            if (Input.GetMouseButtonDown(0))
            {
                var mouseDown = GetSelectedObj(Input.mousePosition, out Vector3 hitPoint);
                if (mouseDown == null)
                {
                    // A press that misses every handle leaves Update at once, so the hold and
                    // release branches are also skipped for that frame.
                    return;
                }
                Debugger.Log(mouseDown.name);
                if (_colliderNameAxisOperateTypeDic.TryGetValue(mouseDown.name, out AxisOperateType operateType))
                {
                    axisOperateType = operateType;
                    _dragBeforeGameObjPos = m_MoveRoot.position;
                    // Takes the saved rotation from whichever rotation root is active, so the
                    // rotation adds onto the pose the user can see.
                    _dragBeforeGameObjRotate = AxisXYZRotatable ? m_RotateAxisRoot.rotation : m_RotateAxisYRoot.rotation;
                    // The z of this point is reused as the depth for every later screen-to-world
                    // conversion in the drag, so the cursor always maps to the same depth as the
                    // pivot.
                    _screenPosition = AppMgr.Instance.WorldToScreenPoint(_dragBeforeGameObjPos);
                    _offset = _dragBeforeGameObjPos - AppMgr.Instance.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, _screenPosition.z));
                    // Only ring drags need an axis and a tangent; arrow drags use m_MoveRoot's own
                    // axes during the hold.
                    switch (axisOperateType)
                    {
                        case AxisOperateType.XRotate:
                            _rotateAxisDir = AxisXYZRotatable ? m_RotateAxisRoot.right : m_RotateAxisYRoot.right;
                            _tangentDir = GeometryUtil.CalculateTangentDirection(m_MoveRoot.position, hitPoint, _rotateAxisDir);

                            break;
                        case AxisOperateType.YRotate:
                            _rotateAxisDir = AxisXYZRotatable ? m_RotateAxisRoot.up : m_RotateAxisYRoot.up;
                            _tangentDir = GeometryUtil.CalculateTangentDirection(m_MoveRoot.position, hitPoint, _rotateAxisDir);

                            break;
                        case AxisOperateType.ZRotate:
                            _rotateAxisDir = AxisXYZRotatable ? m_RotateAxisRoot.forward : m_RotateAxisYRoot.forward;
                            _tangentDir = GeometryUtil.CalculateTangentDirection(m_MoveRoot.position, hitPoint, _rotateAxisDir);

                            break;
                        default:
                            break;
                    }
                    // Set only after a mapped handle was hit, so a press on any other tagged
                    // collider starts no drag.
                    _isMouseDrag = true;
                    OnOneOperateStartHandler?.Invoke(Index);
                }
            }

            if (Input.GetMouseButton(0))
            {
                // While Alt is held, the drag pauses and the gizmo keeps its last pose.
                if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
                {
                    return;
                }
                if (_isMouseDrag)
                {
                    // At press time wpos equals the saved pivot, so the first hold frame yields
                    // zero movement and zero rotation.
                    Vector3 cur = new Vector3(Input.mousePosition.x, Input.mousePosition.y, _screenPosition.z);
                    Vector3 wpos = AppMgr.Instance.ScreenToWorldPoint(cur) + _offset;
                    Vector3 diff = Vector3.zero;
                    Quaternion rotateQua = Quaternion.identity;
                    switch (axisOperateType)
                    {
                        case AxisOperateType.X:
                            // The difference of two projections equals the drag vector projected
                            // on the axis. With right = (1,0,0), pivot (2,0,0) and wpos (3.5,1,0),
                            // diff is (1.5,0,0), and the sideways motion is dropped.
                            diff = Vector3.Project(wpos, m_MoveRoot.right) - Vector3.Project(_dragBeforeGameObjPos, m_MoveRoot.right);
                            break;
                        case AxisOperateType.Y:
                            diff = Vector3.Project(wpos, m_MoveRoot.up) - Vector3.Project(_dragBeforeGameObjPos, m_MoveRoot.up);
                            break;
                        case AxisOperateType.Z:
                            diff = Vector3.Project(wpos, m_MoveRoot.forward) - Vector3.Project(_dragBeforeGameObjPos, m_MoveRoot.forward);
                            break;
                        case AxisOperateType.XRotate:
                            diff = Vector3.Project(wpos, _tangentDir) - Vector3.Project(_dragBeforeGameObjPos, _tangentDir);
                            // The sign is 1, -1 or 0 from the dot product, and diff.magnitude
                            // supplies the size; a zero dot product gives a zero angle.
                            var sign = Vector3.Dot(diff, _tangentDir);
                            if (Mathf.Abs(sign) > 0)
                            {
                                sign = sign / Mathf.Abs(sign);
                            }
                            // The axis is negative local X. Because the angle multiplies on the
                            // right of the saved rotation, it turns about the gizmo's own axis,
                            // not the world axis.
                            rotateQua = Quaternion.AngleAxis(sign * diff.magnitude * m_RotateSpeed, -Vector3.right);
                            // Clearing diff keeps the pivot in place while a ring is dragged.
                            diff = Vector3.zero;
                            break;
                        case AxisOperateType.YRotate:
                            diff = Vector3.Project(wpos, _tangentDir) - Vector3.Project(_dragBeforeGameObjPos, _tangentDir);
                            sign = Vector3.Dot(diff, _tangentDir);
                            if (Mathf.Abs(sign) > 0)
                            {
                                sign = sign / Mathf.Abs(sign);
                            }
                            rotateQua = Quaternion.AngleAxis(sign * diff.magnitude * m_RotateSpeed, -Vector3.up);

                            diff = Vector3.zero;
                            break;
                        case AxisOperateType.ZRotate:
                            diff = Vector3.Project(wpos, _tangentDir) - Vector3.Project(_dragBeforeGameObjPos, _tangentDir);
                            sign = Vector3.Dot(diff, _tangentDir);
                            if (Mathf.Abs(sign) > 0)
                            {
                                sign = sign / Mathf.Abs(sign);
                            }
                            Debugger.Log($"diff:{diff}---{diff.magnitude}---sign:{sign}");

                            rotateQua = Quaternion.AngleAxis(sign * diff.magnitude * m_RotateSpeed, -Vector3.forward);

                            diff = Vector3.zero;
                            break;
                    }
                    Debugger.Log($"_dragBeforeGameObjRotate:{_dragBeforeGameObjRotate}----{rotateQua.eulerAngles}---{diff}");
                    // Every pose is rebuilt from the pose saved at press time, not from the
                    // previous frame, so per-frame updates do not pile up.
                    m_MoveRoot.position = _dragBeforeGameObjPos + diff;
                    m_RotateAxisRoot.position = m_MoveRoot.position;
                    m_RotateAxisYRoot.position = m_MoveRoot.position;
                    // All three roots share one rotation, which keeps the arrows aligned with the
                    // rings after a rotation.
                    m_RotateAxisRoot.rotation = _dragBeforeGameObjRotate * rotateQua;
                    m_RotateAxisYRoot.rotation = m_RotateAxisRoot.rotation;
                    m_MoveRoot.rotation = m_RotateAxisRoot.rotation;
                    // The position delta is a plain difference: going from x 0 to 1 and then to
                    // 1.5 reports 1 and then 0.5. The rotation delta is current times inverse of
                    // last, so multiplying it on the left of the previous rotation gives the new
                    // one.
                    OnAxisChangedHandler?.Invoke(Index, m_MoveRoot.position - _lastPos, m_RotateAxisRoot.rotation * Quaternion.Inverse(_lastQua));
                    _lastPos = m_MoveRoot.position;
                    _lastQua = m_RotateAxisRoot.rotation;
                }
            }

            // Clearing the operation restores normal colours and layout before the finish callback
            // runs.
            if (Input.GetMouseButtonUp(0))
            {
                axisOperateType = AxisOperateType.None;
                _isMouseDrag = false;
                OnOneOperateFinishHandler?.Invoke(Index);
            }
        }


        /// <summary>
        /// Used for hover. It returns null when the pointer is over UI or when the nearest collider
        /// on the ray is not an axis-tagged part of this gizmo, so a collider in front of a handle
        /// blocks it.
        /// </summary>
        UnityEngine.GameObject GetSelectedObj(Vector2 pos)
        {
            if (UIUtil.IsPointerOverUIObject(Input.mousePosition))
            {
                return null;
            }
            Ray ray = AppMgr.Instance.MainCamera.ScreenPointToRay(pos);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, Mathf.Infinity))
            {
                //检测是否击中了坐标轴
                if (hit.collider.CompareTag(Const.TAG_AXIS) && hit.collider.transform.IsChildOf(transform))
                {
                    return hit.collider.gameObject;
                }
            }
            return null;
        }

        /// <summary>
        /// Press-time variant. hitPoint is filled from the nearest hit even when that hit is not a
        /// handle; it stays zero when nothing is hit or the pointer is over UI.
        /// </summary>
        private GameObject GetSelectedObj(Vector2 pos, out Vector3 hitPoint)
        {
            hitPoint = Vector3.zero;
            if (UIUtil.IsPointerOverUIObject(Input.mousePosition))
            {
                Debugger.Log("click ui !");
                return null;
            }
            UnityEngine.Ray ray = AppMgr.Instance.MainCamera.ScreenPointToRay(pos);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, Mathf.Infinity))
            {
                // On a ring this point lies on the ring, and the press code uses it to find the
                // tangent.
                hitPoint = hit.point;
                //检测是否击中了坐标轴
                if (hit.collider.CompareTag(Const.TAG_AXIS) && hit.collider.transform.IsChildOf(transform))
                {
                    return hit.collider.gameObject;
                }
            }

            return null;
        }

        /// <summary>
        /// None means no handle is active. X, Y and Z move along m_MoveRoot's axes; the rotate
        /// values turn about the matching local axis of the pre-drag rotation.
        /// </summary>
        private enum AxisOperateType
        {
            None = 0,
            X = 1,
            Y = 2,
            Z = 3,
            XRotate = 4,
            YRotate = 5,
            ZRotate = 6
        }

        /// <summary>
        /// Baseline for the deltas sent to OnAxisChangedHandler; it is updated after each report
        /// and by both SetWithoutNotify overloads.
        /// </summary>
        Vector3 _lastPos;
        Quaternion _lastQua;
    }
}
