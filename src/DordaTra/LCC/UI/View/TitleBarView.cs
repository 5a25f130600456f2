/*
 * Implements a custom window title bar. Dragging the bar moves the application window, and the
 * buttons minimize, toggle between maximized and default size, or ask to quit. After every window
 * size or position change made here, LCCCtrlMgr.UpdateFov is called. The maximized state is
 * tracked only in _isMaximized, which the maximize button and the start of a drag both update. The
 * product name image is hidden when the LCC load-complete event fires; that event is subscribed in
 * Start and removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using DordaTra.LCC.App;
using DordaTra.LCC.Localization;
using DordaTra.LCC.UI.Controller;

namespace DordaTra.LCC.UI.View
{
    public class TitleBarView : BaseView
    {
        public const string PATH = "ui/title_bar/title_bar_view";
        
        [SerializeField] private GameObject m_BtnRoot;

        [SerializeField] private EventTrigger m_DragBar;

        [SerializeField] private Button m_MinimizeBtn;
        [SerializeField] private Button m_MaximizeBtn;
        [SerializeField] private Button m_ExitBtn;
        
        [SerializeField] private Image m_ProductNameImg;

        /// <summary>
        /// Set to true only by the maximize button. It is cleared by the restore click or by
        /// starting a drag, and changes made to the window elsewhere do not update it.
        /// </summary>
        private bool _isMaximized;

        public static TitleBarView OpenView()
        {
            return Open<TitleBarView>(PATH, LayerType.UI);
        }

        public override string uiPath => PATH;

        protected override void Awake()
        {
            base.Awake();
        }

        private void Start()
        {
            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler += OnLCCLoadCompleteHandler;
            
            // EventTrigger entries are created at runtime. Each Drag event moves the window and
            // then refreshes the field of view for the new window geometry.
            EventTrigger.Entry dragBoxOnDragEntry = new EventTrigger.Entry()
            {
                eventID = EventTriggerType.Drag,
            };
            dragBoxOnDragEntry.callback.AddListener((data) =>
            {
                ApplicationWindowCustomizeMgr.DragWindow();
                LCCCtrlMgr.Instance.UpdateFov();
            });
            m_DragBar.triggers.Add(dragBoxOnDragEntry);
            
            EventTrigger.Entry dragBoxOnBeginDragEntry = new EventTrigger.Entry()
            {
                eventID = EventTriggerType.BeginDrag,
            };
            // Starting a drag on a maximized window first restores the default size. The mouse x
            // position is rounded to a whole pixel (e.g. 812.6 becomes 813) and passed in for
            // placement. Later Drag events then move the restored window.
            dragBoxOnBeginDragEntry.callback.AddListener((data) =>
            {
                if (_isMaximized)
                {
                    _isMaximized = false;

                    int x = Mathf.RoundToInt(Input.mousePosition.x);
                    
                    ApplicationWindowCustomizeMgr.SetDragDefaultWindow(x);
                    
                    LCCCtrlMgr.Instance.UpdateFov();
                }
            });
            m_DragBar.triggers.Add(dragBoxOnBeginDragEntry);

            m_MinimizeBtn.onClick.AddListener(() =>
            {
                ApplicationWindowCustomizeMgr.SetWindowMinimized();
            });
            
            m_MaximizeBtn.onClick.AddListener(() =>
            {
                // The flag flips only after the window call and the UpdateFov call, so each click
                // alternates between maximize and restore.
                if (!_isMaximized)
                {
                    ApplicationWindowCustomizeMgr.SetWindowMaximized();
                    
                    LCCCtrlMgr.Instance.UpdateFov();

                    _isMaximized = true;
                }
                else
                {
                    ApplicationWindowCustomizeMgr.SetDefaultWindow();
                    
                    LCCCtrlMgr.Instance.UpdateFov();

                    _isMaximized = false;
                }
            });

            m_ExitBtn.onClick.AddListener(() =>
            {
                // Application.Quit is passed as an action rather than called here; TryQuitApp
                // decides whether to invoke it.
                TitleBarController.Instance.TryQuitApp(Application.Quit);
            });
        }

        /// <summary>
        /// The activeInHierarchy check means nothing is done if the image, or one of its parents,
        /// is already inactive.
        /// </summary>
        private void OnLCCLoadCompleteHandler()
        {
            if (m_ProductNameImg.gameObject.activeInHierarchy)
            {
                m_ProductNameImg.gameObject.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler -= OnLCCLoadCompleteHandler;
        }
    }
}
