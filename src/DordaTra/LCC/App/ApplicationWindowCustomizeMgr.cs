using UnityEngine;

using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Debug = UnityEngine.Debug;

namespace DordaTra.LCC.App
{
    public class ApplicationWindowCustomizeMgr : MonoBehaviour
    {
        /// <summary>  
        /// 显示最小化窗口  
        /// </summary>  
        private const int CMD_SHOW_MINIMIZED = 2;
        /// <summary>  
        /// 显示最大化窗口  
        /// </summary>  
        private const int CMD_SHOW_MAXIMIZED = 3;

        private const int GWL_STYLE = -16;
        private const int WS_BORDER = 1;          // window with border
        private const int WS_CAPTION = 0x00C00000;     //with caption
        private const int WS_POPUP = 0x800000;       //pop

        private const int SWP_NOSIZE = 0x0001;
        private const int SWP_NOMOVE = 0x0002;
        private const int SWP_SHOW_WINDOW = 0x40;

        /// <summary>
        /// 获取窗口句柄
        /// </summary>
        private static IntPtr _windowHandle;

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll")]
        private static extern bool ShowWindow(System.IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// 设置窗口外观
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// 获取窗口外观
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        /// <summary>
        /// 窗口移动
        /// The function changes the position and dimensions of the specified child,
        /// pop-up, or top-level window.Child, pop-up, and top-level windows are
        /// measured relative to the top-left corner of the screen.
        /// To change the position of a child window,use the
        /// ScreenToClient function to convert client coordinates to
        /// screen coordinates
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int Width, int Height, int Flags);

        // get window rect related struct and member func
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>  
        /// 释放鼠标时将调用此方法  
        /// </summary>  
        /// <returns>释放操作是否成功</returns>  
        [DllImport("user32.dll")]
        private static extern bool ReleaseCapture();
        /// <summary>  
        /// 向一个窗口或者控件发送指定的消息  
        /// </summary>  
        /// <param name="hWnd"></param>  
        /// <param name="wMsg"></param>  
        /// <param name="wParam"></param>  
        /// <param name="lParam"></param>  
        /// <returns></returns>  
        [DllImport("user32.dll")]
        private static extern bool SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        /// <summary>  
        /// 获取窗口句柄  
        /// </summary>  
        /// <param name="name">类名，object type name, 用于获取taskbar相关类型</param>  
        /// <param name="npt">窗口名, object name, 用于获取Start Active Taskbar相关信息</param>  
        /// <returns></returns>  
        [DllImport("user32.dll")]
        private static extern IntPtr FindWindow(string name, int npt);
        [DllImport("user32.dll")]
        private static extern IntPtr GetWindowRect(IntPtr hWnd, ref RECT lpRect);
        [DllImport("user32.dll")]
        private static extern IntPtr GetActiveWindow();

        // 屏幕分辨率初始化数据
        private const int DEFAULT_WIN_WIDTH = 1920;
        private const int DEFAULT_WIN_HEIGHT = 1080;
        static int screenWidth = 1920;
        static int previousWinPosX = 960;
        static int previousWinPosY = 540;

        /// <summary>
        /// Runs before the first scene loads so the window is restyled before any view appears.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Init()
        {
            // 初始化窗口句柄数据
            _windowHandle = Process.GetCurrentProcess().MainWindowHandle;

            // 设置为无边框窗口
            SetWindowBorderless();
        }

        public static RECT GetCurrentWindowRect()
        {
            RECT rect = new RECT();
            GetWindowRect(_windowHandle, ref rect);
            return rect;
        }

        public static void UpdateWindowPos()
        {
            RECT rect = new RECT();
            GetWindowRect(_windowHandle, ref rect);
            previousWinPosX = rect.Left;
            previousWinPosY = rect.Top;
        }

        public static void SetDefaultWindow()
        {
            // add windows border
            SetWindowLong(ApplicationWindowCustomizeMgr._windowHandle, GWL_STYLE, WS_BORDER);
            // set Unity window specified position as default size
            SetWindowPos(ApplicationWindowCustomizeMgr._windowHandle, new System.IntPtr(0), previousWinPosX, previousWinPosY, DEFAULT_WIN_WIDTH, DEFAULT_WIN_HEIGHT, SWP_SHOW_WINDOW);
        }
        public static void SetDragDefaultWindow(int mouseX)
        {

            UpdateWindowPos();

            // Keeps the cursor at the same relative spot on the narrower window: with screen 3840
            // and mouseX 1920, ratio 0.5 gives xOffset 1920 - 960 = 960.
            float mouseRatio = (float)mouseX / (float)screenWidth;
            int xOffset = mouseX - (Mathf.RoundToInt(mouseRatio * DEFAULT_WIN_WIDTH));

            // add windows border
            SetWindowLong(ApplicationWindowCustomizeMgr._windowHandle, GWL_STYLE, WS_BORDER);
            // set Unity window specified position as default size
            SetWindowPos(ApplicationWindowCustomizeMgr._windowHandle, new System.IntPtr(0), previousWinPosX + xOffset, 0, DEFAULT_WIN_WIDTH, DEFAULT_WIN_HEIGHT, SWP_SHOW_WINDOW);
        }

        /// <summary>
        /// 隐藏windows外边框
        /// </summary>
        public static void HideWindowCaption()
        {
            //GetWindowLong函数  得到窗口属性
            int oldWinStyle = GetWindowLong(_windowHandle, GWL_STYLE);
            //~ 按位求反运算符 清零
            oldWinStyle &= ~WS_CAPTION;
            SetWindowLong(_windowHandle, GWL_STYLE, oldWinStyle);
        }

        /// <summary>  
        /// 窗口移动  
        /// </summary>  
        public static void DragWindow()
        {
            // Capture must be released first or the system drag message does not take over the
            // mouse.
            ReleaseCapture();
            // 0xA1 is the non-client left-button-down message and 0x2 the caption hit-test, so the
            // system starts a window drag; 0x0202 then sends left-button-up.
            SendMessage(_windowHandle, 0xA1, 0x2, 0);
            SendMessage(_windowHandle, 0x0202, 0, 0);
        }
        /// <summary>  
        /// 获取windows任务栏的高度  
        /// </summary>  
        /// <returns>返回任务栏高度</returns>  
        public static int GetTaskbarHeight()
        {
            //获取windows任务栏的句柄  
            IntPtr hwnd = FindWindow("Shell_TrayWnd", 0);
            RECT taskbarRect = new RECT();//返回的是RECT结构体  

            GetWindowRect(hwnd, ref taskbarRect);//得到任务栏矩阵  
            return taskbarRect.Bottom - taskbarRect.Top;
        }

        public static void SetWindowBorderless()
        {
            int currSelectedWinWidth = Screen.width;
            int currSelectedWinHeight = Screen.height;

            Resolution[] resolutions = Screen.resolutions;
            // Uses the last entry of Screen.resolutions as the screen size; an empty list would
            // throw.
            Resolution resolution = resolutions[resolutions.Length - 1];

            // calculate x and y position
            int x = (resolution.width - currSelectedWinWidth) / 2;
            int y = (resolution.height - currSelectedWinHeight) / 2;

            // Saved for SetDragDefaultWindow's cursor-ratio math and for restoring the position.
            screenWidth = resolution.width;
            previousWinPosX = x;
            previousWinPosY = y;

            // remove windows border
            SetWindowLong(_windowHandle, GWL_STYLE, WS_BORDER);

            // set Unity window specified position as default size
            SetWindowPos(_windowHandle, new System.IntPtr(0), x, y, currSelectedWinWidth, currSelectedWinHeight, SWP_SHOW_WINDOW);
        }

        /// <summary>  
        /// 最小化窗口  
        /// </summary>  
        public static void SetWindowMinimized()
        {
            // Acts on the foreground window rather than the cached handle.
            ShowWindow(GetForegroundWindow(), CMD_SHOW_MINIMIZED);
        }

        /// <summary>  
        /// 最大化窗口  
        /// </summary>  
        public static void SetWindowMaximized()
        {
            // The position is saved before maximizing so SetDefaultWindow can restore it.
            UpdateWindowPos();

            ShowWindow(_windowHandle, CMD_SHOW_MAXIMIZED);
        }
    }
}
