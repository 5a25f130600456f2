// TriLib replacement: glTF (right-handed, +Z forward) to Unity (left-handed) conversions: X is negated.
using UnityEngine;

namespace TriLibCore.Extensions
{
    internal static class HandednessExtensions
    {
        public static Vector3 ToUnityPosition(this System.Numerics.Vector3 v) => new Vector3(-v.X, v.Y, v.Z);

        public static Quaternion ToUnityRotation(this System.Numerics.Quaternion q) => new Quaternion(q.X, -q.Y, -q.Z, q.W);
    }
}
