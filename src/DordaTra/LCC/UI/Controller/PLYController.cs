/*
 * Opens, shows, hides and closes the PLY view and keeps PLYViewEnable in step with it. Show and
 * hide can be deferred through Unity's Invoke by method name. When LCCCtrlMgr reports a finished
 * load, the view is closed and then shown again only if that manager's IsPLY is set.
 */
namespace DordaTra.LCC.UI.Controller
{
    using DordaTra.LCC.UI.View;

    public class PLYController : SingletonMono<PLYController>
    {

        private void Awake()
        {
            Instance = this;
        }

        #region 外部接口
        /// <summary>
        /// delay is in seconds. Any value above zero schedules the matching internal method through
        /// Invoke and returns at once; zero or a negative delay acts immediately. Example:
        /// ShowPLYView(false, 0.5f) hides the editor half a second later.
        /// </summary>
        public void ShowPLYView(bool show, float delay = 0)
        {
            if (show)
            {
                if (delay > 0)
                {
                    Invoke("InternalShowPLYView", delay);
                    return;
                }
                else
                {
                    InternalShowPLYView();
                }
            }
            else
            {
                if (delay > 0)
                {
                    Invoke("InternalHidePLYView", delay);
                    return;
                }
                else
                {
                    InternalHidePLYView();
                }
            }
        }



        /// <summary>
        /// Both show and hide obtain the view through PLYView.OpenView, then set the flag before
        /// switching its editor on or off.
        /// </summary>
        private void InternalShowPLYView()
        {
            var view = PLYView.OpenView();
            PLYViewEnable = true;
            view.ShowEditor(true);
        }

        private void InternalHidePLYView()
        {
            var view = PLYView.OpenView();
            PLYViewEnable = false;
            view.ShowEditor(false);
        }

        public void ClosePLYView()
        {
            PLYViewEnable = false;
            BaseView.Close<PLYView>(App.LayerType.UI);
        }
        #endregion

        #region Unity事件
        private void Start()
        {
            // Subscribed in Start and removed in OnDestroy, so the handler lives exactly as long
            // as this component.
            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler += OnLCCLoadCompleteHandler;
        }

        private void OnDestroy()
        {
            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler -= OnLCCLoadCompleteHandler;
        }

        private void OnLCCLoadCompleteHandler()
        {
            // Closing first means each load ends either with no view or with a freshly shown one,
            // depending on IsPLY.
            ClosePLYView();
            if (LCCCtrlMgr.Instance.IsPLY)
            {
                ShowPLYView(true);
            }
        }
        #endregion


        public bool PLYViewEnable { get; private set; } = false;
    }
}
