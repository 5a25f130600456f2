// Unity engine stand-in: GeometryUtility (frustum planes; the Camera overload lives with Camera in another partial).
namespace UnityEngine
{
    public static partial class GeometryUtility
    {
        // Planes in Unity's order: left, right, bottom, top, near, far; normals point into the frustum.
        public static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix)
        {
            Plane[] planes = new Plane[6];
            CalculateFrustumPlanes(worldToProjectionMatrix, planes);
            return planes;
        }

        public static void CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix, Plane[] planes)
        {
            if (planes == null) throw new System.ArgumentNullException(nameof(planes));
            if (planes.Length != 6) throw new System.ArgumentException("Planes array must be of length 6.", nameof(planes));
            Vector4 r0 = worldToProjectionMatrix.GetRow(0), r1 = worldToProjectionMatrix.GetRow(1);
            Vector4 r2 = worldToProjectionMatrix.GetRow(2), r3 = worldToProjectionMatrix.GetRow(3);
            planes[0] = MakePlane(r3 + r0);
            planes[1] = MakePlane(r3 - r0);
            planes[2] = MakePlane(r3 + r1);
            planes[3] = MakePlane(r3 - r1);
            planes[4] = MakePlane(r3 + r2);
            planes[5] = MakePlane(r3 - r2);
        }

        static Plane MakePlane(Vector4 abcd)
        {
            Vector3 n = new Vector3(abcd.x, abcd.y, abcd.z);
            float mag = n.magnitude;
            Plane p = new Plane();
            p.normal = n / mag;
            p.distance = abcd.w / mag;
            return p;
        }
    }
}
