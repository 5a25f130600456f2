/*
 * Base for a MonoBehaviour singleton: Instance only returns the stored static, and the protected
 * setter throws whenever a live instance is already stored, even for the same object.
 */
using UnityEngine;
/// <summary>
/// Mono单例 继承自Monobehaivour 不需要调用 new()初始化
/// </summary>
/// <typeparam name="T">Mono类型</typeparam>
public class SingletonMono<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;
    public static T Instance
    {
        get { return _instance; }
        protected set
        {
            if (_instance)
            {
                throw new System.Exception(typeof(T).Name + " must be singleton!");
            }
            _instance = value;
        }
    }
}
