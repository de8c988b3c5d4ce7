/*
 * Resolves the full key HKLM\SOFTWARE\Gigabyte\MultiLanguage, reads the current language as a
 * baseline, then checks it every second on a timer. A reading that differs from the baseline,
 * ignoring case, becomes the new baseline and raises MultiLanguageChanged once. Handlers that
 * touch the UI must move to its thread themselves. Dispose stops the timer.
 */
using Gigabyte.WinRegistry;
using Microsoft.Win32;
using System;
using System.Threading;

namespace Gigabyte.MultiLanguage
{
    public class MultiLanguageChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The language that the maker's programs share, as a code such as "eng" in the MultiLanguage
    /// key below the common key of HKEY_LOCAL_MACHINE. A change of it is seen by polling, and its
    /// event is raised on a pool thread.
    /// </summary>
    public class MultiLanguagePath : IDisposable
    {
        public const string PRODUCT_NAME = "MultiLanguage";
        public const string VALUE_LANGUAGE = "Language";
        public const string DEFAULT_LANGUAGE = "eng";
        private const int POLL_INTERVAL_MS = 1000;

        private readonly RegistryKeyHandle m_regeditKeyHandle = new RegistryKeyHandle();
        private readonly string m_subKey;
        private readonly object m_pollLock = new object();
        private readonly Timer m_pollTimer;
        private string m_lastLanguage;

        public event EventHandler<MultiLanguageChangedEventArgs> MultiLanguageChanged;

        public MultiLanguagePath()
        {
            string szParentSubKey;
            RegistryGigabyteKeyPath.Get(PRODUCT_NAME, true, out szParentSubKey, out m_subKey);
            // Taken before the timer starts, so the language already set at startup raises no
            // event.
            GetLanguage(out m_lastLanguage);
            m_pollTimer = new Timer(Poll, null, POLL_INTERVAL_MS, POLL_INTERVAL_MS);
        }

        public void GetLanguage(out string language)
        {
            // A missing key or value gives "eng". A Language value that is not a string makes the
            // cast in ReadStringValue throw.
            language = DEFAULT_LANGUAGE;
            if (m_regeditKeyHandle.IsValueNameExist(RegistryHive.LocalMachine, m_subKey, VALUE_LANGUAGE))
            {
                m_regeditKeyHandle.ReadStringValue(RegistryHive.LocalMachine, m_subKey, VALUE_LANGUAGE, out language);
            }
        }

        public void Dispose()
        {
            m_pollTimer.Dispose();
        }

        private void Poll(object state)
        {
            // The lock keeps ticks from overlapping when a read or a handler outlasts one second.
            // Any exception, a handler's included, is printed, and the next tick tries again.
            lock (m_pollLock)
            {
                try
                {
                    string language;
                    GetLanguage(out language);
                    if (string.Compare(language, m_lastLanguage, true) != 0)
                    {
                        m_lastLanguage = language;
                        MultiLanguageChanged?.Invoke(this, new MultiLanguageChangedEventArgs());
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
