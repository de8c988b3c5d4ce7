/*
 * DebugConsole prints an exception to the console after its entry type, as "Error: " and the
 * exception's text. MetroMessageBox shows a plain WPF message box and returns the button chosen.
 */
using System;
using System.Diagnostics;
using System.Windows;

namespace Gigabyte.Diagnostics
{
    public static class DebugConsole
    {
        public static void WriteLine(Exception ex, EventLogEntryType entryType)
        {
            Console.WriteLine("{0}: {1}", entryType, ex);
        }
    }
}

namespace Gigabyte.MetroControls
{
    public static class MetroMessageBox
    {
        public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return MessageBox.Show(text, caption, button, icon);
        }
    }
}
