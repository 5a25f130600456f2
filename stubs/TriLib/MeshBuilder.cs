// TriLib replacement: builds a GameObject with MeshFilter + MeshRenderer from a reader's vertex lists.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace TriLibCore.Geometry
{
    internal static class MeshBuilder
    {
        /// <summary>
        /// Every material takes the built-in Standard shader looked up by name, so under a
        /// scriptable render pipeline these materials do not use that pipeline's lit shader.
        /// </summary>
        public static Material NewMaterial(string name) => new Material(Shader.Find("Standard")) { name = name, color = Color.white };

        public static GameObject Child(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }

        public static void AddMesh(GameObject go, List<Vector3> positions, List<Vector3> normals, List<Vector2> uvs, List<int> triangles, Material material)
        {
            var mesh = new Mesh { name = go.name };
            if (positions.Count > 65535) mesh.indexFormat = IndexFormat.UInt32;
            mesh.SetVertices(positions);
            mesh.SetTriangles(triangles, 0);
            if (uvs != null && uvs.Count == positions.Count) mesh.SetUVs(0, uvs);
            if (normals != null && normals.Count == positions.Count) mesh.SetNormals(normals);
            else mesh.RecalculateNormals();
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = material;
        }
    }
}
