/*
 * Moves a free camera from keyboard and mouse input, one Unity frame at a time. Update applies key
 * moves, mouse-look, right-button pan and wheel zoom to the transform in a fixed order. It can
 * then pull the result back before colliders and fires OnOperateHandler when the pose changed. The
 * looking state is shared with StartLooking and StopLooking, which also lock or free the cursor.
 * Move rebuilds the pan position from what was captured at the right-button press.
 */
using System;
using UnityEngine;
using DordaTra.Common.Utils;

namespace DordaTra.LCC
{
    public class CameraOperate : MonoBehaviour
    {
        /// <summary>
        /// Speed in units per second when Shift is up. It also scales the pan in Move;
        /// fastMovementSpeed replaces it while Shift is held.
        /// </summary>
        [SerializeField, Range(1, 50)]
        private float movementSpeed = 10f;
        [SerializeField, Range(1, 100)]
        private float fastMovementSpeed = 30f;
        [SerializeField, Range(1, 8)]
        private float freeLookSensitivity = 3f;
        [SerializeField, Range(1, 20)]
        private float zoomSensitivity = 10f;
        /// <summary>
        /// Set only by StartLooking and StopLooking; while true, Update applies mouse-look.
        /// </summary>
        private bool isRotating;
        private float moveSpeed;
        private bool isMoving;
        /// <summary>
        /// mouseStart and traStart are captured when the right button is pressed. Move measures the
        /// whole drag from them.
        /// </summary>
        private Vector3 mouseStart;
        private Vector3 traStart;

        /// <summary>
        /// No input is handled while false; a drag or look in progress ends.
        /// </summary>
        public bool IsEnable { get; set; } = true;
        public bool RotateNeedPressAlt { get; set; }
        public bool ScrollOnUI { get; set; }
        public bool UseCharacterController { get; set; }
        /// <summary>
        /// Scales the right-button pan.
        /// </summary>
        public float MoveSpeed { get; set; } = 1f;
        public event Action OnOperateHandler;

        void Update()
        {
            // StopLooking runs only if a look is in progress, so the cursor is not reset on every
            // disabled frame.
            if (!IsEnable)
            {
                isMoving = false;
                if (isRotating) StopLooking();
                return;
            }
            Vector3 startPos = transform.position;
            Quaternion startRot = transform.rotation;
            // Chosen once per frame, so Shift changes both the key moves and the pan in Move.
            moveSpeed = Input.GetKey(KeyCode.LeftShift) ? fastMovementSpeed : movementSpeed;
            // Key moves scale with deltaTime: at speed 10 and 0.02 s a frame, each held key moves
            // 0.2 units. A/D, W/S and Q/E follow the camera's local axes, while R/F use world up,
            // so height changes the same way at any pitch.
            if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
            {
                transform.position = transform.position + (-transform.right * moveSpeed * Time.deltaTime);
            }
            if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
            {
                transform.position = transform.position + (transform.right * moveSpeed * Time.deltaTime);
            }
            if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
            {
                transform.position = transform.position + (transform.forward * moveSpeed * Time.deltaTime);
            }
            if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
            {
                transform.position = transform.position + (-transform.forward * moveSpeed * Time.deltaTime);
            }
            if (Input.GetKey(KeyCode.Q))
            {
                transform.position = transform.position + (transform.up * moveSpeed * Time.deltaTime);
            }
            if (Input.GetKey(KeyCode.E))
            {
                transform.position = transform.position + (-transform.up * moveSpeed * Time.deltaTime);
            }
            if (Input.GetKey(KeyCode.R))
            {
                transform.position = transform.position + (Vector3.up * moveSpeed * Time.deltaTime);
            }
            if (Input.GetKey(KeyCode.F))
            {
                transform.position = transform.position + (-Vector3.up * moveSpeed * Time.deltaTime);
            }
            if (isRotating && (!RotateNeedPressAlt || Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)))
            {
                // Mouse-look is active only while the middle button is held (and Alt when
                // RotateNeedPressAlt); roll is always reset to 0.
                float newRotationX = transform.localEulerAngles.y + Input.GetAxis("Mouse X") * freeLookSensitivity;
                // localEulerAngles.x reads as 0..360, and lowering it pitches the view up, so
                // moving the mouse up looks up.
                float newRotationY = transform.localEulerAngles.x - Input.GetAxis("Mouse Y") * freeLookSensitivity;
                transform.localEulerAngles = new Vector3(newRotationY, newRotationX, 0f);
            }

            // Release is checked before press, so a press in the same frame still starts a new
            // pan.
            if (isMoving && Input.GetMouseButtonUp(1))
            {
                isMoving = false;
            }
            if (Input.GetMouseButtonDown(1))
            {
                isMoving = true;
                mouseStart = Input.mousePosition;
                traStart = transform.position;
            }

            float axis = Input.GetAxis("Mouse ScrollWheel");
            // The zoom is not scaled by deltaTime: an axis of 0.1 with zoomSensitivity 10 moves 1
            // unit along forward.
            if (axis != 0 && (ScrollOnUI || !UIUtil.IsPointerOverUIObject(Input.mousePosition)))
            {
                transform.position = transform.position + transform.forward * axis * zoomSensitivity;
            }
            // Looking starts after the mouse-look block, so the first rotation comes on the next
            // frame.
            if (Input.GetKeyDown(KeyCode.Mouse2))
            {
                StartLooking();
            }
            else if (Input.GetKeyUp(KeyCode.Mouse2))
            {
                StopLooking();
            }
            // Move overwrites the position from traStart, so key and wheel moves made earlier in
            // this frame are lost while a right-drag lasts.
            if (isMoving)
            {
                Move();
            }
            if (UseCharacterController)
            {
                // Collision: the move of this frame stops 0.2 short of the first collider on its way.
                Vector3 step = transform.position - startPos;
                if (step.sqrMagnitude > 0f && Physics.Raycast(startPos, step, out RaycastHit hit, step.magnitude + 0.2f))
                {
                    // Example: a step of 5 that hits at 3 ends 2.8 from startPos. A hit closer
                    // than 0.2 leaves the camera at startPos.
                    transform.position = startPos + step.normalized * Mathf.Max(0f, hit.distance - 0.2f);
                }
            }
            // Checked after the collision step, so a move that was fully blocked does not fire the
            // event.
            if (transform.position != startPos || transform.rotation != startRot)
            {
                OnOperateHandler?.Invoke();
            }
        }

        private void OnDisable()
        {
            // Shows and unlocks the cursor, so disabling the component during a look does not
            // leave it hidden.
            StopLooking();
        }

        public void StartLooking()
        {
            isRotating = true;
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
        }

        public void StopLooking()
        {
            isRotating = false;
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }

        private void Move()
        {
            Vector3 offset = Input.mousePosition - mouseStart;
            // Position is recomputed from the drag start each frame: 100 px at speed 10 and
            // MoveSpeed 1 gives 10 units. Toggling Shift mid-drag rescales the whole offset.
            transform.position = traStart + (transform.up * -offset.y * 0.01f * moveSpeed + transform.right * -offset.x * 0.01f * moveSpeed) * MoveSpeed;
        }
    }
}
