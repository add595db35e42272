using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace WpfStyleableWindow.StyleableWindow
{
    /// <summary>
    /// DataContext of a styled window: the title bar's text, font and colours, the buttons it
    /// shows, and its ScaleResize.
    /// </summary>
    public class WinBindingAttr : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private readonly Window mWin;
        private readonly ScaleResize mScaleResize;
        private bool mIsMaximize = false;

        private string mTitleName = "";
        private FontFamily mFm = SystemFonts.CaptionFontFamily;
        private Color mWinTitleBackgroundColor = Colors.White;
        private Brush mWinTitleForegroundColor = Brushes.Black;
        private double mWinTitleFontSize = 14;
        private double mBlurRadiusMargin = 10;

        public WinBindingAttr(Window win, bool bMin = true, bool bClose = true, bool bMax = true, bool bScale = true, bool bInitWinStyle = true)
        {
            mWin = win;
            this.bMin = bMin;
            this.bClose = bClose;
            this.bMax = bMax;
            this.bScale = bScale;
            mScaleResize = new ScaleResize(win);
            if (bInitWinStyle)
            {
                win.Style = (Style)win.FindResource("StyleableWindowStyle");
                win.Loaded += OnWindowLoaded;
            }
        }

        /// <summary>
        /// The title bar's buttons and the resize thumb that the frame shows.
        /// </summary>
        public bool bMin { get; }
        public bool bClose { get; }
        public bool bMax { get; }
        public bool bScale { get; }

        /// <summary>
        /// Wires the frame's parts once its template is applied: the title drags the window and
        /// opens the system menu, and the thumb resizes it.
        /// </summary>
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            mWin.Loaded -= OnWindowLoaded;
            Control title = (Control)mWin.Template.FindName("win_title_area", mWin);
            title.MouseLeftButtonDown += (s, args) => mWin.DragMove();
            title.MouseRightButtonUp += (s, args) => SystemMenuManager.ShowMenu(mWin, mWin.PointToScreen(args.GetPosition(mWin)));
            mScaleResize.registerEvent((Thumb)mWin.Template.FindName("win_resize_thumb", mWin));
        }

        internal ScaleResize GetScaleResize()
        {
            return mScaleResize;
        }

        public string TitleName
        {
            get { return mTitleName; }
            set { mTitleName = value; OnPropertyChanged(); }
        }

        public FontFamily fm
        {
            get { return mFm; }
            set { mFm = value; OnPropertyChanged(); }
        }

        public Color WinTitleBackgroundColor
        {
            get { return mWinTitleBackgroundColor; }
            set { mWinTitleBackgroundColor = value; OnPropertyChanged(); }
        }

        public Brush WinTitleForegroundColor
        {
            get { return mWinTitleForegroundColor; }
            set { mWinTitleForegroundColor = value; OnPropertyChanged(); }
        }

        public double WinTitleFontSize
        {
            get { return mWinTitleFontSize; }
            set { mWinTitleFontSize = value; OnPropertyChanged(); }
        }

        public double BlurRadiusMargin
        {
            get { return mBlurRadiusMargin; }
            set { mBlurRadiusMargin = value; OnPropertyChanged(); }
        }

        public bool isWindowMaximize()
        {
            return mIsMaximize;
        }

        /// <summary>
        /// Maximizing keeps the current rect as the normal state to come back to.
        /// </summary>
        public void setWindowMaximize(bool isMaximize)
        {
            mIsMaximize = isMaximize;
            if (isMaximize)
            {
                mScaleResize.setWinMax(true);
            }
            else
            {
                mScaleResize.setWinNormal();
            }
        }

        private void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
