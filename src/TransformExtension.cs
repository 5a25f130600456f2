/*
 * Sets a transform's local scale to all ones or all zeros.
 */
using UnityEngine;

public static class TransformExtension
{
    public static void SetScaleOne(this Transform target)
    {
        target.localScale = Vector3.one;
    }

    public static void SetScaleZero(this Transform target)
    {
        target.localScale = Vector3.zero;
    }
}
