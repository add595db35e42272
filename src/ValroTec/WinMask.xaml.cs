/*
 * Shows a topmost window over a given pixel rectangle and then shows a second window modally on
 * top of it. The rectangle arrives as four strings; when all four are present they are parsed and,
 * if requested, scaled from device-independent units to device pixels before the mask is placed.
 * Once the modal window closes, the application shuts down with code 0, so the mask lives exactly
 * as long as the window it carries.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LogsSpace;
using WindowsNativeSpace;
using System.Windows.Interop;
using ValroTec.Util;

namespace ValroTec
{
    /// <summary>
    /// WinMask.xaml 的互動邏輯
    /// </summary>
    public partial class WinMask : Window
    {
        double mLeft = 0;
        double mRight = 0;
        double mTop = 0;
        double mBottom = 0;
        bool mHasRect = false;
        private Matrix mTransformToDevice;
        /// <summary>
        /// The window shown modally on load; the mask does not create it.
        /// </summary>
        private Window mWin = null;
        private bool mDipConvertMask = false;
        LogsSpace.logs mlog = new LogsSpace.logs("BriveriaWinMask", false);

        public WinMask(Window win, string left, string right, string top, string bottom, bool isDipConvertMask)
        {
            InitializeComponent();
            Topmost = true;
            mWin = win;
            mDipConvertMask = isDipConvertMask;
            log("BriveriaWinMask");
            if (left != null && right != null && top != null && bottom != null)
            {
                // A non-integer edge makes int.Parse throw during construction.
                mLeft = int.Parse(left);
                mRight = int.Parse(right);
                mTop = int.Parse(top);
                mBottom = int.Parse(bottom);
                mHasRect = true;
                ShowInTaskbar = false;
            }
        }

        private void win_load(object sender, RoutedEventArgs e)
        {
            if (mHasRect)
            {
                // The same scaling as in SaveFileWin; with a 2.0 scale, left 10 and right 110
                // become 20 and 220.
                if (mDipConvertMask)
                {
                    Point[] edgePoints = new Point[2] { new Point(mLeft, mRight), new Point(mTop, mBottom) };
                    PresentationSource source = PresentationSource.FromVisual(this);
                    mTransformToDevice = source.CompositionTarget.TransformToDevice;
                    mTransformToDevice.Transform(edgePoints);
                    mLeft = edgePoints[0].X;
                    mRight = edgePoints[0].Y;
                    mTop = edgePoints[1].X;
                    mBottom = edgePoints[1].Y;
                }
                int width = (int)(mRight - mLeft);
                int height = (int)(mBottom - mTop);
                log("mLeft=" + mLeft + ",mRight=" + mRight + ",top=" + mTop + ",bottom=" + mBottom);
                IntPtr h = new WindowInteropHelper(this).Handle;
                WindowsApi.SetWindowPos(h, IntPtr.Zero, (int)mLeft, (int)mTop, width, height, WindowsApi.SWP_SHOWWINDOW);
            }

            mWin.Topmost = true;
            // Blocks inside the load handler until the carried window closes.
            mWin.ShowDialog();
            // Runs only after that window has closed, ending the process with code 0.
            System.Windows.Application.Current.Shutdown(0);
        }

        public void log(string msg)
        {
            mlog.log(msg);
        }
    }
}
