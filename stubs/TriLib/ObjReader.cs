// TriLib replacement: Wavefront OBJ + MTL reader (own code) building one GameObject per object/group and material.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using TriLibCore.Textures;
using UnityEngine;

namespace TriLibCore.Geometry
{
    /// <summary>
    /// Reads v/vt/vn/f (polygons triangulated as fans, negative indices relative), o/g, usemtl and mtllib.
    /// OBJ is right-handed: X is negated and the winding flipped for Unity.
    /// </summary>
    internal static class ObjReader
    {
        private sealed class Part
        {
            public string Group;
            public string Material;
            public readonly List<Vector3> Positions = new List<Vector3>();
            public readonly List<Vector2> Uvs = new List<Vector2>();
            public readonly List<Vector3> Normals = new List<Vector3>();
            public readonly List<int> Triangles = new List<int>();
            public readonly Dictionary<(int, int, int), int> Corners = new Dictionary<(int, int, int), int>();
        }

        public static GameObject Read(string name, byte[] data, string dir, string filename, List<TextureJob> textures)
        {
            var positions = new List<Vector3>();
            var uvs = new List<Vector2>();
            var normals = new List<Vector3>();
            var parts = new Dictionary<(string, string), Part>();
            var order = new List<Part>();
            var materials = new Dictionary<string, Material>();
            string group = name, material = null;
            Part part = null;
            foreach (var raw in Encoding.UTF8.GetString(data).Split('\n'))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line[0] == '#') continue;
                var t = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                string rest = line.Substring(t[0].Length).Trim();
                switch (t[0])
                {
                    case "v": positions.Add(new Vector3(-F(t[1]), F(t[2]), F(t[3]))); break;
                    case "vt": uvs.Add(new Vector2(F(t[1]), t.Length > 2 ? F(t[2]) : 0f)); break;
                    case "vn": normals.Add(new Vector3(-F(t[1]), F(t[2]), F(t[3]))); break;
                    case "o":
                    // o and g are treated alike, and a new group or usemtl starts a new part;
                    // smoothing groups (s) and any other statement are skipped without a warning.
                    case "g": group = rest.Length > 0 ? rest : name; part = null; break;
                    case "usemtl": material = rest; part = null; break;
                    case "mtllib":
                        var mtl = Path.Combine(dir, rest);
                        // When the named library is not beside the model, the model's own filename
                        // with an .mtl extension is tried before warning.
                        if (!File.Exists(mtl) && filename != null) mtl = Path.ChangeExtension(filename, ".mtl");
                        if (File.Exists(mtl)) ReadMtl(mtl, materials, textures);
                        else Debug.LogWarning($"Could not find the material library [{rest}]");
                        break;
                    case "f":
                        if (part == null && !parts.TryGetValue((group, material), out part))
                        {
                            part = parts[(group, material)] = new Part { Group = group, Material = material };
                            order.Add(part);
                        }
                        var face = new int[t.Length - 1];
                        for (int i = 1; i < t.Length; i++) face[i - 1] = Corner(part, t[i], positions, uvs, normals);
                        for (int i = 1; i + 1 < face.Length; i++) part.Triangles.AddRange(new[] { face[0], face[i + 1], face[i] });
                        break;
                }
            }
            var root = new GameObject(name);
            Material fallback = null;
            foreach (var p in order)
            {
                if (!materials.TryGetValue(p.Material ?? "", out var mat)) mat = fallback ??= MeshBuilder.NewMaterial("Default");
                bool shared = order.Exists(o => o != p && o.Group == p.Group);
                MeshBuilder.AddMesh(MeshBuilder.Child(shared ? $"{p.Group}_{p.Material}" : p.Group, root.transform), p.Positions, p.Normals.Count > 0 ? p.Normals : null,
                    p.Uvs.Count > 0 ? p.Uvs : null, p.Triangles, mat);
            }
            return root;
        }

        private static float F(string s) => float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);

        private static int Index(string s, int count)
        {
            if (string.IsNullOrEmpty(s)) return -1;
            int i = int.Parse(s, CultureInfo.InvariantCulture);
            return i < 0 ? count + i : i - 1;
        }

        /// <summary>One mesh vertex per distinct position/uv/normal triple.</summary>
        private static int Corner(Part part, string token, List<Vector3> positions, List<Vector2> uvs, List<Vector3> normals)
        {
            var s = token.Split('/');
            var key = (Index(s[0], positions.Count), s.Length > 1 ? Index(s[1], uvs.Count) : -1, s.Length > 2 ? Index(s[2], normals.Count) : -1);
            if (part.Corners.TryGetValue(key, out int index)) return index;
            index = part.Positions.Count;
            part.Positions.Add(positions[key.Item1]);
            if (key.Item2 >= 0) part.Uvs.Add(uvs[key.Item2]);
            if (key.Item3 >= 0) part.Normals.Add(normals[key.Item3]);
            part.Corners[key] = index;
            return index;
        }

        /// <summary>newmtl, Kd (diffuse colour), d/Tr (opacity) and map_Kd (a path as given, else relative to the MTL's folder).</summary>
        private static void ReadMtl(string path, Dictionary<string, Material> materials, List<TextureJob> textures)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            Material current = null;
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                var t = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (t.Length < 2) continue;
                string rest = line.Substring(t[0].Length).Trim();
                if (t[0] == "newmtl") materials[rest] = current = MeshBuilder.NewMaterial(rest);
                if (current == null) continue;
                var c = current.color;
                // Ambient, specular, shininess and bump statements are read past without effect,
                // so a material gets only a diffuse colour, an opacity and one diffuse texture.
                switch (t[0])
                {
                    case "Kd": current.color = new Color(F(t[1]), F(t[2]), F(t[3]), c.a); break;
                    case "d": current.color = new Color(c.r, c.g, c.b, F(t[1])); break;
                    case "Tr": current.color = new Color(c.r, c.g, c.b, 1f - F(t[1])); break;
                    case "map_Kd":
                        textures.Add(new TextureJob { Material = current, Name = rest, Path = File.Exists(rest) ? rest : Path.Combine(dir, rest) });
                        break;
                }
            }
        }
    }
}
