/*
 * Feeds Cinemachine axis input from left-button drags. Update turns each frame's mouse movement
 * during a drag into _offset, and GetAxisValue returns it negated and scaled for axis 0
 * (horizontal) and 1 (vertical). A press over UI does not start a drag. ScrollDampenCoroutine
 * decays a scroll value toward zero, storing it in _scrollValue each frame.
 */
using Cinemachine;
using System.Collections;
using UnityEngine;
using DordaTra.Common.Utils;

namespace DordaTra.LCC
{
    public class FreeLookInputAxisProvider : MonoBehaviour, AxisState.IInputAxisProvider
    {
        [SerializeField, Range(0.001f, 1f)]
        private float m_RotateSpeed = 0.3f;

        [SerializeField, Range(1f, 100f)]
        private float m_ScrollSpeed = 50f;

        [SerializeField, Range(0.5f, 5f)]
        private float m_ScrollDampen = 1.5f;

        private bool _isRotate;
        private Vector3 _mouseStart;
        private Vector3 _offset;

        private bool _isScroll;
        private float _scrollValue;

        private Coroutine _coroutine;

        /// <summary>
        /// Example: a 10 px move to the right at speed 0.3 gives -3 on axis 0. Every axis other
        /// than 0 and 1 reads 0.
        /// </summary>
        public float GetAxisValue(int axis)
        {
            switch (axis)
            {
                case 0:
                    return -_offset.x * m_RotateSpeed;
                case 1:
                    return -_offset.y * m_RotateSpeed;
                default:
                    return 0;
            }
        }

        private void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                if (UIUtil.IsPointerOverUIObject(Input.mousePosition))
                    return;

                _isRotate = true;
                _mouseStart = Input.mousePosition;
            }

            if (_isRotate && Input.GetMouseButton(0))
            {
                _offset = Input.mousePosition - _mouseStart;
                // Resetting the start each frame makes _offset a per-frame delta rather than the
                // total drag. Otherwise the view would keep turning while the mouse is still.
                _mouseStart = Input.mousePosition;
            }

            if (Input.GetMouseButtonUp(0))
            {
                _isRotate = false;
                // _offset only updates while the button is held, so clearing it here stops the
                // last delta from being returned after release.
                _offset = Vector3.zero;
            }
        }

        /// <summary>
        /// Each frame keeps 1 - deltaTime*m_ScrollDampen of the value: at 60 fps and 1.5 that is
        /// about 97.5%. The sign branch makes the loop test match the direction, and the loop ends
        /// once the value is within 0.01 of zero.
        /// </summary>
        IEnumerator ScrollDampenCoroutine(float scroll)
        {
            if (scroll > 0f)
            {
                while (scroll > 0.01f)
                {
                    scroll = Mathf.Lerp(scroll, 0, Time.deltaTime * m_ScrollDampen);
                    _scrollValue = scroll;
                    yield return null;
                }
            }
            else
            {
                while (scroll < -0.01f)
                {
                    scroll = Mathf.Lerp(scroll, 0, Time.deltaTime * m_ScrollDampen);
                    _scrollValue = scroll;
                    yield return null;
                }
            }

            _isScroll = false;
        }
    }
}
