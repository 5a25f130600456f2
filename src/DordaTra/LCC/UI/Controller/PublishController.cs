/*
 * Runs a publish job against a publish service and tracks its outcome. Publish asks for
 * confirmation when clip data is unsaved. InternalPublish then generates a thumbnail and posts the
 * upload path. A 200 reply stores the publish id, opens a loading view and starts polling progress
 * once a second until success, failure or an error code. A stop request shares that id and the
 * _interruptPublish flag with the polling, so progress replies that arrive during a stop are
 * dropped. Listeners hear results through OnPublishResultHandler and OnPublishInterruptHandler,
 * and a successful URL is saved into LCCCtrlMgr's LCCAttrs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using I2.Loc;
using UnityEngine;
using DordaTra.LCC.App;
using DordaTra.LCC.Clip;
using DordaTra.LCC.Localization;
using DordaTra.LCC.Network;
using DordaTra.LCC.UI.View;

namespace DordaTra.LCC.UI.Controller
{
    public class PublishController : SingletonMono<PublishController>
    {
        /// <summary>
        /// 是否正在发布
        /// </summary>
        public bool IsPublishing
        {
            // True while the URL view opened by ShowPublishURL or ShowPublishHistoryURL is up;
            // HidePublish clears it.
            get { return _isPublishing; }
        }

        /// <summary>
        /// 是否已经发布
        /// </summary>
        public bool IsPublished
        {
            get
            {
                // Reads the URL stored in LCCCtrlMgr's LCCAttrs, which the success branch of the
                // progress handler sets and then saves.
                return !String.IsNullOrEmpty(PublishUrl);
            }
        }

        /// <summary>
        /// 发布国家:国内external，国外oversea
        /// </summary>
        public string PublishCountry
        {
            get; set;
        }

        public bool IsOversea
        {
            get
            {
                // Any PublishCountry other than Const.ARG_OVERSEA, including null, counts as not
                // oversea.
                return PublishCountry == Const.ARG_OVERSEA;
            }
        }

        /// <summary>
        /// 当前服务地址
        /// </summary>
        public string ServerName
        {
            // Assigned only by PublishServerName when its reply carries data.
            get; private set;
        }

        /// <summary>
        /// 发布地址
        /// </summary>
        public string PublishUrl
        {
            set
            {
                LCCCtrlMgr.Instance.LCCAttrs.publishUrl = value;
            }
            get
            {
                return LCCCtrlMgr.Instance.LCCAttrs.publishUrl;
            }
        }

        #region 外部接口
        /// <summary>
        /// 开始发布
        /// </summary>
        public void Publish()
        {
            // Declining the unsaved-data prompt reports a failed publish through
            // OnPublishResultHandler and sends no request.
            if (ClipMgr.Instance.Modified)
            {
                MessageBoxView.ShowWhetherMessage(ScriptLocalization.COMMON_TIP,
                    LocalizationManager.GetTranslation("CLIP_DATA_UNSAVE"), () =>
                    {
                        InternalPublish();
                    }, () => { OnPublishResultHandler?.Invoke(false); });
            }
            else
            {
                InternalPublish();
            }
        }

        private void InternalPublish()
        {
            // Cleared so the new job's progress replies are not dropped because of an earlier
            // stop.
            _interruptPublish = false;
            LCCCtrlMgr.Instance.GenerateThumbnail((result) =>
            {
                // Until the 200 reply stores a new id, PublishInterrupt does nothing and
                // InternalPublishProgress sends no request, so a poll left over from an earlier
                // job stays silent. The thumbnail result is not checked.
                _currentPublishId = string.Empty;

                var queryData = new Dictionary<string, string>();
                queryData.Add("uploadPath", LCCCtrlMgr.Instance.BaseDir);
                NetworkUtility.CreatePostHTTPRequest<PublishData>(PublishResponseHandler, NetConfig.PUBLISH, queryData).Send();
            });
        }

        /// <summary>
        /// 发布进度
        /// </summary>
        public void PublishProgress(string publishId)
        {
            var queryData = new Dictionary<string, string>();
            queryData.Add("publishId", publishId);

            NetworkUtility.CreatePostHTTPRequest<PublishProgressData>(PublishProgressResponseHandler, NetConfig.PUBLISH_PROGRESS, queryData).Send();
        }


        /// <summary>
        /// 服务地址
        /// </summary>
        public void PublishServerName(Action<PublishServerName> complete)
        {
            // With a null reply or null data, the user is told to start the main application, a
            // failed publish is reported, and complete is not called.
            NetworkUtility.CreateGetHTTPRequest<PublishServerName>((apiResult) =>
            {
                if (apiResult == null || apiResult.data == null)
                {
                    MessageBoxView.ShowPrompt(LocalizationManager.GetTranslation("PUBLISH_NEED_MAIN_APPLICATION"), true);
                    OnPublishResultHandler?.Invoke(false);
                }
                else
                {
                    this.ServerName = apiResult.data.name;
                    complete?.Invoke(apiResult.data);
                }

            }, NetConfig.PUBLISH_SERVERNAME, null).Send();
        }

        /// <summary>
        /// 中断发布
        /// </summary>
        public void PublishInterrupt()
        {
            // An empty id means no job has been accepted yet, so there is nothing to stop.
            if (string.IsNullOrEmpty(_currentPublishId)) return;

            // Set before the request so progress responses already in flight are ignored from now
            // on; a failed stop clears it again.
            _interruptPublish = true;
            var queryData = new Dictionary<string, string>();
            queryData.Add("publishId", _currentPublishId);
            NetworkUtility.CreatePostHTTPRequest<Null>(PublishInterruptHandler, NetConfig.PUBLISH_INTERRUPT, queryData).Send();
        }


        /// <summary>
        /// 显示历史发布记录
        /// </summary>
        public void ShowPublishHistoryURL()
        {
            // Reopens the view with the URL kept from the last successful publish.
            PublishView.OpenView().ShowPublishURL(PublishUrl);
            _isPublishing = true;
        }

        /// <summary>
        /// 显示发布界面
        /// </summary>
        public void ShowPublishURL(string url)
        {
            PublishView.OpenView().ShowPublishURL(url);
            _isPublishing = true;
        }

        /// <summary>
        /// 隐藏界面
        /// </summary>
        public void HidePublish()
        {
            _isPublishing = false;
            BaseView.Close<PublishView>(App.LayerType.UI);
        }

        public event Action OnRepublishHandler;

        /// <summary>
        /// 重新发布
        /// </summary>
        public void Republish()
        {
            // Hiding first clears _isPublishing and closes the URL view before the new job starts.
            // OnRepublishHandler fires right after Publish returns, before any reply has arrived.
            HidePublish();
            Publish();
            OnRepublishHandler?.Invoke();
        }

        public event Action<bool> OnPublishResultHandler;
        public event Action<bool> OnPublishInterruptHandler;
        #endregion

        #region 内部实现

        /// <summary>
        /// 发布响应回调
        /// </summary>
        /// <param name="apiResult"></param>
        private void PublishResponseHandler(ApiResult<PublishData> apiResult)
        {
            Debugger.Log($"PublishResponseHandler:{apiResult.code}");
            // 404, 500 and every other non-200 code get the same prompt and a failed result.
            switch (apiResult.code)
            {
                case 200:
                    // The id is stored before polling starts, because InternalPublishProgress and
                    // PublishInterrupt both read it.
                    _currentPublishId = apiResult.data.publishId;
                    SingletonMono<LoadingController>.Instance.OpenLoadingView(LocalizationManager.GetTranslation("PUBLISH_PUBLISHING"), PivotType.RightTop, PublishInterruptHandler);
                    InternalPublishProgress();
                    break;
                case 404:
                case 500:
                    MessageBoxView.ShowPrompt(LocalizationManager.GetTranslation("PUBLISH_NEED_MAIN_APPLICATION"), true);
                    OnPublishResultHandler?.Invoke(false);
                    break;
                default:
                    MessageBoxView.ShowPrompt(LocalizationManager.GetTranslation("PUBLISH_NEED_MAIN_APPLICATION"), true);
                    OnPublishResultHandler?.Invoke(false);
                    break;
            }
        }

        /// <summary>
        /// 进度响应回调
        /// </summary>
        /// <param name="apiResult"></param>
        private void PublishProgressResponseHandler(ApiResult<PublishProgressData> apiResult)
        {
            Debugger.Log($"PublishProgressResponseHandler:{apiResult.code}");
            // A stop is pending, so this reply is ignored and no further poll is scheduled.
            // Polling resumes only if the stop fails.
            if (_interruptPublish)
            {
                return;
            }

            switch (apiResult.code)
            {
                case 200:
                    // A success without a URL is treated as a failure.
                    if (apiResult.data.IsSuccess)
                    {
                        if (!String.IsNullOrEmpty(apiResult.data.publishUrl))
                        {
                            // Any open message box is closed first, then listeners are told. The
                            // URL view is shown, which sets _isPublishing, and the URL is stored
                            // and saved.
                            SingletonMono<UIMgr>.Instance.CloseView<MessageBoxView>(App.LayerType.UI);
                            OnPublishResultHandler?.Invoke(true);
                            SingletonMono<LoadingController>.Instance.CloseLoadingView();
                            ShowPublishURL(apiResult.data.publishUrl);
                            PublishUrl = apiResult.data.publishUrl;
                            LCCCtrlMgr.Instance.SaveLCCAtts();
                        }
                        else
                        {
                            SingletonMono<LoadingController>.Instance.CloseLoadingView();
                            MessageBoxView.ShowPrompt(LocalizationManager.GetTranslation("PUBLISH_FAIL"), true);
                            OnPublishResultHandler?.Invoke(false);
                        }

                    }
                    else if (apiResult.data.IsFail)
                    {
                        SingletonMono<LoadingController>.Instance.CloseLoadingView();
                        MessageBoxView.ShowPrompt(LocalizationManager.GetTranslation("PUBLISH_FAIL"), true);
                        OnPublishResultHandler?.Invoke(false);
                    }
                    else
                    {
                        float percent;
                        // Progress arrives as a percentage string parsed with invariant culture;
                        // on parse failure percent is 0. Example: "45.5" gives a bar value of 0.455.
                        float.TryParse(apiResult.data.progress, NumberStyles.Float, CultureInfo.InvariantCulture, out percent);
                        SingletonMono<LoadingController>.Instance.progress = percent / 100f;
                        // Shown with two decimals and a dot whatever the culture.
                        SingletonMono<LoadingController>.Instance.progressTxt = System.String.Format(CultureInfo.InvariantCulture, "{0:0.00}% {1}", percent, apiResult.data.speed);
                        // The polling chain continues only through this branch; every other
                        // outcome ends it.
                        Invoke("InternalPublishProgress", 1);
                    }
                    break;
                case 404:
                case 500:
                    SingletonMono<LoadingController>.Instance.CloseLoadingView();
                    MessageBoxView.ShowPrompt(LocalizationManager.GetTranslation("PUBLISH_NEED_MAIN_APPLICATION"), true);
                    OnPublishResultHandler?.Invoke(false);
                    break;
                default:
                    SingletonMono<LoadingController>.Instance.CloseLoadingView();
                    MessageBoxView.ShowPrompt(LocalizationManager.GetTranslation("PUBLISH_NEED_MAIN_APPLICATION"), true);
                    OnPublishResultHandler?.Invoke(false);
                    break;
            }
        }

        /// <summary>
        /// 中断发布
        /// </summary>
        private void PublishInterruptHandler()
        {
            // The stop request is sent only after the user confirms.
            MessageBoxView.ShowWhetherMessage(ScriptLocalization.COMMON_TIP, LocalizationManager.GetTranslation("PUBLISH_INTRRUPT_TIP"),
                              () => { PublishInterrupt(); });
        }

        /// <summary>
        /// 中断响应回调
        /// </summary>
        /// <param name="apiResult"></param>
        private void PublishInterruptHandler(ApiResult<Null> apiResult)
        {
            Debugger.Log($"PublishInterruptHandler:{apiResult.code}");

            switch (apiResult.code)
            {
                case 200:
                    // Cancels a poll scheduled before the stop so no request follows it.
                    CancelInvoke("InternalPublishProgress");
                    SingletonMono<LoadingController>.Instance.CloseLoadingView();
                    MessageBoxView.ShowOKMessage(ScriptLocalization.COMMON_TIP, LocalizationManager.GetTranslation("PUBLISH_INTRRUPT_SUCCESS"), null);
                    OnPublishInterruptHandler?.Invoke(true);
                    break;
                case 404:
                case 500:
                default:
                    // The publish goes on after a failed stop, so the progress polling dropped
                    // while the stop was pending starts again.
                    _interruptPublish = false;
                    // Cancelling before the immediate poll keeps a poll that was still scheduled
                    // from starting a second chain.
                    CancelInvoke("InternalPublishProgress");
                    InternalPublishProgress();
                    OnPublishInterruptHandler?.Invoke(false);
                    break;
            }
        }

        /// <summary>
        /// 进度
        /// </summary>
        private void InternalPublishProgress()
        {
            if (!string.IsNullOrEmpty(_currentPublishId))
            {
                PublishProgress(_currentPublishId);
            }
        }
        #endregion

        #region  Unity事件
        private void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
        }
                
        private void OnDestroy()
        {
            
        }
        #endregion

        /// <summary>
        /// Tracks the URL view rather than the job itself.
        /// </summary>
        private bool _isPublishing = false;

        /// <summary>
        /// Id of the accepted job; empty from a new InternalPublish until the server accepts it.
        /// </summary>
        private string _currentPublishId;

        /// <summary>
        /// True from a stop request until the job is restarted or the stop fails.
        /// </summary>
        private bool _interruptPublish = false;
    }
}
