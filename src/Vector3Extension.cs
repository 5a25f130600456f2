/*
 * Returns a vector's components as a new three-element array in x, y, z order.
 */
using UnityEngine;

public static class Vector3Extension
{
    public static float[] ToArray(this Vector3 target)
    {
        return new float[] { target.x, target.y, target.z };
    }
}
