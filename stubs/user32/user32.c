/* user32.dll stand-in: keeps the one program window's style, rect and show state; the taskbar is a fixed strip. */
#include <stdint.h>
#include <string.h>

typedef struct { int left, top, right, bottom; } RECT;

enum { MAIN_WINDOW = 1, TASKBAR = 2, SCREEN_W = 1920, SCREEN_H = 1080, TASKBAR_H = 40 };
enum { SW_HIDE = 0, SW_SHOWNORMAL = 1, SW_SHOWMINIMIZED = 2, SW_SHOWMAXIMIZED = 3, SW_RESTORE = 9 };
enum { GWL_STYLE = -16, SWP_NOSIZE = 0x1, SWP_NOMOVE = 0x2, SWP_SHOWWINDOW = 0x40, SWP_HIDEWINDOW = 0x80 };

static int style = 0x16CF0000; /* WS_VISIBLE | WS_OVERLAPPEDWINDOW | WS_CLIPCHILDREN | WS_CLIPSIBLINGS */
static RECT rect = { 0, 0, SCREEN_W, SCREEN_H };
static RECT normalRect = { 0, 0, SCREEN_W, SCREEN_H };
static int showState = SW_SHOWNORMAL;

/* The program's own handle is 0 here (no main window handle on this machine), so 0 is the program window too. */
static int isMain(intptr_t hWnd) { return hWnd == 0 || hWnd == MAIN_WINDOW; }

intptr_t GetForegroundWindow(void) { return MAIN_WINDOW; }

intptr_t GetActiveWindow(void) { return MAIN_WINDOW; }

intptr_t FindWindow(const char *className, int windowName)
{
    return className && strcmp(className, "Shell_TrayWnd") == 0 ? TASKBAR : 0;
}

int GetWindowLong(intptr_t hWnd, int index) { return isMain(hWnd) && index == GWL_STYLE ? style : 0; }

int SetWindowLong(intptr_t hWnd, int index, int value)
{
    if (!isMain(hWnd) || index != GWL_STYLE) return 0;
    int old = style;
    style = value;
    return old;
}

int SetWindowPos(intptr_t hWnd, intptr_t insertAfter, int x, int y, int width, int height, int flags)
{
    if (!isMain(hWnd)) return 0;
    int w = rect.right - rect.left, h = rect.bottom - rect.top;
    if (!(flags & SWP_NOMOVE)) { rect.left = x; rect.top = y; }
    if (!(flags & SWP_NOSIZE)) { w = width; h = height; }
    rect.right = rect.left + w;
    rect.bottom = rect.top + h;
    normalRect = rect;
    if (flags & SWP_SHOWWINDOW) showState = SW_SHOWNORMAL;
    if (flags & SWP_HIDEWINDOW) showState = SW_HIDE;
    return 1;
}

/* Returns whether the window was visible before. */
int ShowWindow(intptr_t hWnd, int cmdShow)
{
    if (!isMain(hWnd)) return 0;
    int wasVisible = showState != SW_HIDE;
    if (showState == SW_SHOWNORMAL) normalRect = rect;
    switch (cmdShow)
    {
        case SW_SHOWMAXIMIZED:
            rect.left = 0; rect.top = 0; rect.right = SCREEN_W; rect.bottom = SCREEN_H - TASKBAR_H;
            break;
        case SW_SHOWNORMAL:
        case SW_RESTORE:
            rect = normalRect;
            cmdShow = SW_SHOWNORMAL;
            break;
    }
    showState = cmdShow;
    return wasVisible;
}

intptr_t GetWindowRect(intptr_t hWnd, RECT *out)
{
    if (!out) return 0;
    if (hWnd == TASKBAR) { RECT bar = { 0, SCREEN_H - TASKBAR_H, SCREEN_W, SCREEN_H }; *out = bar; return 1; }
    if (!isMain(hWnd)) return 0;
    *out = rect;
    return 1;
}

int ReleaseCapture(void) { return 1; }

/* Window messages (the title bar's drag: 0xA1, then 0x202) are taken and move nothing. */
int SendMessage(intptr_t hWnd, int msg, int wParam, int lParam) { return 0; }
