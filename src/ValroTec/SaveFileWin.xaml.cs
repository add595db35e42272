/*
 * Shows a save-file dialog, optionally over a window positioned at given pixel edges, and hands
 * the chosen path to another process through a named shared-memory section. On load the window
 * positions itself, runs the dialog, writes the path into the mapped view and shuts the
 * application down with a success or error exit code. onLeave unmaps the view before each
 * shutdown. A cancelled dialog writes nothing and still exits with the success code.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LogsSpace;
using WindowsNativeSpace;
using System.Windows.Interop;
using ValroTec.Util;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace ValroTec
{
    /// <summary>
    /// SaveFileWin.xaml 的互動邏輯
    /// </summary>
    public partial class SaveFileWin : Window
    {
        /// <summary>
        /// Edges in device pixels after load; before load they hold the parsed argument values.
        /// </summary>
        double mLeft = 0;
        double mRight = 0;
        double mTop = 0;
        double mBottom = 0;
        bool mHasRect = false;
        /// <summary>
        /// Passed to Shutdown as the process exit code; the OK code is also used when the dialog is
        /// cancelled.
        /// </summary>
        private int EXIT_LEAVE_OK = 21848;
        private int EXIT_LEAVE_ERROR = 21849;
        /// <summary>
        /// The mapping handle and the view pointer are set during load; only the view is released
        /// in onLeave.
        /// </summary>
        private IntPtr mhMemoryHandle = IntPtr.Zero;
        private IntPtr mpBuffer = IntPtr.Zero;
        LogsSpace.logs mlog = new LogsSpace.logs("BriveriaSaveFileWin", false);
        private Matrix mTransformToDevice;
        private bool mDipConvertMask = false;
        private string mFileName = null;

        public SaveFileWin(string left, string right, string top, string bottom, string fileName, bool isDipConvertMask)
        {
            InitializeComponent();
            Topmost = true;
            mDipConvertMask = isDipConvertMask;
            mFileName = fileName;
            log("SaveFileWin");
            // A non-integer edge makes int.Parse throw here, so the window is never built.
            if (left != null && right != null && top != null && bottom != null)
            {
                mLeft = int.Parse(left);
                mRight = int.Parse(right);
                mTop = int.Parse(top);
                mBottom = int.Parse(bottom);
                mHasRect = true;
                ShowInTaskbar = false;
            }
        }

        public void onLeave()
        {
            // Unmaps at most once; resetting the pointer makes later calls do nothing.
            if (mpBuffer != IntPtr.Zero)
            {
                WindowsApi.UnmapViewOfFile(mpBuffer);
                mpBuffer = IntPtr.Zero;
            }
        }

        private void win_load(object sender, RoutedEventArgs e)
        {
            log("win_load");
            // Positioned whenever all four edges were given, 0 included.
            if (mHasRect)
            {
                // TransformToDevice converts device-independent units to pixels; with a 1.5 scale
                // on both axes, left 100 and right 500 become 150 and 750.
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
                // For left 100, right 500, top 50, bottom 350 this gives a 400 by 300 window at
                // (100, 50).
                int width = (int)(mRight - mLeft);
                int height = (int)(mBottom - mTop);
                log("mLeft=" + mLeft + ",mRight=" + mRight + ",top=" + mTop + ",bottom=" + mBottom);
                IntPtr h = new WindowInteropHelper(this).Handle;
                WindowsApi.SetWindowPos(h, IntPtr.Zero, (int)mLeft, (int)mTop, width, height, WindowsApi.SWP_SHOWWINDOW);
            }

            SaveFileDialog dialog = new SaveFileDialog();
            // Two choices: zip files, and every file through the "*" pattern.
            dialog.Filter = "(*.zip)|*.zip|All(*.*)|*";
            dialog.FileName = mFileName;
            // Only an OK result with a non-empty path writes to shared memory; any other result
            // skips straight to the exit.
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string selFileName = dialog.FileName;
                if ((selFileName != null) && (selFileName.Length > 0))
                {
                    // OpenFileMapping only opens a mapping that already exists, so another process
                    // must have created it first or this fails.
                    mhMemoryHandle = WindowsApi.OpenFileMapping(WindowsApi.FILE_MAP_ALL_ACCESS, false, "Global\\ASUSBSP2357_FILEDIALOGMEMORY");
                    if (IntPtr.Zero == mhMemoryHandle)
                    {
                        log("OpenFileMapping fail " + Marshal.GetLastWin32Error());
                        onLeave();
                        System.Windows.Application.Current.Shutdown(EXIT_LEAVE_ERROR);
                        return;
                    }

                    // Maps the first 1024 bytes of the section for reading and writing.
                    mpBuffer = WindowsApi.MapViewOfFile(mhMemoryHandle, WindowsApi.FILE_MAP_ALL_ACCESS, 0, 0, 1024);
                    if (IntPtr.Zero == mpBuffer)
                    {
                        log("MapViewOfFile fail " + Marshal.GetLastWin32Error());
                        onLeave();
                        System.Windows.Application.Current.Shutdown(EXIT_LEAVE_ERROR);
                        return;
                    }

                    // The path is written in the system ANSI code page, with its terminating zero.
                    IntPtr pass = Marshal.StringToHGlobalAnsi(selFileName);
                    // Copies the path's byte count plus one so the terminating zero written by
                    // StringToHGlobalAnsi is included.
                    WindowsApi.MemCopy(mpBuffer, pass, (uint)Encoding.Default.GetByteCount(selFileName) + 1);
                    Marshal.FreeHGlobal(pass);
                }
            }
            // Reached after a successful write and after a cancelled dialog alike.
            onLeave();
            System.Windows.Application.Current.Shutdown(EXIT_LEAVE_OK);
        }

        public void log(string msg)
        {
            mlog.log(msg);
        }
    }
}
