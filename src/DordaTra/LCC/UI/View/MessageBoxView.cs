/*
 * Shows a modal box in two forms: a titled message with OK and optional cancel buttons, and a
 * one-line prompt whose background is sized to its text. The static helpers do not touch an
 * instance; they forward to the MessageBoxController singleton. The instance ShowMessage overloads
 * set up the widgets for the requested type and store the OK and cancel callbacks. The click
 * handlers, the Escape and Enter keys, and the timed auto-hide all end in the same two handlers,
 * which close the box and then run the stored callback once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DordaTra.LCC.App;
using DordaTra.LCC.Localization;
using DordaTra.LCC.Res;
using DordaTra.LCC.UI.Controller;
using TMPro;

namespace DordaTra.LCC.UI.View
{
    public class MessageBoxView : BaseView
    {
        /// <summary>
        /// The same constant feeds OpenView and uiPath, so the prefab that is opened and the path
        /// the view reports stay the same.
        /// </summary>
        public const string PATH = "ui/message_box/message_box_view";

        public static MessageBoxView OpenView()
        {
            return Open<MessageBoxView>(PATH, LayerType.UI);
        }

        /// <summary>
        /// Like the other static helpers below, this only delegates to MessageBoxController; which
        /// view instance receives the call is decided there.
        /// </summary>
        public static void ShowMessage(MessageBoxType messageBoxType, string title, string message, System.Action okAction = null, System.Action cancelAction = null)
        {
            SingletonMono<MessageBoxController>.Instance.ShowMessage(messageBoxType, title, message, okAction, cancelAction);
        }

        /// <summary>
        /// 天气提示
        /// </summary>
        public static void ShowWhetherMessage(string title, string message, System.Action okAction = null, System.Action cancelAction = null)
        {
            SingletonMono<MessageBoxController>.Instance.ShowMessage(MessageBoxType.Whether, title, message, okAction, cancelAction);
        }

        /// <summary>
        /// 天气提示
        /// </summary>
        public static void ShowWhetherMessage(string title, string message, string okTxt, string cancelTxt, System.Action okAction = null, System.Action cancelAction = null)
        {
            SingletonMono<MessageBoxController>.Instance.ShowMessage(MessageBoxType.Whether, title, message, okTxt, cancelTxt, okAction, cancelAction);
        }

        /// <summary>
        /// 确定提示
        /// </summary>
        public static void ShowOKMessage(string title, string message, System.Action okAction = null, bool autoHide = true)
        {
            // autoHide is passed through unchanged; on this view's OK type it starts a two-second
            // close.
            SingletonMono<MessageBoxController>.Instance.ShowOKMessage(title, message, okAction, autoHide);
        }

        /// <summary>
        /// 弹出提示信息
        /// </summary>
        public static void ShowPrompt(string message, bool autoHide = true)
        {
            SingletonMono<MessageBoxController>.Instance.ShowPrompt(message, autoHide);
        }

        public override string uiPath => PATH;

        [SerializeField] private RectTransform m_MessageRoot;
        [SerializeField] private Image m_BgImg;
        [SerializeField] private TextMeshProUGUI m_TitleTMP;
        [SerializeField] private TextMeshProUGUI m_MessageTMP;
        [SerializeField] private Button m_CancelBtn;
        [SerializeField] private Button m_OKbtn;
        [SerializeField] private TextMeshProUGUI m_CancelTmp;
        [SerializeField] private TextMeshProUGUI m_OKTmp;
        [SerializeField] private RectTransform m_PromptRoot;
        [SerializeField] private Image m_PromptBgImg;
        [SerializeField] private TextMeshProUGUI m_PromptTMP;

        /// <summary>
        /// Only the two titled ShowMessage overloads write this field; the prompt overload leaves
        /// it at the last titled type, and Update's Escape handling reads it.
        /// </summary>
        private MessageBoxType _messageBoxType;
        private System.Action _okAction;
        private System.Action _cancelAction;

        protected override void Awake()
        {
            base.Awake();
        }

        private void Start()
        {
            m_CancelBtn.onClick.AddListener(OnCancelBtnClickHandler);
            m_OKbtn.onClick.AddListener(OnOkBtnClickHandler);
        }

        private void OnDestroy()
        {
            m_CancelBtn.onClick.RemoveListener(OnCancelBtnClickHandler);
            m_OKbtn.onClick.RemoveListener(OnOkBtnClickHandler);
        }

        /// <summary>
        /// Button labels come from localization here, unlike the overload below, which takes caller
        /// text.
        /// </summary>
        public void ShowMessage(MessageBoxType messageBoxType, string title, string message, System.Action okAction, System.Action cancelAction = null, bool autoHide = true)
        {
            m_CancelTmp.text = ScriptLocalization.COMMON_CANCEL;
            m_OKTmp.text = ScriptLocalization.COMMON_OK;

            m_TitleTMP.text = title;
            m_MessageTMP.text = message;

            // The current position is copied so that only x changes; y and z keep whatever the
            // prefab or an earlier call set.
            Vector3 localPosition = m_OKbtn.transform.localPosition;

            _messageBoxType = messageBoxType;
            switch (messageBoxType)
            {
                case MessageBoxType.OK:
                    m_MessageRoot.gameObject.SetActive(true);
                    m_PromptRoot.gameObject.SetActive(false);
                    m_BgImg.sprite = SingletonMono<ResMgr>.Instance.LoadSprite("main", "ok_msg_bg");
                    // With cancel hidden, the OK button is centred at x = 0.
                    localPosition.x = 0;
                    m_CancelBtn.gameObject.SetActive(false);
                    // After 2 seconds OnOkBtnClickHandler runs as if clicked, so okAction still
                    // fires; that handler cancels this pending call, so a manual click before then
                    // does not close twice.
                    if (autoHide) Invoke(nameof(OnOkBtnClickHandler), 2);
                    break;
                case MessageBoxType.Whether:
                    m_MessageRoot.gameObject.SetActive(true);
                    m_PromptRoot.gameObject.SetActive(false);
                    m_BgImg.sprite = SingletonMono<ResMgr>.Instance.LoadSprite("main", "weather_msg_bg");
                    // Both buttons are shown, and OK sits 73 units right of centre beside cancel.
                    localPosition.x = 73;
                    m_CancelBtn.gameObject.SetActive(true);
                    break;
                // For Prompt, no root is toggled here; the OK position is written back unchanged
                // and the callbacks are still stored.
                case MessageBoxType.Prompt:
                    break;
            }
            m_OKbtn.transform.localPosition = localPosition;
            _okAction = okAction;
            _cancelAction = cancelAction;
        }

        /// <summary>
        /// Same steps as the overload above, except the button labels use okTxt and cancelTxt
        /// instead of the localized defaults.
        /// </summary>
        public void ShowMessage(MessageBoxType messageBoxType, string title, string message, string okTxt, string cancelTxt , System.Action okAction, System.Action cancelAction = null, bool autoHide = true)
        {
            m_CancelTmp.text = cancelTxt;
            m_OKTmp.text = okTxt;

            m_TitleTMP.text = title;
            m_MessageTMP.text = message;

            Vector3 localPosition = m_OKbtn.transform.localPosition;

            _messageBoxType = messageBoxType;
            switch (messageBoxType)
            {
                case MessageBoxType.OK:
                    m_MessageRoot.gameObject.SetActive(true);
                    m_PromptRoot.gameObject.SetActive(false);
                    m_BgImg.sprite = SingletonMono<ResMgr>.Instance.LoadSprite("main", "ok_msg_bg");
                    localPosition.x = 0;
                    m_CancelBtn.gameObject.SetActive(false);
                    if (autoHide) Invoke(nameof(OnOkBtnClickHandler), 2);
                    break;
                case MessageBoxType.Whether:
                    m_MessageRoot.gameObject.SetActive(true);
                    m_PromptRoot.gameObject.SetActive(false);
                    m_BgImg.sprite = SingletonMono<ResMgr>.Instance.LoadSprite("main", "weather_msg_bg");
                    localPosition.x = 73;
                    m_CancelBtn.gameObject.SetActive(true);
                    break;
                case MessageBoxType.Prompt:
                    break;
            }
            m_OKbtn.transform.localPosition = localPosition;

            _okAction = okAction;
            _cancelAction = cancelAction;
        }

        /// <summary>
        /// This overload acts only for Prompt and ignores every other type, and it sets neither the
        /// callbacks nor _messageBoxType.
        /// </summary>
        public void ShowMessage(MessageBoxType messageBoxType, string message, bool autoHide = true)
        {
            if (messageBoxType == MessageBoxType.Prompt)
            {
                m_MessageRoot.gameObject.SetActive(false);
                m_PromptRoot.gameObject.SetActive(true);
                m_PromptTMP.text = message;
                // The layout is rebuilt first so the text rect's width reflects the new message;
                // otherwise the width of the previous text would be read.
                LayoutRebuilder.ForceRebuildLayoutImmediate(m_PromptTMP.rectTransform);
                var sizeDelta = m_PromptBgImg.rectTransform.sizeDelta;
                // The background is 50 units wider than the text, for example 300 wide text gives
                // a 350 wide background; its height is kept.
                sizeDelta.x = m_PromptTMP.rectTransform.sizeDelta.x + 50;
                m_PromptBgImg.rectTransform.sizeDelta = sizeDelta;
                // Prompts close after 3 seconds, one second longer than OK boxes.
                if (autoHide) Invoke(nameof(OnOkBtnClickHandler), 3);
            }
        }

        private void Update()
        {
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                // Escape acts as cancel only for Whether boxes; OK boxes ignore it, while Enter
                // below confirms for any type.
                switch (_messageBoxType)
                {
                    case MessageBoxType.OK:
                        break;
                    case MessageBoxType.Whether:
                        OnCancelBtnClickHandler();
                        break;
                }
            }
            else if (Input.GetKeyUp(KeyCode.Return) ||
                     Input.GetKeyUp(KeyCode.KeypadEnter))
            {
                OnOkBtnClickHandler();
            }
        }

        private void OnCancelBtnClickHandler()
        {
            var cancelAction = _cancelAction;
            // Both callbacks are cleared so a later close cannot run a stale action, and the box
            // is closed before the action runs, so a message the action shows stays open.
            _okAction = null;
            _cancelAction = null;
            Close();
            cancelAction?.Invoke();
        }

        private void OnOkBtnClickHandler()
        {
            // Stops a pending auto-hide so a click or Enter before the timer does not run this
            // handler a second time.
            CancelInvoke(nameof(OnOkBtnClickHandler));
            var okAction = _okAction;
            _okAction = null;
            _cancelAction = null;
            Close();
            okAction?.Invoke();
        }
    }
}
