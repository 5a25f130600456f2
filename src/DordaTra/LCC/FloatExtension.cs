/*
 * Treats a float as nonzero only when its magnitude exceeds 0.0001, so exactly 0.0001 counts as
 * zero.
 */
using UnityEngine;

namespace DordaTra.LCC
{
    public static class FloatExtension
    {
        public static bool IsNonZero(this float value)
        {
            return Mathf.Abs(value) > 0.0001f;
        }
    }
}
