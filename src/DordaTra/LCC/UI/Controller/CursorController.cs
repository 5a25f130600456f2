/*
 * Shows or hides a custom cursor icon through the cursor view in the UI layer. Showing opens the
 * view and ignores a null icon. Hiding only clears the icon on a view that is already open, while
 * closing removes the view from the layer.
 */
using DordaTra.LCC.App;
using DordaTra.LCC.UI.View;

using UnityEngine;

namespace DordaTra.LCC.UI.Controller
{
    /// <summary>
    /// 光标光标控制器
    /// </summary>
    public class CursorController : SingletonMono<CursorController>
    {
        private void Awake()
        {
            SingletonMono<CursorController>.Instance = this;
        }

        public void ShowCursorIcon(Texture icon, bool setNativeSize = true)
        {
            if (icon == null) return;

            CursorView.OpenView().ShowCursorIcon(icon, setNativeSize);
        }

        public void HideCursorIcon()
        {
            CursorView view = BaseView.Get<CursorView>(LayerType.UI);
            if(view != null)
            {
                view.HideCursorIcon();
            }
        }

        public void CloseCursorIcon()
        {
            BaseView.Close<CursorView>(LayerType.UI);
        }
    }
}
