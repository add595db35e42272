/*
 * Opens a window's system menu at a screen point and posts the chosen command back to the window
 * as WM_SYSCOMMAND.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace WpfStyleableWindow.StyleableWindow
{
    public static class SystemMenuManager
    {
        public static void ShowMenu(System.Windows.Window targetWindow, Point menuLocation)
        {
            if (targetWindow == null) throw new ArgumentNullException("TargetWindow is null.");
            int xLocation;
            int yLocation;
            // Coordinates outside the int range fall back to 0,0.
            try
            {
                xLocation = Convert.ToInt32(menuLocation.X);
                yLocation = Convert.ToInt32(menuLocation.Y);
            }
            catch (OverflowException)
            {
                xLocation = 0;
                yLocation = 0;
            }

            // WM_SYSCOMMAND = 0x0112 =274
            const uint WM_SYSCOMMAND = 0x0112;
            // Get the value of TrackPopupMenuEx flags
            const uint TPM_RETURNCMD = 0x0100;
            // TPM_RETURNCMD makes TrackPopupMenuEx return the chosen command id, 0 if the menu is
            // dismissed, instead of sending it.
            const uint TPM_LEFTALIGN = 0x0000;

            IntPtr hwnd = new WindowInteropHelper(targetWindow).Handle;
            IntPtr HMENU = NativeMethods.GetSystemMenu(hwnd, false);

            int result = NativeMethods.TrackPopupMenuEx(HMENU, TPM_LEFTALIGN | TPM_RETURNCMD, xLocation, yLocation, hwnd, IntPtr.Zero);

            // No command for the menu execute
            if (result == 0) return;

            // The window then handles the command as if it had been picked from its own menu.
            NativeMethods.PostMessage(hwnd, WM_SYSCOMMAND, new IntPtr(result), IntPtr.Zero);
        }
    }
}
