/*
 * Shows, hides and animates the crosshair view in the UI layer. Showing always opens the view.
 * Hiding and toggling first look for an existing one: hiding does nothing if none is open, while
 * toggling opens one when it is missing so the animation always has a view to run on.
 */
using UnityEngine;

namespace DordaTra.LCC.UI.Controller
{
    /// <summary>
    /// 准星控制器
    /// </summary>
    public class CrosspointerController : SingletonMono<CrosspointerController>
    {
        void Awake()
        {
            SingletonMono<CrosspointerController>.Instance = this;
        }

        public void ShowCrosspointer(float delay = 0.5f)
        {
            View.CrosspointerView.OpenView().ShowCrosspointer(delay);
        }

        public void HideCrosspointer()
        {
            View.CrosspointerView view = BaseView.Get<View.CrosspointerView>(App.LayerType.UI);
            if (view != null)
            {
                // The crosshair contents are hidden first, then the view itself.
                view.HideCrosspointer();
                view.Hide();
            }
        }

        public void CrosspointerToggleAnim()
        {
            View.CrosspointerView view = BaseView.Get<View.CrosspointerView>(App.LayerType.UI);
            if (view == null)
            {
                view = View.CrosspointerView.OpenView();
            }

            view.CrosspointerToggleAnim();
        }
    }
}
