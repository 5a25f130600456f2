/*
 * Lets the user draw a box in the scene and then resize it by dragging its faces. The box is shown
 * under m_Root as twelve LineRenderer edges, six face quads and six arrow handles. The private
 * clipBoxStatus setter is a state machine. Each change turns visuals on or off, sets global flags
 * (camera control, transform gizmo, raycasting) and copies the status into ClipMgr. Drawing runs
 * StartDraw, then an external raycast point, then a rectangle on a horizontal plane, then a
 * height, then Edit. Update handles the mouse and moves through the short-lived states one per
 * frame. Every shape change goes through the Bounds setter, which lays out all visuals.
 */
using System;
using System.Collections.Generic;
using RuntimeGizmos;
using UnityEngine;
using DordaTra.Common.Observers;
using DordaTra.Common.Observers.Interfaces;
using DordaTra.LCC.App;
using DordaTra.LCC.Axis.Controller;
using DordaTra.LCC.Res;
using DordaTra.LCC.UI.View;

namespace DordaTra.LCC.Clip
{
    public class ClipBoxItem : MonoBehaviour
    {
        /// <summary>
        /// Raised on every Edit-mode drag frame with the new bounds. OnOneOperateStartHandler and
        /// OnOneOperateFinishHandler mark the start and end of one face drag.
        /// </summary>
        public System.Action<Bounds> OnBoundsChangedHandler;
        public System.Action OnOneOperateStartHandler;
        public System.Action OnOneOperateFinishHandler;

        /// <summary>
        /// Parent of every face, arrow and edge. Its world position is the box center, and its
        /// rotation sets the axes that Bounds sizes are measured along.
        /// </summary>
        [SerializeField] private Transform m_Root;

        /// <summary>
        /// Each direction has three parts: a face Transform placed at ±extents, a MeshFilter quad
        /// scaled to the face size and shown while that face is dragged, and an arrow handle scaled
        /// by box volume. Forward sits at local -z and Back at +z.
        /// </summary>
        [SerializeField] private Transform m_ForwardFace;
        [SerializeField] private MeshFilter m_ForwardFaceMF;
        [SerializeField] private Transform m_ForwardCircle;
        [SerializeField] private Transform m_ForwardArrow;

        [SerializeField] private Transform m_BackFace;
        [SerializeField] private MeshFilter m_BackFaceMF;
        [SerializeField] private Transform m_BackCircle;
        [SerializeField] private Transform m_BackArrow;

        [SerializeField] private Transform m_LeftFace;
        [SerializeField] private MeshFilter m_LeftFaceMF;
        [SerializeField] private Transform m_LeftCircle;
        [SerializeField] private Transform m_LeftArrow;

        [SerializeField] private Transform m_RightFace;
        [SerializeField] private MeshFilter m_RightFaceMF;
        [SerializeField] private Transform m_RightCircle;
        [SerializeField] private Transform m_RightArrow;

        [SerializeField] private Transform m_UpFace;
        [SerializeField] private MeshFilter m_UpFaceMF;
        [SerializeField] private Transform m_UpCircle;
        [SerializeField] private Transform m_UpArrow;

        [SerializeField] private Transform m_BottomFace;
        [SerializeField] private MeshFilter m_BottomFaceMF;
        [SerializeField] private Transform m_BottomCircle;
        [SerializeField] private Transform m_BottomArrow;

        /// <summary>
        /// Twelve box edges, indexed to match the corner pairs in the Bounds setter. The code
        /// indexes 0 through 11 directly, so the array needs at least twelve entries.
        /// </summary>
        [SerializeField] private LineRenderer[] _lineRenderers = null;

        [HeaderAttribute("拖动面的圆点缩放系数")]
        [SerializeField] private float m_ScaleFactor = 0.03f;
        [SerializeField] private float m_LineWidth = 0.5f;
        [SerializeField] private int m_SortingOrder = 3;
        [HeaderAttribute("对立面最小距离")]
        [SerializeField] private float m_MinFaceDistance = 0.01f;
        [HeaderAttribute("矩形对角线最小夹角")]
        [SerializeField, RangeAttribute(0, 180)] private float m_MinRectAngle = 1f;
        [HeaderAttribute("矩形最小长/宽")]
        [SerializeField] private float m_MinRectWidth = 0.01f;

        /// <summary>
        /// Filled only by GenerateGLLineRenderers. ClearGLLineRenderers destroys the first twelve
        /// entries, so it expects that method to have run first.
        /// </summary>
        private readonly List<GLLineRenderer> _glLineRenderers = new List<GLLineRenderer>();
        /// <summary>
        /// World-space box corners, rebuilt on each Bounds assignment. Indices 0–3 are the -z ring
        /// (top-left, top-right, bottom-right, bottom-left) and 4–7 are the matching +z ring.
        /// </summary>
        private Vector3[] _points = new Vector3[8];
        private DirectionType _directionType;
        private Bounds _bounds;

        /// <summary>
        /// Keys are the names of the parent objects of the tagged face colliders. A hit whose
        /// parent name is not listed starts no drag.
        /// </summary>
        private Dictionary<string, DirectionType> _colliderNameFaceTypeDic = new Dictionary<string, DirectionType>()
        {
            { "forwardFace", DirectionType.Forward},
            { "backFace", DirectionType.Back},
            { "leftFace", DirectionType.Left},
            { "rightFace", DirectionType.Right},
            { "upFace", DirectionType.Up},
            { "bottomFace", DirectionType.Bottom},
        };

        private bool _isMouseDrag;
        /// <summary>
        /// 物体在世界坐标转屏幕坐标位置
        /// </summary>
        private Vector3 _screenPosition;
        /// <summary>
        /// 物体与鼠标距离
        /// </summary>
        private Vector3 _offset;
        /// <summary>
        /// Snapshot taken on mouse down. It holds the box center and the grabbed face's world
        /// position at that moment, so each drag frame measures from the start of the drag, not
        /// from the previous frame.
        /// </summary>
        private Vector3 _dragBeforeCenter, _dragBeforeGameObjPos;
        /// <summary>
        /// Box size at mouse down. Each drag frame adds a signed change along one axis to this
        /// value.
        /// </summary>
        private Vector3 _lastSize;

        private ClipBoxStatus _clipBoxStatus;

        /// <summary>
        /// Start of the rectangle (the raycast hit) and its current far corner on the horizontal
        /// plane through the start. The far corner's screen z is reused as the depth for the height
        /// step.
        /// </summary>
        private Vector3 _startRectPos, _endRectPos, _endRectScreenPos;

        private Vector3 _endCubePos;

        /// <summary>
        /// Cosine of m_MinRectAngle, set in Start. With the default 1° it is about 0.99985. While
        /// it is still 0, every diagonal passes the first parallel test in DrawRect.
        /// </summary>
        private float _minRectAngleCos;

        public Transform Root => m_Root;

        /// <summary>
        /// When false, a mouse press in Edit mode does not grab a face, and holding the button
        /// clears any drag in progress.
        /// </summary>
        public bool Dragable { get; set; } = true;

        #region UI控制相关

        /// <summary>
        /// Setting a face direction shows only that face's highlight quad and hides the other five;
        /// None hides all six. Any other value changes no visibility.
        /// </summary>
        private DirectionType directionType
        {
            get => _directionType;
            set
            {
                _directionType = value;
                switch (value)
                {
                    default:
                        break;
                    case DirectionType.None:
                        m_ForwardFaceMF.gameObject.SetActive(false);
                        m_BackFaceMF.gameObject.SetActive(false);
                        m_LeftFaceMF.gameObject.SetActive(false);
                        m_RightFaceMF.gameObject.SetActive(false);
                        m_UpFaceMF.gameObject.SetActive(false);
                        m_BottomFaceMF.gameObject.SetActive(false);
                        break;
                    case DirectionType.Forward:
                        m_ForwardFaceMF.gameObject.SetActive(true);
                        m_BackFaceMF.gameObject.SetActive(false);
                        m_LeftFaceMF.gameObject.SetActive(false);
                        m_RightFaceMF.gameObject.SetActive(false);
                        m_UpFaceMF.gameObject.SetActive(false);
                        m_BottomFaceMF.gameObject.SetActive(false);
                        break;
                    case DirectionType.Back:
                        m_ForwardFaceMF.gameObject.SetActive(false);
                        m_BackFaceMF.gameObject.SetActive(true);
                        m_LeftFaceMF.gameObject.SetActive(false);
                        m_RightFaceMF.gameObject.SetActive(false);
                        m_UpFaceMF.gameObject.SetActive(false);
                        m_BottomFaceMF.gameObject.SetActive(false);
                        break;
                    case DirectionType.Left:
                        m_ForwardFaceMF.gameObject.SetActive(false);
                        m_BackFaceMF.gameObject.SetActive(false);
                        m_LeftFaceMF.gameObject.SetActive(true);
                        m_RightFaceMF.gameObject.SetActive(false);
                        m_UpFaceMF.gameObject.SetActive(false);
                        m_BottomFaceMF.gameObject.SetActive(false);
                        break;
                    case DirectionType.Right:
                        m_ForwardFaceMF.gameObject.SetActive(false);
                        m_BackFaceMF.gameObject.SetActive(false);
                        m_LeftFaceMF.gameObject.SetActive(false);
                        m_RightFaceMF.gameObject.SetActive(true);
                        m_UpFaceMF.gameObject.SetActive(false);
                        m_BottomFaceMF.gameObject.SetActive(false);
                        break;
                    case DirectionType.Up:
                        m_ForwardFaceMF.gameObject.SetActive(false);
                        m_BackFaceMF.gameObject.SetActive(false);
                        m_LeftFaceMF.gameObject.SetActive(false);
                        m_RightFaceMF.gameObject.SetActive(false);
                        m_UpFaceMF.gameObject.SetActive(true);
                        m_BottomFaceMF.gameObject.SetActive(false);
                        break;
                    case DirectionType.Bottom:
                        m_ForwardFaceMF.gameObject.SetActive(false);
                        m_BackFaceMF.gameObject.SetActive(false);
                        m_LeftFaceMF.gameObject.SetActive(false);
                        m_RightFaceMF.gameObject.SetActive(false);
                        m_UpFaceMF.gameObject.SetActive(false);
                        m_BottomFaceMF.gameObject.SetActive(true);
                        break;
                }
            }
        }

        /// <summary>
        /// The only place the visuals are laid out. center is world space and becomes
        /// m_Root.position, while size is measured along m_Root's local axes. Corners and edges are
        /// recomputed here only, so changing Rotation alone leaves the lines where they were.
        /// </summary>
        public Bounds Bounds
        {
            get => _bounds;
            set
            {
                _bounds = value;

                var center = _bounds.center;
                var extents = _bounds.extents;

                m_Root.position = center;

                m_ForwardFace.localPosition = new Vector3(0f, 0f, -extents.z);
                m_BackFace.localPosition = new Vector3(0f, 0f, extents.z);
                m_LeftFace.localPosition = new Vector3(-extents.x, 0f, 0f);
                m_RightFace.localPosition = new Vector3(extents.x, 0f, 0f);
                m_UpFace.localPosition = new Vector3(0f, extents.y, 0f);
                m_BottomFace.localPosition = new Vector3(0f, -extents.y, 0f);

                // Arrow scale is the cube root of the volume times m_ScaleFactor. A 2×2×2 box has
                // volume 8, cube root 2, so scale is 0.06 at the default 0.03. A flat box (volume
                // 0) keeps its previous arrow scale.
                var boundsVolume = _bounds.size.x * _bounds.size.y * _bounds.size.z;
                if (boundsVolume.IsNonZero())
                {
                    var maxScale = Mathf.Pow(boundsVolume, 1 / 3f) * Vector3.one * m_ScaleFactor;
                    m_ForwardArrow.localScale = maxScale;
                    m_BackArrow.localScale = maxScale;
                    m_LeftArrow.localScale = maxScale;
                    m_RightArrow.localScale = maxScale;
                    m_UpArrow.localScale = maxScale;
                    m_BottomArrow.localScale = maxScale;
                }

                // Each face quad is stretched over the two axes it spans. z stays 1 because the
                // quad is flat.
                m_ForwardFaceMF.transform.localScale = new Vector3(_bounds.size.x, _bounds.size.y, 1f);
                m_BackFaceMF.transform.localScale = new Vector3(_bounds.size.x, _bounds.size.y, 1f);
                m_LeftFaceMF.transform.localScale = new Vector3(_bounds.size.z, _bounds.size.y, 1f);
                m_RightFaceMF.transform.localScale = new Vector3(_bounds.size.z, _bounds.size.y, 1f);
                m_UpFaceMF.transform.localScale = new Vector3(_bounds.size.x, _bounds.size.z, 1f);
                m_BottomFaceMF.transform.localScale = new Vector3(_bounds.size.x, _bounds.size.z, 1f);

                _points[0] = new Vector3(-extents.x, extents.y, -extents.z);
                _points[1] = new Vector3(extents.x, extents.y, -extents.z);
                _points[2] = new Vector3(extents.x, -extents.y, -extents.z);
                _points[3] = new Vector3(-extents.x, -extents.y, -extents.z);

                _points[4] = new Vector3(-extents.x, extents.y, extents.z);
                _points[5] = new Vector3(extents.x, extents.y, extents.z);
                _points[6] = new Vector3(extents.x, -extents.y, extents.z);
                _points[7] = new Vector3(-extents.x, -extents.y, extents.z);

                // The corners are converted with m_Root's matrix, which includes its rotation and
                // scale. m_Root.position was set above, so the corners follow the new center.
                _points[0] = m_Root.localToWorldMatrix.MultiplyPoint(_points[0]);
                _points[1] = m_Root.localToWorldMatrix.MultiplyPoint(_points[1]);
                _points[2] = m_Root.localToWorldMatrix.MultiplyPoint(_points[2]);
                _points[3] = m_Root.localToWorldMatrix.MultiplyPoint(_points[3]);
                _points[4] = m_Root.localToWorldMatrix.MultiplyPoint(_points[4]);
                _points[5] = m_Root.localToWorldMatrix.MultiplyPoint(_points[5]);
                _points[6] = m_Root.localToWorldMatrix.MultiplyPoint(_points[6]);
                _points[7] = m_Root.localToWorldMatrix.MultiplyPoint(_points[7]);

                const float d = 0.0f;

                // Edges 0–3 trace the -z ring, 4–7 join each -z corner to its +z partner, and 8–11
                // trace the +z ring. Edges 2, 6, 7 and 10 together form the bottom (-y) rectangle.
                _lineRenderers[0].SetPosition(0, _points[0] + new Vector3(-d, 0f, 0f));
                _lineRenderers[0].SetPosition(1, _points[1] + new Vector3(d, 0f, 0f));

                _lineRenderers[1].SetPosition(0, _points[1] + new Vector3(0f, d, 0f));
                _lineRenderers[1].SetPosition(1, _points[2] + new Vector3(0f, -d, 0f));

                _lineRenderers[2].SetPosition(0, _points[2] + new Vector3(d, 0f, 0f));
                _lineRenderers[2].SetPosition(1, _points[3] + new Vector3(-d, 0f, 0f));

                _lineRenderers[3].SetPosition(0, _points[3] + new Vector3(0f, -d, 0f));
                _lineRenderers[3].SetPosition(1, _points[0] + new Vector3(0f, d, 0f));

                _lineRenderers[4].SetPosition(0, _points[0] + new Vector3(0f, 0f, -d));
                _lineRenderers[4].SetPosition(1, _points[4] + new Vector3(0f, 0f, d));

                _lineRenderers[5].SetPosition(0, _points[1] + new Vector3(0f, 0f, -d));
                _lineRenderers[5].SetPosition(1, _points[5] + new Vector3(0f, 0f, d));

                _lineRenderers[6].SetPosition(0, _points[2] + new Vector3(0f, 0f, -d));
                _lineRenderers[6].SetPosition(1, _points[6] + new Vector3(0f, 0f, d));

                _lineRenderers[7].SetPosition(0, _points[3] + new Vector3(0f, 0f, d));
                _lineRenderers[7].SetPosition(1, _points[7] + new Vector3(0f, 0f, -d));

                _lineRenderers[8].SetPosition(0, _points[4] + new Vector3(-d, 0f, 0f));
                _lineRenderers[8].SetPosition(1, _points[5] + new Vector3(d, 0f, 0f));

                _lineRenderers[9].SetPosition(0, _points[5] + new Vector3(0f, d, 0f));
                _lineRenderers[9].SetPosition(1, _points[6] + new Vector3(0f, -d, 0f));

                _lineRenderers[10].SetPosition(0, _points[6] + new Vector3(d, 0f, 0f));
                _lineRenderers[10].SetPosition(1, _points[7] + new Vector3(-d, 0f, 0f));

                _lineRenderers[11].SetPosition(0, _points[7] + new Vector3(0f, -d, 0f));
                _lineRenderers[11].SetPosition(1, _points[4] + new Vector3(0f, d, 0f));
            }
        }

        /// <summary>
        /// Applies one width to both ends of every edge. UpdateLine then overwrites these widths
        /// each frame.
        /// </summary>
        public float LineWidth
        {
            set
            {
                m_LineWidth = value;
                for (int i = 0, iMax = _lineRenderers.Length; i < iMax; i++)
                {
                    var lineRenderer = _lineRenderers[i];
                    lineRenderer.startWidth = m_LineWidth;
                    lineRenderer.endWidth = m_LineWidth;
                }
            }
        }

        public Quaternion Rotation
        {
            get => m_Root.rotation;
            set
            {
                Debugger.Log($"value:{value}");
                m_Root.rotation = value;
            }
        }

        /// <summary>
        /// Every status change is mirrored into ClipMgr before the visuals are switched.
        /// GeneratedPoint and DrawRectFinished change no visuals, because Update moves past them on
        /// the next frame.
        /// </summary>
        private ClipBoxStatus clipBoxStatus
        {
            get => _clipBoxStatus;
            set
            {
                Debugger.Log($"clip box status：{_clipBoxStatus}==>{value}");
                _clipBoxStatus = value;
                SingletonMono<ClipMgr>.Instance.ClipBoxStatus = value;
                switch (value)
                {
                    default:
                        break;
                    case ClipBoxStatus.None:
                        // None restores camera control and turns off the gizmo and raycasting.
                        // OnDestroy relies on this to leave the global singletons usable.
                        SingletonMono<LCCCtrlMgr>.Instance.Raycastable = false;
                        SingletonMono<AxisController>.Instance.TransformGizmoEnable = false;
                        SingletonMono<AppMgr>.Instance.CameraOperateEnable = true;
                        ShowFaces(false);
                        ShowLines(false);
                        ShowArrows(false);
                        break;
                    // StartDraw collapses the box to a zero-size box at the origin with identity
                    // rotation and syncs ClipMgr's axis. A right-click during drawing comes back
                    // here, which throws away the partial box.
                    case ClipBoxStatus.StartDraw:
                        SingletonMono<AxisController>.Instance.TransformGizmoEnable = false;
                        SingletonMono<LCCCtrlMgr>.Instance.Raycastable = true;
                        SingletonMono<AppMgr>.Instance.CameraOperateEnable = true;
                        ShowFaces(false);
                        ShowLines(false);
                        ShowArrows(false);
                        Bounds = new Bounds(Vector3.zero, Vector3.zero);
                        Rotation = Quaternion.identity;
                        SingletonMono<ClipMgr>.Instance.SetAxis(Bounds, Rotation);
                        break;
                    // While the rectangle is dragged, camera control is off so the drag does not
                    // also move the view. Only the bottom quad and the four bottom-rectangle edges
                    // are shown.
                    case ClipBoxStatus.DrawRect:
                        SingletonMono<AxisController>.Instance.TransformGizmoEnable = false;
                        SingletonMono<LCCCtrlMgr>.Instance.Raycastable = false;
                        SingletonMono<AppMgr>.Instance.CameraOperateEnable = false;
                        ShowArrows(false);
                        m_BottomFaceMF.gameObject.SetActive(true);
                        _lineRenderers[2].gameObject.SetActive(true);
                        _lineRenderers[6].gameObject.SetActive(true);
                        _lineRenderers[7].gameObject.SetActive(true);
                        _lineRenderers[10].gameObject.SetActive(true);
                        break;
                    case ClipBoxStatus.DrawCube:
                        SingletonMono<AxisController>.Instance.TransformGizmoEnable = false;
                        SingletonMono<AppMgr>.Instance.CameraOperateEnable = false;
                        ShowFaces(true);
                        ShowLines(true);
                        ShowArrows(false);
                        m_BottomFaceMF.gameObject.SetActive(true);
                        break;
                    // Finishing the cube turns on the transform gizmo, syncs it to the box and
                    // records one operation in ClipMgr.
                    case ClipBoxStatus.DrawCubeFinished:
                        SingletonMono<AxisController>.Instance.TransformGizmoEnable = true;
                        SingletonMono<AxisController>.Instance.SynchronousAxis();
                        ShowArrows(false);
                        ShowFaces(false);
                        SingletonMono<ClipMgr>.Instance.AddOperateRecord();
                        break;
                    case ClipBoxStatus.GeneratedPoint:
                    case ClipBoxStatus.DrawRectFinished:
                        break;
                    // Edit shows edges and drag arrows, pushes the current bounds and rotation to
                    // ClipMgr, and asks it to refresh the clip box.
                    case ClipBoxStatus.Edit:
                        SingletonMono<AppMgr>.Instance.CameraOperateEnable = true;
                        ShowLines(true);
                        ShowFaces(false);
                        ShowArrows(true);
                        SingletonMono<ClipMgr>.Instance.SetAxis(Bounds, Rotation);
                        SingletonMono<ClipMgr>.Instance.UpdateClipBox();
                        break;
                }
            }
        }

        #endregion

        private void Awake()
        {
            // The true argument includes inactive children, so faces and edges hidden now still
            // get the sorting order.
            var meshRenderers = GetComponentsInChildren<Renderer>(true);
            foreach (var meshRenderer in meshRenderers)
            {
                Debugger.Log(meshRenderer.name);
                meshRenderer.sortingOrder = m_SortingOrder;
            }

            for (int i = 0, iMax = _lineRenderers.Length; i < iMax; i++)
            {
                _lineRenderers[i].gameObject.SetActive(false);
            }
        }

        void Start()
        {
            Facade.Instance.RegisterObserver(Const.RAYCAST_LCC, RaycastLCCHandler);
            LineWidth = m_LineWidth;

            // Cached once here because DrawRect compares against it every frame while drawing.
            _minRectAngleCos = Mathf.Cos(m_MinRectAngle * Mathf.Deg2Rad);
        }

        private void OnDestroy()
        {
            // Assigning None goes through the setter, which releases camera control and the gizmo
            // before the observer is removed.
            clipBoxStatus = ClipBoxStatus.None;
            Facade.Instance?.RemoveObserver(Const.RAYCAST_LCC, RaycastLCCHandler);
        }

        /// <summary>
        /// The notification body is a world-space hit point and becomes the rectangle's start. The
        /// status moves to GeneratedPoint whatever the current status is, and Update turns it into
        /// DrawRect on the next frame.
        /// </summary>
        private void RaycastLCCHandler(INotification arg)
        {
            var n = arg as Notification<Vector3>;
            Debugger.Log($"raycast:{n.Body}");
            _startRectPos = n.Body;
            clipBoxStatus = ClipBoxStatus.GeneratedPoint;
        }

        public void ReadyDrawClipBox()
        {
            clipBoxStatus = ClipBoxStatus.StartDraw;
        }

        public void ShowClipBox()
        {
            clipBoxStatus = ClipBoxStatus.Edit;
        }

        private void GenerateGLLineRenderers()
        {
            // Adds twelve GLLineRenderer components to the main camera, each with two positions
            // and a shared material loaded from resources.
            var material = SingletonMono<ResMgr>.Instance.Load<Material>("materials/clip/line");
            for (var i = 0; i < 12; i++)
            {
                var glLineRenderer = SingletonMono<AppMgr>.Instance.MainCamera.gameObject.AddComponent<GLLineRenderer>();
                glLineRenderer.PositionCount = 2;
                glLineRenderer.Material = material;
                glLineRenderer.Camera = SingletonMono<AppMgr>.Instance.MainCamera;
                _glLineRenderers.Add(glLineRenderer);
            }
        }

        private void ClearGLLineRenderers()
        {
            for (var i = 0; i < 12; i++)
            {
                Destroy(_glLineRenderers[i]);
            }
        }

        private void SetClipBoxStatus2DrawCube()
        {
            clipBoxStatus = ClipBoxStatus.DrawCube;
        }

        /// <summary>
        /// Shows or hides all six face highlight quads together. The directionType setter shows
        /// them one at a time instead.
        /// </summary>
        private void ShowFaces(bool show)
        {
            m_ForwardFaceMF.gameObject.SetActive(show);
            m_BackFaceMF.gameObject.SetActive(show);
            m_LeftFaceMF.gameObject.SetActive(show);
            m_RightFaceMF.gameObject.SetActive(show);
            m_UpFaceMF.gameObject.SetActive(show);
            m_BottomFaceMF.gameObject.SetActive(show);
        }

        private void ShowLines(bool show)
        {
            for (int i = 0, iMax = _lineRenderers.Length; i < iMax; i++)
            {
                _lineRenderers[i].gameObject.SetActive(show);
            }
        }

        private void ShowArrows(bool show)
        {
            m_ForwardArrow.gameObject.SetActive(show);
            m_BackArrow.gameObject.SetActive(show);
            m_LeftArrow.gameObject.SetActive(show);
            m_RightArrow.gameObject.SetActive(show);
            m_UpArrow.gameObject.SetActive(show);
            m_BottomArrow.gameObject.SetActive(show);
        }

        /// <summary>
        /// Width at each end is m_LineWidth times that end's distance from the camera, since
        /// dividing by 1/dist equals multiplying by dist. At width 0.5, an end 10 units away gets
        /// 5. This keeps edges roughly the same on-screen thickness under perspective.
        /// </summary>
        private void UpdateLine()
        {
            for (int i = 0, iMax = _lineRenderers.Length; i < iMax; i++)
            {
                var lineRenderer = _lineRenderers[i];
                var startPoint = lineRenderer.GetPosition(0);
                var endPoint = lineRenderer.GetPosition(1);
                var startDist = Vector3.Distance(startPoint, SingletonMono<AppMgr>.Instance.CameraPos);
                var endDist = Vector3.Distance(endPoint, SingletonMono<AppMgr>.Instance.CameraPos);

                var startWidth = m_LineWidth / (1 / startDist);
                var endWidth = m_LineWidth / (1 / endDist);

                // Each end keeps the width of its own distance, whichever end is farther.
                lineRenderer.startWidth = startWidth;
                lineRenderer.endWidth = endWidth;
            }
        }

        /// <summary>
        /// Builds a flat box (y size 0) centered on the midpoint of the two corners. diffVec has no
        /// y part because the far corner lies on the horizontal plane through the start.
        /// </summary>
        private void DrawRect(Vector3 point1, Vector3 point2)
        {
            var diffVec = point1 - point2;
            var centerPoint = (point1 + point2) / 2;
            var diffMagnitude = Vector3.Distance(point1, point2);
            m_BottomFace.localPosition = centerPoint;
            // If the diagonal is within m_MinRectAngle of the x axis, the box becomes a strip
            // along x with m_MinRectWidth depth. For a diff of (10, 0, 0.1), the normalized dot is
            // about 0.99995 ≥ 0.99985, giving size (10.0005, 0, 0.01).
            if (Mathf.Abs(Vector3.Dot(diffVec.normalized, Vector3.right)) >= _minRectAngleCos)
            {
                Debugger.Log("近乎平行x=0");
                Bounds = new Bounds(centerPoint, new Vector3(Mathf.Max(m_MinRectWidth, diffMagnitude), 0f, m_MinRectWidth));
                return;
            }

            // Same test against the z axis, giving a strip along z with m_MinRectWidth width in x.
            if (Mathf.Abs(Vector3.Dot(diffVec.normalized, Vector3.forward)) >= _minRectAngleCos)
            {
                Debugger.Log("近乎平行z=0");
                Bounds = new Bounds(centerPoint, new Vector3(m_MinRectWidth, 0f, Mathf.Max(m_MinRectWidth, diffMagnitude)));
                return;
            }

            // Otherwise the rectangle spans the absolute x and z differences, each raised to at
            // least m_MinRectWidth.
            var xSize = Mathf.Abs(Vector3.Dot(diffVec, Vector3.right));
            var zSize = Mathf.Abs(Vector3.Dot(diffVec, Vector3.forward));

            Bounds = new Bounds(centerPoint, new Vector3(Mathf.Max(m_MinRectWidth, xSize), 0f, Mathf.Max(m_MinRectWidth, zSize)));
        }

        /// <summary>
        /// Grows the flat rectangle up or down to the point's height and keeps its x/z center and
        /// size. With a start y of 0 and a point y of 3, distToPoint is 3, center y becomes 1.5 and
        /// size y becomes 3. A point below gives center y -1.5.
        /// </summary>
        private void DrawCube(Vector3 point)
        {
            var plane = new Plane(Vector3.up, _startRectPos);
            var distToPoint = Mathf.Abs(plane.GetDistanceToPoint(point));
            var c = Bounds.center;
            if (point.y > _startRectPos.y)
            {
                c.y = _startRectPos.y + distToPoint / 2;
            }
            else
            {
                c.y = _startRectPos.y - distToPoint / 2;
            }

            var size = Bounds.size;
            size.y = distToPoint;
            Bounds = new Bounds(c, size);
        }

        void Update()
        {
            switch (_clipBoxStatus)
            {
                // Short-lived states only advance to the next state here, so each transition takes
                // effect one frame after it is entered.
                case ClipBoxStatus.GeneratedPoint:
                    clipBoxStatus = ClipBoxStatus.DrawRect;
                    break;
                case ClipBoxStatus.DrawRect:
                    // Releasing the left button fixes the rectangle. Releasing the right button
                    // returns to StartDraw. Both return early, so the rectangle is not redrawn and
                    // UpdateLine is skipped that frame.
                    if (Input.GetMouseButtonUp(0))
                    {
                        clipBoxStatus = ClipBoxStatus.DrawRectFinished;
                        return;
                    }

                    if (Input.GetMouseButtonUp(1))
                    {
                        clipBoxStatus = ClipBoxStatus.StartDraw;
                        return;
                    }

                    var ray = SingletonMono<AppMgr>.Instance.MainCamera.ScreenPointToRay(Input.mousePosition);
                    // The mouse ray meets the horizontal plane through the start point, so the
                    // rectangle stays flat on the height where the user first clicked.
                    _endRectPos = Geometry.LinePlaneIntersect(ray.origin, ray.direction, _startRectPos, Vector3.up);
                    _endRectScreenPos = SingletonMono<AppMgr>.Instance.MainCamera.WorldToScreenPoint(_endRectPos);

                    DrawRect(_startRectPos, _endRectPos);
                    break;
                case ClipBoxStatus.DrawRectFinished:
                    clipBoxStatus = ClipBoxStatus.DrawCube;
                    break;
                case ClipBoxStatus.DrawCube:
                    if (Input.GetMouseButtonUp(0))
                    {
                        clipBoxStatus = ClipBoxStatus.DrawCubeFinished;
                        return;
                    }

                    if (Input.GetMouseButtonUp(1))
                    {
                        clipBoxStatus = ClipBoxStatus.StartDraw;
                        return;
                    }

                    // The cursor is placed back into the world at the rectangle corner's screen
                    // depth. Moving the mouse vertically then maps to a world height that DrawCube
                    // measures from the start plane.
                    var pos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, _endRectScreenPos.z);
                    _endCubePos = SingletonMono<AppMgr>.Instance.MainCamera.ScreenToWorldPoint(pos);
                    DrawCube(_endCubePos);
                    break;
                case ClipBoxStatus.DrawCubeFinished:
                    // Entering Edit also marks the box clip area as selected in ClipMgr.
                    clipBoxStatus = ClipBoxStatus.Edit;
                    SingletonMono<ClipMgr>.Instance.SetBoxClipAreaSelected(true);
                    break;
                case ClipBoxStatus.Edit:
                    if (Input.GetMouseButtonDown(0))
                    {
                        if (!Dragable)
                        {
                            return;
                        }

                        // Only the first thing under the cursor counts. An untagged object in
                        // front of a face blocks the grab.
                        var selectedObj = GetSelectedObj(Input.mousePosition);
                        if (selectedObj == null)
                        {
                            return;
                        }

                        Debugger.Log(selectedObj.transform.parent.name);
                        DirectionType direction;
                        if (_colliderNameFaceTypeDic.TryGetValue(selectedObj.transform.parent.name, out direction))
                        {
                            directionType = direction;
                            Debugger.Log(directionType);
                            switch (directionType)
                            {
                                case DirectionType.Forward:
                                    _dragBeforeGameObjPos = m_ForwardFace.position;
                                    break;
                                case DirectionType.Back:
                                    _dragBeforeGameObjPos = m_BackFace.position;
                                    break;
                                case DirectionType.Up:
                                    _dragBeforeGameObjPos = m_UpFace.position;
                                    break;
                                case DirectionType.Bottom:
                                    _dragBeforeGameObjPos = m_BottomFace.position;
                                    break;
                                case DirectionType.Left:
                                    _dragBeforeGameObjPos = m_LeftFace.position;
                                    break;
                                case DirectionType.Right:
                                    _dragBeforeGameObjPos = m_RightFace.position;
                                    break;
                            }

                            // Center, size, face screen depth and cursor offset are captured
                            // together. Later frames compute the whole drag from these values, so
                            // the face does not jump to the cursor.
                            _dragBeforeCenter = m_Root.position;

                            _lastSize = Bounds.size;

                            _screenPosition = SingletonMono<AppMgr>.Instance.WorldToScreenPoint(_dragBeforeGameObjPos);
                            // The offset is the gap between the face and the cursor's world point
                            // at the face's depth. Adding it back during the drag keeps the grab
                            // point under the mouse.
                            _offset = _dragBeforeGameObjPos - SingletonMono<AppMgr>.Instance.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, _screenPosition.z));
                            _isMouseDrag = true;

                            OnOneOperateStartHandler?.Invoke();
                        }
                    }

                    if (Input.GetMouseButton(0))
                    {
                        if (!Dragable)
                        {
                            directionType = DirectionType.None;
                            _isMouseDrag = false;
                            return;
                        }

                        // While Alt is held, holding the button does not resize the box.
                        if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
                        {
                            return;
                        }

                        if (_isMouseDrag)
                        {
                            var mousePos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, _screenPosition.z);
                            // World point under the cursor at the grabbed face's original screen
                            // depth, shifted by the grab offset.
                            var curPosition = SingletonMono<AppMgr>.Instance.ScreenToWorldPoint(mousePos) + _offset;

                            var newPos = Vector3.zero;
                            var newCenter = _dragBeforeCenter;
                            var diffSize = Vector3.zero;

                            var diffVec = Vector3.zero;
                            switch (directionType)
                            {
                                case DirectionType.Forward:
                                    // Projecting both positions onto the root's forward axis gives
                                    // only the movement along that axis. Forward is the -z face,
                                    // so movement along +forward shrinks size.z. The clamp stops
                                    // it at m_MinFaceDistance from the Back face.
                                    diffVec = Vector3.Project(curPosition, m_Root.forward) - Vector3.Project(_dragBeforeGameObjPos, m_Root.forward);
                                    if (_lastSize.z - Vector3.Dot(diffVec, m_Root.forward) < m_MinFaceDistance)
                                    {
                                        diffVec = m_Root.forward * (_lastSize.z - m_MinFaceDistance);
                                    }

                                    newPos = _dragBeforeGameObjPos + diffVec;
                                    // The opposite face has not moved, so the new center is
                                    // halfway between it and the moved face. Identity rotation
                                    // example: size.z 4, center 0, Forward face at z -2 dragged to
                                    // -1. Back stays at 2, the new center is 0.5, and since the
                                    // face is now closer to the old center the size change is -1,
                                    // giving size.z 3.
                                    newCenter = (m_BackFace.position + newPos) / 2f;
                                    diffSize = new Vector3(0f, 0f, diffVec.magnitude);

                                    // diffVec.magnitude has no sign. The box shrinks when the
                                    // moved face ends up closer to the drag-start center than it
                                    // started, and grows otherwise.
                                    if (Vector3.Distance(newPos, _dragBeforeCenter) < Vector3.Distance(_dragBeforeGameObjPos, _dragBeforeCenter))
                                    {
                                        diffSize *= -1;
                                    }

                                    Bounds = new Bounds(newCenter, _lastSize + diffSize);
                                    break;
                                case DirectionType.Back:
                                    // Back is the +z face, so movement along +forward grows
                                    // size.z. The clamp keeps size.z at or above
                                    // m_MinFaceDistance.
                                    diffVec = Vector3.Project(curPosition, m_Root.forward) - Vector3.Project(_dragBeforeGameObjPos, m_Root.forward);
                                    if (_lastSize.z + Vector3.Dot(diffVec, m_Root.forward) < m_MinFaceDistance)
                                    {
                                        diffVec = m_Root.forward * (m_MinFaceDistance - _lastSize.z);
                                    }

                                    newPos = _dragBeforeGameObjPos + diffVec;
                                    newCenter = (m_ForwardFace.position + newPos) / 2f;
                                    diffSize = new Vector3(0f, 0f, diffVec.magnitude);

                                    if (Vector3.Distance(newPos, _dragBeforeCenter) < Vector3.Distance(_dragBeforeGameObjPos, _dragBeforeCenter))
                                    {
                                        diffSize *= -1;
                                    }

                                    Bounds = new Bounds(newCenter, _lastSize + diffSize);
                                    break;
                                case DirectionType.Up:
                                    diffVec = Vector3.Project(curPosition, m_Root.up) - Vector3.Project(_dragBeforeGameObjPos, m_Root.up);
                                    // The clamp for Up and Bottom works on the world y component
                                    // of diffVec. That matches the movement along m_Root.up while
                                    // the root is upright.
                                    if (_lastSize.y + diffVec.y < m_MinFaceDistance)
                                    {
                                        diffVec.y = m_MinFaceDistance - _lastSize.y;
                                    }

                                    newPos = _dragBeforeGameObjPos + diffVec;
                                    newCenter = (m_BottomFace.position + newPos) / 2f;
                                    diffSize = new Vector3(0f, diffVec.magnitude, 0f);

                                    if (Vector3.Distance(newPos, _dragBeforeCenter) < Vector3.Distance(_dragBeforeGameObjPos, _dragBeforeCenter))
                                    {
                                        diffSize *= -1;
                                    }

                                    Bounds = new Bounds(newCenter, _lastSize + diffSize);
                                    break;
                                case DirectionType.Bottom:
                                    diffVec = Vector3.Project(curPosition, m_Root.up) - Vector3.Project(_dragBeforeGameObjPos, m_Root.up);
                                    if (_lastSize.y - diffVec.y < m_MinFaceDistance)
                                    {
                                        diffVec.y = _lastSize.y - m_MinFaceDistance;
                                    }

                                    newPos = _dragBeforeGameObjPos + diffVec;
                                    newCenter = (m_UpFace.position + newPos) / 2f;
                                    diffSize = new Vector3(0f, diffVec.magnitude, 0f);

                                    if (Vector3.Distance(newPos, _dragBeforeCenter) < Vector3.Distance(_dragBeforeGameObjPos, _dragBeforeCenter))
                                    {
                                        diffSize *= -1;
                                    }

                                    Bounds = new Bounds(newCenter, _lastSize + diffSize);
                                    break;
                                case DirectionType.Left:
                                    // Left is the -x face, so movement along +right shrinks
                                    // size.x. It mirrors the Forward case on the right axis.
                                    diffVec = Vector3.Project(curPosition, m_Root.right) - Vector3.Project(_dragBeforeGameObjPos, m_Root.right);
                                    if (_lastSize.x - Vector3.Dot(diffVec, m_Root.right) < m_MinFaceDistance)
                                    {
                                        diffVec = m_Root.right * (_lastSize.x - m_MinFaceDistance);
                                    }

                                    newPos = _dragBeforeGameObjPos + diffVec;
                                    newCenter = (m_RightFace.position + newPos) / 2f;
                                    diffSize = new Vector3(diffVec.magnitude, 0f, 0f);

                                    if (Vector3.Distance(newPos, _dragBeforeCenter) < Vector3.Distance(_dragBeforeGameObjPos, _dragBeforeCenter))
                                    {
                                        diffSize *= -1;
                                    }

                                    Bounds = new Bounds(newCenter, _lastSize + diffSize);
                                    break;
                                case DirectionType.Right:
                                    diffVec = Vector3.Project(curPosition, m_Root.right) - Vector3.Project(_dragBeforeGameObjPos, m_Root.right);
                                    // Right is the +x face, so movement along +right grows size.x.
                                    // It mirrors the Back case.
                                    if (_lastSize.x + Vector3.Dot(diffVec, m_Root.right) < m_MinFaceDistance)
                                    {
                                        diffVec = m_Root.right * (m_MinFaceDistance - _lastSize.x);
                                    }

                                    newPos = _dragBeforeGameObjPos + diffVec;
                                    newCenter = (m_LeftFace.position + newPos) / 2f;
                                    diffSize = new Vector3(diffVec.magnitude, 0f, 0f);

                                    if (Vector3.Distance(newPos, _dragBeforeCenter) < Vector3.Distance(_dragBeforeGameObjPos, _dragBeforeCenter))
                                    {
                                        diffSize *= -1;
                                    }

                                    Bounds = new Bounds(newCenter, _lastSize + diffSize);
                                    break;
                            }

                            Debugger.Log($"newPos:{newPos},newCenter:{newCenter},diffSize:{diffSize},new size:{Bounds.size}");
                            Debugger.Log($"directionType:{directionType},diff:{diffVec},dist:{diffVec.magnitude}");
                            OnBoundsChangedHandler?.Invoke(Bounds);
                        }
                    }

                    // The finish event fires only if a face was actually grabbed. A release after
                    // a click on empty space ends quietly.
                    if (Input.GetMouseButtonUp(0))
                    {
                        _isMouseDrag = false;
                        if (directionType != DirectionType.None)
                        {
                            directionType = DirectionType.None;
                            OnOneOperateFinishHandler?.Invoke();
                        }
                    }

                    break;
                case ClipBoxStatus.None:
                case ClipBoxStatus.StartDraw:
                default:
                    break;
            }

            // Runs every frame in every state, including None, so edge widths follow the camera
            // even while the box is idle.
            UpdateLine();
        }

        /// <summary>
        /// Casts the mouse ray with unlimited range and returns the hit object only if its collider
        /// has the clip box tag.
        /// </summary>
        private GameObject GetSelectedObj(Vector2 pos)
        {
            RaycastHit hit;
            Ray ray = SingletonMono<AppMgr>.Instance.MainCamera.ScreenPointToRay(pos);
            if (Physics.Raycast(ray, out hit, float.PositiveInfinity))
            {
                if (hit.collider.CompareTag(Const.TAG_CLIP_BOX))
                {
                    return hit.collider.gameObject;
                }

                return null;
            }

            return null;
        }
    }
}
