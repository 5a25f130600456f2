/*
 * A character controller driven by keyboard axes. Each FixedUpdate it picks a forward basis
 * (camera, own facing or world), rotates the input into it, and eases a planar velocity toward
 * walk or run speed. It then moves the transform directly, sets the idle, walk or run animator
 * bools, and optionally turns toward the movement. Unless the Rigidbody is kinematic, it probes
 * for ground with an overlap capsule and records a safe position at most once per m_RecordInteval
 * while grounded. It snaps back to that position after drifting vertically more than
 * m_MaxFallHeight, and asks RoleController to reset to the born point after too long off the
 * ground. Update only reads Space and Return presses, and OnEnable binds Space to Jump.
 */
using Cinemachine;
using Cinemachine.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DordaTra.LCC.Controller;

namespace DordaTra.LCC
{
    public class Role : MonoBehaviour
    {
        [SerializeField]
        private float m_WalkSpeed = 1f;
        [SerializeField]
        private float m_RunSpeed = 3f;
        /// <summary>
        /// Minimum seconds between safe-position recordings while the role stands on ground.
        /// </summary>
        [SerializeField]
        private float m_RecordInteval = 2f;
        /// <summary>
        /// Seconds the role may stay off the ground before it is sent back to the born point.
        /// </summary>
        [SerializeField]
        private float m_NoOnGroundTimeout = 2f;
        [Header("最大跌落高度")]
        [SerializeField]
        private float m_MaxFallHeight = 3f;
        [SerializeField]
        private Animator m_Animator;
        [SerializeField]
        private Transform m_Head;
        [SerializeField]
        private CinemachineFreeLook m_CinemachineFreeLook;
        /// <summary>
        /// Damping time given to Damper.Damp for both velocity and turning; larger values close the
        /// gap to the target more slowly.
        /// </summary>
        [SerializeField]
        private float m_VelocityDamping;

        [SerializeField]
        private Rigidbody m_Rigidbody;
        [SerializeField]
        private CapsuleCollider m_CapsuleCollider;
        /// <summary>
        /// Distance by which the bottom of the ground probe is lowered below the collider's lower
        /// sphere.
        /// </summary>
        [SerializeField]
        private float m_OverLapCapsuleOffset;
        /// <summary>
        /// Layers the ground probe skips; OnGround inverts this mask before the overlap query.
        /// </summary>
        [SerializeField]
        private LayerMask m_IgnoreLayer;
        public bool RotatePlayer = true;
        public ForwardMode InputForward;

        public Action SpaceAction;
        public Action EnterAction;
        /// <summary>
        /// Assigning a camera points its Follow at this role and its LookAt at the head; a null
        /// value is just stored.
        /// </summary>
        public CinemachineFreeLook CinemachineFreeLook
        {
            get => m_CinemachineFreeLook;
            set
            {
                m_CinemachineFreeLook = value;
                if (m_CinemachineFreeLook)
                {
                    m_CinemachineFreeLook.Follow = transform;
                    m_CinemachineFreeLook.LookAt = m_Head;
                }
            }
        }
        public bool IsKinematic
        {
            get => m_Rigidbody.isKinematic;
            set => m_Rigidbody.isKinematic = value;
        }

        /// <summary>
        /// Planar velocity carried between physics steps and eased toward the input's target
        /// velocity.
        /// </summary>
        private Vector3 m_currentVelocity;

        void Start()
        {
            // The probe is made slightly narrower than the collider; for example, a radius of 0.5
            // gives 0.45.
            _radius = 0.9f * m_CapsuleCollider.radius;
            // The place the character starts at is its first safe point.
            _lastPosition = transform.position;
            PlayIdle();
            
            deltaTimeQueue = new Queue<float>();
        }

        /// <summary>
        /// Each Play method sets exactly one of the three state bools, and does nothing when no
        /// Animator is assigned.
        /// </summary>
        public void PlayIdle()
        {
            if (m_Animator)
            {
                m_Animator.SetBool(RoleController.IDLE, true);
                m_Animator.SetBool(RoleController.WALK, false);
                m_Animator.SetBool(RoleController.RUN, false);
            }
        }
        public void PlayWalk()
        {
            if (m_Animator)
            {
                m_Animator.SetBool(RoleController.IDLE, false);
                m_Animator.SetBool(RoleController.WALK, true);
                m_Animator.SetBool(RoleController.RUN, false);
            }
        }
        public void PlayRun()
        {
            if (m_Animator)
            {
                m_Animator.SetBool(RoleController.IDLE, false);
                m_Animator.SetBool(RoleController.WALK, false);
                m_Animator.SetBool(RoleController.RUN, true);
            }
        }
        /// <summary>
        /// Starts the jump state immediately instead of going through the bools.
        /// </summary>
        public void PlayJump()
        {
            if (m_Animator)
            {
                m_Animator.Play(RoleController.JUMP);
            }
        }
        /// <summary>
        /// Unity calls this when the component is reset in the editor, restoring the default input
        /// mode and damping.
        /// </summary>
        void Reset()
        {
            InputForward = ForwardMode.Camera;
            RotatePlayer = true;
            m_VelocityDamping = 0.5f;
            m_currentVelocity = Vector3.zero;

        }
        void OnEnable()
        {
            // Removing before adding keeps exactly one Jump subscription across repeated enables.
            SpaceAction -= Jump;
            SpaceAction += Jump;
        }

        // A key press lasts one rendered frame, so it is read here and not in FixedUpdate, which
        // may run no or several times in a frame.
        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Space) && SpaceAction != null)
            {
                SpaceAction();
            }
            if (Input.GetKeyDown(KeyCode.Return) && EnterAction != null)
            {
                EnterAction();
            }
        }

        private Queue<float> deltaTimeQueue;
        private float smoothedDeltaTime;
        /// <summary>
        /// The movement step uses the mean of the last five recorded delta times instead of a
        /// single value.
        /// </summary>
        private const int smoothingFrames = 5;

        void FixedUpdate()
        {
            Vector3 inputLook;
            switch (InputForward)
            {
                case ForwardMode.Camera:
                    inputLook = Camera.main.transform.forward;
                    break;
                case ForwardMode.Player:
                    inputLook = transform.forward;
                    break;
                default:
                    inputLook = Vector3.forward;
                    break;
            }

            // 记录当前的Time.deltaTime到队列中
            deltaTimeQueue.Enqueue(Time.deltaTime);
            // The queue is kept at five entries at most. For example, steps of 0.02, 0.02 and 0.03
            // average to about 0.0233.
            if (deltaTimeQueue.Count > smoothingFrames)
            {
                deltaTimeQueue.Dequeue();
            }

            // 计算平滑后的deltaTime
            smoothedDeltaTime = 0f;
            foreach (float time in deltaTimeQueue)
            {
                smoothedDeltaTime += time;
            }
            smoothedDeltaTime /= deltaTimeQueue.Count;

            inputLook.y = 0;
            inputLook = inputLook.normalized;
            // When the forward vector points straight up or down it flattens to zero. The step
            // then ends early, skipping movement, turning and the ground check.
            if (inputLook.sqrMagnitude < 0.01f)
            {
                return;
            }
            Quaternion planarRotation = Quaternion.LookRotation(inputLook, Vector3.up);
            // The horizontal and vertical axes become a planar input vector in the local frame of
            // the chosen forward.
            Vector3 input = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));
            float speed = m_WalkSpeed;
            // Shift only selects run speed while there is input. With no input the target velocity
            // is zero, whatever speed is chosen.
            if (!input.AlmostZero())
            {
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                {
                    speed = m_RunSpeed;
                    PlayRun();
                }
                else
                {
                    PlayWalk();
                }
            }
            else
            {
                PlayIdle();
            }
            // For example, with the camera facing +X, pressing forward turns (0,0,1) into (1,0,0).
            input = planarRotation * input;

            float deltaTime = smoothedDeltaTime;
            Vector3 targetVelocity = input * speed;
            Vector3 deltaV = targetVelocity - m_currentVelocity;
            // Each step adds a damped share of the remaining gap, so the velocity approaches the
            // target without overshooting it in one step.
            m_currentVelocity += Damper.Damp(deltaV, m_VelocityDamping, deltaTime);
            transform.position += m_currentVelocity * deltaTime;
            if (RotatePlayer && m_currentVelocity.sqrMagnitude > 0.01f)
            {
                Quaternion rotation = transform.rotation;
                // In Player mode, moving against the facing direction keeps the role facing
                // forward, so stepping backward does not spin it around.
                Quaternion playerRotation = Quaternion.LookRotation(InputForward == ForwardMode.Player && Vector3.Dot(inputLook, m_currentVelocity) < 0 ? -m_currentVelocity : m_currentVelocity);
                // The slerp factor is the damped share of the remaining turn applied this step.
                transform.rotation = Quaternion.Slerp(rotation, playerRotation, Damper.Damp(1, m_VelocityDamping, deltaTime));
            }

            if(!IsKinematic)
            {
                if (OnGround())
                {
                    // While grounded, the safe point and fall height refresh at most once per
                    // interval; with the default of 2, roughly every two seconds.
                    if (Time.time - _lastRecordTime >= m_RecordInteval)
                    {
                        _lastPosition = transform.position;
                        _fallHeight = 0;
                        _lastRecordTime = Time.time;
                    }
                    onGround = true;
                    _onGroundTime = Time.time;
                    // Returning here skips the reset to false below, so onGround is true only
                    // right after a grounded step.
                    return;
                }
                else
                {
                    // The born-point reset needs the previous step to have been airborne, no
                    // measured fall, and more than the timeout since the role was last grounded.
                    // _onGroundTime is then refreshed so the reset does not repeat every step.
                    if (_fallHeight <= 0 && !onGround && Time.time - _onGroundTime > m_NoOnGroundTimeout)
                    {
                        SingletonMono<RoleController>.Instance.ResetToBornPoint();
                        _onGroundTime = Time.time;
                    }
                    // The vertical distance from the safe point, measured in either direction.
                    _fallHeight = Mathf.Abs(transform.position.y - _lastPosition.y);
                    // With the default of 3, drifting more than 3 units above or below the safe
                    // point teleports the role back to it.
                    if (_fallHeight > m_MaxFallHeight)
                    {
                        transform.position = _lastPosition;
                        _fallHeight = 0;
                    }
                }
                // Reached only on airborne steps, so the next step's timeout check sees that the
                // role was already off the ground.
                onGround = false;
            }
        }

        public void Jump()
        {
            // A jump plays only while the role is nearly still, at a speed below 0.1.
            if (m_currentVelocity.sqrMagnitude > 0.01f) return;
            PlayJump();
        }

        private float _fallHeight;
        private float _lastRecordTime;
        private Vector3 _lastPosition;
        private Vector3 _pointBottom;
        private Vector3 _pointTop;
        private float _radius;
        private bool onGround = true;
        private float _onGroundTime;

        /// <summary>
        /// Any collider on a layer outside m_IgnoreLayer that overlaps the probe capsule counts as
        /// ground.
        /// </summary>
        private bool OnGround()
        {
            // For example, at y=0 with radius 0.45, offset 0.1 and height 2, the capsule runs from
            // y=0.35 to y=1.55.
            _pointBottom = transform.position + transform.up * _radius - transform.up * m_OverLapCapsuleOffset;
            _pointTop = transform.position + transform.up * m_CapsuleCollider.height - transform.up * _radius;
            LayerMask mask = ~m_IgnoreLayer;
            Collider[] colliders = Physics.OverlapCapsule(_pointBottom, _pointTop, _radius, mask);
            Debug.DrawLine(_pointBottom, _pointTop, Color.green);
            if (colliders.Length > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The basis that input is rotated into; World always uses Vector3.forward.
        /// </summary>
        public enum ForwardMode
        {
            Camera,
            Player,
            World
        }
    }
}
