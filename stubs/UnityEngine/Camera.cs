// Unity engine stand-in: Camera with real projection from fieldOfView and the screen size; no pixels are drawn.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public sealed class Camera : Behaviour
    {
        [SerializeField] private float m_FieldOfView = 60f;
        [SerializeField] private float m_NearClipPlane = 0.3f;
        [SerializeField] private float m_FarClipPlane = 1000f;
        [SerializeField] private Rect m_Rect = new Rect(0, 0, 1, 1);
        [SerializeField] private bool m_Orthographic;
        [SerializeField] private float m_OrthographicSize = 5f;
        [SerializeField] private float m_Depth;
        [SerializeField] private int m_CullingMask = -1;
        [SerializeField] private CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
        [SerializeField] private Color m_BackgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        [SerializeField] private RenderTexture m_TargetTexture;
        private float? m_Aspect;
        private readonly List<(CameraEvent evt, CommandBuffer buffer)> m_CommandBuffers = new List<(CameraEvent, CommandBuffer)>();

        public static Camera main
            => Engine.AllGameObjects().Where(g => g.activeInHierarchy && g.CompareTag("MainCamera"))
                .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        public static Camera current => main;

        public static Camera[] allCameras
            => Engine.AllGameObjects().Select(g => g.GetComponent<Camera>()).Where(c => c != null && c.isActiveAndEnabled).ToArray();

        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }

        public float nearClipPlane { get => m_NearClipPlane; set => m_NearClipPlane = value; }

        public float farClipPlane { get => m_FarClipPlane; set => m_FarClipPlane = value; }

        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }

        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }

        public float depth { get => m_Depth; set => m_Depth = value; }

        public int cullingMask { get => m_CullingMask; set => m_CullingMask = value; }

        public CameraClearFlags clearFlags { get => m_ClearFlags; set => m_ClearFlags = value; }

        public Color backgroundColor { get => m_BackgroundColor; set => m_BackgroundColor = value; }

        public RenderTexture targetTexture { get => m_TargetTexture; set => m_TargetTexture = value; }

        public Rect rect { get => m_Rect; set => m_Rect = value; }

        public bool allowHDR { get; set; }

        public bool allowMSAA { get; set; }

        public DepthTextureMode depthTextureMode { get; set; }

        public Rect pixelRect
        {
            get
            {
                float w = m_TargetTexture != null ? m_TargetTexture.width : Screen.width;
                float h = m_TargetTexture != null ? m_TargetTexture.height : Screen.height;
                return new Rect(m_Rect.x * w, m_Rect.y * h, m_Rect.width * w, m_Rect.height * h);
            }
        }

        public int pixelWidth => (int)pixelRect.width;

        public int pixelHeight => (int)pixelRect.height;

        public float aspect
        {
            get => m_Aspect ?? (pixelRect.height > 0 ? pixelRect.width / pixelRect.height : 1f);
            set => m_Aspect = value;
        }

        public void ResetAspect() => m_Aspect = null;

        public Matrix4x4 worldToCameraMatrix
            => Matrix4x4.Scale(new Vector3(1, 1, -1)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;

        public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (!m_Orthographic) return Matrix4x4.Perspective(m_FieldOfView, aspect, m_NearClipPlane, m_FarClipPlane);
                float h = m_OrthographicSize, w = h * aspect;
                return Matrix4x4.Ortho(-w, w, -h, h, m_NearClipPlane, m_FarClipPlane);
            }
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var cam = worldToCameraMatrix.MultiplyPoint(position);
            var clip = projectionMatrix * new Vector4(cam.x, cam.y, cam.z, 1f);
            float w = clip.w == 0 ? 1e-6f : clip.w;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -cam.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            var pr = pixelRect;
            return new Vector3(pr.x + v.x * pr.width, pr.y + v.y * pr.height, v.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float ndcX = position.x * 2f - 1f, ndcY = position.y * 2f - 1f;
            Vector3 camPoint;
            if (m_Orthographic)
            {
                float h = m_OrthographicSize, w = h * aspect;
                camPoint = new Vector3(ndcX * w, ndcY * h, -position.z);
            }
            else
            {
                float tan = Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
                camPoint = new Vector3(ndcX * tan * aspect * position.z, ndcY * tan * position.z, -position.z);
            }
            return cameraToWorldMatrix.MultiplyPoint(camPoint);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            var pr = pixelRect;
            return new Vector3((position.x - pr.x) / pr.width, (position.y - pr.y) / pr.height, position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            var pr = pixelRect;
            return new Vector3(pr.x + position.x * pr.width, pr.y + position.y * pr.height, position.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        public Ray ViewportPointToRay(Vector3 position)
        {
            var near = ViewportToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane));
            var far = ViewportToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane + 1f));
            return new Ray(m_Orthographic ? near : transform.position, far - near);
        }

        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));

        /// <summary>No pixels are drawn; a target texture keeps its (blank) content.</summary>
        public void Render() { }

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer) => m_CommandBuffers.Add((evt, buffer));

        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer) => m_CommandBuffers.Remove((evt, buffer));

        public CommandBuffer[] GetCommandBuffers(CameraEvent evt) => m_CommandBuffers.Where(x => x.evt == evt).Select(x => x.buffer).ToArray();
    }

    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1,
        DepthNormals = 2,
        MotionVectors = 4
    }
}

namespace UnityEngine
{
    public static partial class GeometryUtility
    {
        public static Plane[] CalculateFrustumPlanes(Camera camera)
            => CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix);
    }
}
