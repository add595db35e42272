/*
 * Keeps a WPF window at the width-to-height ratio it had on its first size change. It resizes the
 * window through Win32 calls in device pixels, converting DIP values with the window's
 * TransformToDevice matrix. Each later SizeChanged rescales the panel given to setControl with a
 * ScaleTransform, so the content follows the window. Thumb drags become screen-cursor deltas, and
 * each delta chooses a width-led or a height-led resize. Maximize is emulated: the window moves to
 * the largest ratio-keeping rectangle centred on the primary screen, in doubling steps on a
 * background thread on large screens, and the prior rectangle is kept for restoring. Display and
 * preference events recompute these limits, and they depend on state that the first SizeChanged
 * with a panel sets up.
 */
using LogsSpace;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using WindowsNativeSpace;
using static WindowsNativeSpace.WindowsApi;

namespace WpfStyleableWindow.StyleableWindow
{
    internal class ScaleResize
    {
        /// <summary>
        /// Reference primary-screen size in DIP; larger screens enable stepped maximizing and may
        /// enlarge the default window.
        /// </summary>
        private const double RESOLUTION_W_1X = 1920;
        private const double RESOLUTION_H_1X = 1080;

        /// <summary>
        /// Panel scale factor last applied by OnWindowSizeChanged.
        /// </summary>
        private double mScale = 1.0;
        private double mOriginPanelW;
        private double mOriginPanelH;
        /// <summary>
        /// Window height minus its desired height at the first size change; the scale formula
        /// subtracts a share of it.
        /// </summary>
        private double mInitDiffHvalue;
        private double mOriginWinWidth;
        /// <summary>
        /// Width divided by height captured once, e.g. 800x600 gives 1.333; every resize path
        /// derives one side from the other with it.
        /// </summary>
        private double mOriginScale;

        /// <summary>
        /// DIP size last seen by OnWindowSizeChanged; the *_slow variants grow from it instead of
        /// from the Win32 rectangle.
        /// </summary>
        private double mWinPreWidth;
        private double mWinPreHeight;

        private Window mWin;
        private Panel mPanel;
        /// <summary>
        /// Device-pixel rectangle and button/title positions saved when maximizing starts;
        /// setWinNormal restores from it.
        /// </summary>
        private WinNormalState mWinNormalState;
        private WinBindingAttr mAttr;
        bool isFirstSize = true;
        /// <summary>
        /// Fraction of the current window size used as the minimum; computeMin reads it, so a
        /// change only counts once computeMin runs.
        /// </summary>
        double mMinRatio = 0.9;
        int mMinWidth = 0;
        int mMinHeight = 0;
        /// <summary>
        /// Largest device-pixel size that keeps mOriginScale and fits the primary screen, set by
        /// computeMax.
        /// </summary>
        int mMaxWin32Width = 0;
        int mMaxWin32Height = 0;
        double mResolutionScale = 1.0;
        double mPrimaryScreenWidth = 0;
        double mPrimaryScreenHeight = 0;
        /// <summary>
        /// Primary screen size in device pixels, used to centre the maximized window and to pull a
        /// restored window back on screen.
        /// </summary>
        int mWin32ScreenWidth = 0;
        int mWin32ScreenHeight = 0;
        /// <summary>
        /// Set by computeMax when a display change leaves the window outside the new limits; the
        /// preference handler and displayMaxStatueUpdate act on it.
        /// </summary>
        bool mPreferCheck = false;
        /// <summary>
        /// Top-left corner for the emulated maximized window: horizontally centred, top raised by
        /// the blur margin.
        /// </summary>
        int mMaxTargetLeftPos = 0;
        int mMaxTargetTopPos = 0;
        /// <summary>
        /// True from the start of a maximize until the size change that follows its final move.
        /// </summary>
        bool mWaitMaximizeReady = false;
        /// <summary>
        /// Set by drawMaxLastWait so that OnWindowSizeChanged can tell which size change ends the
        /// maximize wait.
        /// </summary>
        bool mLastMaximizeEvent = false;
        /// <summary>
        /// Button and title areas, found by name on the first maximize that saves state and reused
        /// afterwards.
        /// </summary>
        Panel mScalePanel = null;
        Control mTitleControl = null;

        logs mlog;

        IntPtr mWinPtr;
        /// <summary>
        /// DIP-to-device matrix of the window's composition target; every value passed to the Win32
        /// calls goes through it.
        /// </summary>
        Matrix mTransformToDevice;
        /// <summary>
        /// Window desired size minus panel desired size at the first size change, i.e. the space
        /// around the scaled panel.
        /// </summary>
        double mDiffDisredH;
        double mDiffDisredW;

        /// <summary>
        /// Last cursor position in screen pixels; set on mouse down and advanced after each drag
        /// delta.
        /// </summary>
        POINT mCursorPoint;

        /// <summary>
        /// SystemEvents is static, so these subscriptions keep this instance reachable for as long
        /// as they stay attached; they are removed when the window closes.
        /// </summary>
        public ScaleResize(Window window)
        {
            mWin = window;

            Microsoft.Win32.SystemEvents.UserPreferenceChanging += SystemEvents_UserPreferenceChanging;
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            // The first SizeChanged after setControl initializes all ratio and transform state;
            // later ones rescale the panel.
            mWin.SizeChanged += OnWindowSizeChanged;
            mWin.Closed += (sender, e) =>
            {
                Microsoft.Win32.SystemEvents.UserPreferenceChanging -= SystemEvents_UserPreferenceChanging;
                Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
            };
        }

        /// <summary>
        /// When computeMax has flagged a limit change, the current window rectangle is re-fitted to
        /// the ratio, or the window is re-maximized if it is maximized. A General-category change
        /// clears the flag first, so nothing is done for it.
        /// </summary>
        public void SystemEvents_UserPreferenceChanging(object sender, Microsoft.Win32.UserPreferenceChangingEventArgs e)
        {
            if (e.Category == Microsoft.Win32.UserPreferenceCategory.General)
            {
                mPreferCheck = false;
            }
            if (mPreferCheck)
            {
                RECT preRect;
                GetWindowRect(mWinPtr, out preRect);
                int preW = preRect.right - preRect.left;
                int preH = preRect.bottom - preRect.top;
                // Width already at the limit, so height leads: hRepaint(0, 0) keeps the height and
                // recomputes the width, e.g. height 900 at ratio 1.6 gives width 1440.
                if (preW == mMaxWin32Width && preH <= mMaxWin32Height)
                {
                    if (mAttr.isWindowMaximize())
                    {
                        log("setWinMax");
                        setWinMax(false);
                        return;
                    }
                    log("hRepaint");
                    hRepaint(0, 0);
                }
                else if (preH == mMaxWin32Height && preW < mMaxWin32Width)
                {
                    log("wRepaint");
                    if (mAttr.isWindowMaximize())
                    {
                        setWinMax(false);
                        return;
                    }
                    wRepaint(0, 0);
                }

                mPreferCheck = false;
            }

        }

        /// <summary>
        /// Returns true only when a flagged limit change finds the maximized window touching the
        /// max width or height and maximizes it again; the caller learns from this that the
        /// rectangle was replaced.
        /// </summary>
        public bool displayMaxStatueUpdate(RECT rect)
        {
            if (mPreferCheck)
            {
                if (!mAttr.isWindowMaximize())
                {
                    return false;
                }
                int rectW = rect.right - rect.left;
                int rectH = rect.bottom - rect.top;
                if (rectW == mMaxWin32Width && rectH <= mMaxWin32Height)
                {
                    setWinMax(false);
                    return true;
                }
                if (rectH == mMaxWin32Height && rectW < mMaxWin32Width)
                {
                    setWinMax(false);
                    return true;
                }
            }
            return false;
        }

        public bool isLimit()
        {
            return mPreferCheck;
        }

        /// <summary>
        /// Acts only when the primary screen's DIP size really changed; computeMax then runs with
        /// isPreferChange set, which may flag and resize the window.
        /// </summary>
        public void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            double newPrimaryScreenWidth = SystemParameters.PrimaryScreenWidth;
            double newPrimaryScreenHeight = SystemParameters.PrimaryScreenHeight;
            log("change 2 w=" + mWin.Width + ",h=" + mWin.Height + ", PrimaryScreenWidth=" + newPrimaryScreenWidth + ",PrimaryScreenHeight=" + newPrimaryScreenHeight);
            if (newPrimaryScreenWidth != mPrimaryScreenWidth || newPrimaryScreenHeight != mPrimaryScreenHeight)
            {
                log("scalew=" + mPrimaryScreenWidth / newPrimaryScreenWidth);
                log("scaleh=" + mPrimaryScreenHeight / newPrimaryScreenHeight);
                mPrimaryScreenWidth = newPrimaryScreenWidth;
                mPrimaryScreenHeight = newPrimaryScreenHeight;
                computeMax(newPrimaryScreenWidth, newPrimaryScreenHeight, true);
            }
        }

        public void setMinRatio(double ratio)
        {
            mMinRatio = ratio;
        }


        public void setControl(Panel panel)
        {
            mPanel = panel;
        }


        /// <summary>
        /// Grows the DIP width kept in mWinPreWidth by the offset and derives the height from the
        /// ratio, e.g. 800 + 20 at 1.333 gives 820x615. Position and size are converted to device
        /// pixels for SetWindowPos.
        /// </summary>
        private void wRepaint_slow(double wOffset, double hOffset)
        {
            double newWidth = mWinPreWidth + wOffset;
            double newHeight = newWidth / mOriginScale;
            double newWOffset = (newHeight - mWin.Height);
            mWinPreWidth = newWidth;
            mWinPreHeight = newHeight;
            Point[] screenPoint = { new Point(mWin.Left, mWin.Top), new Point(newWidth, newHeight) };
            Point origin_transform = mTransformToDevice.Transform(screenPoint[0]);
            Point size_transform = mTransformToDevice.Transform(screenPoint[1]);
            SetWindowPos(mWinPtr, IntPtr.Zero,
                           Convert.ToInt32(origin_transform.X),
                           Convert.ToInt32(origin_transform.Y),
                           Convert.ToInt32(size_transform.X),
                           Convert.ToInt32(size_transform.Y), SWP_SHOWWINDOW);

        }

        /// <summary>
        /// Height-led counterpart of wRepaint_slow: the height grows by the offset and the width is
        /// height times the ratio.
        /// </summary>
        private void hRepaint_slow(double wOffset, double hOffset)
        {

            double newHeight = mWinPreHeight + hOffset;
            double newWidth = newHeight * mOriginScale;
            double newWOffset = newWidth - mWin.Width;
            mWinPreWidth = newWidth;
            mWinPreHeight = newHeight;
            log("hRepaint  newWOffset=" + newWOffset + ",hOffset=" + hOffset + ",w=" + mWinPreWidth + ",h=" + mWinPreHeight + "MaxHeight =" + mWin.MaxHeight);

            Point[] screenPoint = { new Point(mWin.Left, mWin.Top), new Point(newWidth, newHeight) };
            Point origin_transform = mTransformToDevice.Transform(screenPoint[0]);
            Point size_transform = mTransformToDevice.Transform(screenPoint[1]);
            SetWindowPos(mWinPtr, IntPtr.Zero,
                           Convert.ToInt32(origin_transform.X),
                           Convert.ToInt32(origin_transform.Y),
                           Convert.ToInt32(size_transform.X),
                           Convert.ToInt32(size_transform.Y), SWP_SHOWWINDOW);
        }


        /// <summary>
        /// Fits the window to the max size while keeping its top-left corner and ratio. Forced
        /// updates take the max height; otherwise an over-wide window takes the max width, and then
        /// an over-tall one takes the max height.
        /// </summary>
        public void wLimitMax(int maxW, int maxH, bool forceupdate)
        {
            RECT preRect;
            GetWindowRect(mWinPtr, out preRect);
            int preW = preRect.right - preRect.left;
            int preH = preRect.bottom - preRect.top;

            double newWidth = 0;
            double newHeight = 0;

            if (forceupdate)
            {
                log("forceupdate");
                newHeight = maxH;
                newWidth = Convert.ToInt32(newHeight * mOriginScale);
            }
            else if (preW > maxW)
            {
                newWidth = maxW;
                newHeight = Convert.ToInt32(newWidth / mOriginScale);
            }
            else if (preH > maxH)
            {
                newHeight = maxH;
                newWidth = Convert.ToInt32(newHeight * mOriginScale);
            }

            // Both sizes stay zero when the update is not forced and the window is within both
            // limits, so the window is left as it is.
            if (newWidth != 0 && newHeight != 0)
            {
                log("newWidth=" + newWidth + ",newHeight=" + newHeight);
                MoveWindow(mWinPtr, preRect.left, preRect.top, (int)newWidth, (int)newHeight, false);
            }
        }


        /// <summary>
        /// Width-led resize in device pixels from the live window rectangle. The width is current
        /// plus offset, and the height is width over ratio, e.g. 1000 + 25 at ratio 1.6 gives
        /// 1025x641. The top-left corner stays put.
        /// </summary>
        public void wRepaint(double wOffset, double hOffset)
        {
            // Convert.ToInt32 rounds to the nearest integer, so fractional deltas become whole
            // pixels before they are added.
            wOffset = Convert.ToInt32(wOffset);
            RECT preRect;
            GetWindowRect(mWinPtr, out preRect);

            double preW = preRect.right - preRect.left;
            double preH = preRect.bottom - preRect.top;

            int newWidth = Convert.ToInt32(preW + wOffset);
            int newHeight = 0;

            // Below the minimum width, the stored minimum pair replaces both sides instead of the
            // computed height.
            if (newWidth < mMinWidth)
            {
                newWidth = mMinWidth;
                newHeight = mMinHeight;

            }
            else
            {
                newHeight = Convert.ToInt32(newWidth / mOriginScale);
            }
            MoveWindow(mWinPtr, preRect.left, preRect.top, newWidth, newHeight, false);
        }

        /// <summary>
        /// Height-led resize: the height is current plus offset, and the width is height times
        /// ratio, e.g. 600 - 10 at 1.6 gives 944x590. Below the minimum height it snaps to the
        /// minimum pair.
        /// </summary>
        public void hRepaint(double wOffset, double hOffset)
        {

            hOffset = Convert.ToInt32(hOffset);
            RECT preRect;
            GetWindowRect(mWinPtr, out preRect);
            double preW = preRect.right - preRect.left;
            double preH = preRect.bottom - preRect.top;

            int newHeight = Convert.ToInt32(preH + hOffset);
            int newWidth = 0;

            if (newHeight < mMinHeight)
            {
                newWidth = mMinWidth;
                newHeight = mMinHeight;

            }
            else
            {
                newWidth = Convert.ToInt32(newHeight * mOriginScale);
            }
            MoveWindow(mWinPtr, preRect.left, preRect.top, newWidth, newHeight, false);
        }

        /// <summary>
        /// Left-edge drag: a positive offset (cursor moving right) narrows the window. The right
        /// edge stays fixed because left is recomputed as right minus the new width. Below the
        /// minimum width, it snaps to the stored minimum pair, as wRepaint does.
        /// </summary>
        public void wLeftRepaint(double wOffset, double hOffset)
        {
            wOffset = Convert.ToInt32(wOffset);
            RECT preRect;
            GetWindowRect(mWinPtr, out preRect);

            double preW = preRect.right - preRect.left;
            double preH = preRect.bottom - preRect.top;

            int newWidth = Convert.ToInt32(preW - wOffset);
            int newHeight = Convert.ToInt32(newWidth / mOriginScale);
            if (newWidth < mMinWidth)
            {
                newWidth = mMinWidth;
                newHeight = mMinHeight;
            }

            MoveWindow(mWinPtr, preRect.right - newWidth, preRect.top, newWidth, newHeight, false);

        }


        /// <summary>
        /// The height grows with the offset and the width follows the ratio; the right edge stays
        /// fixed and the minimum holds as in wLeftRepaint.
        /// </summary>
        public void hLeftRepaint(double wOffset, double hOffset)
        {

            hOffset = Convert.ToInt32(hOffset);
            RECT preRect;
            GetWindowRect(mWinPtr, out preRect);
            double preW = preRect.right - preRect.left;
            double preH = preRect.bottom - preRect.top;

            double newHeight = Convert.ToInt32(preH + hOffset);
            double newWidth = Convert.ToInt32(newHeight * mOriginScale);
            if (newHeight < mMinHeight)
            {
                newWidth = mMinWidth;
                newHeight = mMinHeight;
            }

            MoveWindow(mWinPtr, preRect.right - (int)newWidth, preRect.top, (int)newWidth, (int)newHeight, false);
        }


        /// <summary>
        /// Chooses the dominant axis for a drag that grows leftward. A left move larger than the
        /// downward move, or left and up, goes width-led (w -8, h 3 widens by 8). A downward move
        /// at least as large as the left move, or right and down, goes height-led (w -3, h 8 adds 8
        /// to the height). Other cases compare -hOffset with wOffset.
        /// </summary>
        public void DragBottomLeft(double wOffset, double hOffset)
        {
            if (wOffset < 0 && hOffset >= 0 && (-1) * wOffset > hOffset || wOffset < 0 && hOffset < 0)
            {
                wLeftRepaint(wOffset, hOffset);
            }
            else if (wOffset < 0 && hOffset >= 0 && hOffset >= (-1) * wOffset || wOffset > 0 && hOffset > 0)
            {
                hLeftRepaint(wOffset, hOffset);
            }
            else
            {
                if (((-1) * hOffset) < wOffset)
                {
                    hLeftRepaint(wOffset, hOffset);
                }
                else
                {
                    wLeftRepaint(wOffset, hOffset);
                }
            }
        }


        /// <summary>
        /// Sets the drag baseline so that the first DragDelta measures from the press point.
        /// </summary>
        public void onMouseDown(object sender, MouseButtonEventArgs e)
        {
            GetCursorPos(out mCursorPoint);
        }
        /// <summary>
        /// The drag is measured from the screen cursor in device pixels, and PreviewMouseDown must
        /// come first so the baseline exists.
        /// </summary>
        public void registerEvent(Thumb control)
        {
            control.PreviewMouseDown += onMouseDown;
            control.DragDelta += DragBottomRight;
        }

        /// <summary>
        /// Runs on the thread that setWinMax starts. It doubles the saved normal size from 1x while
        /// under the max ratio, pausing 20 ms per step, then makes the final move. For example,
        /// normal width 800 and max 3840 give maxScale 4.8 and steps at 800, 1600 and 3200. Below
        /// 2x it goes straight to the final move.
        /// </summary>
        private void onMaxUpdate()
        {
            int normalW = mWinNormalState.normalStateRect.right - mWinNormalState.normalStateRect.left;
            int normalH = mWinNormalState.normalStateRect.bottom - mWinNormalState.normalStateRect.top;
            double minStepScale = 2;
            double maxScale = (double)mMaxWin32Width / normalW;
            if (maxScale < minStepScale)
            {
                drawMaxLastWait();
                return;
            }

            for (double stepScale = 1; stepScale < maxScale; stepScale *= 2)
            {
                MoveWindow(mWinPtr, mMaxTargetLeftPos, mMaxTargetTopPos, (int)(normalW * stepScale), (int)(normalH * stepScale), false);
                Thread.Sleep(20);
            }
            drawMaxLastWait();
        }

        /// <summary>
        /// Final move to the full max rectangle. If the saved normal size already equals the max
        /// size, the wait flag is cleared here; otherwise the next SizeChanged clears it through
        /// mLastMaximizeEvent.
        /// </summary>
        public void drawMaxLastWait()
        {
            int normalW = mWinNormalState.normalStateRect.right - mWinNormalState.normalStateRect.left;
            int normalH = mWinNormalState.normalStateRect.bottom - mWinNormalState.normalStateRect.top;
            if (mMaxWin32Width == normalW && normalH == mMaxWin32Height)
            {
                mWaitMaximizeReady = false;
            }
            mLastMaximizeEvent = true;
            MoveWindow(mWinPtr, mMaxTargetLeftPos, mMaxTargetTopPos, mMaxWin32Width, mMaxWin32Height, false);
        }

        public bool isWaitMaxReay()
        {
            return mWaitMaximizeReady;
        }


        /// <summary>
        /// Depth-first search returning the first descendant of the type, or null when obj is null
        /// or nothing matches.
        /// </summary>
        private static TargetTypeObj FindVisualChildItem<TargetTypeObj>(DependencyObject obj) where TargetTypeObj : DependencyObject
        {
            if (obj != null)
            {
                for (int childrenCount = 0; childrenCount < VisualTreeHelper.GetChildrenCount(obj); childrenCount++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(obj, childrenCount);
                    if (child != null && child is TargetTypeObj)
                        return (TargetTypeObj)child;
                    else
                    {
                        TargetTypeObj childOfChild = FindVisualChildItem<TargetTypeObj>(child);
                        if (childOfChild != null)
                            return childOfChild;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Depth-first search for the first descendant of the type whose Name equals name; null
        /// when none is found.
        /// </summary>
        private static TargetTypeObj FindVisualChildItem<TargetTypeObj>(DependencyObject obj, string name) where TargetTypeObj : FrameworkElement
        {
            if (obj != null)
            {
                for (int childrenCount = 0; childrenCount < VisualTreeHelper.GetChildrenCount(obj); childrenCount++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(obj, childrenCount);
                    if (child != null && child is TargetTypeObj && ((child as TargetTypeObj).Name.Equals(name)))
                    {
                        return (TargetTypeObj)child;
                    }
                    else
                    {
                        TargetTypeObj childOfChild = FindVisualChildItem<TargetTypeObj>(child, name);
                        if (childOfChild != null && (childOfChild.Name.Equals(name)))
                        {
                            return childOfChild;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Converts the DIP blur margin to device pixels using the X component, e.g. 10 DIP at 1.5x
        /// gives 15. Transform(Point[]) rewrites the array in place.
        /// </summary>
        public int getTopMargin()
        {
            double margin = mAttr.BlurRadiusMargin;
            Point[] screenPoint = { new Point(margin, margin) };
            mTransformToDevice.Transform(screenPoint);
            int topMargin = Convert.ToInt32(screenPoint[0].X);
            return topMargin;
        }


        /// <summary>
        /// With iskeepCurrentState set, it saves the current rectangle and the x positions of the
        /// button and title areas as fractions of the window width, then marks the maximize as
        /// pending. Called with false after display changes, it reuses the saved state and only
        /// moves to the new max rectangle.
        /// </summary>
        public void setWinMax(bool iskeepCurrentState)
        {
            log("setWinMax");

            bool isStepMax = true;

            if (iskeepCurrentState)
            {
                RECT preRect;
                GetWindowRect(mWinPtr, out preRect);
                // Both named elements are looked up together once and must exist, since their
                // positions are read right after.
                if (mScalePanel == null)
                {
                    mScalePanel = FindVisualChildItem<Panel>(mWin, "win_button_area");
                    mTitleControl = FindVisualChildItem<Control>(mWin, "win_title_area");
                }

                Point p = new Point(0, 0);
                Point p2 = new Point(0, 0);
                p = mScalePanel.PointToScreen(p);
                p2 = mTitleControl.PointToScreen(p2);
                // Fraction of the width where the button area starts, e.g. left 100, width 1000
                // and area at x 900 give 0.8.
                double lastCursorScale = (p.X - preRect.left) / (preRect.right - preRect.left);
                double startCursorScale = (p2.X - preRect.left) / (preRect.right - preRect.left);
                mWinNormalState.normalStateRect = preRect;
                mWinNormalState.lastCursorScale = lastCursorScale;
                mWinNormalState.startCursorScale = startCursorScale;
                mWinNormalState.isHasDisplayChange = false;
                mLastMaximizeEvent = false;
                mWaitMaximizeReady = true;
            }

            int topMargin = getTopMargin();
            mMaxTargetLeftPos = (mWin32ScreenWidth - mMaxWin32Width) / 2;
            // A negative top places the blur-margin band above the screen's top edge.
            mMaxTargetTopPos = -topMargin;

            // Stepping is used only when the primary screen exceeds 1920x1080 DIP in width or
            // height.
            if (mPrimaryScreenWidth / RESOLUTION_W_1X <= 1 && mPrimaryScreenHeight / RESOLUTION_H_1X <= 1)
            {
                isStepMax = false;
            }

            if (isStepMax)
            {
                // A separate thread keeps the 20 ms pauses of the stepping off the caller's
                // thread.
                Thread maxThread = new Thread(onMaxUpdate);
                maxThread.Start();
            }
            else
            {
                drawMaxLastWait();
            }
        }

        /// <summary>
        /// getNormalState runs first so that a rectangle saved before a display change is adjusted
        /// to the current screen before it is applied.
        /// </summary>
        public void setWinNormal()
        {
            getNormalState();
            int normalW = mWinNormalState.normalStateRect.right - mWinNormalState.normalStateRect.left;
            int normalH = mWinNormalState.normalStateRect.bottom - mWinNormalState.normalStateRect.top;

            MoveWindow(mWinPtr, mWinNormalState.normalStateRect.left, mWinNormalState.normalStateRect.top, normalW, normalH, false);
        }

        /// <summary>
        /// Unchanged unless a display change was flagged. An oversized saved rectangle becomes the
        /// max rectangle at the maximize position. Otherwise a left or top beyond the screen is
        /// pulled back, e.g. left 2500 and width 800 on a 1920 screen become left 1120. The result
        /// is written back into the saved state.
        /// </summary>
        public WinNormalState getNormalState()
        {
            if (!mWinNormalState.isHasDisplayChange)
            {
                return mWinNormalState;
            }

            int normalW = mWinNormalState.normalStateRect.right - mWinNormalState.normalStateRect.left;
            int normalH = mWinNormalState.normalStateRect.bottom - mWinNormalState.normalStateRect.top;
            int left = mWinNormalState.normalStateRect.left;
            int right = mWinNormalState.normalStateRect.right;
            int top = mWinNormalState.normalStateRect.top;
            int bottom = mWinNormalState.normalStateRect.bottom;

            if (normalW > mMaxWin32Width || normalH > mMaxWin32Height)
            {
                normalW = mMaxWin32Width;
                normalH = mMaxWin32Height;
                left = (mWin32ScreenWidth - normalW) / 2;
                right = left + normalW;
                int topMargin = getTopMargin();
                top = -topMargin;
                bottom = top + normalH;
            }
            else
            {
                if (left > mWin32ScreenWidth)
                {
                    left = mWin32ScreenWidth - normalW;
                    right = left + normalW;
                }
                if (top > mWin32ScreenHeight)
                {
                    top = mWin32ScreenHeight - normalH;
                    bottom = top + normalH;
                }
            }

            mWinNormalState.normalStateRect.left = left;
            mWinNormalState.normalStateRect.right = right;
            mWinNormalState.normalStateRect.top = top;
            mWinNormalState.normalStateRect.bottom = bottom;
            return mWinNormalState;
        }

        /// <summary>
        /// Uses the cursor movement since the previous event, not the thumb's reported change, and
        /// then advances the baseline so that each delta is incremental.
        /// </summary>
        private void DragBottomRight(object sender, DragDeltaEventArgs e)
        {
            POINT ptr_current;
            GetCursorPos(out ptr_current);
            int hor_move_dis = ptr_current.X - mCursorPoint.X;
            int ver_move_dis = ptr_current.Y - mCursorPoint.Y;
            DragBottomRight(hor_move_dis, ver_move_dis);
            mCursorPoint = ptr_current;
        }


        /// <summary>
        /// Chooses the axis for a drag that grows right or down. A larger right move, or right and
        /// up, goes width-led; a downward move at least as large as the right move, or left and
        /// down, goes height-led. The remaining cases, both shrinking or zero, compare the offsets:
        /// w -2, h -5 gives wRepaint(-2); w -5, h -2 gives hRepaint(-2).
        /// </summary>
        public void DragBottomRight(double wOffset, double hOffset)
        {
            if (wOffset > 0 && hOffset > 0 && wOffset > hOffset || wOffset > 0 && hOffset < 0)
            {
                wRepaint(wOffset, hOffset);
            }
            else if (wOffset > 0 && hOffset > 0 && hOffset >= wOffset || wOffset < 0 && hOffset > 0)
            {
                hRepaint(wOffset, hOffset);
            }
            else
            {
                if (hOffset < wOffset)
                {
                    wRepaint(wOffset, hOffset);
                }
                else
                {
                    hRepaint(wOffset, hOffset);
                }
            }
        }

        /// <summary>
        /// w and h are the primary screen size in DIP. The max size starts at full width with a
        /// ratio-derived height; if that is too tall, the height caps and the width follows, e.g.
        /// 1920x1080 at 1.333 gives 1440x1080. Sizes are then converted to device pixels.
        /// </summary>
        public void computeMax(double w, double h, bool isPreferChange)
        {
            double maxHeight = w / mOriginScale;

            double maxWidth = w;

            bool isLimitChange = false;

            if (maxHeight > h)
            {
                maxHeight = h;
                maxWidth = maxHeight * mOriginScale;
            }

            Point[] screenPoint = { new Point(maxWidth, maxHeight), new Point(w, h) };
            Point transform = mTransformToDevice.Transform(screenPoint[0]);
            Point transform2 = mTransformToDevice.Transform(screenPoint[1]);
            mMaxWin32Width = Convert.ToInt32(transform.X);
            mMaxWin32Height = Convert.ToInt32(transform.Y);
            mWin32ScreenWidth = Convert.ToInt32(transform2.X);
            mWin32ScreenHeight = Convert.ToInt32(transform2.Y);
            log("maxW=" + maxWidth + ",maxH=" + maxHeight + ",mMaxWidth=" + mMaxWin32Width + ",mMaxHeight=" + mMaxWin32Height);

            // The window exceeding the new limits marks the saved normal state for adjustment; a
            // maximized window now smaller than the limits also needs a re-maximize.
            if (isPreferChange)
            {
                if (mWin.Width > maxWidth || mWin.Height > maxHeight)
                {
                    mWinNormalState.isHasDisplayChange = true;
                    isLimitChange = true;
                    mPreferCheck = true;
                }
                else if (mAttr.isWindowMaximize())
                {
                    if (mWin.Width < maxWidth || mWin.Height < maxHeight)
                    {
                        isLimitChange = true;
                        mPreferCheck = true;
                    }
                }
            }

            // WPF's own limits are set in DIP, alongside the device-pixel values used by the Win32
            // paths.
            mWin.MaxWidth = maxWidth;
            mWin.MaxHeight = maxHeight;

            if (mAttr.isWindowMaximize())
            {
                if (isLimitChange)
                {
                    setWinMax(false);
                }
            }
            else
            {
                wLimitMax(mMaxWin32Width, mMaxWin32Height, isLimitChange);
            }
        }

        /// <summary>
        /// The minimum is the current DIP size times mMinRatio, in device pixels, e.g. 800x600, 0.9
        /// and 1.25x give 900x675.
        /// </summary>
        public void computeMin(double w, double h)
        {
            Point[] screenPoint = { new Point(mWin.Width * mMinRatio, mWin.Height * mMinRatio) };
            Point transform = mTransformToDevice.Transform(screenPoint[0]);
            mMinWidth = Convert.ToInt32(transform.X);
            mMinHeight = Convert.ToInt32(transform.Y);
        }

        /// <summary>
        /// The resolution scale is the smaller of w/1920 and h/1080. The window grows by 0.7 times
        /// that scale, so only at 1.43x or more, around its old centre. For example, 3840x2160
        /// gives 2, title font 20 and a factor of 1.4, turning 800x600 into 1120x840.
        /// </summary>
        public void changeDefaultSizeByResolution(double w, double h)
        {
            double scaleW = w / RESOLUTION_W_1X;
            double scaleH = h / RESOLUTION_H_1X;
            mResolutionScale = Math.Min(scaleW, scaleH);
            log("mResolutionScale=" + mResolutionScale);
            if (mResolutionScale <= 1)
            {
                return;
            }

            double winScale = mResolutionScale * 0.7;
            if (winScale < 1)
            {
                return;
            }

            if (mResolutionScale >= 2)
            {
                if (mResolutionScale >= 4)
                {
                    mAttr.WinTitleFontSize = 28;
                }
                else
                {
                    mAttr.WinTitleFontSize = 20;
                }
            }

            double newWidth = mWin.Width * winScale;
            double newHeight = mWin.Height * winScale;
            Point[] screenPoint = { new Point(mWin.Left, mWin.Top), new Point(mWin.Width, mWin.Height), new Point(newWidth, newHeight) };
            mTransformToDevice.Transform(screenPoint);
            double newLeft = screenPoint[0].X + (screenPoint[1].X - screenPoint[2].X) / 2;
            double newTop = screenPoint[0].Y + (screenPoint[1].Y - screenPoint[2].Y) / 2;
            MoveWindow(mWinPtr, Convert.ToInt32(newLeft), Convert.ToInt32(newTop), Convert.ToInt32(screenPoint[2].X), Convert.ToInt32(screenPoint[2].Y), false);
        }

        /// <summary>
        /// Does nothing until setControl has supplied the panel.
        /// </summary>
        private void OnWindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (mPanel == null)
            {
                return;
            }
            RECT mWinRect;
            GetWindowRect(mWinPtr, out mWinRect);
            double wW = mWinRect.right - mWinRect.left;
            double wH = mWinRect.bottom - mWinRect.top;
            log("onSizeChange w=" + mWin.Width + ",dw=" + mWin.DesiredSize.Width + ",h=" + mWin.Height + ",dh=" + mWin.DesiredSize.Height + ",mDesiredWidth=" + mPanel.DesiredSize.Width + ",mScale=" + mScale + "width=" + wW + ",height=" + wH + ",left=" + mWin.Left + ",top=" + mWin.Top);

            if (isFirstSize)
            {
                // The DataContext is cast directly, so it must be a WinBindingAttr.
                mAttr = (WinBindingAttr)mWin.DataContext;
                mWinPtr = new WindowInteropHelper(mWin).Handle;
                var source = PresentationSource.FromVisual(mWin);

                //
                // In WPF, Size and position use "Device Independent Pixel (DIP)" .
                // The DIP unit is define as (1 DIP = 1/96 logical inch) ,
                // and what do you mean a "logical inch" ?
                // "logical inch" means how many pixel your monitor used to express a inch,
                // this value could be changed by Display Setting in OS.
                // A common example is that some notbook choose 120 dpi as a logical inch:
                //
                // 1 DIP = 1/96 logical inch = 120/96 px = 1.25px
                //
                // But, is WPF's layout value [Size] and [System.Drawing.Size]
                // celibrated with different units?
                // well, it turns out that  [Size] use [DIP],
                // and [System.Drawing.Size] use [real pixel].
                // this means when send value to WinAPI (which use real pixel) ,
                // we need to compute the factor first in order to re-calculate
                // the correct size / position in pixel.
                //

                mTransformToDevice = source.CompositionTarget.TransformToDevice;

                // The ratio is captured once here, and every later resize keeps it.
                mOriginScale = mWin.Width / mWin.Height;
                mWinPreWidth = mWin.Width;
                mWinPreHeight = mWin.Height;

                mOriginPanelW = mPanel.DesiredSize.Width;
                mOriginPanelH = mPanel.DesiredSize.Height;

                mDiffDisredW = mWin.DesiredSize.Width - mOriginPanelW;
                mDiffDisredH = mWin.DesiredSize.Height - mOriginPanelH;
                mInitDiffHvalue = mWin.Height - mWin.DesiredSize.Height;

                mOriginWinWidth = mWinPreWidth;
                isFirstSize = false;


                double h, w;
                mPrimaryScreenWidth = w = SystemParameters.PrimaryScreenWidth;
                mPrimaryScreenHeight = h = SystemParameters.PrimaryScreenHeight;
                // computeMax needs the transform and the ratio set above; computeMin must read the
                // size before changeDefaultSizeByResolution enlarges the window.
                computeMax(w, h, false);
                computeMin(w, h);
                changeDefaultSizeByResolution(w, h);
            }
            else
            {
                // The size change that follows drawMaxLastWait's final move ends the maximize
                // wait.
                if (mWaitMaximizeReady && mLastMaximizeEvent)
                {
                    mWaitMaximizeReady = false;
                }

                ScaleTransform scale = mPanel.LayoutTransform as ScaleTransform;
                double factorW = (mWin.Width - mDiffDisredW) / mOriginPanelW;
                // Height available to the panel relative to its original desired height.
                double factorH = (mWin.Height - mDiffDisredH) / mOriginPanelH;

                // Example: panel height 500, gap 100, initial difference 20 and window height 720
                // give factorH 1.24, and the scale is 1.24 - (20 + 20*0.24/2)/500 = 1.1952.
                mScale = factorH - ((mInitDiffHvalue + ((mInitDiffHvalue * (factorH - 1)) / 2)) / mOriginPanelH);
                log("onSizeChange w=" + mWin.Width + ",dw=" + mWin.DesiredSize.Width + ",h=" + mWin.Height + ",dh=" + mWin.DesiredSize.Height + ",mDesiredWidth=" + mPanel.DesiredSize.Width + ",mDesiredHeight=" + mPanel.DesiredSize.Height + ",mPanelW=" + mOriginPanelW * mScale + ",mPanelH=" + mOriginPanelH * mScale + ",mScale=" + mScale);

                // An existing ScaleTransform is updated in place; any other LayoutTransform, or
                // none, is replaced by a new ScaleTransform.
                if (scale != null)
                {
                    scale.ScaleX = mScale;
                    scale.ScaleY = mScale;
                }
                else
                {
                    mPanel.LayoutTransform = new ScaleTransform(mScale, mScale);
                }

                /*
                 * remember last data into mWinPreXXX for futher diff calculation
                 */
                mWinPreWidth = mWin.Width;
                mWinPreHeight = mWin.Height;
            }
        }

        public void setLog(logs log)
        {
            mlog = log;
        }

        /// <summary>
        /// Falls back to the console when setLog has not supplied a logger.
        /// </summary>
        public void log(string msg)
        {
            if (mlog != null)
            {
                mlog.log(msg);
            }
            else
            {
                Console.WriteLine(msg);
            }
        }
    }
}
