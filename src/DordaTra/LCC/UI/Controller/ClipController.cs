/*
 * Exposes clip settings and state by reading and writing ClipMgr's singleton, keeping no state of
 * its own, and opens or closes the clip view on the UI layer.
 */
using DordaTra.LCC.App;
using DordaTra.LCC.Clip;
using DordaTra.LCC.UI.View;

namespace DordaTra.LCC.UI.Controller
{
    /// <summary>
    /// 裁剪控制器
    /// </summary>
    public class ClipController : SingletonMono<ClipController>
    {
        /// <summary>
        /// 裁剪类型
        /// </summary>
        public ClipCategory ClipCategory
        {
            set => ClipMgr.Instance.ClipCategory = value;
            get => ClipMgr.Instance.ClipCategory;
        }

        /// <summary>
        /// 是否正在裁剪
        /// </summary>
        public bool IsClipping => ClipMgr.Instance.ClipBoxStatus != ClipBoxStatus.None;

        private void Awake()
        {
            // The instance is registered here, so it stays unset until Awake runs.
            SingletonMono<ClipController>.Instance = this;
        }

        public void OpenClipView()
        {
            ClipView.OpenView();
        }

        public void QuitClipView()
        {
            // Closes the view on the UI layer.
            BaseView.Close<ClipView>(App.LayerType.UI);
        }
    }
}
