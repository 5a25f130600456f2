/*
 * Generic base for geometry components. Each subclass passes itself as T, so instance returns the
 * concrete type without a cast at the call site. Subclasses supply the geometry type, drawing and
 * point placement, and MAIN_TEX holds the cached shader property ID.
 */
namespace DordaTra.LCC.UI.View
{
    using DordaTra.LCC.App;
    using UnityEngine;

    public abstract class GeometryBase<T> : MonoBehaviour where T : GeometryBase<T>
    {
        public static int MAIN_TEX = Shader.PropertyToID("_MainTex");

        [SerializeField]
        protected Transform m_Root;

        public T instance
        {
            get
            {
                return this as T;
            }
        }

        public int groupIndex { get; set; }

        public abstract GeometryType geometryType { get; }

        /// <summary>
        /// 画
        /// </summary>
        /// <returns>返回是否可以画</returns>
        public abstract bool Draw();

        public abstract void SetPos(int index, Vector3 pos);
    }
}
