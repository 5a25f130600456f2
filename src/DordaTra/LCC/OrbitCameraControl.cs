/*
 * Orbits a Cinemachine virtual camera around a pivot transform that Awake creates and hands to a
 * third-person follow rig. Each frame OnGetAxis reads the mouse and wheel. While control is
 * allowed, Rotation, Zoom, Move and Translate turn that input into goal angles, a goal distance
 * and a goal position, and the pivot and rig lerp toward them. When autoRotate is set, LateUpdate
 * can spin the pivot after 5 s with the left button not held and switches manual control off until
 * a real drag. The Set methods let other code place the pivot, angles and distance directly.
 */
using Cinemachine;
using Cinemachine.Utility;
using UnityEngine;
using DordaTra.Common.Utils;

namespace DordaTra.LCC
{
    [RequireComponent(typeof(CinemachineVirtualCamera))]
    public class OrbitCameraControl : MonoBehaviour
    {
        /// <summary>
        /// Pitch and yaw in degrees for the pivot Awake creates; startPosition and startDistance
        /// seed the same pivot.
        /// </summary>
        public Vector2 startRotation = new Vector2(60, 0);
        public float startDistance = 20f;
        [Space]
        public Vector3 startPosition;
        [Space]
        public Transform target;
        [Space]
        public float rotationSpeed = 2f;
        public float rotationDamping = 5f;
        public bool limitRotateRange = true;
        public Vector2 rotationClamp = new Vector2(5f, 85f);
        [Space]
        public float zoomSpeed = 10f;
        public float zoomDamping = 5f;
        public Vector2 zoomClamp = new Vector2(5f, 100f);
        public float moveDamping = 5f;
        [Header("平移速度")]
        [Range(0f, 1f)]
        [SerializeField]
        private float m_TranslateSpeed = 0.1f;
        public float TranslateSpeed
        {
            get => m_TranslateSpeed;
            set => m_TranslateSpeed = value;
        }
        [SerializeField]
        private Vector3 m_TargetPosition;
        [Space]
        public bool autoRotate;//是否启用代码自动旋转
        [Header("平移和滚轮速度与距离的系数")]
        [Range(0.1f, 10)]
        [SerializeField]
        private float m_SpeedFactor = 0.95f;
        [Header("按住shift键滚轮加速")]
        [SerializeField]
        private float m_ScrollAccelerate = 10f;
        protected bool canControl = true;
        public event System.Action OnOperateHandler;
        public Vector3 TargetPosition => cameraTarget.position;
        public Quaternion TargetRotation => cameraTarget.rotation;

        private CinemachineVirtualCamera vcamera;
        protected Transform cameraTarget;
        private Cinemachine3rdPersonFollow _3rd;
        /// <summary>
        /// currentRotationX is the goal pitch and currentRotationY the goal yaw; Rotation lerps the
        /// pivot toward them.
        /// </summary>
        private float currentRotationX = 0f;
        private float currentRotationY = 0f;
        /// <summary>
        /// currentDistance is the clamped goal distance; lerpDistance trails it and is what the rig
        /// receives.
        /// </summary>
        private float currentDistance;
        private float lerpDistance;

        private bool _isTranslate;
        private Vector3 _mouseStart;
        private Vector3 _translateStart;
        protected Vector3 startMousePos;
        /// <summary>
        /// Last time the left button was held during auto-rotate. It stays 0 until then, so
        /// auto-rotation can begin 5 s after start.
        /// </summary>
        protected float pressTime;
        protected bool tempAutoRotate;
        protected bool isControlDeactivated;
        protected bool isControlActivated;

        protected virtual void Awake()
        {
            // cameraTarget is still null here unless a subclass set it first. lerpDistance starts
            // at 0, so the first frames ease the camera out from the pivot.
            vcamera = GetComponent<CinemachineVirtualCamera>();
            _3rd = vcamera.AddCinemachineComponent<Cinemachine3rdPersonFollow>();
            if (cameraTarget == null)
            {
                cameraTarget = new GameObject("Orbit Camera Target").transform;
                cameraTarget.position = startPosition;
                cameraTarget.eulerAngles = startRotation;
                vcamera.Follow = cameraTarget;
                _3rd.CameraDistance = startDistance;
                currentDistance = startDistance;
            }
            currentRotationX = startRotation.x;
            currentRotationY = startRotation.y;
        }

        protected virtual void Update()
        {
            // Input is read even when control is off, so handlers still fire on input.
            Vector3 axis = OnGetAxis();
            if (canControl)
            {
                Rotation(axis);
                Zoom(axis);
                // Move lerps before Translate, so during a pan Translate's direct placement is
                // what holds.
                Move();
                Translate();
            }
            if (!axis.AlmostZero())
            {
                OnOperateHandler?.Invoke();
            }
        }

        protected virtual void LateUpdate()
        {
            if (autoRotate)
            {
                OnAutoRotateEvent();
            }
        }

        private void Rotation(Vector3 axis)
        {
            // axis.x carries mouse Y and turns pitch; axis.y carries mouse X and turns yaw.
            // Example: rotationSpeed 2 and a mouse Y of 1.5 give 3 degrees.
            currentRotationX += axis.x * rotationSpeed;
            currentRotationY += axis.y * rotationSpeed;
            if (limitRotateRange)
            {
                // Only pitch is clamped, after wrapping eulerAngles' 0..360 into -180..180 (350 is
                // 10 up); yaw turns freely and is wrapped into -180..180 below.
                if (currentRotationX > 180f)
                {
                    currentRotationX -= 360f;
                }
                currentRotationX = Mathf.Clamp(currentRotationX, rotationClamp.x, rotationClamp.y);
            }
            if (currentRotationY > 180f)
            {
                currentRotationY -= 360f;
            }
            else if (currentRotationY < -180f)
            {
                currentRotationY += 360f;
            }
            var rotation = Quaternion.Euler(currentRotationX, currentRotationY, 0);
            // With damping 5 at 60 fps, each frame closes about 8% of the remaining angle.
            cameraTarget.rotation = Quaternion.Lerp(cameraTarget.rotation, rotation, (Time.deltaTime * rotationDamping));
        }

        private void Zoom(Vector3 axis)
        {
            var speedFactor = 1f;
            // The scale applies only beyond half the manager's MinLengthOfSide. Example: distance
            // 19, factor 0.95 and axis 0.1 at zoomSpeed 10 add 20, giving 39 before the clamp.
            if (currentDistance > (SingletonMono<LCCCtrlMgr>.Instance.MinLengthOfSide / 2))
            {
                speedFactor = currentDistance / m_SpeedFactor;
            }
            currentDistance += axis.z * zoomSpeed * speedFactor;
            currentDistance = Mathf.Clamp(currentDistance, zoomClamp.x, zoomClamp.y);

            lerpDistance = Mathf.Lerp(lerpDistance, currentDistance, (Time.deltaTime * zoomDamping));
            _3rd.CameraDistance = lerpDistance;
        }

        private void Move()
        {
            if (target != null)
            {
                m_TargetPosition = target.position;
            }
            cameraTarget.position = Vector3.Lerp(cameraTarget.position, m_TargetPosition, Time.deltaTime * moveDamping);
        }

        private void Translate()
        {
            if (_isTranslate && Input.GetMouseButtonUp(1))
            {
                _isTranslate = false;
            }
            if (Input.GetMouseButtonDown(1))
            {
                if (UIUtil.IsPointerOverUIObject(Input.mousePosition))
                {
                    Debugger.Log("click ui !");
                    return;
                }
                _isTranslate = true;
                _mouseStart = Input.mousePosition;
                // Starts from the goal rather than the pivot, which may still be lerping toward
                // it.
                _translateStart = m_TargetPosition;
            }
            if (_isTranslate)
            {
                var speedFactor = 1f;
                if (currentDistance > (SingletonMono<LCCCtrlMgr>.Instance.MinLengthOfSide / 2))
                {
                    speedFactor = currentDistance / m_SpeedFactor;
                }
                var offset = Input.mousePosition - _mouseStart;
                // Example: a 100 px drag to the right at TranslateSpeed 0.1 and speedFactor 1
                // moves the goal 1 unit to the pivot's left.
                m_TargetPosition = _translateStart + cameraTarget.up * -offset.y * 0.1f * m_TranslateSpeed * speedFactor + cameraTarget.right * -offset.x * 0.1f * m_TranslateSpeed * speedFactor;
                // Written directly so the pan follows the mouse without Move's lag.
                cameraTarget.position = m_TargetPosition;
                OnOperateHandler?.Invoke();
            }
        }

        public void SetRotation(Vector3 rotation)
        {
            currentRotationX = rotation.x;
            currentRotationY = rotation.y;
            // The goal angles are set too, so Rotation's lerp keeps this pose instead of pulling
            // it back.
            cameraTarget.rotation = Quaternion.Euler(currentRotationX, currentRotationY, 0);
        }

        public void SetDistance(float dis)
        {
            currentDistance = dis;
            currentDistance = Mathf.Clamp(currentDistance, zoomClamp.x, zoomClamp.y);
            // lerpDistance is set as well, so the rig jumps to the distance with no zoom
            // animation.
            lerpDistance = currentDistance;
            _3rd.CameraDistance = currentDistance;
        }

        public void SetTarget(Transform _target)
        {
            target = _target;
        }

        public void SetPosition(Vector3 position)
        {
            m_TargetPosition = position;
            // Move keeps the pivot here, unless a target is set.
            cameraTarget.position = m_TargetPosition;
        }

        public void SetControlActive(bool control)
        {
            canControl = control;
            if (control)
            {
                // Re-reads the angles so manual control resumes from where auto-rotation left the
                // pivot. x arrives as 0..360, which Rotation wraps when limiting.
                currentRotationX = cameraTarget.eulerAngles.x;
                currentRotationY = cameraTarget.eulerAngles.y;
            }
        }

        protected virtual Vector3 OnGetAxis()
        {
            // Over UI the axis is zero, so there is no rotate, no zoom and no event.
            if (UIUtil.IsPointerOverUIObject(Input.mousePosition))
                return Vector3.zero;
            float h = 0;
            float v = 0;
            float scroll = 0;
            if (Input.GetMouseButton(0))
            {
                //橫向旋转軸
                h = Input.GetAxis("Mouse X");

                //纵向旋转轴
                v = -Input.GetAxis("Mouse Y");
            }
            //滑动轴滑鼠滑轮缩放
            scroll = -Input.GetAxis("Mouse ScrollWheel");
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                scroll *= m_ScrollAccelerate;
            }
            // The order (pitch input, yaw input, zoom) matches what Rotation and Zoom read from x,
            // y and z.
            return new Vector3(v, h, scroll);
        }

        protected virtual void OnAutoRotateEvent()
        {
            if (Input.GetMouseButtonDown(0))
            {
                startMousePos = Input.mousePosition;
            }
            if (Input.GetMouseButton(0))
            {
                pressTime = Time.time;
                // A press that moves 50 px or less does not cancel auto-rotation or return
                // control.
                if (Vector3.Distance(Input.mousePosition, startMousePos) > 50)
                {
                    tempAutoRotate = false;
                    // isControlDeactivated and isControlActivated make each SetControlActive call
                    // run once per switch instead of every frame.
                    if (!isControlActivated)
                    {
                        SetControlActive(true);
                        isControlActivated = true;
                        isControlDeactivated = false;
                    }
                }
            }
            //Set after a period of time autoRotate is true
            if (Time.time - pressTime > 5)
                tempAutoRotate = true;

            if (tempAutoRotate)
            {
                // Yaw turns at 10 degrees per second. Control is switched off so Rotation's lerp
                // does not fight it.
                cameraTarget.eulerAngles += new Vector3(0, -10 * Time.deltaTime, 0);
                if (!isControlDeactivated)
                {
                    SetControlActive(false);

                    isControlDeactivated = true;
                    isControlActivated = false;
                }
            }
        }
    }
}
