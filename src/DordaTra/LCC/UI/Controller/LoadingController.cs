/*
 * Drives the loading view while a scene loads. Start subscribes to the load-begin, load-complete
 * and reload-complete events, and OnDestroy removes them again. A begin opens the view at zero and
 * starts a coroutine that fakes progress. A complete stops that coroutine, jumps to 100% and
 * closes the view 0.2 seconds later. The progress setters only write into a loading view that is
 * already open, so values set while it is closed are dropped.
 */
using DordaTra.LCC.App;
using DordaTra.LCC.UI.View;

using System;
using System.Collections;
using I2.Loc;

namespace DordaTra.LCC.UI.Controller
{
    /// <summary>
    /// 加载Loading控制器
    /// </summary>
    public class LoadingController : SingletonMono<LoadingController>
    {
        /// <summary>
        /// 加载进度文本
        /// </summary>
        public string progressTxt
        {
            set
            {
                LoadingView view = SingletonMono<UIMgr>.Instance.GetView<LoadingView>(LayerType.UI);
                if (view)
                {
                    view.progressTxt = value;
                }
            }
        }

        /// <summary>
        /// 加载进度
        /// </summary>
        public float progress
        {
            set
            {
                LoadingView view = SingletonMono<UIMgr>.Instance.GetView<LoadingView>(LayerType.UI);
                if (view)
                {
                    view.progress = value;
                }
            }
        }

        private void Awake()
        {
            SingletonMono<LoadingController>.Instance = this;
        }

        private void Start()
        {
            LCCCtrlMgr.Instance.OnLCCLoadBeginHandler += OnLCCLoadBeginHandler;
            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler += OnLCCLoadCompleteHandler;
            // A reload ends through the same handler as a first load.
            LCCCtrlMgr.Instance.OnLCCReloadCompleteHandler += OnLCCLoadCompleteHandler;
        }

        private void OnDestroy()
        {
            LCCCtrlMgr.Instance.OnLCCLoadBeginHandler -= OnLCCLoadBeginHandler;
            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler -= OnLCCLoadCompleteHandler;
            LCCCtrlMgr.Instance.OnLCCReloadCompleteHandler -= OnLCCLoadCompleteHandler;
        }

        private void OnLCCLoadBeginHandler(bool needNotify)
        {
            LoadingController.Instance.OpenLoadingView(LocalizationManager.GetTranslation("COMMON_LCC_SCENE_LOADING")
                                                        , PivotType.CenterMiddle);
            LoadingController.Instance.progress = 0;
            LoadingController.Instance.progressTxt = string.Format("{0:0.00}%", 0);
            // A coroutine left running from an earlier begin is stopped before a new one starts,
            // so two never write progress at once. Both calls use the string name, which must
            // match the coroutine method.
            StopCoroutine("MockLoadingProgressCoroutine");
            StartCoroutine("MockLoadingProgressCoroutine");
        }

        private void OnLCCLoadCompleteHandler()
        {
            StopCoroutine("MockLoadingProgressCoroutine");
            LoadingController.Instance.progress = 1;
            LoadingController.Instance.progressTxt = string.Format("{0:0.00}%", 100);
            // Closing is called by name after 0.2 seconds so the full bar stays visible briefly.
            Invoke("CloseLoadingView", 0.2f);
        }

        /// <summary>
        /// 执行协程，模拟进度条
        /// </summary>
        private IEnumerator MockLoadingProgressCoroutine()
        {
            float cost = 0;
            float progress = 0;
            const float initUsageTime = 10;
            // Progress grows by a tenth of elapsed time. After 5 s it shows 50.00%, and it reaches
            // about 100% when the loop ends past 10 s. The bar then holds until the complete
            // handler fires.
            while (cost <= initUsageTime)
            {
                yield return null;
                cost += UnityEngine.Time.deltaTime;
                progress += UnityEngine.Time.deltaTime * 0.1f;
                LoadingController.Instance.progress = progress;
                LoadingController.Instance.progressTxt = string.Format("{0:0.00}%", progress * 100);
            }
        }

        public LoadingView OpenLoadingView(string title, PivotType pivotType = PivotType.CenterMiddle, Action cancelHandler = null)
        {
            LoadingView view = LoadingView.OpenView(LoadingMode.Normal);
            view.PivotType = pivotType;
            view.titleTxt = title;
            // Only a given cancel handler makes the view cancelable; otherwise those properties
            // are left untouched.
            if (cancelHandler != null)
            {
                view.Cancelable = true;
                view.CancelHandler = cancelHandler;
            }
            return view;
        }

        public LoadingView OpenLoadingViewRotating()
        {
            return LoadingView.OpenView(LoadingMode.Rotating);
        }

        public void CloseLoadingView()
        {
            BaseView.Close<LoadingView>(LayerType.UI);
        }

    }
}
