// Cinemachine stand-in: Cinemachine.Utility helpers (damping, vector tests).
using UnityEngine;

namespace Cinemachine.Utility
{
    public static class Damper
    {
        // Damping time = time to cover 99% of the distance: k = ln(100) / dampTime, step fraction 1 - exp(-k * deltaTime).
        private const float Ln100 = 4.60517019f;

        public static float Damp(float initial, float dampTime, float deltaTime)
        {
            if (dampTime < 1e-4f || Mathf.Abs(initial) < 1e-4f) return initial;
            return initial * (1f - Mathf.Exp(-Ln100 / dampTime * deltaTime));
        }

        public static Vector3 Damp(Vector3 initial, float dampTime, float deltaTime)
            => new Vector3(Damp(initial.x, dampTime, deltaTime), Damp(initial.y, dampTime, deltaTime), Damp(initial.z, dampTime, deltaTime));
    }

    public static class UnityVectorExtensions
    {
        public static bool AlmostZero(this Vector3 v) => v.sqrMagnitude < 1e-10f;
    }
}
