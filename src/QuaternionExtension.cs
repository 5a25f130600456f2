/*
 * Extension methods that turn a quaternion into an x, y, z, w float array or reorder its
 * components; both reordering methods return (x, -z, y, w).
 */
using UnityEngine.Rendering;
using UnityEngine;
public static class QuaternionExtension  {
    public static float[] ToArray(this Quaternion target)
    {
        return new float[] {target.x, target.y, target.z, target.w};
    }
    public static Quaternion ToRightZUp(this Quaternion target)
    {
        return new Quaternion(target.x , -target.z, target.y, target.w);
    }
    public static Quaternion ToLeft(this Quaternion target)
    {
        return new Quaternion(target.x , -target.z, target.y, target.w);;
    }
}
