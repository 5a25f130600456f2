// Cinemachine stand-in: the brain puts its own camera at the live virtual camera's pose each LateUpdate, blending on a change.
using System;
using UnityEngine;

namespace Cinemachine
{
    [Serializable]
    public struct CinemachineBlendDefinition
    {
        public float m_Time;

        public float BlendTime => m_Time;
    }

    public class CinemachineBrain : MonoBehaviour
    {
        public CinemachineBlendDefinition m_DefaultBlend = new CinemachineBlendDefinition { m_Time = 2f };

        private CinemachineVirtualCameraBase _live;
        private CinemachineVirtualCameraBase _from;
        private Vector3 _fromPos;
        private Quaternion _fromRot;
        private float _elapsed;
        private float _duration;

        public bool IsBlending => isActiveAndEnabled && _live != null && _elapsed < _duration;

        // Enabling forgets the live camera, so the first live camera afterwards is blended to from the camera's own pose.
        private void OnEnable() => _live = null;

        private void LateUpdate()
        {
            float dt = Time.deltaTime;
            CinemachineVirtualCameraBase.UpdateAll(dt);
            var live = CinemachineVirtualCameraBase.Live();
            if (live == null) return;
            if (live != _live)
            {
                // A change blends from the outgoing camera while it still runs, otherwise (or mid-blend) from the current pose.
                bool fromLive = !IsBlending && _live != null && _live.isActiveAndEnabled;
                _from = fromLive ? _live : null;
                _fromPos = transform.position;
                _fromRot = transform.rotation;
                _live = live;
                _elapsed = 0f;
                _duration = m_DefaultBlend.BlendTime;
            }
            Vector3 pos = live.transform.position;
            Quaternion rot = live.transform.rotation;
            if (_elapsed < _duration)
            {
                // The switch frame counts as the first step, so the blend ends BlendTime after it.
                _elapsed += dt;
                if (_elapsed >= _duration - 1e-4f) _elapsed = _duration;
                if (_from != null && _from.isActiveAndEnabled) { _fromPos = _from.transform.position; _fromRot = _from.transform.rotation; }
                float w = Mathf.SmoothStep(0f, 1f, _elapsed / _duration);
                pos = Vector3.Lerp(_fromPos, pos, w);
                rot = Quaternion.Slerp(_fromRot, rot, w);
            }
            transform.SetPositionAndRotation(pos, rot);
        }
    }
}
