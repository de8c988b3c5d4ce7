/*
 * Resolves HKLM\SOFTWARE\Gigabyte\SkinColor, stores the accent colour and app theme as baselines,
 * then rereads both every second on a timer. Each tick compares the raw DWORDs with the baselines
 * and raises the accent and theme events separately, accent first, so one tick can raise both. The
 * Get methods read the registry afresh on each call and cast the stored number straight to its
 * enum. Dispose stops the timer.
 */
using Gigabyte.WinRegistry;
using Microsoft.Win32;
using System;
using System.Threading;

namespace Gigabyte.SkinColor
{
    /// <summary>
    /// Stored by position: 0 is Blue, 1 Green, 2 Orange and 3 Red. Any other stored number still
    /// casts, giving an enum value with no name.
    /// </summary>
    public enum GuiAccentColors
    {
        Blue,
        Green,
        Orange,
        Red
    }

    /// <summary>
    /// A stored AppTheme of 0 is Default and 1 is Dark.
    /// </summary>
    public enum AppThemeTypes
    {
        Default,
        Dark
    }

    /// <summary>
    /// Only 0 has a name here, so any other stored MotherboardType reads as an unnamed value.
    /// </summary>
    public enum MotherboardProductTypes
    {
        UNKNOWN
    }

    public delegate void AppAccentColorChangedEventHandler(GuiAccentColors newAccentColor);
    public delegate void AppThemeChangedEventHandler(AppThemeTypes newAppTheme);

    public class GuiAccentColorChangedEventArgs : EventArgs
    {
        public GuiAccentColorChangedEventArgs(GuiAccentColors accentColor)
        {
            AccentColor = accentColor;
        }

        public GuiAccentColors AccentColor { get; private set; }
    }

    public class GuiAppThemeChangedEventArgs : EventArgs
    {
        public GuiAppThemeChangedEventArgs(AppThemeTypes appTheme)
        {
            AppTheme = appTheme;
        }

        public AppThemeTypes AppTheme { get; private set; }
    }

    /// <summary>
    /// The skin settings that the maker's programs share, as DWORDs in the SkinColor key below the
    /// common key of HKEY_LOCAL_MACHINE. A change of them is seen by polling, and its event is
    /// raised on a pool thread.
    /// </summary>
    public class GuiSkinInfo : IDisposable
    {
        public const string PRODUCT_NAME = "SkinColor";
        public const string VALUE_ACCENT_COLOR = "AccentColor";
        public const string VALUE_APP_THEME = "AppTheme";
        public const string VALUE_MOTHERBOARD_TYPE = "MotherboardType";
        private const int POLL_INTERVAL_MS = 1000;

        private readonly RegistryKeyHandle m_regeditKeyHandle = new RegistryKeyHandle();
        private readonly string m_subKey;
        private readonly object m_pollLock = new object();
        private readonly Timer m_pollTimer;
        /// <summary>
        /// Baselines are set in the constructor and after that changed only by Poll, under
        /// m_pollLock.
        /// </summary>
        private UInt32 m_lastAccentColor;
        private UInt32 m_lastAppTheme;

        public event EventHandler<GuiAccentColorChangedEventArgs> GuiAccentColorChanged;
        public event EventHandler<GuiAppThemeChangedEventArgs> GuiAppThemeChanged;

        public GuiSkinInfo()
        {
            string szParentSubKey;
            RegistryGigabyteKeyPath.Get(PRODUCT_NAME, true, out szParentSubKey, out m_subKey);
            m_lastAccentColor = ReadStoredValue(VALUE_ACCENT_COLOR);
            m_lastAppTheme = ReadStoredValue(VALUE_APP_THEME);
            m_pollTimer = new Timer(Poll, null, POLL_INTERVAL_MS, POLL_INTERVAL_MS);
        }

        public void GetColor(out GuiAccentColors accentColor)
        {
            accentColor = (GuiAccentColors)ReadStoredValue(VALUE_ACCENT_COLOR);
        }

        public void GetAppTheme(out AppThemeTypes appTheme)
        {
            appTheme = (AppThemeTypes)ReadStoredValue(VALUE_APP_THEME);
        }

        public void GetMotherboardType(out MotherboardProductTypes motherboardType)
        {
            motherboardType = (MotherboardProductTypes)ReadStoredValue(VALUE_MOTHERBOARD_TYPE);
        }

        public void Dispose()
        {
            m_pollTimer.Dispose();
        }

        /// <summary>A value that is not stored reads as 0, the first value of its enum.</summary>
        private UInt32 ReadStoredValue(string name)
        {
            UInt32 value = 0;
            if (m_regeditKeyHandle.IsValueNameExist(RegistryHive.LocalMachine, m_subKey, name))
            {
                // ReadDwordValue casts the stored object to int, so a value of another kind, such
                // as a string, throws InvalidCastException. Poll catches and prints it, while the
                // Get methods pass it on.
                m_regeditKeyHandle.ReadDwordValue(RegistryHive.LocalMachine, m_subKey, name, out value);
            }
            return value;
        }

        private void Poll(object state)
        {
            lock (m_pollLock)
            {
                try
                {
                    UInt32 accentColor = ReadStoredValue(VALUE_ACCENT_COLOR);
                    UInt32 appTheme = ReadStoredValue(VALUE_APP_THEME);
                    // Example: AccentColor goes from 0 to 2. This tick moves the baseline to 2 and
                    // raises the event with Orange, and later ticks stay quiet until the value
                    // changes again.
                    if (accentColor != m_lastAccentColor)
                    {
                        m_lastAccentColor = accentColor;
                        GuiAccentColorChanged?.Invoke(this, new GuiAccentColorChangedEventArgs((GuiAccentColors)accentColor));
                    }
                    // If an accent handler throws, the catch skips this check for the tick. The
                    // theme baseline has not moved, though, so the next tick still reports the
                    // change.
                    if (appTheme != m_lastAppTheme)
                    {
                        m_lastAppTheme = appTheme;
                        GuiAppThemeChanged?.Invoke(this, new GuiAppThemeChangedEventArgs((AppThemeTypes)appTheme));
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }
        }
    }
}
