/*
 * Opens the message box view and passes each request on to it. Each method chooses the box type
 * and which texts and callbacks go along.
 */
using DordaTra.LCC.App;
using DordaTra.LCC.UI.View;

using System;

namespace DordaTra.LCC.UI.Controller
{
    /// <summary>
    /// 弹窗控制器
    /// </summary>
    public class MessageBoxController : SingletonMono<MessageBoxController>
    {
        private void Awake()
        {
            SingletonMono<MessageBoxController>.Instance = this;
        }

        public void ShowMessage(MessageBoxType messageBoxType, string title, string message, Action okAction = null, Action cancelAction = null)
        {
            MessageBoxView.OpenView().ShowMessage(messageBoxType, title, message, okAction, cancelAction);
        }

        /// <summary>
        /// Same as the overload above, but with custom labels for the OK and cancel buttons.
        /// </summary>
        public void ShowMessage(MessageBoxType messageBoxType, string title, string message, string okTxt, string cancelTxt, Action okAction = null, Action cancelAction = null)
        {
            MessageBoxView.OpenView().ShowMessage(messageBoxType, title, message, okTxt, cancelTxt, okAction, cancelAction);
        }

        /// <summary>
        /// The type is fixed to OK with no cancel action, and autoHide defaults to true.
        /// </summary>
        public void ShowOKMessage(string title, string message, Action okAction = null, bool autoHide = true)
        {
            MessageBoxView.OpenView().ShowMessage(MessageBoxType.OK, title, message, okAction, null, autoHide);
        }

        /// <summary>
        /// A prompt carries only a message and no callbacks, and autoHide defaults to true.
        /// </summary>
        public void ShowPrompt(string message, bool autoHide = true)
        {
            MessageBoxView.OpenView().ShowMessage(MessageBoxType.Prompt, message, autoHide);
        }
    }
}
