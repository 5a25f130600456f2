/// <summary>
/// 普通单例 需要 new() 初始化
/// </summary>
/// <typeparam name="T"></typeparam>
public class SingletonPersistent<T> where T : new()
{
    protected static T _instance;

    public static T Instance
    {
        get 
        {
            // Created on first access. If T is a value type, the null check is never true, so the
            // instance stays default(T).
            if (_instance == null)
            {
                _instance = new T();
            }
            return _instance;
        }
    }
}
