// Cinemachine stand-in: the free-look camera orbiting its target on three rigs, driven by two input axes.
using System;
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineFreeLook : CinemachineVirtualCameraBase
    {
        [Serializable]
        public struct Orbit
        {
            public float m_Height;
            public float m_Radius;

            public Orbit(float height, float radius)
            {
                m_Height = height;
                m_Radius = radius;
            }
        }

        // Top, middle, bottom.
        public Orbit[] m_Orbits = { new Orbit(4.5f, 1.75f), new Orbit(2.5f, 3f), new Orbit(0.4f, 1.3f) };

        // X: degrees around the target's up (0 = behind the target along -Z); Y: 0 bottom rig, 0.5 middle, 1 top.
        public AxisState m_XAxis = new AxisState(-180f, 180f, true, 300f, 0.1f, 0.1f, "Mouse X", false);
        public AxisState m_YAxis = new AxisState(0f, 1f, false, 2f, 0.2f, 0.1f, "Mouse Y", true) { Value = 0.5f };

        // Places the camera at pos: the axes are set from its heading and height around the Follow target.
        public void ForceCameraPosition(Vector3 pos, Quaternion rot)
        {
            if (Follow == null)
            {
                transform.SetPositionAndRotation(pos, rot);
                return;
            }
            var local = Quaternion.Inverse(UpFrame()) * (pos - Follow.position);
            if (local.x * local.x + local.z * local.z > 1e-8f) m_XAxis.Value = Mathf.Atan2(-local.x, -local.z) * Mathf.Rad2Deg;
            float bottom = m_Orbits[2].m_Height, middle = m_Orbits[1].m_Height, top = m_Orbits[0].m_Height;
            m_YAxis.Value = local.y <= middle ? Mathf.InverseLerp(bottom, middle, local.y) * 0.5f : 0.5f + Mathf.InverseLerp(middle, top, local.y) * 0.5f;
            Place();
        }

        protected override void UpdatePose(float deltaTime)
        {
            var provider = GetComponent<AxisState.IInputAxisProvider>();
            m_XAxis.SetInputAxisProvider(0, provider);
            m_YAxis.SetInputAxisProvider(1, provider);
            m_XAxis.Update(deltaTime);
            m_YAxis.Update(deltaTime);
            if (Follow != null) Place();
        }

        private Quaternion UpFrame() => Quaternion.FromToRotation(Vector3.up, Follow.up);

        private void Place()
        {
            float y = Mathf.Clamp01(m_YAxis.Value);
            // Height and radius are interpolated in straight lines between the rigs, whereas
            // Cinemachine's free-look bends this path with a spline (m_SplineCurvature) and gives
            // each rig its own aim and body settings.
            var rig = y < 0.5f ? Lerp(m_Orbits[2], m_Orbits[1], y * 2f) : Lerp(m_Orbits[1], m_Orbits[0], y * 2f - 1f);
            var pos = Follow.position + UpFrame() * Quaternion.AngleAxis(m_XAxis.Value, Vector3.up) * new Vector3(0f, rig.m_Height, -rig.m_Radius);
            var look = LookAt != null ? LookAt.position : Follow.position;
            var rot = (look - pos).sqrMagnitude > 1e-8f ? Quaternion.LookRotation(look - pos, Follow.up) : transform.rotation;
            transform.SetPositionAndRotation(pos, rot);
        }

        private static Orbit Lerp(Orbit a, Orbit b, float t)
            => new Orbit(Mathf.Lerp(a.m_Height, b.m_Height, t), Mathf.Lerp(a.m_Radius, b.m_Radius, t));
    }

    /// <summary>
    /// This AxisState always treats input as a speed scaled by m_MaxSpeed and has no recentering,
    /// unlike Cinemachine's, which also offers an input-gain speed mode and a Recentering setting.
    /// </summary>
    [Serializable]
    public struct AxisState
    {
        public interface IInputAxisProvider
        {
            float GetAxisValue(int axis);
        }

        public float Value;
        public string m_InputAxisName;
        public float m_MaxSpeed;
        public bool m_InvertInput;
        public float m_MinValue;
        public float m_MaxValue;
        public bool m_Wrap;
        public float m_AccelTime;
        public float m_DecelTime;
        private IInputAxisProvider _provider;
        private int _axis;
        private float _speed;

        public AxisState(float minValue, float maxValue, bool wrap, float maxSpeed, float accelTime, float decelTime, string name, bool invert)
        {
            Value = 0f;
            m_MinValue = minValue;
            m_MaxValue = maxValue;
            m_Wrap = wrap;
            m_MaxSpeed = maxSpeed;
            m_AccelTime = accelTime;
            m_DecelTime = decelTime;
            m_InputAxisName = name;
            m_InvertInput = invert;
            _provider = null;
            _axis = 0;
            _speed = 0f;
        }

        public void SetInputAxisProvider(int axis, IInputAxisProvider provider)
        {
            _axis = axis;
            _provider = provider;
        }

        // Input (from the provider, else the named input axis) times m_MaxSpeed is the target speed in units per
        // second; the speed is damped towards it over m_AccelTime (speeding up) or m_DecelTime (slowing down).
        // Returns whether Value changed.
        public bool Update(float deltaTime)
        {
            float input = _provider != null ? _provider.GetAxisValue(_axis) : string.IsNullOrEmpty(m_InputAxisName) ? 0f : Input.GetAxis(m_InputAxisName);
            if (m_InvertInput) input = -input;
            float target = input * m_MaxSpeed;
            float time = Mathf.Abs(target) > Mathf.Abs(_speed) ? m_AccelTime : m_DecelTime;
            _speed += Utility.Damper.Damp(target - _speed, time, deltaTime);
            if (Mathf.Abs(_speed) < 1e-4f) _speed = 0f;
            float old = Value;
            Value += _speed * deltaTime;
            float range = m_MaxValue - m_MinValue;
            if (m_Wrap && range > 0f)
            {
                Value = m_MinValue + Mathf.Repeat(Value - m_MinValue, range);
            }
            else if (Value < m_MinValue || Value > m_MaxValue)
            {
                Value = Mathf.Clamp(Value, m_MinValue, m_MaxValue);
                _speed = 0f;
            }
            return Value != old;
        }
    }
}
