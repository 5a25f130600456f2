/*
 * Opens a preview of a camera capture and closes it, by default after a short delay. ShowCapture
 * asks the app manager for a texture asynchronously. Only when that callback delivers the texture
 * is the view opened, given the texture, and the caller's completion callback run.
 */
using UnityEngine;

namespace DordaTra.LCC.UI.Controller
{
    /// <summary>
    /// 点云实时截屏控制器
    /// </summary>
    public class CaptureController : SingletonMono<CaptureController>
    {
        private void Awake()
        {
            SingletonMono<CaptureController>.Instance = this;
        }

        /// <summary>
        /// 显示截屏预览
        /// </summary>
        public void ShowCapture(System.Action complete = null)
        {
            App.AppMgr.Instance.CaptureCamera4Texture(texture2D =>
            {
                View.CaptureView.OpenView().CaptureTexture = texture2D;
                complete?.Invoke();
            });
        }

        public void HideCapture()
        {
            CloseCaptureView();
        }

        public void CloseCaptureView(float delay = 0.2f)
        {
            // A delay of zero or less closes the view at once. Otherwise Unity's Invoke runs the
            // close after that many seconds, for example 0.2 by default.
            if (delay <= 0)
                InternalCloseCaptureView();
            else
                Invoke(nameof(InternalCloseCaptureView), delay);
        }

        private void InternalCloseCaptureView()
        {
            BaseView.Close<View.CaptureView>(App.LayerType.UI);
        }
    }
}
