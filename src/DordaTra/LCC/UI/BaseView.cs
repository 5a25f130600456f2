/*
 * Abstract base for UI panels managed by UIMgr. The serialized settings are exposed read-only or
 * read-write for the manager, and static generic helpers open, get, close or raise a view by type.
 * Instance Show, Hide and Close pass this view to the manager. Awake fetches the Canvas on the
 * same object, then calls Initialize and ResetCanvasScaler, so a subclass that overrides Awake
 * must call the base to keep that order.
 */
using System;
using UnityEngine;
using DordaTra.LCC.App;

namespace DordaTra.LCC.UI
{
    public abstract class BaseView : MonoBehaviour
    {
        /// <summary>
        /// Overwritten in Awake by the Canvas on the same GameObject, and becomes null if there is
        /// none.
        /// </summary>
        [SerializeField]
        private Canvas m_Canvas;
        [SerializeField]
        private LayerType m_LayerType = LayerType.UI;
        [SerializeField]
        private UISortingLayer m_UISortingLayer = UISortingLayer.Normal;
        [SerializeField]
        private int m_MultiMax = -1;
        [SerializeField]
        private bool m_CloseOnBack = true;

        /// <summary>
        /// Each concrete view supplies its own path.
        /// </summary>
        public abstract string uiPath { get; }

        public Canvas Canvas
        {
            get => m_Canvas;
        }
        /// <summary>
        /// 层级类型
        /// </summary>
        public LayerType LayerType
        {
            get => m_LayerType;
            set => m_LayerType = value;
        }
        /// <summary>
        /// 根Canvas下层级
        /// </summary>
        public UISortingLayer UISortingLayer
        {
            get => m_UISortingLayer;
            set => m_UISortingLayer = value;
        }
        /// <summary>
        /// 面板显示深度，小的会被先隐藏，后显示，有数值的才会被隐藏，负数表示不参与隐藏，-1表示最顶层不能隐藏
        /// </summary>
        public int Depth { get; set; }
        /// <summary>
        /// 界面允许打开的多开上限
        /// </summary>
        public int MultiMax
        {
            get => m_MultiMax;
        }
        /// <summary>
        /// 是否按返回键关闭
        /// </summary>
        public bool CloseOnBack
        {
            get => m_CloseOnBack;
        }

        /// <summary>
        /// Generic helpers forward to UIMgr with the view type and layer, defaulting to the UI
        /// layer.
        /// </summary>
        public static T Open<T>(string path, LayerType layerType = LayerType.UI) where T : BaseView
        {
            return UIMgr.Instance.OpenView<T>(path, layerType);
        }
        public static T Get<T>(LayerType layerType = LayerType.UI) where T : BaseView
        {
            return UIMgr.Instance.GetView<T>(layerType);
        }
        public static void Close<T>(LayerType layerType = LayerType.UI) where T : BaseView
        {
            UIMgr.Instance.CloseView<T>(layerType);
        }
        /// <summary>
        /// 显示到最顶端,只在LayerType.Pop，LayerType.Guid，LayerType.Toast有效
        /// </summary>
        public static void SetTop<T>(LayerType layerType = LayerType.UI) where T : BaseView
        {
            var view = UIMgr.Instance.GetView<T>(layerType);
            // Does nothing when the manager has no view of that type in the layer.
            if (view != null)
            {
                UIMgr.Instance.SetTop(view, layerType);
            }
        }

        /// <summary>
        /// Order matters: Canvas is set before Initialize and ResetCanvasScaler run, so both hooks
        /// can use it.
        /// </summary>
        protected virtual void Awake()
        {
            m_Canvas = gameObject.GetComponent<Canvas>();
            Initialize();
            ResetCanvasScaler();
        }
        protected virtual void Initialize()
        {
        }
        public virtual void OnShow() { }
        /// <summary>
        /// Back closes the view only when CloseOnBack is set; other subclasses can override this
        /// behaviour.
        /// </summary>
        public virtual void OnBack() { if (CloseOnBack) this.Close(); }
        public virtual void OnHide() { }
        public virtual void OnClose() { }
        /// <summary>
        /// ui被切换步骤时执行 
        /// </summary>
        public virtual void OnReset() { }
        #region implements IView
        /// <summary>
        /// The ContextMenu attributes let Show, Hide and Close be run from the component's
        /// inspector menu.
        /// </summary>
        [ContextMenu("Show")]
        public virtual void Show(LayerType layerType = LayerType.UI)
        {
            UIMgr.Instance.OpenView(this, layerType);
        }
        [ContextMenu("Hide")]
        public virtual void Hide()
        {
            UIMgr.Instance.HideView(this);
        }
        [ContextMenu("Close")]
        public virtual void Close()
        {
            UIMgr.Instance.CloseView(this);
        }
        /// <summary>
        /// Empty hook called at the end of Awake.
        /// </summary>
        public virtual void ResetCanvasScaler()
        {

        }
        #endregion
    }
}
