/*
 * Shows a popup only once the shell taskbar window exists, then puts it in the bottom-right corner
 * of the work area. The constructor starts a one-second timer. Each tick looks for the taskbar,
 * and once it is found the window waits three more ticks before it shows itself, stops the timer
 * and places itself. After loading, the window also moves back to the bottom-right corner whenever
 * a user preference change is signalled. Its two click handlers end the application with different
 * exit codes.
 */
using System;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using LogsSpace;
using WindowsNativeSpace;
using ValroTec.Util;

namespace ValroTec
{
    public partial class ArmouryCrateWinMain : Window
    {
        private logs mlog = new logs("ArmouryCrateWinMain", false);
        private DispatcherTimer dispatcherTimer = null;

        /// <summary>
        /// mWaitTime counts every timer tick since construction. mMaxWait stays -1 until the
        /// taskbar is first seen, and then holds the tick on which the window is shown.
        /// </summary>
        private int mWaitTime = 0;
        private int mMaxWait = -1;

        public ArmouryCrateWinMain(bool isFirst, String forcelang)
        {
            
            log("isFirst=" + isFirst.ToString());


            IntPtr taskBarHandle = WindowsApi.FindWindow("Shell_TrayWnd", "");

            if (taskBarHandle == IntPtr.Zero)
            {
                log("Shell_TrayWnd init zero");
            }
            else
            {
                log("Shell_TrayWnd exist");
            }


                // This DispatcherTimer ticks on the dispatcher thread, so no tick can run before
                // this constructor returns, even though the timer starts before
                // InitializeComponent.
                dispatcherTimer = new DispatcherTimer();
                dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
                dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
                dispatcherTimer.Start();


                this.InitializeComponent();
                log("after InitializeComponent");

                MultiLang.SetLanguageDictionary(this, forcelang);
                String culture = System.Threading.Thread.CurrentThread.CurrentCulture.ToString();
                // Culture names beginning with "ja-" switch the title, the content and both
                // buttons to the "MS P Gothic" font.
                if (culture.StartsWith("ja-"))
                {
                    this.Title_WinMain.FontFamily = new System.Windows.Media.FontFamily("MS P Gothic");
                    this.Content_WinMain.FontFamily = new System.Windows.Media.FontFamily("MS P Gothic");
                    this.btn_yes.FontFamily = new System.Windows.Media.FontFamily("MS P Gothic");
                    this.btn_no.FontFamily = new System.Windows.Media.FontFamily("MS P Gothic");
                }

        }


        private void eulainstall(object sender, RoutedEventArgs e)
        {
            // Ends the whole application, and the process returns this exit code.
            App.Current.Shutdown(MainWindow.EXIT_CODE_INSTALL);
        }

        private void eulacancel(object sender, RoutedEventArgs e)
        {
            // Ends the application with a different exit code from the install handler, so the
            // launcher can tell the two choices apart.
            App.Current.Shutdown(MainWindow.EXIT_CODE_NEVER_REMINDER);

        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            mWaitTime++;

            IntPtr taskBarHandle = WindowsApi.FindWindow("Shell_TrayWnd", "");

            if (taskBarHandle == IntPtr.Zero)
            {
                log("Shell_TrayWnd zero" + mWaitTime);
            }
            else
            {
                log("Shell_TrayWnd mMaxWait" + mMaxWait + ",mWaitTime=" + mWaitTime );

                // The first tick that finds the taskbar sets the deadline three ticks ahead. For
                // example, found on tick 2 gives mMaxWait 5, so the window shows on tick 5. Ticks
                // that miss the taskbar still advance mWaitTime but never reach the deadline
                // check.
                if (mMaxWait == -1)
                {
                    mMaxWait = mWaitTime + 3;
                    return;
                }
              
                if (mWaitTime >= mMaxWait)
                {
                    // Show runs once, because the timer stops right after it. The window is shown
                    // first and then positioned.
                    Show();
                    dispatcherTimer.Stop();

                    setPosition();
                }
            }

        }

        private void setPosition()
        {
            Rect workArea = SystemParameters.WorkArea;

            log("Right = " + workArea.Right + ",Bottom = " + workArea.Bottom + ",Width="+ this.Width + ",Height=" + this.Height);
            // The window only moves if it fits inside the work area on both axes. For example,
            // with Right 1920 and Width 400, Left becomes 1520. If it doesn't fit, the window
            // stays where it is.
            if (workArea.Right - this.Width > 0 && workArea.Bottom - this.Height > 0)
            {
                log("enter");
                this.Left = (workArea.Right - this.Width);
                this.Top = (workArea.Bottom - this.Height);
            }
            

        }

        void WinLoad(object sender, RoutedEventArgs e)
        {
            log("WinLoad");

            IntPtr taskBarHandle = WindowsApi.FindWindow("Shell_TrayWnd", "");

            if (taskBarHandle == IntPtr.Zero)
            {
                log("Shell_TrayWnd zero");
            }
            else
            {
                log("Shell_TrayWnd exist");
            }


            SystemEvents.UserPreferenceChanging += new Microsoft.Win32.UserPreferenceChangingEventHandler(this.SystemEvents_UserPreferenceChanging);
        }


        /// <summary>
        /// Unlike setPosition, this has no fit check, so a window larger than the work area gets a
        /// negative Left or Top.
        /// </summary>
        public void SystemEvents_UserPreferenceChanging(object sender, UserPreferenceChangingEventArgs e)
        {

            Rect workArea = SystemParameters.WorkArea;
            this.Left = (workArea.Right - this.Width);
            this.Top = (workArea.Bottom - this.Height);
        }





        public void log(string msg)
        {
            // Messages go to the logger created with the "ArmouryCrateWinMain" tag.
            mlog.log(msg);
        }

    }
}
