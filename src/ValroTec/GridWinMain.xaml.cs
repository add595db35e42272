/*
 * Shows a window once the Windows taskbar window has been found for a few seconds, then keeps it
 * at the bottom-right of the work area; its two buttons end the application with different exit
 * codes. The constructor starts a one-second DispatcherTimer but does not show the window. The
 * tick handler counts ticks, sets a deadline three ticks after the taskbar first appears, and
 * shows, stops and positions on the first later tick that still finds it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Interop;

namespace ValroTec
{
    public partial class GridWinMain : Window
    {
        private LogsSpace.logs mlog = new LogsSpace.logs("GridWinMain");
        DispatcherTimer dispatcherTimer;
        /// <summary>
        /// Timer ticks so far.
        /// </summary>
        int mWaitTime = 0;
        /// <summary>
        /// Tick count from which the window may be shown; -1 means the taskbar has not yet been
        /// seen.
        /// </summary>
        int mMaxWait = -1;
        public GridWinMain(bool isFirst, string forcelang)
        {
            log("isFirst=" + isFirst);
            // Logs only; whether the taskbar exists now does not change the start-up path.
            IntPtr hShellWidget = WindowsNativeSpace.WindowsApi.FindWindow("Shell_TrayWnd", "");
            if (hShellWidget == IntPtr.Zero)
            {
                log("Shell_TrayWnd init zero");
            }
            else
            {
                log("Shell_TrayWnd exist");
            }

            // The timer ticks on this thread's dispatcher, so no tick can run before
            // InitializeComponent and the constructor finish.
            this.dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            this.dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            this.dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
            this.dispatcherTimer.Start();
            InitializeComponent();
            log("after InitializeComponent");
            Util.MultiLang.SetLanguageDictionary(this, forcelang);
        }
        private void eulainstall(object sender, RoutedEventArgs e)
        {
            // Ends the application with MainWindow.EXIT_CODE_INSTALL as the exit code.
            Application.Current.Shutdown(MainWindow.EXIT_CODE_INSTALL);
        }
        private void eulacancel(object sender, RoutedEventArgs e)
        {
            // Ends the application with MainWindow.EXIT_CODE_NEVER_REMINDER as the exit code.
            Application.Current.Shutdown(MainWindow.EXIT_CODE_NEVER_REMINDER);
        }
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Example: the taskbar first seen on tick 1 gives mMaxWait 4, and tick 4 or the first
            // later tick that sees it shows the window. Ticks without the taskbar only log and do
            // not move the deadline.
            mWaitTime++;

            IntPtr hShellWidget = WindowsNativeSpace.WindowsApi.FindWindow("Shell_TrayWnd", "");
            if (hShellWidget == IntPtr.Zero)
            {
                log("Shell_TrayWnd zero" + mWaitTime);
            }
            else
            {
                log("Shell_TrayWnd mMaxWait" + mMaxWait + ",mWaitTime=" + mWaitTime);
                if (mMaxWait == -1)
                {
                    mMaxWait = mWaitTime + 3;
                }
                else
                {
                    // The first tick at or past the deadline that sees the taskbar shows it.
                    if (mWaitTime >= mMaxWait)
                    {
                        this.Show();
                        this.dispatcherTimer.Stop();
                        setPosition();
                    }
                }
            }
        }
        private void setPosition()
        {
            Rect rect = SystemParameters.WorkArea;
            log("Right = " + rect.Right + ",Bottom = " + rect.Bottom + ",Width=" + Width + ",Height=" + Height);
            // Positions only when the window fits in both directions. A work area of 1366 by 728
            // with a 300 by 150 window gives Left 1066 and Top 578; otherwise the position is left
            // alone.
            if ((rect.Right - Width>0) && (rect.Bottom - Height>0))
            {
                log("enter");
                this.Left = rect.Right - Width;
                this.Top = rect.Bottom - Height;
            }
        }
        private void WinLoad(object sender, RoutedEventArgs e)
        {
            log("WinLoad");
            IntPtr hShellWidget = WindowsNativeSpace.WindowsApi.FindWindow("Shell_TrayWnd", "");
            if (hShellWidget == IntPtr.Zero)
            {
                log("Shell_TrayWnd zero");
            }
            else
            {
                log("Shell_TrayWnd exist");
            }

            // Every later user-preference change re-anchors the window to the work area's corner.
            Microsoft.Win32.SystemEvents.UserPreferenceChanging += new Microsoft.Win32.UserPreferenceChangingEventHandler(SystemEvents_UserPreferenceChanging);
        }
        public void SystemEvents_UserPreferenceChanging(object sender, Microsoft.Win32.UserPreferenceChangingEventArgs e)
        {
            // No fit check here, unlike setPosition, so an oversized window gets a negative Left
            // or Top.
            Rect rect = SystemParameters.WorkArea;
            this.Left = rect.Right - this.Width;
            this.Top = rect.Bottom - this.Height;
        }
        public void log(string msg)
        {
            mlog.log(msg);
        }
    }
}
