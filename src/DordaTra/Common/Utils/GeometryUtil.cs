/*
 * Static helpers for polygon tests, mesh building and scene setup in Unity. The polygon methods
 * (coplanarity, area, point-in-polygon, convexity and an interior-angle check) each read a raw
 * vertex array in order, with the last vertex wrapping to the first, and keep no state between
 * calls. The mesh builders turn sizes or vertex lists into new meshes, assigning vertices before
 * the triangles that index them. The scene helpers walk a GameObject's MeshFilters: AdjustMeshes
 * shifts the meshes by a center such as CalculateTotalCenter returns, and AddMeshColliderOnMesh
 * uses CalculateSkinnedMeshCombinedBounds to size a box for skinned renderers.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;

namespace DordaTra.Common.Utils
{
    public static class GeometryUtil
    {
        /// <summary>
        /// 判断点是否共面
        /// </summary>
        public static bool PointsAreCoplanar(Vector3[] points, float error = 0f)
        {
            // Fewer than three points define no plane, so they count as not coplanar.
            if (points == null || points.Length < 3)
            {
                return false;
            }

            // 使用平面方程法检查多个点是否共面
            Vector3 normal = Vector3.Cross(points[1] - points[0],points[2] - points[1]).normalized;
            // Each later step takes the corner at points[i], and the last one wraps to points[0].
            // For the square (0,0,0),(1,0,0),(1,0,1),(0,0,1) the first normal is (0,-1,0), and the
            // corner at index 3 also gives (0,-1,0), so the dot is 1 and the square passes.
            for (int i = 3; i < points.Length; i++)
            {
                Vector3 nextNormal = Vector3.Cross(points[i] - points[i - 1],points[(i + 1) % points.Length] - points[i]).normalized;
                // When the first three points are collinear, the first corner that turns gives the plane.
                if (normal == Vector3.zero)
                    normal = nextNormal;
                // A matching normal gives a dot of 1, and so does a turn the other way (a concave
                // corner) once the sign is dropped. A collinear triple normalizes to zero and is
                // skipped. With error 0, only an exact match passes. Three points always return true.
                if (nextNormal != Vector3.zero && 1 - Mathf.Abs(Vector3.Dot(normal, nextNormal)) > error)
                {
                    UnityEngine.Debugger.Log($"{normal},{nextNormal}不重合,{Vector3.Dot(normal, nextNormal)}");
                    return false;
                }
            }
            // Reached when every checked corner is flat or within error of the reference normal.
            return true;
        }

        /// <summary>
        /// 计算多边形的面积
        /// </summary>
        public static float CalculateArea(Vector3[] vertices)
        {
            // Null or fewer than three vertices encloses no area, so the result is 0.
            if (vertices == null || vertices.Length < 3)
            {
                return 0;
            }

            UnityEngine.Debugger.Log($"计算多边形的面积，点数:{vertices.Length},{vertices.ToCustomString(',')}");

            int n = vertices.Length;
            Vector3 area = Vector3.zero;

            if (n < 3)
            {
                return 0;
            }

            // Fans out from vertex 0: each cross product is twice the vector area of triangle (0,
            // i-1, i), and corners that turn back point the other way and subtract. For the unit
            // square (0,0,0),(1,0,0),(1,0,1),(0,0,1) both triangles give (0,-1,0), the sum is
            // (0,-2,0) and the area is 2/2 = 1.
            for (int i = 2; i < n; i++)
            {
                // 对于每个多边形的顶点，计算其与前两个顶点之间的向量差，并叉乘求出法向量
                int prevPrevIx = 0;
                int prevIx = i - 1;
                int nextIx = i;
                Vector3 pp0 = vertices[prevIx] - vertices[prevPrevIx];
                Vector3 p0 = vertices[nextIx] - vertices[prevPrevIx];
                area += Vector3.Cross(pp0, p0);
            }
            // Taking the magnitude drops the sign, so either winding order gives the same positive
            // area.
            return area.magnitude / 2f;
        }

        /// <summary>
        /// 二维空间判断点是否在凸多边形内
        /// </summary>
        public static bool ContainsPoint(Vector2[] polyPoints, Vector2 p)
        {
            // Starting j at the last index makes the first edge tested the closing edge from the
            // last point to the first.
            var j = polyPoints.Length - 1;
            var inside = false;
            // j = i++ keeps j one step behind i, so each pass tests the edge between consecutive
            // points. An empty array skips the loop and returns false.
            for (int i = 0; i < polyPoints.Length; j = i++)
            {
                var pi = polyPoints[i];
                var pj = polyPoints[j];
                // Even-odd ray cast toward +x: the half-open y test counts a vertex at exactly p.y
                // once, and horizontal edges never pass it, so the division never sees zero. For
                // the unit square and p = (0.5,0.5) only the edge at x = 1 lies to the right,
                // giving one toggle and true.
                if (((pi.y <= p.y && p.y < pj.y) || (pj.y <= p.y && p.y < pi.y)) &&
                    (p.x < (pj.x - pi.x) * (p.y - pi.y) / (pj.y - pi.y) + pi.x))
                    inside = !inside;
            }
            return inside;
        }

        /// <summary>
        /// 判断多边形是否为凸多边形
        /// </summary>
        /// <param name="vertices"></param>是否为凸多边形
        public static bool IsConvex(Vector3[] vertices)
        {
            // Stays zero until the first corner that actually turns, whose direction becomes the
            // reference.
            Vector3 normal = Vector3.zero;
            // With the wrap on both indices, the loop checks the corner at every vertex, including
            // vertices[0] when i is n-1.
            for (int i = 0; i < vertices.Length; i++)
            {
                Vector3 edge = vertices[(i + 1) % vertices.Length] - vertices[i];
                Vector3 nextEdge = vertices[(i + 2) % vertices.Length] - vertices[(i + 1) % vertices.Length];

                // Every turn must go the same way as the first one: a turn the other way is a
                // concave corner, whatever its angle.
                Vector3 turn = Vector3.Cross(edge, nextEdge);
                if (normal == Vector3.zero)
                    normal = turn;
                else if (Vector3.Dot(normal, turn) < 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 判断多边形是否为空心的（即为非封闭的）
        /// </summary>
        public static bool IsHollow(Vector3[] vertices)
        {
            // Acos gives an unsigned angle of 0 to 180 degrees, so a reflex corner counts as its
            // outer angle. An L-shaped hexagon with five 90-degree corners and one 270-degree
            // corner sums to 540, below the expected 720, and returns true.
            int n = vertices.Length;
            float sumOfAngles = 0;

            // 计算多边形的内角和
            for (int i = 0; i < n; i++)
            {
                Vector3 toPrev;

                // The first vertex takes the last one as its predecessor; the next branch wraps
                // the last vertex forward to the first.
                if (i == 0)
                {
                    toPrev = vertices[n - 1] - vertices[i];
                }
                else
                {
                    toPrev = vertices[i - 1] - vertices[i];
                }

                Vector3 toNext;

                if (i == n - 1)
                {
                    toNext = vertices[0] - vertices[i];
                }
                else
                {
                    toNext = vertices[i + 1] - vertices[i];
                }

                toPrev.Normalize();
                toNext.Normalize();

                float angle = Mathf.Acos(Vector3.Dot(toPrev, toNext)) * Mathf.Rad2Deg;
                sumOfAngles += angle;
            }

            // 多边形内角和应该等于(n-2)*180度，如果小于，则为空心的
            sumOfAngles=Mathf.Ceil(sumOfAngles);
            // (n - 2) * PI radians turned into degrees, i.e. (n - 2) * 180; a triangle needs 180.
            float expectedSum = (n - 2) * Mathf.PI * Mathf.Rad2Deg;
            // The rounded-up sum must fall below the expected sum by more than n * 0.00001 to
            // report true, so a sum short of it only by float rounding does not.
            if (Mathf.Ceil(sumOfAngles) < expectedSum- n* 0.00001)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// The cross product is perpendicular to both the radius and vector, so when vector is the
        /// circle's axis the result is the unit tangent at pointOnCircle; a radius parallel to
        /// vector gives zero.
        /// </summary>
        public static Vector3 CalculateTangentDirection(Vector3 center, Vector3 pointOnCircle, Vector3 vector)
        {
            return Vector3.Cross(pointOnCircle - center, vector).normalized;
        }

        /// <summary>
        /// 一个点投影到平面上
        /// </summary>
        public static Vector3 ProjectPointOnPlane(Vector3 point, Vector3 planePoint, Vector3 planeNormal)
        {
            // ProjectOnPlane only handles planes through the origin, so the point is shifted to
            // planePoint first and back afterwards. Point (1,5,2), plane point (0,1,0) and normal
            // up give local (1,4,2), projected (1,0,2), result (1,1,2).
            Vector3 localPoint=Vector3.ProjectOnPlane(point - planePoint, planeNormal);
            return planePoint+localPoint;
        }


        /// <summary>
        /// Builds a quad centered on the origin in the XZ plane, length along X and width along Z.
        /// Its front triangles have a +Y normal, since cross(v1 - v0, v2 - v0) = (0, length *
        /// width, 0).
        /// </summary>
        public static Mesh DrawRectangle(float length, float width, bool doubleFace = false)
        {
            var mesh = new Mesh();

            // 顶点
            mesh.vertices = new Vector3[4]
            {
                new Vector3(-length/2, 0, width/2),
                new Vector3(length/2, 0, width/2),
                new Vector3(length/2, 0, -width/2),
                new Vector3(-length/2, 0, -width/2)
            };

            // 三角形
            List<int> triangles = new List<int>()
            {
               0, 1, 2, 0, 2, 3
            };

            // The back triangles reuse the same four vertices with the winding reversed.
            if (doubleFace)
            {
                triangles.Add(0);
                triangles.Add(3);
                triangles.Add(2);

                triangles.Add(0);
                triangles.Add(2);
                triangles.Add(1);
            }

            // Vertices are already set, as Unity needs before it accepts triangle indices that
            // refer to them.
            mesh.triangles = triangles.ToArray();
            mesh.RecalculateBounds();
            mesh.RecalculateNormals();
            return mesh;
        }

        /// <summary>
        /// Returns null below three vertices, so callers must check for it.
        /// </summary>
        public static Mesh DoGeneratePolygonMesh(Vector3[] vertices, bool doubleFace = false)
        {
            if (vertices == null || vertices.Length < 3)
            {
                return null;
            }

            var mesh = new Mesh();

            // 三角形
            List<int> triangles = new List<int>();
            // Triangle i joins edge i to i+1 with the vertex mirrored from the end, n-1-i. For 4
            // vertices the loop emits (0,1,3), (1,2,2) and (2,3,1).
            for (int i = 0; i < vertices.Length - 1; i++)
            {
                triangles.Add(i);
                triangles.Add(i + 1);
                triangles.Add(vertices.Length - i - 1);
            }

            if (doubleFace)
            {
                // The back face repeats each front triangle with the opposite winding.
                for (int i = 0; i < vertices.Length - 1; i++)
                {
                    triangles.Add(i);
                    triangles.Add(vertices.Length - i - 1);
                    triangles.Add(i + 1);
                }
            }

            mesh.vertices = vertices;
            mesh.triangles = triangles.ToArray();
            mesh.RecalculateBounds();
            mesh.RecalculateNormals();
            return mesh;
        }

        /// <summary>
        /// 使用PolygonCollider生成MeshFilter
        /// </summary>
        public static MeshFilter DoGenerate2DPolygonMesh(Vector2[] points)
        {
            // The new GameObject stays in the scene with its collider and is reached through the
            // returned MeshFilter. Only a MeshFilter is added, so nothing draws it until a
            // renderer is attached.
            GameObject gameObject = new GameObject();
            PolygonCollider2D polygonCollider = gameObject.AddComponent<PolygonCollider2D>();
            polygonCollider.points = points;
            Mesh mesh = polygonCollider.CreateMesh(true, true);
            MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
            meshFilter.mesh = mesh;
            return meshFilter;
        }

        /// <summary>
        /// 获取网格中心
        /// </summary>
        public static Vector3 CalculateTotalCenter(GameObject go)
        {
            Vector3 totalCenter = Vector3.zero;
            int totalVertices = 0;
            // Averages world-space positions of every vertex under go, so meshes with more
            // vertices pull the center harder. With no vertices the result stays Vector3.zero.
            foreach (MeshFilter meshFilter in go.GetComponentsInChildren<MeshFilter>())
            {
                Mesh mesh = meshFilter.sharedMesh;
                if (mesh == null)
                {
                    continue;
                }

                Vector3[] vertices = mesh.vertices;
                foreach (Vector3 vertex in vertices)
                {
                    totalCenter += meshFilter.transform.TransformPoint(vertex);
                    totalVertices++;
                }
            }

            if (totalVertices > 0)
            {
                totalCenter /= totalVertices;
            }
            return totalCenter;
        }

        /// <summary>
        /// 通过修改顶点为相对场景，重置网格为0
        /// </summary>
        public static void AdjustMeshes(Vector3 totalCenter,GameObject go)
        {
            // Edits sharedMesh in place, so every object using the same mesh asset sees the
            // change.
            foreach (MeshFilter meshFilter in go.GetComponentsInChildren<MeshFilter>())
            {
                Mesh mesh = meshFilter.sharedMesh;
                if (mesh == null)
                {
                    continue;
                }

                Vector3[] vertices = mesh.vertices;
                for (int i = 0; i < vertices.Length; i++)
                {
                    Vector3 worldVertex = meshFilter.transform.TransformPoint(vertices[i]);
                    // Subtracts totalCenter in world space and converts back to local space, so
                    // the transform stays the same and the drawn geometry moves by -totalCenter,
                    // putting that center at the world origin.
                    vertices[i] = meshFilter.transform.InverseTransformPoint(worldVertex - totalCenter);
                }
                // Unity returns a copy from mesh.vertices, so the edited array has to be assigned
                // back and the bounds recomputed.
                mesh.vertices = vertices;
                mesh.RecalculateBounds();
            }
        }

        /// <summary>
        /// 添加碰撞体
        /// </summary>
        public static void AddMeshColliderOnMesh(GameObject go)
        {
            // Each call adds another MeshCollider, so calling twice leaves two per object.
            foreach (MeshFilter meshFilter in go.GetComponentsInChildren<MeshFilter>())
            {
                meshFilter.gameObject.AddComponent<MeshCollider>();
            }

            //处理蒙皮网格
            if (CalculateSkinnedMeshCombinedBounds(go, out Bounds bounds))
            {
                // Renderer bounds are world-space, but BoxCollider size and center are local to
                // go, so both are taken into go's space.
                BoxCollider worldBoundingVolume = go.AddComponent<BoxCollider>();
                // Each world axis of the box adds its length along every local axis, so the local
                // box holds the whole world box under any turn.
                Vector3 x = go.transform.InverseTransformVector(new Vector3(bounds.size.x, 0, 0));
                Vector3 y = go.transform.InverseTransformVector(new Vector3(0, bounds.size.y, 0));
                Vector3 z = go.transform.InverseTransformVector(new Vector3(0, 0, bounds.size.z));
                worldBoundingVolume.size = new Vector3(Mathf.Abs(x.x) + Mathf.Abs(y.x) + Mathf.Abs(z.x),
                    Mathf.Abs(x.y) + Mathf.Abs(y.y) + Mathf.Abs(z.y), Mathf.Abs(x.z) + Mathf.Abs(y.z) + Mathf.Abs(z.z));
                // Example: go turned 90 degrees about Y with world box size (2,1,4) gives local
                // vectors (0,0,2), (0,1,0) and (-4,0,0), so the size is (4,1,2).
                worldBoundingVolume.center = go.transform.InverseTransformPoint(bounds.center);
            }
        }

        /// <summary>
        /// 计算蒙皮网格的包围盒
        /// </summary>
        public static bool CalculateSkinnedMeshCombinedBounds(GameObject root, out Bounds combinedBounds)
        {
            combinedBounds = new Bounds();
            bool hasBounds = false;

            // The first renderer's bounds seed the result, so the empty default Bounds at the
            // origin is never enclosed. With no skinned renderers the method returns false and
            // default bounds.
            foreach (var skinnedMeshRenderer in root.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                if (hasBounds)
                {
                    combinedBounds.Encapsulate(skinnedMeshRenderer.bounds);
                }
                else
                {
                    combinedBounds = skinnedMeshRenderer.bounds;
                    hasBounds = true;
                }
            }
            return hasBounds;
        }
    }
}
