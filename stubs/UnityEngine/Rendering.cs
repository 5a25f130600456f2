// Unity engine stand-in: meshes, renderers, materials, shaders and drawing calls. No pixels are drawn:
// every call keeps its values only.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = Array.Empty<Vector3>();
        private int[] m_Triangles = Array.Empty<int>();
        private Bounds m_Bounds;

        public Mesh() { }

        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set { m_Vertices = (Vector3[])(value ?? Array.Empty<Vector3>()).Clone(); RecalculateBounds(); }
        }

        public int[] triangles
        {
            get => (int[])m_Triangles.Clone();
            // Indices are not checked against the vertex count. Unity rejects triangles that
            // reference missing vertices.
            set => m_Triangles = (int[])(value ?? Array.Empty<int>()).Clone();
        }

        public Vector3[] normals { get; set; } = Array.Empty<Vector3>();

        public Vector2[] uv { get; set; } = Array.Empty<Vector2>();

        public Color[] colors { get; set; } = Array.Empty<Color>();

        public Color32[] colors32 { get; set; } = Array.Empty<Color32>();

        public int vertexCount => m_Vertices.Length;

        public int subMeshCount { get; set; } = 1;

        public IndexFormat indexFormat { get; set; }

        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }

        /// <summary>
        /// Stays true even after UploadMeshData(true). In Unity, that call makes the mesh
        /// unreadable.
        /// </summary>
        public bool isReadable => true;

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();

        public void SetVertices(Vector3[] inVertices) => vertices = inVertices;

        /// <summary>
        /// The submesh argument is ignored and all triangles are replaced. Unity sets only the
        /// named submesh.
        /// </summary>
        public void SetTriangles(int[] inTriangles, int submesh) => triangles = inTriangles;

        public void SetTriangles(List<int> inTriangles, int submesh) => triangles = inTriangles.ToArray();

        /// <summary>
        /// The topology is ignored, so the indices are kept as if they were triangles.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) => triangles = indices;

        public int[] GetIndices(int submesh) => triangles;

        public int[] GetTriangles(int submesh) => triangles;

        public void SetColors(List<Color> inColors) => colors = inColors.ToArray();

        public void SetNormals(List<Vector3> inNormals) => normals = inNormals.ToArray();

        /// <summary>
        /// Channels other than 0 are dropped. Unity keeps up to eight UV channels.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); }

        public void Clear()
        {
            m_Vertices = Array.Empty<Vector3>();
            m_Triangles = Array.Empty<int>();
            normals = Array.Empty<Vector3>();
            uv = Array.Empty<Vector2>();
            colors = Array.Empty<Color>();
            m_Bounds = default;
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = default; return; }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (var v in m_Vertices) b.Encapsulate(v);
            m_Bounds = b;
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
                var fn = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                n[a] += fn; n[b] += fn; n[c] += fn;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }

        public void RecalculateTangents() { }

        public void MarkDynamic() { }

        public void UploadMeshData(bool markNoLongerReadable) { }

        internal override void AfterClone()
        {
            m_Vertices = (Vector3[])m_Vertices.Clone();
            m_Triangles = (int[])m_Triangles.Clone();
        }
    }

    public enum MeshTopology
    {
        Triangles = 0,
        Quads = 2,
        Lines = 3,
        LineStrip = 4,
        Points = 5
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;

        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }

        public Mesh mesh
        {
            // Returns the shared mesh itself and creates a new mesh only when there is none.
            // Unity's getter gives this filter its own copy of the shared mesh on first access.
            get => m_Mesh ?? (m_Mesh = new Mesh());
            set => m_Mesh = value;
        }
    }

    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material[] m_Materials = Array.Empty<Material>();

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        /// <summary>
        /// Only the renderer's enabled flag and the object's active state count here. In Unity,
        /// isVisible means some camera currently renders it.
        /// </summary>
        public bool isVisible => m_Enabled && gameObject.activeInHierarchy;

        public Material sharedMaterial
        {
            get => m_Materials.FirstOrDefault();
            set => m_Materials = value == null ? Array.Empty<Material>() : new[] { value };
        }

        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = (Material[])value.Clone(); }

        private bool _ownsMaterial;

        /// <summary>As in the engine, the first read gives this renderer its own copy of the shared material.</summary>
        public Material material
        {
            get
            {
                if (!_ownsMaterial && sharedMaterial != null) sharedMaterial = new Material(sharedMaterial);
                _ownsMaterial = true;
                return sharedMaterial;
            }
            set => sharedMaterial = value;
        }

        /// <summary>
        /// Returns the shared materials without making copies. Unity's materials getter gives the
        /// renderer its own instances.
        /// </summary>
        public Material[] materials { get => sharedMaterials; set => sharedMaterials = value; }

        public ShadowCastingMode shadowCastingMode { get; set; }

        public bool receiveShadows { get; set; }

        public int sortingOrder { get; set; }

        public int sortingLayerID { get; set; }

        public string sortingLayerName { get; set; }

        public virtual Bounds bounds
        {
            get
            {
                var mf = GetComponent<MeshFilter>();
                var local = mf != null && mf.sharedMesh != null ? mf.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
                var m = transform.localToWorldMatrix;
                var b = new Bounds(m.MultiplyPoint3x4(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    var e = local.extents;
                    b.Encapsulate(m.MultiplyPoint3x4(local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                }
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] private Mesh m_SharedMesh;

        public Mesh sharedMesh { get => m_SharedMesh; set => m_SharedMesh = value; }

        public Transform rootBone { get; set; }

        public Transform[] bones { get; set; } = Array.Empty<Transform>();

        public void BakeMesh(Mesh mesh)
        {
            if (m_SharedMesh == null) return;
            // Copies the rest-pose vertices and triangles with no bone deformation. Unity bakes
            // the current skinned pose.
            mesh.vertices = m_SharedMesh.vertices;
            mesh.triangles = m_SharedMesh.triangles;
        }

        public override Bounds bounds => m_SharedMesh != null ? new Bounds(transform.TransformPoint(m_SharedMesh.bounds.center), m_SharedMesh.bounds.size) : base.bounds;
    }

    public class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] m_Positions = new Vector3[2];
        [SerializeField] private float m_StartWidth = 1f;
        [SerializeField] private float m_EndWidth = 1f;
        [SerializeField] private Color m_StartColor = Color.white;
        [SerializeField] private Color m_EndColor = Color.white;
        [SerializeField] private bool m_UseWorldSpace = true;
        [SerializeField] private bool m_Loop;

        public int positionCount
        {
            get => m_Positions.Length;
            set => Array.Resize(ref m_Positions, Math.Max(0, value));
        }

        public float startWidth { get => m_StartWidth; set => m_StartWidth = value; }

        public float endWidth { get => m_EndWidth; set => m_EndWidth = value; }

        public float widthMultiplier { get; set; } = 1f;

        public Color startColor { get => m_StartColor; set => m_StartColor = value; }

        public Color endColor { get => m_EndColor; set => m_EndColor = value; }

        public bool useWorldSpace { get => m_UseWorldSpace; set => m_UseWorldSpace = value; }

        public bool loop { get => m_Loop; set => m_Loop = value; }

        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;

        public Vector3 GetPosition(int index) => m_Positions[index];

        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < positions.Length && i < m_Positions.Length; i++) m_Positions[i] = positions[i];
        }

        public int GetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, m_Positions.Length);
            Array.Copy(m_Positions, positions, n);
            return n;
        }
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();

        /// <summary>
        /// Always returns a new shader, whatever the name. Unity returns null when no shader has
        /// that name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };

        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name, out int id)) s_Ids[name] = id = s_Ids.Count + 1;
                return id;
            }
        }

        public static void SetGlobalFloat(string name, float value) { }

        public static void SetGlobalVector(string name, Vector4 value) { }
    }

    public class Material : Object
    {
        private Dictionary<string, object> m_Values = new Dictionary<string, object>();
        private HashSet<string> m_Keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            m_Values = new Dictionary<string, object>(source.m_Values);
            m_Keywords = new HashSet<string>(source.m_Keywords);
        }

        public Shader shader { get; set; }

        public int renderQueue { get; set; } = 2000;

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        public Vector2 mainTextureScale { get; set; } = Vector2.one;

        public Vector2 mainTextureOffset { get; set; }

        /// <summary>
        /// Values set by integer id and by name are kept under different keys. For example,
        /// SetFloat("_X", 1) followed by GetFloat(Shader.PropertyToID("_X")) gives 0 here, while in
        /// Unity both refer to one property.
        /// </summary>
        private static string Key(int id) => "#" + id;

        private T Get<T>(string name) => m_Values.TryGetValue(name, out var v) && v is T t ? t : default;

        /// <summary>
        /// True only once a value has been set under that key. Unity checks whether the shader
        /// declares the property.
        /// </summary>
        public bool HasProperty(string name) => m_Values.ContainsKey(name);

        public bool HasProperty(int id) => m_Values.ContainsKey(Key(id));

        public void SetFloat(string name, float value) => m_Values[name] = value;

        public void SetFloat(int id, float value) => m_Values[Key(id)] = value;

        public float GetFloat(string name) => Get<float>(name);

        public float GetFloat(int id) => Get<float>(Key(id));

        public void SetInt(string name, int value) => m_Values[name] = (float)value;

        public void SetInt(int id, int value) => m_Values[Key(id)] = (float)value;

        public int GetInt(string name) => (int)Get<float>(name);

        public void SetColor(string name, Color value) => m_Values[name] = value;

        public void SetColor(int id, Color value) => m_Values[Key(id)] = value;

        public Color GetColor(string name) => m_Values.TryGetValue(name, out var v) && v is Color c ? c : Color.white;

        public Color GetColor(int id) => GetColor(Key(id));

        public void SetVector(string name, Vector4 value) => m_Values[name] = value;

        public void SetVector(int id, Vector4 value) => m_Values[Key(id)] = value;

        public Vector4 GetVector(string name) => Get<Vector4>(name);

        public Vector4 GetVector(int id) => Get<Vector4>(Key(id));

        public void SetMatrix(string name, Matrix4x4 value) => m_Values[name] = value;

        public void SetMatrix(int id, Matrix4x4 value) => m_Values[Key(id)] = value;

        public void SetTexture(string name, Texture value) => m_Values[name] = value;

        public void SetTexture(int id, Texture value) => m_Values[Key(id)] = value;

        public Texture GetTexture(string name) => Get<Texture>(name);

        public void SetTextureScale(string name, Vector2 value) => m_Values[name + "_ST_scale"] = value;

        public void SetTextureScale(int id, Vector2 value) => m_Values[Key(id) + "_ST_scale"] = value;

        public Texture GetTexture(int id) => Get<Texture>(Key(id));

        public bool SetPass(int pass) => true;

        public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);

        public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);

        public bool IsKeywordEnabled(string keyword) => m_Keywords.Contains(keyword);

        internal override void AfterClone()
        {
            m_Values = new Dictionary<string, object>(m_Values);
            m_Keywords = new HashSet<string>(m_Keywords);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Engine.Invoke(so, Engine.FindMethod(type, "Awake") ?? typeof(ScriptableObject).GetMethod(nameof(Noop), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance), null);
            return so;
        }

        private void Noop() { }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }

        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }

        public static void Blit(Texture source, Material mat, int pass = -1) { }
    }

    public static class GL
    {
        public const int TRIANGLES = 4;
        public const int TRIANGLE_STRIP = 5;
        public const int QUADS = 7;
        public const int LINES = 1;
        public const int LINE_STRIP = 2;

        public static void PushMatrix() { }

        public static void PopMatrix() { }

        public static void LoadOrtho() { }

        public static void LoadIdentity() { }

        public static void LoadPixelMatrix() { }

        public static void MultMatrix(Matrix4x4 m) { }

        public static void Begin(int mode) { }

        public static void End() { }

        public static void Vertex(Vector3 v) { }

        public static void Vertex3(float x, float y, float z) { }

        public static void Color(Color c) { }

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawSphere(Vector3 center, float radius) { }

        public static void DrawWireSphere(Vector3 center, float radius) { }

        public static void DrawLine(Vector3 from, Vector3 to) { }

        public static void DrawWireCube(Vector3 center, Vector3 size) { }

        public static void DrawCube(Vector3 center, Vector3 size) { }
    }

    /// <summary>Keeps its parameter values; there is no animation playback.</summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, object> m_Params = new Dictionary<int, object>();

        public float speed { get; set; } = 1f;

        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char ch in name) h = (h ^ ch) * 16777619;
                return h;
            }
        }

        public int CurrentStateHash { get; private set; }

        public void SetBool(int id, bool value) => m_Params[id] = value;

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);

        public bool GetBool(int id) => m_Params.TryGetValue(id, out var v) && v is bool b && b;

        public bool GetBool(string name) => GetBool(StringToHash(name));

        public void SetFloat(int id, float value) => m_Params[id] = value;

        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);

        public float GetFloat(int id) => m_Params.TryGetValue(id, out var v) && v is float f ? f : 0f;

        /// <summary>
        /// The trigger stays set because nothing consumes it. In Unity, a transition that uses a
        /// trigger resets it.
        /// </summary>
        public void SetTrigger(int id) => m_Params[id] = true;

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f) => CurrentStateHash = stateNameHash;

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) => Play(StringToHash(stateName), layer, normalizedTime);
    }

    /// <summary>Keeps its state; there is no animation playback.</summary>
    public class Animation : Behaviour
    {
        public bool isPlaying { get; private set; }

        public bool Play() { isPlaying = true; return true; }

        /// <summary>
        /// The name is ignored and the result is always true. Unity returns false when no clip has
        /// that name.
        /// </summary>
        public bool Play(string animation) { isPlaying = true; return true; }

        public void Stop() => isPlaying = false;
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;

        public static bool pause { get; set; }
    }

    public class AudioClip : Object { }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat
    {
        UInt16,
        UInt32
    }

    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }

    public enum CameraEvent
    {
        BeforeDepthTexture,
        AfterDepthTexture,
        BeforeForwardOpaque = 4,
        AfterForwardOpaque = 5,
        BeforeImageEffects = 18,
        AfterImageEffects = 19,
        AfterEverything = 20
    }

    public enum BuiltinRenderTextureType
    {
        CurrentActive = 1,
        CameraTarget = 2
    }

    public struct RenderTargetIdentifier
    {
        public object Target;

        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) => new RenderTargetIdentifier { Target = type };

        public static implicit operator RenderTargetIdentifier(Texture tex) => new RenderTargetIdentifier { Target = tex };

        public static implicit operator RenderTargetIdentifier(int nameID) => new RenderTargetIdentifier { Target = nameID };
    }

    /// <summary>Records the commands' names; nothing is executed.</summary>
    public class CommandBuffer : IDisposable
    {
        public string name { get; set; }

        public List<string> Commands { get; } = new List<string>();

        public void Clear() => Commands.Clear();

        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) => Commands.Add("Blit");

        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat) => Commands.Add("Blit");

        public void Blit(Texture source, RenderTargetIdentifier dest) => Commands.Add("Blit");

        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer = 0, FilterMode filter = FilterMode.Point) => Commands.Add("GetTemporaryRT");

        public void ReleaseTemporaryRT(int nameID) => Commands.Add("ReleaseTemporaryRT");

        public void SetRenderTarget(RenderTargetIdentifier rt) => Commands.Add("SetRenderTarget");

        public void Release() { }

        public void Dispose() { }
    }
}
