using System.Windows;

namespace ValroTec
{
    public partial class CancelCheck : System.Windows.Window
    {
        WpfStyleableWindow.StyleableWindow.WinBindingAttr mBindingAttr;
        public bool isLeaveNeverReminder = false;
        public bool mShutDown = false;
        /// <summary>
        /// 21857 means yes and 21858 means no; the launcher tells the answers apart by these
        /// numbers.
        /// </summary>
        private int CANCEL_YES = 21857;
        private int CANCEL_NO = 21858;

        public CancelCheck(bool isScreenCenter, bool isShutDown) {
            InitializeComponent();
            // The empty string falls back to whatever default MultiLang chooses.
            ValroTec.Util.MultiLang.SetLanguageDictionary(this, "");
            mShutDown = isShutDown;
            mBindingAttr = new WpfStyleableWindow.StyleableWindow.WinBindingAttr(this, false, true, false, false, true);
            this.DataContext = mBindingAttr;
            // Must follow the language merge, or the "confirm" resource may be missing.
            mBindingAttr.TitleName = (string)this.Resources["confirm"];
            mBindingAttr.GetScaleResize().setControl(ResizePanel);
            ShowInTaskbar = false;
            if (isScreenCenter)
            {
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            }
            else
            {
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            }
        }
        private void btn_no_click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Button btn = (System.Windows.Controls.Button)sender;
            // A direct cast throws on the wrong type rather than giving null, so this check only
            // covers a null sender.
            if (btn == null) return;
            System.Windows.Window win = System.Windows.Window.GetWindow(btn);
            if (win == null) return;
            if(mShutDown)
            {
                System.Windows.Application.Current.Shutdown(CANCEL_NO);
            }
            else
            {
                win.Close();
            }
        }

        private void btn_yes_click(object sender, RoutedEventArgs e)
        {
            // Set before the checks, so an early return still records a yes.
            isLeaveNeverReminder = true;
            System.Windows.Controls.Button btn = (System.Windows.Controls.Button)sender;
            if (btn == null) return;
            System.Windows.Window win = System.Windows.Window.GetWindow(btn);
            if (win == null) return;
            if (mShutDown)
            {
                System.Windows.Application.Current.Shutdown(CANCEL_YES);
            }
            else
            {
                win.Close();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Yes gets default focus, so pressing Enter confirms.
            btn_yes.Focus();
        }
    }
}
