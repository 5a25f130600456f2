using UnityEngine;

public static class ArrayExtension
{
    /// <summary>
    /// [x, y, z] 转 Vector3
    /// </summary>
    public static Vector3 ToVector3(this float[] target)
    {
        return new Vector3(target[0], target[1], target[2]);
    }

    /// <summary>
    /// [x, y, z, w] 转 Quaternion, the order QuaternionExtension.ToArray writes
    /// </summary>
    public static Quaternion ToQuaternion(this float[] target)
    {
        return new Quaternion(target[0], target[1], target[2], target[3]);
    }

    /// <summary>
    /// 点数组转字符串
    /// </summary>
    public static string ToCustomString(this Vector3[] target, char separator)
    {
        return string.Join(separator.ToString(), target);
    }
}
