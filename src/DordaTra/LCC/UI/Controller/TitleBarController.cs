/*
 * Relays title-bar window actions as events for other code to handle; quitting hands the quit
 * action to subscribed listeners, which decide whether to call it, or runs it directly when none
 * are subscribed.
 */
using System;
using UnityEngine;

namespace DordaTra.LCC.UI.Controller
{
    public class TitleBarController : SingletonMono<TitleBarController>
    {
        public event Action OnSetWindowMaximizedHandler;
        public event Action OnSetWindowMinimizedHandler;
        public event Action<Action> OnQuitAppHandler;

        private void Awake()
        {
            Instance = this;
        }

        public void SetWindowMaximized()
        {
            OnSetWindowMaximizedHandler?.Invoke();
        }

        public void SetWindowMinimized()
        {
            OnSetWindowMinimizedHandler?.Invoke();
        }

        public void TryQuitApp(Action quit)
        {
            if (OnQuitAppHandler != null)
            {
                OnQuitAppHandler.Invoke(quit);
            }
            else
            {
                quit?.Invoke();
            }
        }
    }
}
