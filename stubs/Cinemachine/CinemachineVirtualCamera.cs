// Cinemachine stand-in: virtual cameras (the base with its live-camera registry, the plain one with its body component) and the collider extension.
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
        // Enabled cameras in enabling order, so the last one wins a priority tie.
        private static readonly List<CinemachineVirtualCameraBase> s_Enabled = new List<CinemachineVirtualCameraBase>();

        [SerializeField] private int m_Priority = 10;
        [SerializeField] private Transform m_Follow;
        [SerializeField] private Transform m_LookAt;
        private int _updatedFrame = -1;

        public int Priority { get => m_Priority; set => m_Priority = value; }

        public Transform Follow { get => m_Follow; set => m_Follow = value; }

        public Transform LookAt { get => m_LookAt; set => m_LookAt = value; }

        protected virtual void OnEnable()
        {
            s_Enabled.Remove(this);
            s_Enabled.Add(this);
        }

        protected virtual void OnDisable() => s_Enabled.Remove(this);

        internal static CinemachineVirtualCameraBase Live()
        {
            CinemachineVirtualCameraBase live = null;
            foreach (var c in s_Enabled)
            {
                if (c != null && c.isActiveAndEnabled && (live == null || c.m_Priority >= live.m_Priority)) live = c;
            }
            return live;
        }

        // Each enabled camera computes its pose once per frame (the brain calls this in its LateUpdate).
        internal static void UpdateAll(float deltaTime)
        {
            foreach (var c in s_Enabled.ToArray())
            {
                if (c == null || !c.isActiveAndEnabled || c._updatedFrame == Time.frameCount) continue;
                c._updatedFrame = Time.frameCount;
                c.UpdatePose(deltaTime);
                var collider = c.GetComponent<CinemachineCollider>();
                if (collider != null && collider.enabled) collider.Resolve(c);
            }
        }

        protected abstract void UpdatePose(float deltaTime);

        // Turns the camera at pos towards LookAt, if it has one.
        protected Quaternion Aim(Vector3 pos, Quaternion rot)
        {
            if (m_LookAt == null || (m_LookAt.position - pos).sqrMagnitude < 1e-8f) return rot;
            return Quaternion.LookRotation(m_LookAt.position - pos, Vector3.up);
        }
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public T AddCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            foreach (var old in GetComponents<CinemachineComponentBase>())
            {
                if (!(old is T)) DestroyImmediate(old);
            }
            var c = GetComponent<T>();
            return c != null ? c : gameObject.AddComponent<T>();
        }

        // With a body the body places the camera; without one it keeps its own transform. LookAt then aims it.
        protected override void UpdatePose(float deltaTime)
        {
            var body = GetComponent<CinemachineComponentBase>();
            if (body != null && Follow != null) body.Place(this);
            transform.rotation = Aim(transform.position, transform.rotation);
        }
    }

    public abstract class CinemachineComponentBase : MonoBehaviour
    {
        internal abstract void Place(CinemachineVirtualCamera vcam);
    }

    public class Cinemachine3rdPersonFollow : CinemachineComponentBase
    {
        public float CameraDistance = 2f;

        // Behind the Follow target at CameraDistance, oriented like the target.
        internal override void Place(CinemachineVirtualCamera vcam)
        {
            var target = vcam.Follow;
            vcam.transform.SetPositionAndRotation(target.position - target.forward * CameraDistance, target.rotation);
        }
    }

    // Pulls the camera in front of the first collider between its LookAt (or Follow) target and itself,
    // ignoring the target's own colliders.
    public class CinemachineCollider : MonoBehaviour
    {
        private const float Margin = 0.1f;

        internal void Resolve(CinemachineVirtualCameraBase vcam)
        {
            var target = vcam.LookAt != null ? vcam.LookAt : vcam.Follow;
            if (target == null) return;
            var owner = vcam.Follow != null ? vcam.Follow : target;
            Vector3 from = target.position, to = vcam.transform.position, dir = to - from;
            float dist = dir.magnitude;
            if (dist < 1e-4f) return;
            foreach (var hit in Physics.RaycastAll(from, dir, dist))
            {
                if (hit.transform.IsChildOf(owner)) continue;
                vcam.transform.position = from + dir / dist * Mathf.Max(Margin, hit.distance - Margin);
                return;
            }
        }
    }
}
