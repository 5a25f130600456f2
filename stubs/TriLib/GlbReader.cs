// TriLib replacement: binary glTF (.glb) reader through SharpGLTF: node transforms, meshes, base colour and embedded textures.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SharpGLTF.Schema2;
using TriLibCore.Extensions;
using TriLibCore.Textures;
using UnityEngine;
using Material = UnityEngine.Material;

namespace TriLibCore.Geometry
{
    internal static class GlbReader
    {
        /// <summary>
        /// Only node transforms, mesh geometry and base colours are imported; skins, morph targets
        /// and animations in the file are not, whereas TriLib imports glTF animations.
        /// </summary>
        public static GameObject Read(string name, byte[] data, List<TextureJob> textures)
        {
            var model = ModelRoot.ReadGLB(new MemoryStream(data));
            var root = new GameObject(name);
            var materials = new Dictionary<int, Material>();
            var scene = model.DefaultScene ?? model.LogicalScenes.FirstOrDefault();
            if (scene != null)
            {
                foreach (var node in scene.VisualChildren) AddNode(node, root.transform, materials, textures);
            }
            return root;
        }

        private static void AddNode(Node node, Transform parent, Dictionary<int, Material> materials, List<TextureJob> textures)
        {
            var go = MeshBuilder.Child(string.IsNullOrEmpty(node.Name) ? "Node" + node.LogicalIndex : node.Name, parent);
            System.Numerics.Matrix4x4.Decompose(node.LocalMatrix, out var scale, out var rotation, out var translation);
            go.transform.localPosition = translation.ToUnityPosition();
            go.transform.localRotation = rotation.ToUnityRotation();
            go.transform.localScale = new Vector3(scale.X, scale.Y, scale.Z);
            if (node.Mesh != null)
            {
                var primitives = node.Mesh.Primitives;
                for (int i = 0; i < primitives.Count; i++)
                {
                    var p = primitives[i];
                    var positions = p.GetVertexAccessor("POSITION")?.AsVector3Array().Select(v => v.ToUnityPosition()).ToList();
                    if (positions == null) continue;
                    var normals = p.GetVertexAccessor("NORMAL")?.AsVector3Array().Select(v => v.ToUnityPosition()).ToList();
                    var uvs = p.GetVertexAccessor("TEXCOORD_0")?.AsVector2Array().Select(v => new Vector2(v.X, 1f - v.Y)).ToList();
                    var triangles = new List<int>();
                    foreach (var (a, b, c) in p.GetTriangleIndices()) triangles.AddRange(new[] { a, c, b });
                    string meshName = string.IsNullOrEmpty(node.Mesh.Name) ? go.name : node.Mesh.Name;
                    var target = primitives.Count == 1 ? go : MeshBuilder.Child($"{meshName}_{i}", go.transform);
                    MeshBuilder.AddMesh(target, positions, normals, uvs, triangles, GetMaterial(p.Material, materials, textures));
                }
            }
            foreach (var child in node.VisualChildren) AddNode(child, go.transform, materials, textures);
        }

        private static Material GetMaterial(SharpGLTF.Schema2.Material source, Dictionary<int, Material> materials, List<TextureJob> textures)
        {
            int key = source?.LogicalIndex ?? -1;
            if (materials.TryGetValue(key, out var material)) return material;
            material = materials[key] = MeshBuilder.NewMaterial(source?.Name ?? "Default");
            // Only the BaseColor channel is read, so normal, metallic-roughness, emissive and
            // occlusion textures are never queued.
            var channel = source?.FindChannel("BaseColor");
            if (channel != null)
            {
                var c = channel.Value.Color;
                material.color = new Color(c.X, c.Y, c.Z, c.W);
                var image = channel.Value.Texture?.PrimaryImage;
                if (image != null)
                {
                    textures.Add(new TextureJob { Material = material, Name = image.Name ?? "image" + image.LogicalIndex, Data = image.Content.Content.ToArray() });
                }
            }
            return material;
        }
    }
}
