using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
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

        private readonly ScaleResize mScaleResize;
        private readonly bool mMin;
        private readonly bool mClose;
        private readonly bool mMax;
        private readonly bool mScale;
        private readonly bool mInitWinStyle;
        private bool mIsMaximize = false;

        private string mTitleName = "";
        private FontFamily mFm = SystemFonts.CaptionFontFamily;
        private Color mWinTitleBackgroundColor = Colors.White;
        private Brush mWinTitleForegroundColor = Brushes.Black;
        private double mWinTitleFontSize = 14;
        private double mBlurRadiusMargin = 10;

        public WinBindingAttr(Window win, bool bMin = true, bool bClose = true, bool bMax = true, bool bScale = true, bool bInitWinStyle = true)
        {
            mMin = bMin;
            mClose = bClose;
            mMax = bMax;
            mScale = bScale;
            mInitWinStyle = bInitWinStyle;
            mScaleResize = new ScaleResize(win);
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
