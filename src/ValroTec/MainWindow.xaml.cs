/*
 * Hosts the license window of a driver auto-update manager that mostly lives in the tray. It shows
 * a license text and enables install only after a checkbox is ticked. Each user choice ends the
 * whole process with its own exit code. The constructor picks language, title and icon from
 * ProjectStyle. When isFirst is true, it starts a once-per-second redraw countdown and
 * Window_Loaded adds the tray icon; otherwise the tray icon is added one second later. Closing
 * only hides the window, the tray reopens it, any interaction calls closeTimer, and a custom
 * window message seen in WndProc forces a repaint.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Windows.Input;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using Forms = System.Windows.Forms;
using System.Globalization;
using System.Collections.Generic;
using iTuner;
using WindowsNativeSpace;
using ValroTec.Util;
using StyleableWindow = WpfStyleableWindow.StyleableWindow;

namespace ValroTec
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Tray icon built in setNotify; its left click and its Open menu item are how a hidden
        /// window is shown again.
        /// </summary>
        Forms.NotifyIcon mNotifyIcon;

        //不能取0，優留給其他使用
        public const int EXIT_CODE_INSTALL = 0x5555;
        /// <summary>
        /// Every exit path passes one of these to Application.Shutdown, so the exit code tells
        /// which choice ended the process: install 0x5555, tray Exit 0x5556, never remind 0x5557.
        /// </summary>
        public const int EXIT_CODE_LOGON_RESTART = 0x5556;
        public const int EXIT_CODE_NEVER_REMINDER = 0x5557;

        /// <summary>
        /// Serves as DataContext, holding the title shown by the window and the scale-resize helper
        /// that WndProc queries.
        /// </summary>
        private StyleableWindow.WinBindingAttr mBindingAttr;

        private ProjectStyle mProjectStyle = ProjectStyle.HM;

        public bool startHide = false;

        /// <summary>
        /// Single logger shared with the scale-resize helper and used by log().
        /// </summary>
        private LogsSpace.logs mlog = new LogsSpace.logs("BriveriaCheckDownLoadWindow", false);

        public MainWindow(bool isFirst, ProjectStyle projectStyle)
        {
            InitializeComponent();
            String forceLang = "";
            log("enter MainWindow");
            // For HM, Czech, Italian, Portuguese, Dutch and Turkish cultures are forced to English
            // even though MultiLang has dictionaries for them: it-IT gives forceLang "en-us",
            // which matches no prefix in SetLanguageDictionary and falls through to en-US.
            if (projectStyle == ProjectStyle.HM)
            {
                string str = Thread.CurrentThread.CurrentCulture.ToString();
                if (str.StartsWith("cs-") || str.StartsWith("it-") || str.StartsWith("pt-")
                    || str.StartsWith("nl-") || str.StartsWith("tr-"))
                {
                    forceLang = "en-us";
                }
            }
            // Must run before the Resources["title"] lookup below, because the strings come from
            // this merged dictionary.
            MultiLang.SetLanguageDictionary(this, forceLang);

            log("after  MainWindow Language");
            this.mBindingAttr = new StyleableWindow.WinBindingAttr(this);
            this.DataContext = this.mBindingAttr;
            this.mBindingAttr.TitleName = (String)Resources["title"];
            this.mBindingAttr.GetScaleResize().setControl(ResizePanel);
            this.mBindingAttr.GetScaleResize().setLog(this.mlog);

            this.mProjectStyle = projectStyle;
            // HM keeps the XAML icon and the localized title; ROG and ArmouryCrate override both
            // with fixed English titles.
            if (projectStyle == ProjectStyle.ROG)
            {
                Icon = FindResource("grid_logo") as ImageSource;
                this.mBindingAttr.TitleName = "BRIVERIA Grid driver auto-update manager";
            }
            else if (projectStyle == ProjectStyle.ArmouryCrate)
            {
                Icon = new BitmapImage(new Uri("pack://application:,,,/ValroTec;component/image/AC.png"));
                this.mBindingAttr.TitleName = "BRIVERIA Armoury Crate driver auto-update manager";
            }

            log("after MainWindow binding");

            this.mbFirst = isFirst;
            // A non-first window adds its tray icon from dispatcherTimer_Tick; the first window
            // adds it in Window_Loaded instead, so each window creates one tray icon.
            if (!isFirst)
            {
                var dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
                dispatcherTimer.Tick += new System.EventHandler(dispatcherTimer_Tick);
                dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
                dispatcherTimer.Start();
            }
            else
            {
                // The first instance counts redraw_win ticks until closeTimer stops them.
                mDispatcherTimer = new System.Windows.Threading.DispatcherTimer();
                mDispatcherTimer.Tick += new System.EventHandler(redraw_win);
                mDispatcherTimer.Interval = new TimeSpan(0, 0, 1);
                mDispatcherTimer.Start();
            }

            log("enter networkdetect");
            // DoAvailabilityChanged is empty; onInstall reads NetworkStatus.IsAvailable directly
            // when it needs the state.
            iTuner.NetworkStatus.AvailabilityChanged += new NetworkStatusChangedHandler(DoAvailabilityChanged);
            log("enter init finish");
        }


        public bool mbFirst = false;
        private System.Windows.Threading.DispatcherTimer mDispatcherTimer = null;
        /// <summary>
        /// One-shot: the timer stops itself on its first tick, so setNotify runs once.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            var dispatcherTimer = (System.Windows.Threading.DispatcherTimer)sender;
            dispatcherTimer.Stop();

            setNotify();
        }

        /// <summary>
        /// On the first change there is no ScaleTransform yet, so the slider is reset to 1 and a
        /// 1:1 transform installed, discarding that first value; afterwards both axes follow the
        /// slider unless the transform is being animated.
        /// </summary>
        private void slider1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ScaleTransform scale = ResizePanel.LayoutTransform as ScaleTransform;
            if (scale == null)
            {
                slider1.Value = 1;
                ResizePanel.LayoutTransform = new ScaleTransform(slider1.Value, slider1.Value);
            }
            else
            {
                if (scale.HasAnimatedProperties) return;
                scale.ScaleX = slider1.Value;
                scale.ScaleY = slider1.Value;
            }
        }

        private int mRedrawCount = 1;
        private int mRedrawMax = 600;
        private int mRedrawMin = 30;

        /// <summary>
        /// Trace: ticks that find 1 to 29 only increment and log; the tick that finds 30 sets
        /// WindowState to Normal; from 31 counting continues silently, and the tick that finds 600
        /// stops the timer, roughly ten minutes in. An earlier closeTimer ends it sooner, so a
        /// window the user already touched is not restored.
        /// </summary>
        private void redraw_win(object sender, EventArgs e)
        {
            if (mRedrawCount == mRedrawMax)
            {
                closeTimer();
            }
            if (mRedrawCount > mRedrawMin)
            {
                mRedrawCount++;
            }
            else
            {
                if (mRedrawCount == mRedrawMin)
                {
                    this.WindowState = WindowState.Normal;
                }
                mRedrawCount++;
                log($"mRedrawCount ignore count={mRedrawCount}");
            }
        }

        /// <summary>
        /// Asks Windows to repaint the current process's main window handle with the given flags; a
        /// false return is only logged.
        /// </summary>
        public void redraw()
        {
            bool ret = WindowsNativeSpace.WindowsApi.RedrawWindow(
                System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle,
                IntPtr.Zero,
                IntPtr.Zero,
                0x0004 | 0x0080 | 0x0001);
            if(!ret)
            {
                log($"RedrawWindow fail");
            }
        }

        // 获取当前已安装的语言列表
        public void dumpAllLang()
        {
            // Prints the name and display name of each specific or installed Win32 culture to the
            // console.
            List<string> LangList = new List<string>();
            CultureInfo[] c = CultureInfo.GetCultures(CultureTypes.SpecificCultures | CultureTypes.InstalledWin32Cultures);
            foreach (CultureInfo ci in c)
            {
                Console.WriteLine("代號 : " + ci.Name + ", 名稱: " + ci.DisplayName);

            }
        }
        //*************************************************************************
        private void open_app(object sender, EventArgs e)
        {
            // Restores the taskbar entry that licenseHide removed before showing the window.
            this.ShowInTaskbar = true;
            this.Show();
        }
        /// <summary>
        /// Any tray click ends the redraw countdown, but only a left-button click reopens the
        /// window; the exact type check passes over click events that are not Forms.MouseEventArgs.
        /// </summary>
        private void click_app(object sender, EventArgs e)
        {
            closeTimer();
            if (e.GetType().Equals(typeof(Forms.MouseEventArgs)))
            {
                Forms.MouseEventArgs l_e = (Forms.MouseEventArgs)e;
                if (l_e.Button == Forms.MouseButtons.Left)
                {
                    this.ShowInTaskbar = true;
                    this.Show();
                }
            }
        }
        /// <summary>
        /// Ends the whole application, not just this window.
        /// </summary>
        private void exit_app(object sender, EventArgs e)
        {
            System.Windows.Application.Current.Shutdown(EXIT_CODE_LOGON_RESTART);
        }
        private void never_reminer_setup(object sender, EventArgs e)
        {
            showCancelDialog();
        }

        /// <summary>
        /// Dims this window while the modal CancelCheck runs; if the user chose never remind the
        /// process exits with EXIT_CODE_NEVER_REMINDER, otherwise full opacity returns.
        /// </summary>
        private void showCancelDialog()
        {
            var cancelCheck = new CancelCheck(false, false);
            this.Opacity = 0.5;
            cancelCheck.ShowDialog();
            if (cancelCheck.isLeaveNeverReminder)
            {
                System.Windows.Application.Current.Shutdown(EXIT_CODE_NEVER_REMINDER);
            }
            else
            {
                this.Opacity = 1;
            }
        }

        // 右下角的 notify img，右鍵選單,把按鈕放上去，
        public void setNotify()
        {
            // The icon file depends on mProjectStyle: ROG and ArmouryCrate get their own, every
            // other style the default one.
            mNotifyIcon = new Forms.NotifyIcon();
            mNotifyIcon.BalloonTipText = "Briveria License";
            mNotifyIcon.Text = "Briveria License";
            System.IO.Stream ss = null;
            if(this.mProjectStyle != ProjectStyle.ROG && this.mProjectStyle != ProjectStyle.ArmouryCrate)
                ss = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/ValroTec;component/image/briveria_notify_icon.ico")).Stream;
            else if (this.mProjectStyle == ProjectStyle.ROG)
                ss = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/ValroTec;component/image/briveria_grid_icon.ico")).Stream;
            else if (this.mProjectStyle == ProjectStyle.ArmouryCrate)
                ss = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/ValroTec;component/image/briveria_armourycrate_icon.ico")).Stream;
            mNotifyIcon.Icon = new System.Drawing.Icon(ss);
            mNotifyIcon.Click += new System.EventHandler(click_app);
            ss.Dispose();

            Forms.ContextMenu menu = new Forms.ContextMenu();

            Forms.MenuItem menuItem1 = new Forms.MenuItem();
            Forms.MenuItem menuItem2 = new Forms.MenuItem();
            Forms.MenuItem menuItem3 = new Forms.MenuItem();

            // Index fixes the menu order as Open, Exit, Never remind.
            menuItem1.Index = 0;
            menuItem2.Index = 1;
            menuItem3.Index = 2;

            // Texts come from the merged language dictionary, so they follow the language chosen
            // in the constructor.
            menuItem1.Text = (String)Resources["open_app"];
            menuItem2.Text = (String)Resources["end_app"];
            menuItem3.Text = (String)Resources["never_reminder_setup"];

            menuItem1.Click += new System.EventHandler(open_app);
            menuItem2.Click += new System.EventHandler(exit_app);
            menuItem3.Click += new System.EventHandler(never_reminer_setup);

            menu.MenuItems.Add(menuItem1);
            menu.MenuItems.Add(menuItem2);
            menu.MenuItems.Add(menuItem3);

            mNotifyIcon.ContextMenu = menu;
            mNotifyIcon.Visible = true;
            // Every exit path ends in Shutdown; the icon leaves the tray with the process.
            System.Windows.Application.Current.Exit += (s, e) => mNotifyIcon.Dispose();
        }


        /// <summary>
        /// The install button is enabled and styled as active only while the license box is ticked;
        /// ticking also moves focus to it.
        /// </summary>
        private void CheckBoxChanged(object sender, RoutedEventArgs e)
        {
            CheckBox box = (CheckBox)sender;
            Boolean isChecked = box.IsChecked.Value;
            if (isChecked)
            {
                btn_intsall.Style = (Style)FindResource("CheckButtonStyle");
                btn_intsall.Focus();
            }
            else
            {
                btn_intsall.Style = (Style)FindResource("UnCheckButtonStyle");
            }
            btn_intsall.IsEnabled = isChecked;
        }

        /// <summary>
        /// Hides instead of closing: ends the countdown, unticks the license box so it has to be
        /// ticked again, drops the taskbar entry and scrolls the license back to the top for the
        /// next showing.
        /// </summary>
        public void licenseHide()
        {
            closeTimer();
            CheckLicense.IsChecked = false;
            this.Hide();
            ShowInTaskbar = false;
            LicenseTextBox.ScrollToVerticalOffset(0);
        }

        private void CancelClose(object sender, RoutedEventArgs e)
        {
            licenseHide();
        }

        /// <summary>
        /// Cancelling keeps the window object alive for reopening from the tray; the process ends
        /// only through Shutdown.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            licenseHide();
        }
        private static void DoAvailabilityChanged(object sender, NetworkStatusChangedArgs e)
        {
        }
        /// <summary>
        /// Without network a modal NetworkReminder is shown first over a dimmed window; either way
        /// the process then exits with EXIT_CODE_INSTALL.
        /// </summary>
        private void onInstall(object sender, RoutedEventArgs e)
        {
            closeTimer();
            if (!NetworkStatus.IsAvailable)
            {
                NetworkReminder n_w = new NetworkReminder(this.mProjectStyle);
                n_w.Owner = this;
                this.Opacity = 0.5;
                n_w.ShowDialog();

            }
            System.Windows.Application.Current.Shutdown(EXIT_CODE_INSTALL);
        }
        private void install_focus(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            // Focused install button gets a SlateBlue border; btn_intsall_LostFocus puts Gray
            // back.
            button.BorderBrush = Brushes.SlateBlue;
        }
        private void btn_intsall_LostFocus(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            button.BorderBrush = Brushes.Gray;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            log($"Window_Loaded no refresh");
            // The HWND exists only once the window is loaded.
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(new HwndSourceHook(WndProc));
            // The first window's tray icon is created here, after the handle exists and resources
            // are loaded.
            if(this.mbFirst)
            {
                setNotify();
            }
        }

        /// <summary>
        /// Only the first window owns mDispatcherTimer; nulling it makes repeat calls no-ops, so
        /// every interaction handler can call this.
        /// </summary>
        private void closeTimer()
        {
            if(this.mbFirst)
            {
                if(this.mDispatcherTimer != null)
                {
                    mDispatcherTimer.Stop();
                    mDispatcherTimer = null;
                }
            }
        }
        private void WinFocus(object sender, RoutedEventArgs e)
        {
        }

        private void mousemove(object sender, MouseEventArgs e)
        {
            // Any mouse movement over the window ends the redraw countdown.
            closeTimer();
        }
        //**************
        public void log(String msg)
        {
            this.mlog.log(msg);
           
        }
        //listen system message
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Custom message: repaint at once and end the countdown.
            if (msg == (int)WM.NOTIFY_FIRST_REDRAW)
            {
                log($"first boot ready, system notify redraw");
                this.redraw();
                this.closeTimer();
            }

            // Only the WindowPos size is logged.
            if (msg == (int)WM.WINDOWPOSCHANGING)// Window position being changed
            {
                // Copies the WINDOWPOS structure that lParam points to for this message.
                WindowsApi.WindowPos posInfo = (WindowsApi.WindowPos)Marshal.PtrToStructure(lParam, typeof(WindowsApi.WindowPos));

                log($"WM_WINDOWPOSCHANGING width={posInfo.cx}," +
                    $"height={posInfo.cy}");
                
                // isLimit only chooses the log text; handled is never set and the structure is not
                // written back, so the position change goes through unchanged.
                if (this.mBindingAttr.GetScaleResize().isLimit())
                {
                    log($"WM_WINDOWPOSCHANGING handled " + "\r");
                }
                else
                {
                    log($"WM_WINDOWPOSCHANGING " + "\r");
                }
            }
            else if (msg == (int)WM.SIZE)
            {
                log($"WM_SIZE ");
            }
            else if (msg == (int)WM.SIZING)
            {
                log($"WM_SIZING " );
            }

            // Returning zero with handled left false lets WPF process every message normally.
            return IntPtr.Zero;
        }
    }
}
