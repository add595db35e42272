/*
 * Shows a small window at the bottom-right corner of the screen work area once the Windows taskbar
 * window can be found, and ends the application with one of two exit codes chosen by its buttons.
 * The constructor starts a one-second DispatcherTimer but does not show the window. Each tick
 * looks for the taskbar, and a few ticks after first finding it the tick shows the window, stops
 * the timer and places it. After loading, the window also moves back to the corner on every
 * user-preference change Windows reports.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Interop;

namespace ValroTec
{
    public partial class ArmouryWinMainDriver : Window
    {
        private LogsSpace.logs mlog = new LogsSpace.logs("ArmouryWinMainDriver");
        DispatcherTimer dispatcherTimer;
        /// <summary>
        /// Ticks counted since the timer started.
        /// </summary>
        int mWaitTime = 0;
        /// <summary>
        /// Tick count from which the window may be shown: -1 until the taskbar is first seen, then
        /// fixed.
        /// </summary>
        int mMaxWait = -1;
        public ArmouryWinMainDriver(bool isFirst, string forcelang)
        {
            log("isFirst=" + isFirst);
            // Only logs whether the taskbar window exists now; the result changes nothing that
            // follows.
            IntPtr hShellWidget = WindowsNativeSpace.WindowsApi.FindWindow("Shell_TrayWnd", "");
            if (hShellWidget == IntPtr.Zero)
            {
                log("Shell_TrayWnd init zero");
            }
            else
            {
                log("Shell_TrayWnd exist");
            }

            // The timer uses this thread's dispatcher, so its first tick cannot run before this
            // constructor returns, even though it starts before InitializeComponent.
            this.dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            this.dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            this.dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
            this.dispatcherTimer.Start();
            InitializeComponent();
            log("after InitializeComponent");
            Util.MultiLang.SetLanguageDictionary(this, forcelang);

            // The font follows the thread culture, not forcelang, so a forced language leaves it
            // unchanged: a ja- culture gets MS P Gothic on the title, content and both buttons.
            string culture = System.Threading.Thread.CurrentThread.CurrentCulture.ToString();
            if (culture.StartsWith("ja-"))
            {
                Title_WinMainDriver.FontFamily = new FontFamily("MS P Gothic");
                Content_WinMainDriver.FontFamily = new FontFamily("MS P Gothic");
                btn_yes.FontFamily = new FontFamily("MS P Gothic");
                btn_no.FontFamily = new FontFamily("MS P Gothic");
            }
        }
        private void eulainstall(object sender, RoutedEventArgs e)
        {
            // Ends the whole application with MainWindow.EXIT_CODE_INSTALL as the process exit
            // code.
            Application.Current.Shutdown(MainWindow.EXIT_CODE_INSTALL);
        }
        private void eulacancel(object sender, RoutedEventArgs e)
        {
            // Ends the whole application with MainWindow.EXIT_CODE_NEVER_REMINDER as the exit
            // code.
            Application.Current.Shutdown(MainWindow.EXIT_CODE_NEVER_REMINDER);
        }
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Example: the taskbar first seen on tick 2 sets mMaxWait to 5, and ticks 3 and 4 only
            // log. Tick 5 shows the window if the taskbar is still there; otherwise a later tick
            // that finds it does. A tick without the taskbar only logs.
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
            // Moves the window only if it fits inside the work area both ways. For example, a work
            // area ending at 1920 by 1040 and a 400 by 200 window give Left 1520 and Top 840;
            // otherwise the current position stays.
            if ((rect.Right - Width > 0) && (rect.Bottom - Height > 0))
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

            // From here on, each user-preference change re-anchors the window to the work area's
            // bottom-right corner.
            Microsoft.Win32.SystemEvents.UserPreferenceChanging += new Microsoft.Win32.UserPreferenceChangingEventHandler(SystemEvents_UserPreferenceChanging);
        }
        public void SystemEvents_UserPreferenceChanging(object sender, Microsoft.Win32.UserPreferenceChangingEventArgs e)
        {
            // Unlike setPosition, this has no fit check, so a window larger than the work area
            // gets a negative Left or Top.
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
