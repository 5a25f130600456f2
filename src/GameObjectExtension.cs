using UnityEngine;

public static class GameObjectExtension
{
    /// <summary>
    /// 复制一个模板并显示 The copy goes under parent, or beside the template when parent is null.
    /// </summary>
    public static GameObject GenerateCopy(this GameObject target, Transform parent = null)
    {
        GameObject copy = Object.Instantiate(target, parent != null ? parent : target.transform.parent, false);
        copy.SetActive(true);
        return copy;
    }

    public static T GenerateCopy<T>(this GameObject target, Transform parent = null) where T : Component
    {
        return target.GenerateCopy(parent).GetComponent<T>();
    }
}
