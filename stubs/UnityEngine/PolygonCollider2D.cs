// Unity engine stand-in: PolygonCollider2D (points and a fan-triangulated mesh of them).
using System.Collections.Generic;

namespace UnityEngine
{
    public class PolygonCollider2D : Component
    {
        [SerializeField] private Vector2[] m_Points = new Vector2[0];

        public Vector2[] points { get => (Vector2[])m_Points.Clone(); set => m_Points = (Vector2[])value.Clone(); }

        public Mesh CreateMesh(bool useBodyPosition, bool useBodyRotation)
        {
            var vertices = new Vector3[m_Points.Length];
            for (int i = 0; i < vertices.Length; i++) vertices[i] = m_Points[i];
            var tris = new List<int>();
            // Both flags are ignored, and the outline is fan-split from point 0, so only convex
            // outlines are covered; Unity triangulates concave outlines too.
            for (int i = 1; i + 1 < vertices.Length; i++) tris.AddRange(new[] { 0, i, i + 1 });
            var mesh = new Mesh { vertices = vertices, triangles = tris.ToArray() };
            return mesh;
        }
    }
}
