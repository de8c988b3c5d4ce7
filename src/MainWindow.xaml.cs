/*
 * Drives a single window that offers to run a native dual-BIOS rescue and then restarts the
 * machine. The constructor reads the Execute flag from the registry and writes a run-once entry
 * for dbrro.exe. It then runs a chain of native firmware checks, and any failing check closes the
 * window, unless a lone /s argument keeps it open. Clicking Yes starts a rescue thread that calls
 * NativeFlashBios.DualBiosRescue under a named mutex. It also opens a MahApps progress dialog
 * whose BackgroundWorker polls native progress until the static m_bIsFinishProcess flag is set.
 * Worker completion starts a 5 second timer that runs shutdown.exe, while theme and language
 * managers restyle and retranslate the window from their change events.
 */
using Gigabyte.MultiLanguage;
using MahApps.Metro;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.ComponentModel;
using System.Text;
using System.Timers;
using System.Windows.Media.Imaging;
using System.Threading;
using Microsoft.Win32;
using Gigabyte.WinRegistry;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Gigabyte.Resources.EasyTune;
using DualBiosRescue.Themes;
using fblib;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using Gigabyte.Diagnostics;

using Gigabyte.ComputerSystemHardware.PCI.ISABridge;
using Gigabyte.Engine.Utilities;
using Gigabyte.MetroControls;
using Gigabyte.SkinColor;
using Gigabyte.SystemManagement;
namespace DualBiosRescue
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow
    {
        #region [STR]
        /// <summary>
        /// Node names looked up in DualBiosRescue.xml through RetrieveText4MultiLanguage; the
        /// localized text found there is what is displayed, not these keys.
        /// </summary>
        private const string STR_UpdateBIOS = "UpdateBIOS";
        private const string STR_DoNothing = "DoNothing";
        private const string STR_Saving = "Saving";
        private const string STR_Reading = "Reading";
        private const string STR_Writing = "Writing";
        private const string STR_Erasing = "Erasing";
        private const string STR_Downloading = "Downloading";
        private const string STR_Verifying = "Verifying";
        private const string STR_Updating = "Updating";        
        private const string STR_Unknown = "Unknown";

        
        /// <summary>
        /// Keys of the closing messages; m_szReboot5Sec or m_szFailedReboot5Sec becomes the final
        /// 100% progress text, depending on m_bErrorFlag.
        /// </summary>
        private const string STR_Reboot5Sec = "Reboot5Sec";
        private const string STR_SuccessfullyReboot5Sec = "SuccessfullyReboot5Sec";
        private const string STR_FailedReboot5Sec = "FailedReboot5Sec";

        /// <summary>
        /// Used twice: as the product name that InitRegistryKey turns into the registry subkey
        /// path, and as the entry name handed to AppRunOnce.Write.
        /// </summary>
        private const string REG_SUBKEY_DEFAULT_ROOT_FOLDER = "DualBiosRescue";
        /// <summary>
        /// DWORD under the product subkey. A value of 0 makes the constructor close the window
        /// unless /s was given. The radio buttons rewrite it, and the rescue thread sets it to 0 on
        /// any error.
        /// </summary>
        private const string REG_SUBKEY_VALUE_EXECUTE = "Execute";
        private const string REG_SUBKEY_VALUE_RESCUED = "Rescued";

        private const string STR_Z170XGamingG1 = "8A09AG08";
        private const string STR_Z170XGamingGT = "8A19AG07";
        private const string STR_Z170XGaming7 = "8A09AG0A";
        private const string STR_X170GamingWS7 = "8A19AG0A";
        private const string STR_Z170XSocForce = "8A09AG02";
        private const string STR_Z170XSocForceLN2 = "8A09AG0N";
        private const string STR_Z170XUD5 = "8A09AG0I";
        private const string STR_Z170XUD5TH = "8A09AG09";
        #endregion

        private const string ERR_TITLE = "Error";
        private const string ERR_DISABLE_SHARE_MEMORY_FAILED = "Disable share memory failed.";

        /// <summary>
        /// Name of the system-wide mutex the rescue thread takes around the native rescue call, so
        /// a second holder of the same name makes it wait in WaitOne.
        /// </summary>
        public string MutexName = "ITH2RamBaseMutex";

        private Gigabyte.WinRegistry.RegistryKeyHandle        m_regeditKeyHandle        = null;
        private MahApps.Metro.Controls.Dialogs.ProgressDialogController   m_mahProgressController  = null;
        private BackgroundWorker                                                m_backgroundWorker        = null;
        private Thread                                                                m_rescueThread            = null;
        /// <summary>
        /// Localized stage texts, filled once in MainWindow_Loaded and handed out by
        /// GetFlashStatusText; they stay empty if a lookup fails.
        /// </summary>
        private string                                                   m_szFlashStatusSaving       = string.Empty;
        private string                                                   m_szFlashStatusReading      = string.Empty;
        private string                                                   m_szFlashStatusWriting      = string.Empty;
        private string                                                   m_szFlashStatusErasing      = string.Empty;
        private string                                                   m_szFlashStatusDownloading  = string.Empty;
        private string                                                   m_szFlashStatusVerifying    = string.Empty;
        private string                                                   m_szFlashStatusUnknown      = string.Empty;
        private string                                                   m_szReboot5Sec              = string.Empty;
        private string                                                   m_szFlashStatusUpdating     = string.Empty;
        private string                                                   m_szSuccessfullyReboot5Sec  = string.Empty;
        private string                                                   m_szFailedReboot5Sec        = string.Empty;
        /// <summary>
        /// Shared between the rescue thread, which clears it before and sets it after
        /// DualBiosRescue, and the BackgroundWorker loop, which stops polling once it reads true.
        /// </summary>
        private static bool                                              m_bIsFinishProcess            = false;
        /// <summary>
        /// Holds the nonzero return code of DualBiosRescue; it is reset to 0 in the constructor,
        /// and any nonzero value selects the failure reboot text in the worker.
        /// </summary>
        private static byte                                              m_bErrorFlag                  = 0;

        public string                       ProductName{get;protected set;}
        public RegistryHive                 BaseKey{ get; protected set; }
        public string                       Subkey{ get; protected set; }
        /// <summary>
        /// Filled by InitRegistryKey from the Execute value; if the registry access throws, it
        /// keeps its default of 0.
        /// </summary>
        public UInt32                       ui32Execute{ get; protected set; }
        public UInt32                       ui32Rescue { get; protected set; }
        /// <summary>
        /// Starts at 1 and is replaced by NativeFlashBios.GetDualBiosStatus in the constructor; 0
        /// switches MainWindow_Loaded to the OK-only layout.
        /// </summary>
        private byte bDualBiosStatus = 1;

        /// <summary>
        /// Delay between the end of progress polling and the reboot; its Elapsed event runs on a
        /// thread-pool thread, which is why the handler goes through the Dispatcher.
        /// </summary>
        private System.Timers.Timer _delayTimer;
        private System.Timers.Timer ProgressTimer;

        private static bool m_bIsNoExecutionButtonChecked = false;
        #region ====== MultiLanguage ================================================================================
        private MultiLanguagePath m_cultureMgr = null;
        #endregion ///<======

        //For Skin System
        #region ====== AppTheme Resource ============================================================================
        public static readonly DependencyProperty MotherboardProductTypeProperty = DependencyProperty.Register("MotherboardProductType", typeof(MotherboardProductTypes), typeof(MainWindow), new UIPropertyMetadata(MotherboardProductTypes.UNKNOWN));
        /// <summary>
        /// Backed by a dependency property so bindings see changes; InitGuiResource sets it once
        /// from the skin manager.
        /// </summary>
        public MotherboardProductTypes  MotherboardProductType
        {
            get { return (MotherboardProductTypes)GetValue(MainWindow.MotherboardProductTypeProperty); }
            set { SetValue(MainWindow.MotherboardProductTypeProperty, value); }
        }
        public bool                     HasLoaded                                           { get; protected set; }
        public GuiAccentColors          AccentColor                                         { get; set; }
        public AppThemeTypes            AppTheme                                            { get; set; }
        private GuiSkinInfo             m_themeManager                                      = null;
        #endregion ///<======
        
        #region ====== Constructor and Destructor ===================================================================
        /// <summary>
        /// Checks run in a fixed order and any failing one calls Close: update method, vendor,
        /// dual-BIOS support, the Execute flag, then dual-BIOS status. The last two are bypassed
        /// when /s was passed.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            bool bOk = true;
            string pBiosModelname = string.Empty;
            string pBiosPartNumber = string.Empty;
            long pBiosVendor = 0;
            // Static, so it is cleared here to keep a code from an earlier window instance from
            // selecting the failure text.
            m_bErrorFlag = 0;
            


            // Must run before the checks below, because ui32Execute is only known after this call.
            InitRegistryKey(REG_SUBKEY_DEFAULT_ROOT_FOLDER);
            IntPtr buf;
            int iSize;
            BIOS_OTHER_INFO struct_info;
            byte[] infoBytes;



            // Index 0 is the executable path, so a length of 2 means exactly one user argument.
            string[] args = Environment.GetCommandLineArgs();
            if (args.Length == 2)
            {
            
                // Slashes are stripped and the compare ignores case, so "/s", "/S" and "s" all
                // become "s" and return 0, setting bShowMainWindows to 1.
                string str = args[1].Replace("/", "");
                string strDest = "s";

                
                int retVal = String.Compare(str, strDest, true);
                //When return value is zero, they are the same.
                if (retVal == 0)
                {
                    bShowMainWindows = 1;
                }
            }

            #region --Keep Path--
            // Keep Path
            WorkingDirectory workingDirectory = new WorkingDirectory(false);
            workingDirectory.Change2ExeDirectory();
            try
            {
                // ExeDirectory comes from the WorkingDirectory object above, so dbrro.exe is
                // expected beside this executable; any exception in this block is only logged and
                // startup continues.
                string szDbrroPath = System.IO.Path.Combine(workingDirectory.ExeDirectory, "dbrro.exe");
                AppRunOnce appRunOnce = new AppRunOnce();

                appRunOnce.Write(REG_SUBKEY_DEFAULT_ROOT_FOLDER, szDbrroPath);

            }
            catch (Exception e)
            {
                System.Console.WriteLine(e);
            }
            #endregion ///<----

            struct_info = new BIOS_OTHER_INFO();
            // Marshal.SizeOf counts the 4-byte inline version array, so the native call gets a
            // buffer exactly as large as the managed layout expects.
            iSize = Marshal.SizeOf(struct_info);
            buf = Marshal.AllocHGlobal(iSize);
            NativeFlashBios.GetOtherInfo(buf, (uint)iSize);
            infoBytes = new byte[iSize];
            // The bytes are copied out before FreeHGlobal, so the conversion below never reads
            // freed memory.
            Marshal.Copy(buf, infoBytes, 0, iSize);
            Marshal.FreeHGlobal(buf);

            struct_info = CommonStructConverter.Byte_To_Struct<BIOS_OTHER_INFO>(infoBytes);
            // Only the update method value 2 closes the window here; every other value continues.
            if (struct_info.bUpdateMethod == 2)
            {
                this.Close();
            }

            // GetBiosInfo rethrows native exceptions, so a failure there leaves the constructor
            // with an exception rather than closing the window.
            GetBiosInfo(out pBiosModelname, out pBiosPartNumber, out pBiosVendor);

            // Only vendor code 3 lets startup continue; the model name and part number are not
            // used further.
            if (pBiosVendor != 3L)
            {
                this.Close();
            }            

            bOk = NativeFlashBios.IsDualBiosSupported();

            if (!bOk)
            {
                this.Close();
            }

            if (ui32Execute == 0 && bShowMainWindows == 0)
            {
                this.Close();
            }

            // Stored for MainWindow_Loaded, which uses 0 to show only the OK button.
            bDualBiosStatus = NativeFlashBios.GetDualBiosStatus();

            if (bDualBiosStatus == 0 && bShowMainWindows == 0)
            {
                this.Close();
            }

            // ShutdownStarted is used for cleanup because it fires once the dispatcher of this
            // window begins shutting down, after which the theme and language managers are no
            // longer needed.
            this.Loaded += MainWindow_Loaded;
            this.Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;

            // Runs last so that theme, icon and language resources are applied only to a window
            // that passed the checks.
            InitGuiResource();
        }

        /// <summary>
        /// MainWindow_Closing
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            string s = string.Empty;
            // The radio buttons mirror the Execute value read from the registry, and
            // m_bIsNoExecutionButtonChecked keeps the same choice as a static flag.
            if (ui32Execute == 0)
            {
                RadioButtonNoExecution.IsChecked = true;
                m_bIsNoExecutionButtonChecked = true;
            }
            else
            {
                RadioButtonExecution.IsChecked = true;
                m_bIsNoExecutionButtonChecked = false;
            }

            //Get Flash Status String
            RetrieveText4MultiLanguage(MessageType.NormalText, STR_Saving, out m_szFlashStatusSaving);
            RetrieveText4MultiLanguage(MessageType.NormalText, STR_Reading, out m_szFlashStatusReading);
            RetrieveText4MultiLanguage(MessageType.NormalText, STR_Writing, out m_szFlashStatusWriting);
            RetrieveText4MultiLanguage(MessageType.NormalText, STR_Erasing, out m_szFlashStatusErasing);
            RetrieveText4MultiLanguage(MessageType.NormalText, STR_Downloading, out m_szFlashStatusDownloading);
            RetrieveText4MultiLanguage(MessageType.NormalText, STR_Verifying, out m_szFlashStatusVerifying);
            RetrieveText4MultiLanguage(MessageType.NormalText, STR_Unknown, out m_szFlashStatusUnknown);
            RetrieveText4MultiLanguage(MessageType.NormalText, STR_Reboot5Sec, out m_szReboot5Sec);

                
            RetrieveText4MultiLanguage(MessageType.NormalText, STR_Updating, out m_szFlashStatusUpdating);

            RetrieveText4MultiLanguage(MessageType.NormalText, STR_SuccessfullyReboot5Sec, out m_szSuccessfullyReboot5Sec);
            RetrieveText4MultiLanguage(MessageType.NormalText, STR_FailedReboot5Sec, out m_szFailedReboot5Sec);
            


            // A status of 0 shows the DoNothing text with an OK button; any other status shows the
            // UpdateBIOS prompt with Yes and No.
            if (bDualBiosStatus == 0)
            {
                RetrieveText4MultiLanguage(MessageType.NormalText, STR_DoNothing, out s);
                okArea.Visibility = Visibility.Visible;
                yesNoArea.Visibility = Visibility.Hidden;
            } 
            else
            {
                RetrieveText4MultiLanguage(MessageType.NormalText, STR_UpdateBIOS, out s);
                okArea.Visibility = Visibility.Hidden;
                yesNoArea.Visibility = Visibility.Visible;
            }
            information.Text = s;

            // Created here but started only by OnOperationCompleted; the 5000 ms interval matches
            // the five seconds named in the Reboot5Sec text key.
            _delayTimer = new System.Timers.Timer();
            _delayTimer.Interval = 5000;
            _delayTimer.Elapsed += new ElapsedEventHandler(_delayTimer_Elapsed);

            ProgressTimer = new System.Timers.Timer();
            ProgressTimer.Interval = 1000;
            ProgressTimer.Elapsed += new ElapsedEventHandler(ProgressTimer_Elapsed);

        }

        //Window_Closed
        private void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            // Either manager can still be null if InitGuiResource never reached it, hence the
            // checks before Dispose.
            if (m_cultureMgr != null)
            {
                m_cultureMgr.Dispose();
            }

            if (m_themeManager != null)
            {
                m_themeManager.Dispose();
            }
        }
        #endregion ///<======
        #region ====== RegistryKey ==================================================================================

        /// <summary>
        /// Opens HKEY_LOCAL_MACHINE, creates the parent and product subkeys when absent, and
        /// creates or reads the Execute and Rescued DWORDs. Any exception is only written to the
        /// console, leaving ui32Execute at 0.
        /// </summary>
        private void InitRegistryKey(string productName)
        {
            try
            {
                if (m_regeditKeyHandle == null)
                {
                    m_regeditKeyHandle = new RegistryKeyHandle();
                }
                // 1. Set HKEY_LOCAL_MACHINE
                BaseKey = RegistryHive.LocalMachine;

                // 2. Set ProductName and SubKeyPath
                ProductName = productName;
                string szParentSubKey = string.Empty;
                string szSubKey = string.Empty;
                // Returns both the parent path and the full product subkey path; Subkey is stored
                // for every later read and write of Execute.
                RegistryGigabyteKeyPath.Get(ProductName, true, out szParentSubKey, out szSubKey);
                
                
                Subkey = szSubKey;

                // 3. Check parent and ProductName subkeys exist
                if (!m_regeditKeyHandle.IsSubkeyExist(BaseKey, szParentSubKey))
                {
                    m_regeditKeyHandle.CreateSubKey(BaseKey, szParentSubKey);
                }

                if (!m_regeditKeyHandle.IsSubkeyExist(BaseKey, szSubKey))
                {
                    m_regeditKeyHandle.CreateSubKey(BaseKey, szSubKey);
                }


                // 4. Check REG_SUBKEY_VALUE_EXECUTE
                // 5. Write default value for REG_SUBKEY_VALUE_EXECUTE
                if (!m_regeditKeyHandle.IsValueNameExist(BaseKey, Subkey, REG_SUBKEY_VALUE_EXECUTE))
                {
                    m_regeditKeyHandle.WriteDwordValue(BaseKey, Subkey, REG_SUBKEY_VALUE_EXECUTE, 1);
                    ui32Execute = 1;
                }
                else
                {
                    UInt32 temp = 0;
                    m_regeditKeyHandle.ReadDwordValue(BaseKey, Subkey, REG_SUBKEY_VALUE_EXECUTE, out temp);
                    ui32Execute = temp;
                }

                // Rescued is written as 0 when it does not exist yet; when it exists, its stored
                // value is read into ui32Rescue.
                if (!m_regeditKeyHandle.IsValueNameExist(BaseKey, Subkey, REG_SUBKEY_VALUE_RESCUED))
                {
                    m_regeditKeyHandle.WriteDwordValue(BaseKey, Subkey, REG_SUBKEY_VALUE_RESCUED, 0);
                    ui32Rescue = 1;
                }
                else
                {
                    UInt32 temp = 0;
                    m_regeditKeyHandle.ReadDwordValue(BaseKey, Subkey, REG_SUBKEY_VALUE_RESCUED, out temp);
                    ui32Rescue = temp;
                }

            }
            catch (System.Exception e)
            {
                System.Console.WriteLine(e);
            }
        }
        #endregion ///<======
        #region ====== Gui Theme and Resource ========================================================================
        /// <summary>
        /// Reads the stored accent, theme and board type, then applies the icon, skin, board glow
        /// and language in that order. For Blue, ChangeImageResource also applies the Blue
        /// resources, which still happens if ChangeSkin returned early because AccentColor already
        /// matched.
        /// </summary>
        private void InitGuiResource()
        {
            GuiAccentColors pAccentColor = GuiAccentColors.Blue;
            AppThemeTypes pAppTheme = AppThemeTypes.Default;
            MotherboardProductTypes pMotherboardProductType = MotherboardProductTypes.UNKNOWN;
           

            InitAccentColorChangedEventHandler(out pAccentColor, out pAppTheme, out pMotherboardProductType);
            ChangeWindowIcon(pAccentColor);
            ChangeSkin(pAccentColor);

            if (pAccentColor == GuiAccentColors.Blue)
            {
                ChangeImageResource(pAccentColor);
            }
            ChangeAppTheme(pAppTheme);
            MotherboardProductType = pMotherboardProductType;
            ChangeAppGlowBrush(pMotherboardProductType);
            InitLanguageResource();
        }

        /// <summary>
        /// The skin manager is created once and subscribed before its values are read. If anything
        /// throws, the results fall back to Blue, the Dark theme and UNKNOWN, rather than the
        /// Default theme set at the top.
        /// </summary>
        private void InitAccentColorChangedEventHandler(out GuiAccentColors pAccentColor, out AppThemeTypes pAppTheme, out MotherboardProductTypes pMotherboardProductType)
        {
            pAccentColor = GuiAccentColors.Blue;
            pAppTheme = AppThemeTypes.Default;
            pMotherboardProductType = MotherboardProductTypes.UNKNOWN;
            try
            {
                if (m_themeManager == null)
                {
                    m_themeManager = new GuiSkinInfo();
                    m_themeManager.GuiAccentColorChanged += HandleAccentColorChanged;
                    m_themeManager.GuiAppThemeChanged += HandleGuiAppThemeChanged;
                }

                m_themeManager.GetColor(out pAccentColor);
                m_themeManager.GetAppTheme(out pAppTheme);
                m_themeManager.GetMotherboardType(out pMotherboardProductType);
            }
            catch (Exception ex)
            {
                DebugConsole.WriteLine(ex, System.Diagnostics.EventLogEntryType.Error);
                pAccentColor = GuiAccentColors.Blue;
                pAppTheme = AppThemeTypes.Dark;
                pMotherboardProductType = MotherboardProductTypes.UNKNOWN;
            }
        }

        /// <summary>
        /// Maps the accent to a resource node name; any value outside the four named colors is
        /// treated as Blue.
        /// </summary>
        private void ChangeImageResource(GuiAccentColors newAccentColor)
        {
            string destNodeName = string.Empty;
            switch(newAccentColor)
            {
                case GuiAccentColors.Green:
                    destNodeName = "Green";
                    break;
                case GuiAccentColors.Orange:
                    destNodeName = "Orange";
                    break;
                case GuiAccentColors.Red:
                    destNodeName = "Red";
                    break;

                case GuiAccentColors.Blue:
                default:
                    destNodeName = "Blue";
                    break;

            }
            ResourcesManager.ApplyResource(System.Windows.Application.Current, destNodeName);
        }

        private void ChangeSkin()
        {
            ChangeSkin(GuiAccentColors.Blue);
            ChangeWindowIcon(GuiAccentColors.Blue);
        }

        /// <summary>
        /// Two early exits keep work down: the enum already matches, or the found accent name
        /// equals the current color name ignoring case. If no MahApps accent matches the name,
        /// accent stays null and the exception is caught and logged, so the skin stays as it was.
        /// </summary>
        private void ChangeSkin(GuiAccentColors newAccentColor)
        {
            if (AccentColor == newAccentColor)
            {
                return;
            }

            // Get new color accent
            string szAccentColor = string.Empty;

            // bkColor is what gets stored in AccentColor; the default branch forces Blue, so an
            // unrecognized enum value is both applied and remembered as Blue.
            GuiAccentColors bkColor = newAccentColor;

            switch (newAccentColor)
            {
                case GuiAccentColors.Green:
                    szAccentColor = "Green";
                    break;
                case GuiAccentColors.Orange:
                    szAccentColor = "Orange";
                    break;
                case GuiAccentColors.Red:
                    szAccentColor = "Red";
                    break;
                case GuiAccentColors.Blue:
                default:
                    szAccentColor = "Blue";
                    bkColor = GuiAccentColors.Blue;
                    break;
            }

            try
            {
                Accent accent = null;
                foreach (Accent tempAccent in ThemeManager.Accents)
                {
                    if (string.Compare(tempAccent.Name, szAccentColor, true) == 0)
                    {
                        accent = tempAccent;
                        break;
                    }
                }

                
                string szCurrentColor = AccentColor.ToString();
                string szAccentColors = accent.Name;
                if (string.Compare(szCurrentColor, szAccentColors, true) == 0)
                {
                    return;
                }

                // Item1 is the current app theme, which is kept while only the accent is replaced;
                // ChangeAppTheme does the reverse and keeps Item2, the accent.
                Tuple<AppTheme, Accent> theme = ThemeManager.DetectAppStyle(System.Windows.Application.Current);
                Accent destAccent = ThemeManager.GetAccent(szAccentColor);
                ThemeManager.ChangeAppStyle(System.Windows.Application.Current, destAccent, theme.Item1);
                // Stored only after ChangeAppStyle succeeds, so a failed change leaves the old
                // value and a later event with the same color tries again.
                AccentColor = bkColor;
                ResourcesManager.ApplyResource(System.Windows.Application.Current, szAccentColor);
                

            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
            }
        }

        private void ChangeWindowIcon(GuiAccentColors newAccentColor)
        {
            Uri destUri;
            string resFolderName = string.Empty;
            // Each of the four named colors selects its own folder, for example Orange gives
            // Images/Orange/app.ico; any other value uses the Blue icon.
            switch (newAccentColor)
            {
                case GuiAccentColors.Blue:
                case GuiAccentColors.Green:
                case GuiAccentColors.Orange:
                case GuiAccentColors.Red:
                    resFolderName = string.Format("pack://application:,,,/Images/{0}/app.ico", newAccentColor.ToString());
                    destUri = new Uri(resFolderName, UriKind.RelativeOrAbsolute);
                    break;
                default:
                    destUri = new Uri("pack://application:,,,/Images/Blue/app.ico", UriKind.RelativeOrAbsolute);
                    break;
            }
            this.Icon = BitmapFrame.Create(destUri);
        }

        private void ChangeAppTheme(AppThemeTypes newAppTheme)
        {
            if (AppTheme == newAppTheme)
            {
                return;
            }

            try
            {
                // The enum name is passed to MahApps as the theme name, so each AppThemeTypes
                // member name has to match a theme known to ThemeManager.
                string newTheme = newAppTheme.ToString();
                if (string.IsNullOrEmpty(newTheme))
                {
                    return;
                }

                AppTheme = newAppTheme;
                Tuple<AppTheme, MahApps.Metro.Accent> current_theme = ThemeManager.DetectAppStyle(System.Windows.Application.Current);
                MahApps.Metro.AppTheme destTheme = ThemeManager.GetAppTheme(newTheme);
                ThemeManager.ChangeAppStyle(System.Windows.Application.Current, current_theme.Item2, destTheme);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
            }
        }

        private void HandleAccentColorChanged(object sender, GuiAccentColorChangedEventArgs e)
        {
            GuiAccentColors newAccentColor = GuiAccentColors.Blue;
            try
            {
                // The compare is done before dispatching so that an unchanged color causes no UI
                // work; Invoke then runs ChangeSkin and ChangeWindowIcon on the UI thread and
                // blocks the raising thread until both finish.
                newAccentColor = e.AccentColor;
                if (AccentColor == newAccentColor)
                {
                    return;
                }

                this.Dispatcher.Invoke(new AppAccentColorChangedEventHandler(ChangeSkin), new object[] { newAccentColor });
                this.Dispatcher.Invoke(new AppAccentColorChangedEventHandler(ChangeWindowIcon), new object[] { newAccentColor });
            }
            catch(Exception ex)
            {
                DebugConsole.WriteLine(ex, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        private void HandleGuiAppThemeChanged(object sender, GuiAppThemeChangedEventArgs e)
        {
            AppThemeTypes newAppTheme = AppThemeTypes.Dark;
            try
            {
                newAppTheme = e.AppTheme;
                if (AppTheme == newAppTheme)
                {
                    return;
                }

                // Invoke moves the theme change onto the UI thread, because MahApps style changes
                // touch WPF resources.
                this.Dispatcher.Invoke(new AppThemeChangedEventHandler(ChangeAppTheme), new object[] { newAppTheme });
            }
            catch (Exception ex)
            {
                DebugConsole.WriteLine(ex, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        private void ChangeAppGlowBrush(MotherboardProductTypes newMotherboardProductType)
        {
            Brush changeBrush = null;
            // Only UNKNOWN boards set a glow brush; for other board types the window keeps its
            // existing GlowBrush and NonActiveGlowBrush.
            switch(newMotherboardProductType)
            {
                case MotherboardProductTypes.UNKNOWN:
                {
                  
                    changeBrush = AppColorThemeFinder.FindWindowGlowBrush(this, newMotherboardProductType, true);

                    this.GlowBrush = changeBrush;
                    this.NonActiveGlowBrush = changeBrush;

                } break;
            }
        }
        #endregion ///<======
        #region ====== MultiLanguage ================================================================================
        private void InitLanguageResource()
        {
            // Guards against creating a second manager and a second event subscription.
            if (m_cultureMgr != null)
            {
                return;
            }
            m_cultureMgr = new MultiLanguagePath();
            m_cultureMgr.MultiLanguageChanged += HandleMultiLanguageChanged;

            string szLanguage = string.Empty;
            m_cultureMgr.GetLanguage(out szLanguage);
            // For "eng", compared ignoring case, no resource file is loaded at startup; a later
            // language change still reloads, because the handler was subscribed above.
            if (string.Compare(szLanguage, "eng", true) == 0)
            {
                return;
            }
            LoadLanguageResource();

        }

        private void LoadLanguageResource()
        {
            string szLanguage = string.Empty;
            // Reads the language again on every call, so each reload after a change uses the newly
            // selected language.
            MultiLanguageResource resource = new MultiLanguageResource(this, "languageXmlDataProvider", "DualBiosRescue.xml");
            m_cultureMgr.GetLanguage(out szLanguage);
            resource.LoadResource(szLanguage, true);
        }

        private void HandleMultiLanguageChanged(object sender, MultiLanguageChangedEventArgs e)
        {
            try
            {

                // BeginInvoke only queues the reload on the application dispatcher, so the catch
                // covers queuing, not errors raised inside LoadLanguageResource.
                Application.Current.Dispatcher.BeginInvoke(
                (Action)(() =>
                {
                    LoadLanguageResource();
                }));
            }
            catch(Exception ex)
            {
                DebugConsole.WriteLine(ex, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// A fresh resource object is built for each lookup. A blank key or any exception yields an
        /// empty string, so a missing node shows as empty text rather than failing the caller.
        /// </summary>
        private void RetrieveText4MultiLanguage(MessageType messageType, string textNodeName, out string pDisplayText)
        {
            if (string.IsNullOrEmpty(textNodeName) || string.IsNullOrWhiteSpace(textNodeName))
            {
                pDisplayText = string.Empty;
                return;
            }
            pDisplayText = string.Empty;
            try
            {
                MultiLanguageResource resActions = new MultiLanguageResource(this, "languageXmlDataProvider", "DualBiosRescue.xml");
                resActions.GetString(messageType, textNodeName, out pDisplayText);
            }
            catch
            {
                pDisplayText = string.Empty;
            }
        }
        #endregion ///<======

        private void RadioButtonExecution_Checked(object sender, RoutedEventArgs e)
        {
            // Persists the choice at once: 1 keeps offering the rescue prompt on later starts.
            m_regeditKeyHandle.WriteDwordValue(BaseKey, Subkey, REG_SUBKEY_VALUE_EXECUTE, 1);
        }

        private void RadioButtonNoExecution_Checked(object sender, RoutedEventArgs e)
        {
            // With 0 stored, the next start closes the window during construction unless /s is
            // passed.
            m_regeditKeyHandle.WriteDwordValue(BaseKey, Subkey, REG_SUBKEY_VALUE_EXECUTE, 0);
        }

        #region ====== RescueBIOSProc ================================================================================
        private void yesButton_Click(object sender, RoutedEventArgs e)
        {
            // The rescue thread starts before the dialog, and it is a foreground thread, so the
            // process stays alive until it finishes or calls Environment.Exit.
            m_rescueThread = new Thread(RescueBIOSProc);
            m_rescueThread.Start();

            this.Dispatcher.Invoke(
                (Action)(() =>
                {
                    // The click handler already runs on the UI thread, so this Invoke runs
                    // ShowProgressDialog right away on the same thread.
                    this.ShowProgressDialog(sender);
                }));
        }

        private void noButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Runs on m_rescueThread. The order is: stop the service, take the mutex, disable shared
        /// memory, call DualBiosRescue, then set the finish flag. A nonzero native result is
        /// recorded and lets the worker finish with the failure text, while any exception ends the
        /// process after a message box.
        /// </summary>
        private void RescueBIOSProc()
        {
            byte retVal = 0;
            bool createNew = false;
            string expErrTxt = string.Empty;
            Mutex mutex = null;
            bool success = false;

            try
            {
                //the easytune flash BIOS will conflict with DBR
                StopEasyTuneService();
                if (!string.IsNullOrEmpty(MutexName) || !string.IsNullOrWhiteSpace(MutexName))
                {
                    // With initialOwner true, ownership is granted only when the mutex is newly
                    // created; otherwise createNew is false and WaitOne blocks until the current
                    // holder releases it.
                    mutex = new Mutex(true, MutexName, out createNew);
                    if (!createNew)
                    {
                        mutex.WaitOne();
                    }
                }

                success = EnableShareMemory(false);

                if (!success)
                {
                    expErrTxt = ERR_DISABLE_SHARE_MEMORY_FAILED;
                    // The exception only carries the message to the catch below, which routes it
                    // to the error path in finally.
                    throw new InvalidCastException(expErrTxt);
                }
                // Cleared just before the native call so the polling worker keeps reporting until
                // the rescue actually returns.
                m_bIsFinishProcess = false;
                retVal = NativeFlashBios.DualBiosRescue();
                if (retVal != 0)
                {
                    // Written before m_bIsFinishProcess is set, so when the worker sees the finish
                    // flag it also finds the error code and picks m_szFailedReboot5Sec.
                    m_bErrorFlag = retVal;
                    m_regeditKeyHandle.WriteDwordValue(BaseKey, Subkey, REG_SUBKEY_VALUE_EXECUTE, 0);
                }

                m_bIsFinishProcess = true;
            }
            catch (Exception ex)
            {
                expErrTxt = ex.Message;
            }
            finally
            {


                if( mutex != null)
                {
                    // Released in finally so another waiter on the same mutex name can continue,
                    // whether the rescue returned or threw.
                    mutex.ReleaseMutex();
                }

                // Only exceptions fill expErrTxt; a nonzero native return leaves it empty and goes
                // on to the normal progress completion and reboot.
                if (!string.IsNullOrEmpty(expErrTxt) || !string.IsNullOrWhiteSpace(expErrTxt))
                {
                    m_regeditKeyHandle.WriteDwordValue(BaseKey, Subkey, REG_SUBKEY_VALUE_EXECUTE, 0);


                    // Shown on the UI thread because this code runs on the rescue thread, and
                    // waited for, since the process exits right after.
                    this.Dispatcher.Invoke(new Action(delegate
                    {
                        //Show error message

                        MetroMessageBox.Show(expErrTxt, ERR_TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
                    }));


                    // Ends the whole process here, so this path never reaches the delayed reboot.
                    Environment.Exit(Environment.ExitCode);
                }
            }
        }


        private async void ShowProgressDialog(object sender)
        {
            var message = string.Empty;
            var result = new Gigabyte.MultiLanguage.MultiLanguageResource(this, "languageXmlDataProvider", "DualBiosRescue.xml");
            // The localized PleaseWait text becomes the dialog title, and the fixed "Progress
            // message" is the body; the false argument hides the cancel button.
            result.GetString(MessageType.NormalText, "AskReboot/PleaseWait", out message);
            
            var settings = new MahApps.Metro.Controls.Dialogs.MetroDialogSettings();
            settings.ColorScheme = MahApps.Metro.Controls.Dialogs.MetroDialogColorScheme.Accented;

            MahApps.Metro.Controls.MetroWindow win = Window.GetWindow(this) as MahApps.Metro.Controls.MetroWindow;

            // The worker is started only after the dialog has been shown and its controller
            // stored, so ReportOperationProgress never runs with a null controller.
            this.m_mahProgressController = await MahApps.Metro.Controls.Dialogs.DialogManager.ShowProgressAsync(win, message, "Progress message", false, settings);
            this.StartWork(sender, null);
        }

        private async void HideProgressDialog(object sender)
        {
            if (this.m_mahProgressController != null)
            {
                // Clears the controller after closing, so a second call finds null and does
                // nothing.
                await this.m_mahProgressController.CloseAsync();
                this.m_mahProgressController = null;
            }
        }

        /// <summary>
        /// Runs on the UI thread after the polling loop ends, even if DoWork threw, and starts the
        /// 5 second countdown to the reboot.
        /// </summary>
        private void OnOperationCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            m_backgroundWorker = null;
            m_rescueThread = null;

            _delayTimer.Start();
        }

        private void ReportOperationProgress(object sender, ProgressChangedEventArgs e)
        {
            // DataContext receives the raw percentage for bindings; the dialog gets it scaled to
            // the 0.0 to 1.0 range, for example 54 becomes 0.54, plus the text passed as
            // UserState.
            this.DataContext = e.ProgressPercentage;
            double value = e.ProgressPercentage / 100d;
            m_mahProgressController.SetProgress(value);
            m_mahProgressController.SetMessage((string)e.UserState);
        }

        /// <summary>
        /// Polls the native flash progress every 10 ms and reports it until the rescue thread sets
        /// m_bIsFinishProcess, then reports 100% with the reboot message, or with the failure
        /// reboot message when DualBiosRescue returned an error.
        /// </summary>
        private void PerformLongRunningOperation(object sender, DoWorkEventArgs e)
        {
           
            var backgroundWorker = sender as BackgroundWorker;
            try
            {
                while (true)
                {
                    if (backgroundWorker.CancellationPending)
                    {
                        break;
                    }

                    int display = 1, data = 0, status = 0;
                    string statusStr = string.Empty;
                    string showStr = string.Empty;
                    // Only data is used, as the percentage; display and status are filled by the
                    // native call but the stage text is always the Updating string through index
                    // 99.
                    NativeFlashBios.Get_Progress_Status(ref display, ref data, ref status);
                    GetFlashStatusText(99, out statusStr);
                    // Stage 運作中(System Updating), 格式: System Updating ....        54%
                    showStr = statusStr + "        " + data.ToString() + "%";

                    backgroundWorker.ReportProgress(data, showStr);
                    // Each pass posts one ProgressChanged message; the 10 ms sleep limits how fast
                    // the UI thread is flooded with them.
                    Thread.Sleep(10);

                    // Checked after the report so the last native percentage is shown before the
                    // final 100% message.
                    if (m_bIsFinishProcess)
                    {
                        backgroundWorker.ReportProgress(100, m_bErrorFlag != 0 ? m_szFailedReboot5Sec : m_szReboot5Sec);
                        break;
                    }
                }
            }
            catch(Exception)
            {
                // Rethrowing ends DoWork, so the exception shows up in RunWorkerCompleted, and
                // OnOperationCompleted still starts the reboot timer.
                throw;
            }
        }

        private void StartWork(object sender, RoutedEventArgs e)
        {
            // the backgroundworker is to do something backgound, and the UI still can response
            m_backgroundWorker = new BackgroundWorker();
            m_backgroundWorker.WorkerSupportsCancellation = true;
            m_backgroundWorker.WorkerReportsProgress = true;

            // use the DoWork to run the task, use ProgressChanged to report the task status to main thread,
            // the RunWorkerCompleted is to do somthing when task is completed
            m_backgroundWorker.DoWork += new DoWorkEventHandler(PerformLongRunningOperation);
            m_backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(ReportOperationProgress);
            m_backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnOperationCompleted);
            m_backgroundWorker.RunWorkerAsync();

        }

        private void GetFlashStatusText(int index, out string status)
        {
            // Maps stage codes 0 to 6 and 99 to the texts loaded in MainWindow_Loaded, with 0
            // giving an empty string; any other code returns a fixed English text.
            switch (index)
            {
                //none
                case 0:
                    status = "";
                    break;
                //save
                case 1:
                    status = m_szFlashStatusSaving;
                    break;
                //read
                case 2:
                    status = m_szFlashStatusReading;
                    break;
                //flash
                case 3:
                    status = m_szFlashStatusWriting;
                    break;
                //erase
                case 4:
                    status = m_szFlashStatusErasing;
                    break;
                //download
                case 5:
                    status = m_szFlashStatusDownloading;
                    break;
                //verifying
                case 6:
                    status = m_szFlashStatusVerifying;
                    break;
                //Updating
                case 99:
                    status = m_szFlashStatusUpdating;
                    break;
                default:
                    status = "Unknow ...";
                    break;
            }
        }

        private void GetFlashDllErrorCode(int index, out string status)
        {
            string strID = string.Empty;
            string strValue = string.Empty;
            var res = new MultiLanguageResource(this, "languageXmlDataProvider", "DualBiosRescue.xml");
            // Codes 1 to 9 map to ErrorText nodes, for example 4 looks up FlashDllError/Err4. Any
            // other code, or a lookup that finds no text, falls back to the fixed English message.
            if (index >= 1 && index < 10)
            {
                strID = "FlashDllError/Err" + index.ToString();

                res.GetString(MessageType.ErrorText, strID, out strValue);
            }
            if (String.IsNullOrEmpty(strValue))
            {
                // Flash bios unknow error.
                strValue = "Flash Bios unknow error.";
            }
            status = String.Copy(strValue);
        }

        private void ShowRebootDialogFake(object sender)
        {
            ShowRebootDialog(sender);



        }
        /// <summary>
        /// Looks up the button, title and ten-second texts, then shows a non-cancelable progress
        /// dialog with the title and text. The awaited call completes once the dialog is shown, and
        /// nothing here closes it; errors while showing are only written to the console.
        /// </summary>
        private async void ShowRebootDialog(object sender)
        {
            string affirmativeStr  = string.Empty;
            string askRebootstr    = string.Empty;
            string reboot10Sec     = string.Empty;
            
            var result = new MultiLanguageResource(this, "languageXmlDataProvider", "DualBiosRescue.xml");
            result.GetString(MessageType.Button, "Reboot", out affirmativeStr);
            result.GetString(MessageType.NormalText, "AskReboot/PleaseWait", out askRebootstr);
            result.GetString(MessageType.NormalText, "AskReboot/Reboot10Sec", out reboot10Sec);            

            var settings = new MahApps.Metro.Controls.Dialogs.MetroDialogSettings();
            settings.AffirmativeButtonText = affirmativeStr;
            settings.ColorScheme = MahApps.Metro.Controls.Dialogs.MetroDialogColorScheme.Accented;

            try
            {
                MahApps.Metro.Controls.MetroWindow win = Window.GetWindow(this) as MahApps.Metro.Controls.MetroWindow;
                await win.ShowProgressAsync(
                   askRebootstr,
                   reboot10Sec
                   ,false/* cacelable, show cancel button */
                   ,null
                   );

                Console.WriteLine("test");
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

        }


        /// <summary>
        /// _delayTimer Elapsed
        /// </summary>        
        private void _delayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopped first so the auto-repeating timer fires only once; Invoke then moves the
            // reboot onto the UI thread.
            _delayTimer.Stop();
            this.Dispatcher.Invoke(
                (Action)(() =>
                {
                    this.RebootByFlashBios();
                }));
        }

        /// <summary>
        /// ProgressTimer Elapsed
        /// </summary>        
        private void ProgressTimer_Elapsed(object sender, ElapsedEventArgs e)
        {

        }

        /// <summary>
        /// Call system reboot API
        /// </summary>
        private void RebootByFlashBios()
        {
            // Restarts Windows with no delay; Process.Start does not wait for shutdown.exe to
            // finish.
            Process.Start("shutdown.exe", "-r -t 0");
        }


        /// <summary>
        /// Get BIOS model name and part number from firmware. 
        /// </summary>
        /// <param name="szBiosModelname"></param>
        /// <param name="szBiosPartNumber"></param>
        private void GetBiosInfo(out string szBiosModelname, out string szBiosPartNumber, out long lgBiosVendor)
        {
            // The native call writes into these buffers, with capacities of 80 for the model name
            // and 9 for the part number, and returns the vendor code through lgVendor.
            long lgVendor = 0;
            StringBuilder gigabyte_model = new StringBuilder("", 80);
            StringBuilder oem_model = new StringBuilder("", 9);

            try
            {
                NativeFlashBios.Get_Bios_InfoEx(gigabyte_model, oem_model, ref lgVendor);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                // Logged and rethrown, so the constructor does not continue with empty BIOS data.
                throw;//throw this exception 

            }

            szBiosModelname = gigabyte_model.ToString();
            szBiosPartNumber = oem_model.ToString();
            lgBiosVendor = lgVendor;
        }
        #endregion ///<======

        #region ====== General functions ============================================================================
        private bool StopEasyTuneService()
        {
            bool bIsSupported = false;

            EasyTuneEngineServiceManagement easyTuneEngine = new EasyTuneEngineServiceManagement();
            bIsSupported = easyTuneEngine.IsInstall();
  
            // Stops the service only when it is installed and running; the return value reports
            // installation, not whether a stop happened.
            if (bIsSupported && easyTuneEngine.Status == ServiceControllerStatus.Running)
            {
                easyTuneEngine.Stop();
            }

            return (bIsSupported);
        }

        private bool StartEasyTuneService()
        {
            bool bIsSupported = false;

            EasyTuneEngineServiceManagement easyTuneEngine = new EasyTuneEngineServiceManagement();
            bIsSupported = easyTuneEngine.IsInstall();

            // Mirror of StopEasyTuneService: it starts the service only when it is installed and
            // stopped.
            if (bIsSupported && easyTuneEngine.Status == ServiceControllerStatus.Stopped)
            {
                easyTuneEngine.Start();
            }

            return (bIsSupported);
        }

        protected bool EnableShareMemory(bool bEnable)
        {
            bool success = false;

            // Convenience overload that discards the previous enable state.
            return (EnableShareMemory(bEnable, out success));
        }

        protected bool EnableShareMemory(bool bEnable, out bool pPreviousEnableStatus)
        {
            bool success = false;
            ISABridgeManagement isaBridgeMgr = null;
            pPreviousEnableStatus = false;
           
            isaBridgeMgr = ISABridgeManagement.Instance;

            // A platform without the ISA bridge feature counts as success and reports a previous
            // state of false.
            if (!isaBridgeMgr.IsSupported)
            {
                success = true;
                return (success);
            }

            success = isaBridgeMgr.EnableShareMemory(bEnable, out pPreviousEnableStatus);

            //set success to ture if engine devices are not support.
            success = true;

            return (success);
        }
        #endregion ///<======

        /// <summary>
        /// Set to 1 by the /s argument in the constructor; it keeps the window open when Execute is
        /// 0 or the dual-BIOS status is 0.
        /// </summary>
        private byte bShowMainWindows =0;

        /// <summary>
        /// Byte layout filled by NativeFlashBios.GetOtherInfo and rebuilt by Byte_To_Struct. Field
        /// order and types set both Marshal.SizeOf and the offsets, so changing any field changes
        /// how the native bytes are read. Only bUpdateMethod is consulted.
        /// </summary>
        public struct BIOS_OTHER_INFO
        {
            public uint dwBiosSize;
            public byte bBiosIntegrity;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] bBiosVersion;
            public byte bUpdateMethod;
            public uint dwCurrentSeg;
            public byte bSpecialErrInfo;
        }
    }
}
