using Microsoft.Win32;

namespace Gigabyte.SystemManagement
{
    public class AppRunOnce
    {
        public const string RUNONCE_SUBKEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce";

        /// <summary>
        /// Has Windows run the program at path once, at its next start, under that name.
        /// </summary>
        public void Write(string name, string path)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
            using (RegistryKey key = baseKey.CreateSubKey(RUNONCE_SUBKEY))
            {
                // Quoted, so that a folder with spaces stays one command.
                key.SetValue(name, "\"" + path + "\"", RegistryValueKind.String);
            }
        }
    }
}
