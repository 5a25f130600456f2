// LCCCore stand-in: the splat renderer keeps the scene's points and bounds from its own files; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TinyplyCSharp;
using UnityEngine;

namespace LCCCore
{
    /// <summary>
    /// Scene files: a .lcc scene is a folder with meta.lcc (JSON: "splats": [count per level],
    /// "boundingBox": {"min": [x,y,z], "max": [x,y,z]}, optional "cellLengthX"/"cellLengthY"), data.bin
    /// (the points: float32 x,y,z little endian, one after the other) and optional collision.lci
    /// (the SDK's collision mesh: a PLY with vertex x,y,z and face vertex_indices). A .ply is read
    /// through TinyplyCSharp (vertex x,y,z); its metadata folder "&lt;name&gt;_lccdata/meta.lcc" is written
    /// beside it. Points and bounds are in the scene's object space (the Transform given to GetRender).
    /// Clip box: the clip matrix maps world space into the box's unit cube, centre 0, side 1
    /// (the inverse of a box transform whose scale is the box size); a point is inside when
    /// |x|, |y|, |z| &lt;= 0.5 there.
    /// </summary>
    public class Renderer
    {
        public const string MetaFile = "meta.lcc";
        public const string DataFile = "data.bin";
        public const string CollisionFile = "collision.lci";
        public const string DefaultPlyName = "point_cloud.ply";

        private Action m_OnLoaded;
        private string m_Path;
        private JObject m_Meta;
        private Vector3[] m_Points = Array.Empty<Vector3>();
        private Bounds m_Bounds;
        private bool m_Loaded;
        private SourceType m_SourceType = SourceType.UNKNOW;
        private DataType m_DataType = DataType.Unknown;
        private Mesh m_CollisionMesh;
        private MeshCollider m_Collider;

        internal Renderer(UnityEngine.Transform transform) { Transform = transform; }

        public UnityEngine.Transform Transform { get; }
        public int PointCount => m_Points.Length;
        public RenderMode RenderMode { get; private set; } = RenderMode.RM_SPLAT;
        public Texture2D RenderModeTexture { get; private set; }
        public ClipType ClipType { get; private set; } = ClipType.None;
        public Matrix4x4 ClipMatrix { get; private set; }
        public bool ClipInside { get; private set; } = true;
        public bool Environment { get; private set; }
        public bool RenderAll { get; private set; }
        public int StartLod { get; private set; }
        public int MaxSplats { get; private set; }
        public float MaxDistance { get; private set; }

        /// <summary>Reads the scene now, starts it in normal rendering (logged) and calls onLoaded at the start of the next frame; a failed read is logged and never calls back.</summary>
        public void Load(string path, PlatformType platformType, Action onLoaded)
        {
            Engine.FrameStarted -= DeliverLoaded;
            m_OnLoaded = null;
            try
            {
                if (path.EndsWith(".ply", StringComparison.OrdinalIgnoreCase)) ReadPly(path);
                else ReadLcc(path);
            }
            catch (Exception e)
            {
                Debug.LogError($"LCCCore: load {path} failed: {e.Message}");
                return;
            }
            SwitchRenderMode(RenderMode.RM_SPLAT, null);
            Debug.Log($"LCCCore: load {path} ({RenderMode})");
            m_OnLoaded = onLoaded;
            Engine.FrameStarted += DeliverLoaded;
        }

        private void DeliverLoaded()
        {
            Engine.FrameStarted -= DeliverLoaded;
            var onLoaded = m_OnLoaded;
            m_OnLoaded = null;
            try { onLoaded?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        private void ReadLcc(string path)
        {
            var meta = JObject.Parse(File.ReadAllText(path));
            var dir = Path.GetDirectoryName(path);
            var points = Array.Empty<Vector3>();
            var dataPath = Path.Combine(dir, DataFile);
            if (File.Exists(dataPath))
            {
                var bytes = File.ReadAllBytes(dataPath);
                if (bytes.Length % 12 == 0) points = ToPoints(bytes, 0, bytes.Length / 12);
                else Debug.LogWarning($"LCCCore: {dataPath} is not a list of float x,y,z points");
            }
            var collisionPath = Path.Combine(dir, CollisionFile);
            var collision = File.Exists(collisionPath) ? ReadMesh(collisionPath) : null;
            var bounds = BoundsOf(points);
            if (meta["boundingBox"] is JObject box && box["min"] is JArray min && box["max"] is JArray max)
            {
                bounds = new Bounds();
                bounds.SetMinMax(ToVector(min), ToVector(max));
            }
            SetData(path, meta, points, bounds, SourceType.SRC_SOG, DataType.Lcc, collision);
        }

        private void ReadPly(string path)
        {
            var points = ReadPlyPoints(path);
            var bounds = BoundsOf(points);
            var name = Path.GetFileNameWithoutExtension(path);
            var metaDir = Path.Combine(Path.GetDirectoryName(path), name + "_lccdata");
            var meta = MetaFor(points.Length, bounds);
            if (!File.Exists(Path.Combine(metaDir, MetaFile)))
            {
                Directory.CreateDirectory(metaDir);
                File.WriteAllText(Path.Combine(metaDir, MetaFile), meta.ToString());
            }
            SetData(path, meta, points, bounds, SourceType.SRC_SPZ, DataType.Ply, null);
        }

        private void SetData(string path, JObject meta, Vector3[] points, Bounds bounds, SourceType sourceType, DataType dataType, Mesh collision)
        {
            m_Path = path;
            m_Meta = meta;
            m_Points = points;
            m_Bounds = bounds;
            m_SourceType = sourceType;
            m_DataType = dataType;
            m_Loaded = true;
            if (m_Collider) UnityEngine.Object.Destroy(m_Collider.gameObject);
            m_Collider = null;
            m_CollisionMesh = collision;
        }

        /// <summary>World-space box around the scene's bounds as the Transform places them now.</summary>
        public void GetBounds(out Vector3 max, out Vector3 min)
        {
            max = min = Vector3.zero;
            if (!m_Loaded) return;
            var m = Transform.localToWorldMatrix;
            var world = new Bounds(m.MultiplyPoint3x4(m_Bounds.center), Vector3.zero);
            var e = m_Bounds.extents;
            for (int i = 0; i < 8; i++)
            {
                world.Encapsulate(m.MultiplyPoint3x4(m_Bounds.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            }
            max = world.max;
            min = world.min;
        }

        public SourceType GetSourceType() => m_SourceType;

        public DataType GetDataType() => m_DataType;

        public void SwitchRenderMode(RenderMode renderMode, Texture2D texture)
        {
            RenderMode = renderMode;
            RenderModeTexture = texture;
        }

        public void SetClip(ClipType clipType, Matrix4x4 clipInvMat, bool inside)
        {
            ClipType = clipType;
            ClipMatrix = clipInvMat;
            ClipInside = inside;
            if (clipType == ClipType.None) return;
            var box = clipInvMat.inverse;
            Debug.Log($"LCCCore: clip {clipType} inside:{inside} centre {box.MultiplyPoint3x4(Vector3.zero):F3} size ({box.GetColumn(0).magnitude:F3}, {box.GetColumn(1).magnitude:F3}, {box.GetColumn(2).magnitude:F3}) rotation {Quaternion.LookRotation(box.GetColumn(2), box.GetColumn(1)).eulerAngles:F1}");
        }

        public void SetEnvironment(bool on) => Environment = on;

        public void SetRenderAll(bool renderAll) => RenderAll = renderAll;

        public void SetStartLod(int lod) => StartLod = lod;

        public void SetMaxSplats(int maxSplats) => MaxSplats = maxSplats;

        public void SetMaxDistance(float maxDistance) => MaxDistance = maxDistance;

        /// <summary>Turns the scene's own collision mesh (collision.lci) on or off; false when the scene has none.</summary>
        public bool SetColliderEnable(bool enable)
        {
            if (m_CollisionMesh == null) return false;
            if (!m_Collider)
            {
                var go = new GameObject("LCCCollider");
                go.transform.SetParent(Transform, false);
                m_Collider = go.AddComponent<MeshCollider>();
                m_Collider.sharedMesh = m_CollisionMesh;
            }
            m_Collider.gameObject.SetActive(enable);
            return true;
        }

        /// <summary>The ray against the scene's bounds box (placed by the Transform); from inside, the exit point.</summary>
        internal bool RaycastBounds(Ray ray, out Vector3 hitPos)
        {
            hitPos = default;
            if (!m_Loaded) return false;
            var w2l = Transform.worldToLocalMatrix;
            var o = w2l.MultiplyPoint3x4(ray.origin);
            var d = w2l.MultiplyVector(ray.direction);
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float lo = m_Bounds.min[i], hi = m_Bounds.max[i];
                if (Mathf.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < lo || o[i] > hi) return false;
                    continue;
                }
                float t1 = (lo - o[i]) / d[i], t2 = (hi - o[i]) / d[i];
                near = Mathf.Max(near, Mathf.Min(t1, t2));
                far = Mathf.Min(far, Mathf.Max(t1, t2));
            }
            if (far < 0 || near > far) return false;
            hitPos = ray.origin + ray.direction * (near >= 0 ? near : far);
            return true;
        }

        internal bool RaycastMesh(Ray ray, out Vector3 hitPos)
        {
            hitPos = default;
            if (!m_Collider || !m_Collider.gameObject.activeInHierarchy || !m_Collider.enabled) return false;
            if (!m_Collider.Raycast(ray, out var hit, float.PositiveInfinity)) return false;
            hitPos = hit.point;
            return true;
        }

        /// <summary>
        /// Writes the points inside (inside = true) or outside the box on a worker thread, reporting 0.1 .. 1
        /// to onProgress, or -1 on failure. A point is in the box when it lies within the world corners
        /// (vertices) along the box axes (the SDK's coarse cull) and within the box given by world2Local (see
        /// the class note). PLY: path is the .ply file or a folder (then point_cloud.ply in it); LCC: path is
        /// the new scene folder.
        /// </summary>
        public void SaveClip(Matrix4x4 world2Local, Vector3[] vertices, Vector3[] axes, string path, Action<float> onProgress, DestFileType destFileType, bool inside)
        {
            if (!m_Loaded) throw new InvalidOperationException("LCCCore: nothing loaded");
            var toBox = world2Local * Transform.localToWorldMatrix;
            var toWorld = Transform.localToWorldMatrix;
            var points = m_Points;
            var source = (m_Path, m_Meta, m_DataType);
            Task.Run(() =>
            {
                try
                {
                    var kept = new List<Vector3>();
                    int step = Math.Max(1, points.Length / 9);
                    for (int i = 0; i < points.Length; i++)
                    {
                        var q = toBox.MultiplyPoint3x4(points[i]);
                        bool inBox = Mathf.Abs(q.x) <= 0.5f && Mathf.Abs(q.y) <= 0.5f && Mathf.Abs(q.z) <= 0.5f && WithinCorners(toWorld.MultiplyPoint3x4(points[i]), vertices, axes);
                        if (inBox == inside) kept.Add(points[i]);
                        if ((i + 1) % step == 0) onProgress?.Invoke(Mathf.Min(0.9f, 0.1f * ((i + 1) / step)));
                    }
                    Write(kept.ToArray(), path, destFileType, source.m_Path, source.m_Meta, source.m_DataType);
                    onProgress?.Invoke(1f);
                }
                catch (Exception e)
                {
                    Debug.LogError($"LCCCore: save clip to {path} failed: {e.Message}");
                    onProgress?.Invoke(-1f);
                }
            });
        }

        private static bool WithinCorners(Vector3 p, Vector3[] vertices, Vector3[] axes)
        {
            foreach (var axis in axes)
            {
                float min = float.PositiveInfinity, max = float.NegativeInfinity, d = Vector3.Dot(p, axis);
                foreach (var v in vertices)
                {
                    min = Mathf.Min(min, Vector3.Dot(v, axis));
                    max = Mathf.Max(max, Vector3.Dot(v, axis));
                }
                if (d < min - 1e-4f || d > max + 1e-4f) return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the points the active clip box keeps, all of them without one (PLY, path as in SaveClip), or, unclipped, the
        /// scene folder's files (LCC), and then calls onComplete; throws on failure.
        /// </summary>
        public void Export(string path, Action onComplete, DestFileType destFileType)
        {
            if (!m_Loaded) throw new InvalidOperationException("LCCCore: nothing loaded");
            if (destFileType == DestFileType.LCC && m_DataType == DataType.Lcc && ClipType == ClipType.None)
            {
                var target = Directory.CreateDirectory(path.TrimEnd('/', '\\')).FullName;
                File.Copy(m_Path, Path.Combine(target, MetaFile), true);
                CopySceneFiles(m_Path, target, MetaFile);
            }
            else
            {
                var kept = new List<Vector3>();
                var toBox = ClipMatrix * Transform.localToWorldMatrix;
                foreach (var p in m_Points)
                {
                    var q = toBox.MultiplyPoint3x4(p);
                    if (ClipType == ClipType.None || (Mathf.Abs(q.x) <= 0.5f && Mathf.Abs(q.y) <= 0.5f && Mathf.Abs(q.z) <= 0.5f) == ClipInside) kept.Add(p);
                }
                Write(kept.ToArray(), path, destFileType, m_Path, m_Meta, m_DataType);
            }
            onComplete?.Invoke();
        }

        /// <summary>
        /// PLY: a binary little-endian PLY of the points. LCC: meta.lcc (the source's, with the new
        /// count and bounds) and data.bin, plus the source scene folder's other files except attrs.lcp.
        /// </summary>
        private static void Write(Vector3[] points, string path, DestFileType destFileType, string sourcePath, JObject sourceMeta, DataType sourceType)
        {
            if (destFileType == DestFileType.PLY)
            {
                var file = path.EndsWith(".ply", StringComparison.OrdinalIgnoreCase) ? path : Path.Combine(path, DefaultPlyName);
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
                using var stream = File.Create(file);
                var header = $"ply\nformat binary_little_endian 1.0\nelement vertex {points.Length}\nproperty float x\nproperty float y\nproperty float z\nend_header\n";
                stream.Write(Encoding.ASCII.GetBytes(header));
                stream.Write(ToBytes(points));
                return;
            }
            var dir = Directory.CreateDirectory(path.TrimEnd('/', '\\')).FullName;
            if (sourceType == DataType.Lcc) CopySceneFiles(sourcePath, dir, MetaFile, DataFile);
            var meta = (JObject)sourceMeta.DeepClone();
            var fresh = MetaFor(points.Length, BoundsOf(points));
            meta["splats"] = fresh["splats"];
            meta["boundingBox"] = fresh["boundingBox"];
            File.WriteAllText(Path.Combine(dir, MetaFile), meta.ToString());
            File.WriteAllBytes(Path.Combine(dir, DataFile), ToBytes(points));
        }

        /// <summary>Copies the scene folder's top-level files except its meta file, attrs.lcp (the program's) and the names given.</summary>
        private static void CopySceneFiles(string metaPath, string target, params string[] skip)
        {
            foreach (var file in Directory.GetFiles(Path.GetDirectoryName(metaPath)))
            {
                var name = Path.GetFileName(file);
                if (name != Path.GetFileName(metaPath) && name != "attrs.lcp" && Array.IndexOf(skip, name) < 0)
                {
                    File.Copy(file, Path.Combine(target, name), true);
                }
            }
        }

        private static JObject MetaFor(int count, Bounds bounds) => new JObject
        {
            ["splats"] = new JArray(count),
            ["boundingBox"] = new JObject
            {
                ["min"] = new JArray(bounds.min.x, bounds.min.y, bounds.min.z),
                ["max"] = new JArray(bounds.max.x, bounds.max.y, bounds.max.z),
            },
        };

        private static Vector3[] ReadPlyPoints(string path)
        {
            using var stream = new MemoryStream(File.ReadAllBytes(path));
            var ply = new PlyFile();
            ply.ParseHeader(stream);
            var data = ply.RequestPropertiesFromElement("vertex", new List<string> { "x", "y", "z" })
                       ?? throw new InvalidDataException("ply: no vertex x,y,z");
            ply.Read(stream);
            var bytes = data.Buffer.Get();
            if (data.T == TinyplyCSharp.Type.FLOAT32) return ToPoints(bytes, 0, data.Count);
            if (data.T != TinyplyCSharp.Type.FLOAT64) throw new InvalidDataException("ply: x,y,z are not float or double");
            var points = new Vector3[data.Count];
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = new Vector3((float)BitConverter.ToDouble(bytes, i * 24), (float)BitConverter.ToDouble(bytes, i * 24 + 8), (float)BitConverter.ToDouble(bytes, i * 24 + 16));
            }
            return points;
        }

        /// <summary>A PLY mesh (vertex x,y,z as float, face vertex_indices as int or uint lists of three).</summary>
        private static Mesh ReadMesh(string path)
        {
            using var stream = new MemoryStream(File.ReadAllBytes(path));
            var ply = new PlyFile();
            ply.ParseHeader(stream);
            var vertices = ply.RequestPropertiesFromElement("vertex", new List<string> { "x", "y", "z" });
            var faces = ply.RequestPropertiesFromElement("face", new List<string> { "vertex_indices" });
            ply.Read(stream);
            if (vertices == null || faces == null || vertices.T != TinyplyCSharp.Type.FLOAT32
                || (faces.T != TinyplyCSharp.Type.INT32 && faces.T != TinyplyCSharp.Type.UINT32)) throw new InvalidDataException(path + ": not a PLY mesh");
            var bytes = faces.Buffer.Get();
            var indices = new int[bytes.Length / 4];
            System.Buffer.BlockCopy(bytes, 0, indices, 0, indices.Length * 4);
            var mesh = new Mesh { vertices = ToPoints(vertices.Buffer.Get(), 0, vertices.Count), indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
            mesh.triangles = indices;
            mesh.RecalculateBounds();
            return mesh;
        }

        private static Vector3[] ToPoints(byte[] bytes, int offset, int count)
        {
            var points = new Vector3[count];
            for (int i = 0; i < count; i++, offset += 12)
            {
                points[i] = new Vector3(BitConverter.ToSingle(bytes, offset), BitConverter.ToSingle(bytes, offset + 4), BitConverter.ToSingle(bytes, offset + 8));
            }
            return points;
        }

        private static byte[] ToBytes(Vector3[] points)
        {
            var bytes = new byte[points.Length * 12];
            for (int i = 0; i < points.Length; i++)
            {
                BitConverter.TryWriteBytes(bytes.AsSpan(i * 12), points[i].x);
                BitConverter.TryWriteBytes(bytes.AsSpan(i * 12 + 4), points[i].y);
                BitConverter.TryWriteBytes(bytes.AsSpan(i * 12 + 8), points[i].z);
            }
            return bytes;
        }

        private static Bounds BoundsOf(Vector3[] points)
        {
            var b = new Bounds();
            if (points.Length == 0) return b;
            Vector3 min = points[0], max = points[0];
            foreach (var p in points)
            {
                min = Vector3.Min(min, p);
                max = Vector3.Max(max, p);
            }
            b.SetMinMax(min, max);
            return b;
        }

        private static Vector3 ToVector(JArray a)
            => new Vector3(a[0].Value<float>(), a[1].Value<float>(), a[2].Value<float>());
    }
}
