/*
 * Reads the command-line arguments into local settings, picks one UI mode from them and opens the
 * matching window, or exits with code 0 when no mode flag was given. Flags that take values read
 * the next argument and usually advance the index past it. Settings from other flags (style,
 * language, edges, product name) are passed into whichever window the mode selects. Mode flags
 * overwrite one another, so the last one on the command line wins. The progress-bar mode also
 * holds a named mutex so only one such process runs at a time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LogsSpace;
using ValroTec.Util;
using System.Threading;
using WindowsNativeSpace;

namespace ValroTec
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Shown by the progress bar unless -barProduct supplies another name.
        /// </summary>
        public const String DEFAULT_PRODUCT_NAME = "Q-Installer";
        /// <summary>
        /// Set only in the PROGRESS_BAR branch; stays null in every other mode.
        /// </summary>
        private Mutex mProgressBarMutex;
        /// <summary>
        /// Exactly one value is in force after parsing; NONE means no mode flag was seen and the
        /// application exits.
        /// </summary>
        private enum UIMode
        {
            NONE = 0,
            PROGRESS_BAR,
            FILE_DILOAG,
            CHECK_LIENCE,
            CHECK_GRID_LICENSE,
            WIN_MASK,
            CANCEL_CHECK,
            NETWORK_REMINDER
        };

        private void App_Startup(object sender, StartupEventArgs e)
        {
            LogsSpace.logs mlog = new LogsSpace.logs();
            mlog.log("enter");
            bool isShow = true;
            bool isFirstBoot = false;
            UIMode mode = UIMode.NONE;
            bool isTimeDelay = false;
            bool isNeedWaitObject = false;
            string interruptStatus = null;
            // Stays the setup mode unless -barmode is followed by "install" or "download_file";
            // any other value is still consumed but changes nothing.
            int barMode = DownLoadProgress.BAR_DOWNLOAD_SETUP_MODE;
            // The four edges stay as raw strings here; SaveFileWin and WinMask parse them and only
            // position themselves when all four are non-null.
            string left = null;
            string right = null;
            string top = null;
            string bottom = null;
            string fileName = null;
            bool isDipConvertMask = false;
            bool isWinMask = false;
            // Parsed from the value after -bar_report and handed unchanged to DownLoadProgress.
            int bar_report = 0;
            string productName = DEFAULT_PRODUCT_NAME;
            ProjectStyle barStyle = ProjectStyle.HM;
            bool isGridInst = false;
            bool isArmourCrateInst = false;
            bool isDriverupdate = false;
            // Starts as an empty string rather than null, so the windows always receive a string
            // even without -forcelang.
            string forceLang = "";

            // Each iteration tests one argument against the known flags; unknown arguments match
            // nothing and are skipped.
            for (int i = 0; i != e.Args.Length; i++)
            {
                if (e.Args[i] == "-briveria2357start") {
                    mode = UIMode.CHECK_LIENCE;
                }
                else if (e.Args[i] == "-hide") {
                    isShow = false;
                }
                else if (e.Args[i] == "-first") {
                    isFirstBoot = true;
                }
                else if (e.Args[i] == "-dump") {
                    // Shutdown(0) requests exit with code 0, but the loop does not break, so the
                    // remaining arguments are still parsed.
                    System.Windows.Application.Current.Shutdown(0);
                }
                else if (e.Args[i] == "-win") {
                    // The value after -win is read but the index is not advanced, so it is tested
                    // again as a flag on the next pass and matches none; for example "-win grid"
                    // sets isGridInst and "grid" is then ignored.
                    if (e.Args.Length > i + 1) {
                        string winType = e.Args[i + 1];
                        if (winType.Equals("grid")) {
                            isGridInst = true;
                        }
                        else if (winType.Equals("armourycrate")) {
                            isArmourCrateInst = true;
                        }
                    }
                }
                else if (e.Args[i] == "-driver") {
                    // Only consulted in the CHECK_LIENCE branch when the second -win value was
                    // given.
                    isDriverupdate = true;
                }
                else if (e.Args[i] == "-asusdownloadbar") {
                    mlog.log("enter asusdownloadbar");
                    mode = UIMode.PROGRESS_BAR;
                }
                else if (e.Args[i] == "-time") {
                    isTimeDelay = true;
                }
                else if (e.Args[i] == "-waitobj") {
                    isNeedWaitObject = true;
                }
                else if (e.Args[i] == "-barmode") {
                    if (e.Args.Length > i + 1) {
                        string barModeStr = e.Args[i + 1];
                        if (barModeStr.CompareTo("install") == 0) {
                            barMode = DownLoadProgress.BAR_INSTALL_MODE;
                        }
                        else if (barModeStr.CompareTo("download_file") == 0) {
                            barMode = DownLoadProgress.BAR_DOWNLOAD_FILE_MODE;
                        }
                        // Consumes the value even when it is unrecognised.
                        i++;
                    }
                }
                else if (e.Args[i] == "-barstyle") {
                    // Unmatched values leave ProjectStyle.HM in place; the two comparisons are
                    // independent, but a value can match at most one.
                    if (e.Args.Length > i + 1) {
                        string styleStr = e.Args[i + 1];
                        if (styleStr.CompareTo("rog") == 0) {
                            barStyle = ProjectStyle.ROG;
                        }
                        if (styleStr.CompareTo("armourycrate") == 0) {
                            barStyle = ProjectStyle.ArmouryCrate;
                        }
                        i++;
                    }
                }
                else if (e.Args[i] == "-barProduct") {
                    if (e.Args.Length > i + 1) {
                        productName = e.Args[i + 1];
                        i++;
                    }
                }
                else if (e.Args[i] == "-forcelang") {
                    if (e.Args.Length > i + 1) {
                        forceLang = e.Args[i + 1];
                        i++;
                    }
                }
                else if (e.Args[i] == "-bar_report") {
                    if(e.Args.Length > i + 1) {
                        string bar_report_str = e.Args[i + 1];
                        // A non-numeric value throws FormatException and one outside the int range
                        // throws OverflowException; neither is caught in this handler.
                        bar_report = int.Parse(bar_report_str);
                        i++;
                    }
                }
                else if (e.Args[i] == "-interruptSatus") {
                    if (e.Args.Length > i + 1) {
                        // The flag spelling is matched exactly as written; the value stays null
                        // when the flag is absent.
                        interruptStatus = e.Args[i + 1];
                        i++;
                    }
                }
                else if (e.Args[i] == "-savedialog") {
                    mode = UIMode.FILE_DILOAG;
                }
                else if (e.Args[i] == "-winmask") {
                    isWinMask = true;
                    // All four edge values must follow; for "-winmask 0 800 0 600" left=0,
                    // right=800, top=0, bottom=600 and the index jumps by 4. With fewer values
                    // only isWinMask is set and the edges stay null.
                    if (e.Args.Length > i + 4) {
                        left = e.Args[i + 1];
                        right = e.Args[i + 2];
                        top = e.Args[i + 3];
                        bottom = e.Args[i + 4];
                        i = i + 4;
                    }
                }
                else if (e.Args[i] == "-dipconvertmask") {
                    isDipConvertMask = true;
                }
                else if (e.Args[i] == "-filename") {
                    if (e.Args.Length > i + 1) {
                        fileName = e.Args[i + 1];
                        i++;
                    }
                }
                else if (e.Args[i] == "-cancel_check") {
                    mode = UIMode.CANCEL_CHECK;
                }
                else if (e.Args[i] == "-network_reminder") {
                    mode = UIMode.NETWORK_REMINDER;
                }
            }
            // Dispatches on the final mode; each branch creates its window and returns control to
            // the WPF message loop.
            if (mode != UIMode.NONE) {
                switch (mode) {
                    case UIMode.CHECK_LIENCE:
                        // The grid variant is checked first, so it wins when both -win values were
                        // given in separate -win flags.
                        if (isGridInst) {
                            mlog.log("enter grid eula");
                            GridWinMain win = new GridWinMain(isFirstBoot, forceLang);
                            // Created and hidden straight away; only the MainWindow branch below
                            // honours -hide.
                            win.Hide();
                        }
                        else if(isArmourCrateInst) {
                            mlog.log("enter armourycrate eula");
                            if (isDriverupdate)
                            {
                                ArmouryWinMainDriver win = new ArmouryWinMainDriver(isFirstBoot, forceLang);
                                win.Hide();
                            }
                            else
                            {
                                ArmouryCrateWinMain win = new ArmouryCrateWinMain(isFirstBoot, forceLang);
                                win.Hide();
                            }
                        }
                        else {
                            mlog.log("new MainWindow " + isShow);
                            MainWindow win = new MainWindow(isFirstBoot, barStyle);
                            // The window is told about -hide as well as being shown or hidden
                            // here.
                            win.startHide = !isShow;
                            if (isShow) {
                                win.Show();
                            }
                            else {
                                win.Hide();
                            }
                        }
                        break;
                    case UIMode.PROGRESS_BAR:
                        var checkMutex = true;
                        // Single-instance guard: the named mutex is owned by the first progress
                        // bar. A second instance exits with 0, and the field keeps the mutex alive as
                        // long as this process.
                        mProgressBarMutex = new Mutex(true, "BriveriaCheckProgressBar", out checkMutex);
                        if (!checkMutex) {
                            System.Windows.Application.Current.Shutdown(0);
                            return;
                        }
                        mlog.log("new DownLoadProgress " + isTimeDelay + ",isNeedWaitObject=" + isNeedWaitObject);
                        // With a mask, WinMask receives the progress window and displays it itself
                        // once the mask has loaded.
                        if (isWinMask) {
                            DownLoadProgress win = new DownLoadProgress(isTimeDelay, isNeedWaitObject, barMode, interruptStatus, bar_report, barStyle, productName, forceLang);
                            WinMask mask = new WinMask(win, left, right, top, bottom, isDipConvertMask);
                            mask.Show();
                        }
                        else {
                            DownLoadProgress win = new DownLoadProgress(isTimeDelay, isNeedWaitObject, barMode, interruptStatus, bar_report, barStyle, productName, forceLang);
                            win.Show();
                        }
                        break;
                    case UIMode.FILE_DILOAG:
                        // Reuses the -winmask edges and the -filename value; without -winmask the
                        // edges are null and the window is not positioned.
                        SaveFileWin winSave = new SaveFileWin(left, right, top, bottom, fileName, isDipConvertMask);
                        winSave.Show();
                        break;
                    case UIMode.WIN_MASK:
                        break;
                    case UIMode.CANCEL_CHECK:
                        CancelCheck win_cc = new CancelCheck(true, true);
                        win_cc.Show();
                        break;
                    case UIMode.NETWORK_REMINDER:
                        NetworkReminder win_nr = new NetworkReminder(barStyle);
                        win_nr.Show();
                        break;
                }
            }
            else {
                // No mode flag: exit with code 0 without opening any window.
                System.Windows.Application.Current.Shutdown(0);
            }
        }
    }
}
