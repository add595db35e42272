/*
 * Win32 user32 entry points for system menus, popup menus, posted messages and menu item state,
 * plus a struct that keeps a window's normal-state rectangle, two cursor scale values and a flag
 * for a display change.
 */
namespace WpfStyleableWindow.StyleableWindow
{
    using System;
    using System.Runtime.InteropServices;
    using WindowsNativeSpace;

    internal static class NativeMethods
    {
        /// <summary>
        /// SetLastError lets callers read the Win32 error through Marshal.GetLastWin32Error after a
        /// failed call.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        internal static extern int TrackPopupMenuEx(IntPtr hmenu, uint fuFlags, int x, int y, IntPtr hwnd, IntPtr lptpm);

        [DllImport("user32.dll")]
        internal static extern IntPtr PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        internal static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);
    }


    internal struct WinNormalState
    {
        public WindowsApi.RECT normalStateRect;
        public double lastCursorScale;
        public double startCursorScale;
        public bool isHasDisplayChange;
    }

}
