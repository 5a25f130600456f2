/*
 * Lazily creates the singleton on first read, and the setter accepts the same object again but
 * throws for a different one while the stored one is alive.
 */
using UnityEngine;

/// <summary>
/// mono单例 在获取该实例时创新建一个GameObject添加该脚本
/// </summary>
/// <typeparam name="T"></typeparam>
public class SingletonMonoNewGO<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;
    public static T Instance
    {
        get
        {
            // Unity's overloaded equality treats a destroyed component as null, so reading
            // Instance after it is destroyed builds a new GameObject named "_" plus the type name.
            if (_instance == null)
            {
                GameObject go = new GameObject("_" + typeof(T).Name);
                _instance = go.AddComponent<T>();
            }
            return _instance;
        }
        protected set
        {
            if (_instance)
            {
                if (_instance == value)
                {
                    return;
                }
                throw new System.Exception(typeof(T).Name + " must be singleton!");
            }
            _instance = value;
        }
    }
}
