/*
 * Shows a download or install progress window whose bar and labels another process drives. That
 * process can post messages 1026 to 1030 to this window, which the WndProc hook added in
 * Window_Loaded handles. It can also write an ANSI string into a shared named memory view and
 * signal a named event; a background thread in onRemoteUpdate reads that string as a bar value, an
 * interrupt_ status or end. With showTime, the window also writes the menu header into that view,
 * signals the event itself and counts seconds. The constructor sets language, style and mode
 * label, and onLeave releases the shared handles and ends the application.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Media.Imaging;

namespace ValroTec
{
    public partial class DownLoadProgress : Window
    {
        /// <summary>
        /// Bar modes passed to the constructor and to message 1029; changeLabel treats any value
        /// other than 0 and 2 as the install mode.
        /// </summary>
        public static int BAR_DOWNLOAD_SETUP_MODE = 0;
        public static int BAR_INSTALL_MODE = 1;
        public static int BAR_DOWNLOAD_FILE_MODE = 2;
        /// <summary>
        /// Members take the values 0 to 5 in order. A status travels as INTERRUPT_EVENT followed by
        /// that number, e.g. interrupt_3 for NETWORKS_DISCONNECT.
        /// </summary>
        public enum DownLoadInterrupt { NETWORK_OK , SERVICE_NOT_CONNECT , SERVICE_CHECK_CONNECT , NETWORKS_DISCONNECT , SERVICE_FILE_NO_FOUND , SERVICE_FILE_CHANGE};
        public static string INTERRUPT_EVENT = "interrupt_";

        /// <summary>
        /// Set as DataContext; the window's title text, title colours and font are set through it.
        /// </summary>
        WpfStyleableWindow.StyleableWindow.WinBindingAttr mBindingAttr;
        /// <summary>
        /// Seconds shown in time_count since the last successful notifyDownLoad.
        /// </summary>
        int mSeconds = 0;
        bool mbShowTime = false;
        bool mbWaitObj = false;
        DispatcherTimer mDispatcherTimer = null;
        /// <summary>
        /// Named event, named file mapping and its mapped view. initWaitSingleObject opens them and
        /// onLeave releases them; each stays zero when opening it fails.
        /// </summary>
        IntPtr mhSelectEvent = IntPtr.Zero;
        IntPtr mhMemoryHandle = IntPtr.Zero;
        IntPtr mpBuffer = IntPtr.Zero;
        private LogsSpace.logs mlog = new LogsSpace.logs("DownLoadProgress",true);
        /// <summary>
        /// Current mode, set only by changeLabel; downloadChangeSatusLabel uses it to restore the
        /// normal label after an OK status.
        /// </summary>
        int mBarMode = BAR_DOWNLOAD_SETUP_MODE;
        string mProductName = "";
        private Util.ProjectStyle mStyle = Util.ProjectStyle.HM;
        public DownLoadProgress(bool showTime, bool isWaitObj , int barmode , string interruptStatus , int initBarReport , Util.ProjectStyle style , string productName , string forcelang)
        {
            log("DownLoadProgress");
            InitializeComponent();
            if (style == Util.ProjectStyle.HM)
            {
                if (forcelang.Length == 0)
                {
                    string culture = System.Threading.Thread.CurrentThread.CurrentCulture.ToString();
                    // As in MainWindow, HM shows these systems in English.
                    if (culture.StartsWith("cs-") ||
                        culture.StartsWith("it-") ||
                        culture.StartsWith("pt-") ||
                        culture.StartsWith("nl-") ||
                        culture.StartsWith("tr-"))
                    {
                        forcelang = "en-us";
                    }
                }
            }
            // Runs before changeLabel and downloadChangeSatusLabel, which read every title and
            // label by key from Resources.
            Util.MultiLang.SetLanguageDictionary(this, forcelang);
            mBindingAttr = new WpfStyleableWindow.StyleableWindow.WinBindingAttr(this, bMin: true, bMax: false, bClose: false, bScale: false, bInitWinStyle: true);
            mProductName = productName;
            DataContext = mBindingAttr;
            mBindingAttr.GetScaleResize().setControl(ResizePanel);
            mbShowTime = showTime;
            mbWaitObj = isWaitObj;

            // ROG only swaps the icon. ArmouryCrate sets fixed colours for the title bar, panel,
            // bar and label and a different icon, plus MS P Gothic for a ja- thread culture.
            if (style == Util.ProjectStyle.ROG)
            {
                this.Icon = (ImageSource)FindResource("grid_logo");
            }
            else if (style == Util.ProjectStyle.ArmouryCrate)
            {
                string culture = System.Threading.Thread.CurrentThread.CurrentCulture.ToString();
                if (culture.StartsWith("ja-"))
                {
                    downLoadLabel.FontFamily = new FontFamily("MS P Gothic");
                    mBindingAttr.fm = new FontFamily("MS P Gothic");
                }
                    

                mBindingAttr.WinTitleBackgroundColor = Color.FromRgb(0x22, 0x22, 0x22);
                ResizePanel.Background = new SolidColorBrush(Color.FromRgb(0x22, 0x22, 0x22));
                progress_download.Foreground = new SolidColorBrush(Color.FromRgb(0xBE, 0x17, 0x0B));
                downLoadLabel.Foreground = new SolidColorBrush(Color.FromRgb(0xB7, 0xB7, 0xB7));
                mBindingAttr.WinTitleForegroundColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0xB7, 0xB7, 0xB7));
                this.Icon = new BitmapImage(new Uri("pack://application:,,,/ValroTec;component/image/AC.png"));
            }
            // Must be set before changeLabel, which checks mStyle; otherwise the field would still
            // hold its HM default.
            mStyle = style;
            progress_download.Value = initBarReport;
            changeLabel(barmode);
            // Only the two download modes show a network status. Without one from the caller, the
            // status comes from iTuner.NetworkStatus.IsAvailable as interrupt_3 or interrupt_0 and
            // is applied at once, with init set.
            if ((mBarMode == BAR_DOWNLOAD_SETUP_MODE)  || (mBarMode == BAR_DOWNLOAD_FILE_MODE))
            {
                if (interruptStatus == null)
                {
                    if (!iTuner.NetworkStatus.IsAvailable)
                    {
                        interruptStatus = INTERRUPT_EVENT + (int)DownLoadInterrupt.NETWORKS_DISCONNECT;
                    }
                    else
                    {
                        interruptStatus = INTERRUPT_EVENT + (int)DownLoadInterrupt.NETWORK_OK;
                    }                    
                }   
                interruptMode(interruptStatus, true);
            }
            // Without showTime no timer is created, which also makes notifyDownLoad return at
            // once.
            if (!mbShowTime)
            {
                time_count.Visibility = Visibility.Hidden;
                MenuMain.Visibility = Visibility.Hidden;
            }
            else
            {
                mDispatcherTimer = new DispatcherTimer();
                mDispatcherTimer.Tick += new EventHandler(updateShowTime);
                mDispatcherTimer.Interval = new TimeSpan(0, 0, 1);
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The clicked item's header becomes the menu header, which notifyDownLoad then sends
            // as the selection.
            MenuItem mi = (MenuItem)sender;
            MenuItemHeader.Header = mi.Header;
            notifyDownLoad();
        }

        public void setProductTitleName()
        {
            mBindingAttr.TitleName = changeProductName((string)Resources["title"]);
        }

        private string changeProductName(string msg)
        {
            // When mProductName differs from App.DEFAULT_PRODUCT_NAME, every occurrence of the
            // default name in msg is replaced by it; an equal name returns msg unchanged.
            if (!App.DEFAULT_PRODUCT_NAME.Equals(mProductName))
            {
                msg = msg.Replace(App.DEFAULT_PRODUCT_NAME, mProductName);
            }
            return msg;
        }

        private void changeLabel(int barmode)
        {
            log("changeLabel");
            // ArmouryCrate has its own texts only for the setup download. The file download mode
            // uses the same texts for every style, and the install branch catches every other
            // value.
            if (barmode == BAR_DOWNLOAD_SETUP_MODE)
            {
                mBarMode = BAR_DOWNLOAD_SETUP_MODE;
                if (mStyle == Util.ProjectStyle.ArmouryCrate)
                {
                    mBindingAttr.TitleName = (string)Resources["armourycrate_progressbar_network_downloading_title"];
                    downLoadLabel.Text = (string)Resources["armourycrate_progressbar_network_downloading"];
                }
                else
                {
                    setProductTitleName();
                    downLoadLabel.Text = changeProductName((string)Resources["wait_download_setup_label"]);
                }
            }
            else if (barmode == BAR_DOWNLOAD_FILE_MODE)
            {
                mBindingAttr.TitleName = (string)Resources["normal_download_title"];
                downLoadLabel.Text = (string)Resources["wait_download_normal_label"];
                mBarMode = BAR_DOWNLOAD_FILE_MODE;
            }
            else
            {
                setProductTitleName();
                mBarMode = BAR_INSTALL_MODE;
                downLoadLabel.Text = changeProductName((string)Resources["wait_install_label"]);
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // 1026 sets the bar to lParam and stops the seconds counter at 100. 1027 ends the
            // program, 1028 sends the menu selection, 1029 switches mode and clears the bar, and
            // 1030 shows a DownLoadInterrupt status. handled stays false, so each message still
            // reaches default processing.
            if (msg == 1026)
            {
                int value = (int)lParam;
                progress_download.Value = value;
                if (value==100)
                {
                    if (mDispatcherTimer!= null) mDispatcherTimer.Stop();
                }
            }
            else if (msg == 1027)
            {
                onLeave();
            }
            else if (msg == 1028)
            {
                notifyDownLoad();
            }
            else if (msg == 1029)
            {
                int value = (int)lParam;
                changeLabel(value);
                progress_download.Value = 0;
            }
            else if (msg == 1030)
            {
                int value = (int)lParam;
                downloadChangeSatusLabel(value);
            }

            return IntPtr.Zero;
        }
        private void downloadChangeSatusLabel(int value)
        {
            log("downloadChangeSatusLabel =" + value);
            // NETWORK_OK restores the current mode's title and label through changeLabel.
            if (value == (int)DownLoadInterrupt.NETWORK_OK)
            {
                changeLabel(mBarMode);
            }
            else
            {
                // ArmouryCrate shows one failure title and text for every other status. The other
                // styles keep the title and pick the label by status, leaving it unchanged for an
                // unknown value.
                if (mStyle == Util.ProjectStyle.ArmouryCrate)
                {
                    mBindingAttr.TitleName = (string)Resources["armourycrate_progressbar_network_state_fail_title"];
                    downLoadLabel.Text = (string)Resources["armourycrate_progressbar_network_state_fail_content"];
                }
                else
                {
                    switch (value)
                    {
                        case (int)DownLoadInterrupt.SERVICE_NOT_CONNECT:
                            downLoadLabel.Text = (string)Resources["downalod_interrupt_service_not_found"];
                            break;
                        case (int)DownLoadInterrupt.SERVICE_CHECK_CONNECT:
                            downLoadLabel.Text = (string)Resources["downalod_interrupt_service_check"];
                            break;
                        case (int)DownLoadInterrupt.NETWORKS_DISCONNECT:
                            downLoadLabel.Text = (string)Resources["downalod_interrupt_disconnect"];
                            break;
                        case (int)DownLoadInterrupt.SERVICE_FILE_NO_FOUND:
                            downLoadLabel.Text = (string)Resources["downalod_interrupt_service_file_not_found"];
                            break;
                        case (int)DownLoadInterrupt.SERVICE_FILE_CHANGE:
                            downLoadLabel.Text = (string)Resources["downalod_interrupt_service_file_update"];
                            break;
                        default:
                            break;
                    }
                }
            }
        }
        private void updateShowTime(object sender, EventArgs e)
        {
            // Called once a second while the timer runs.
            mSeconds++;
            time_count.Text = "time: " + mSeconds;
        }
        public void onLeave()
        {
            // The view is unmapped before its mapping handle is closed. Each field is zeroed, so a
            // repeated call skips what is already released.
            if (mpBuffer != IntPtr.Zero)
            {
                WindowsNativeSpace.WindowsApi.UnmapViewOfFile(mpBuffer);
                mpBuffer = IntPtr.Zero;
            }
            if (mhMemoryHandle != IntPtr.Zero)
            {
                WindowsNativeSpace.WindowsApi.CloseHandle(mhMemoryHandle);
                mhMemoryHandle = IntPtr.Zero;
            }
            if (mhSelectEvent != IntPtr.Zero)
            {
                WindowsNativeSpace.WindowsApi.CloseHandle(mhSelectEvent);
                mhSelectEvent = IntPtr.Zero;
            }
            mlog.leave();
            // Ends the whole application with exit code 0.
            Application.Current.Shutdown(0);
        }

        public void notifyDownLoad()
        {
            // mDispatcherTimer is only created when showTime is true; without it (message 1028)
            // there is no selection to pass on.
            if (mDispatcherTimer == null) return;
            // Stops the seconds counter while the selection is passed on; it restarts only if
            // SetEvent succeeds.
            if (mDispatcherTimer.IsEnabled)
            {
                mDispatcherTimer.Stop();
            }

            string strSelect = (string)MenuItemHeader.Header;
            IntPtr strUnmaneged = Marshal.StringToHGlobalAnsi(strSelect);
            // Copies the header's characters with their terminating zero, only into a mapped view;
            // without one, SetEvent below fails on the zero handle and is logged.
            if (mpBuffer != IntPtr.Zero)
            {
                WindowsNativeSpace.WindowsApi.MemCopy(mpBuffer, strUnmaneged, (uint)strSelect.Length + 1);
            }
            Marshal.FreeHGlobal(strUnmaneged);
            if (!WindowsNativeSpace.WindowsApi.SetEvent(mhSelectEvent))
            {
                log("SetEvent fail " + Marshal.GetLastWin32Error());
            }
            else
            {
                // Success restarts timing from zero with an empty bar; on failure the timer stays
                // stopped.
                mSeconds = 0;
                progress_download.Value = 0;
                mDispatcherTimer.Start();
            }
        }

        public void initWaitSingleObject()
        {
            // Opens rather than creates the mapping and the event, so they must already exist.
            // Each step runs only if the previous one succeeded; failures are logged with the last
            // Win32 error and leave the field zero.
            mhMemoryHandle = WindowsNativeSpace.WindowsApi.OpenFileMapping(WindowsNativeSpace.WindowsApi.FILE_MAP_ALL_ACCESS,
                                                                false,
                                                                "Global\\BSP2357_PROGRESSMEMORY");
            if (IntPtr.Zero == mhMemoryHandle)
            {
                log("OpenFileMapping fail " + Marshal.GetLastWin32Error());
            }
            else
            {
                // Maps the first 1024 bytes with full access; notifyDownLoad writes this view and
                // onRemoteUpdate reads it.
                mpBuffer = WindowsNativeSpace.WindowsApi.MapViewOfFile(mhMemoryHandle, WindowsNativeSpace.WindowsApi.FILE_MAP_ALL_ACCESS, 0, 0, 1024);
                if (IntPtr.Zero == mpBuffer)
                {
                    log("MapViewOfFile fail " + Marshal.GetLastWin32Error());
                }
                else
                {
                    uint dwDesiredAccess = 0x1F0003;
                    mhSelectEvent = WindowsNativeSpace.WindowsApi.OpenEvent(
                        dwDesiredAccess,
                        false,
                        "Global\\BSP2357_PROGRESSBAR");
                    if (mhSelectEvent == IntPtr.Zero)
                    {
                        log("OpenEvent fail " + Marshal.GetLastWin32Error());
                    }
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The window handle exists by Loaded, so the hook for messages 1026 to 1030 is added
            // here, not in the constructor.
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            HwndSource.FromHwnd(hwnd).AddHook(new HwndSourceHook(WndProc));

            // The shared objects are needed either to listen (mbWaitObj) or to send the selection
            // (mbShowTime).
            if (mbWaitObj || mbShowTime)
            {
                initWaitSingleObject();
            }

            if (mbWaitObj)
            {
                // The listener starts only when both the event and the view opened.
                if ((mhSelectEvent != IntPtr.Zero) && (mpBuffer != IntPtr.Zero))
                {
                    // Background thread: it blocks on the event with no timeout, so it must not keep
                    // the process alive after Shutdown.
                    Thread th1 = new Thread(onRemoteUpdate);
                    th1.IsBackground = true;
                    th1.Start();
                }
            }

            if (mbShowTime)
            {
                // With showTime, the menu's initial header is sent once at load.
                notifyDownLoad();
            }
        }

        public bool IsNumber(string s)
        {
            // True when every character is a digit, so the empty string passes too; a sign or
            // space fails.
            foreach (char c in s)
            {
                if (!Char.IsDigit(c))
                    return false;
            }
            return true;
        }

        public void interruptMode(string interrupt, bool init)
        {
            // Drops the first INTERRUPT_EVENT.Length characters without checking them and parses
            // the rest, so interrupt_4 gives 4. A string no longer than the prefix is ignored, and
            // int.Parse throws on non-digits.
            if (interrupt.Length > INTERRUPT_EVENT.Length)
            {
                string strStatus = interrupt.Substring(INTERRUPT_EVENT.Length);
                log("enter strStatus=" + strStatus);
                int status = int.Parse(strStatus);
                // The constructor passes true and is already on the UI thread. The listener thread
                // passes false, so the label change is queued to the dispatcher.
                if (init)
                {
                    downloadChangeSatusLabel(status);
                }
                else
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        downloadChangeSatusLabel(status);
                    }));
                }
            }
        }

        private void onRemoteUpdate()
        {
            // Any exception in the loop, such as one from int.Parse in interruptMode, is swallowed
            // and ends the listener thread silently.
            try
            {
                while (true)
                {
                    uint waitVal;
                    log("before WaitForSingleObject");
                    // Blocks with no timeout. A result of 0 means the event was signalled; any
                    // other result breaks the loop and ends the thread.
                    waitVal = WindowsNativeSpace.WindowsApi.WaitForSingleObject(mhSelectEvent, uint.MaxValue);
                    if (0 == waitVal)
                    {
                        // Reads the view up to its first zero byte as ANSI text.
                        string strData = Marshal.PtrToStringAnsi(mpBuffer);
                        log("after WaitForSingleObject " + strData);
                        if (strData.Length == 0)
                        {
                            log("length 0 no input");
                            continue;
                        }
                        log("enter INTERRUPT_EVENT dd3");
                        // Checked in order: end stops the listener, text containing interrupt_ is
                        // a status, and digit-only text is a bar value. Anything else is ignored.
                        if (strData == "end")
                        {
                            return;
                        }
                        else if (strData.Contains(INTERRUPT_EVENT))
                        {
                            log("enter INTERRUPT_EVENT");
                            interruptMode(strData,false);
                        }
                        else
                        {
                            if (IsNumber(strData))
                            {
                                // The progress control belongs to the UI thread, so parsing and
                                // setting the value are queued through the dispatcher.
                                this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    int value = int.Parse(strData);
                                    progress_download.Value = value;
                                }));
                            }
                        }
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public void log(string msg)
        {
            mlog.log(msg);
        }
    }
}
