/*
 * Modal dialog that tells the user the network is unavailable. It merges the current culture's
 * strings and binds a styled title through WinBindingAttr, and it swaps the icon for ROG and
 * ArmouryCrate. Its OK button closes it, which returns control to the ShowDialog call in
 * MainWindow.onInstall.
 */
using ValroTec.Util;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WpfStyleableWindow.StyleableWindow;
using StyleableWindow = WpfStyleableWindow.StyleableWindow;

namespace ValroTec
{
    public partial class NetworkReminder : Window
    {
        private StyleableWindow.WinBindingAttr mBindingAttr;

        public NetworkReminder(ProjectStyle projectStyle)
        {
            InitializeComponent();
            MultiLang.SetLanguageDictionary(this);
            this.mBindingAttr = new StyleableWindow.WinBindingAttr(this, false, true, false, false,true);
            this.DataContext = this.mBindingAttr;
            this.mBindingAttr.TitleName = (String)Resources["network_request_title"];
            this.mBindingAttr.GetScaleResize().setControl(ResizePanel);
            // HM keeps the icon set in XAML.
            if(projectStyle == ProjectStyle.ROG)
                Icon = FindResource("grid_logo") as ImageSource;
            else if(projectStyle == ProjectStyle.ArmouryCrate)
                Icon = new BitmapImage(new Uri("pack://application:,,,/ValroTec;component/image/AC.png"));
        }

        /// <summary>
        /// Closes whatever window contains the clicked button; a sender that is not a Button, or
        /// one outside any window, is ignored.
        /// </summary>
        private void network_ok(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn == null) return;
            Window parentWindow = Window.GetWindow(btn);
            if (parentWindow == null) return;
            parentWindow.Close();
        }
    }
}
