using MahApps.Metro;
using System.Windows;

namespace DualBiosRescue
{
    /// <summary>
    /// Starts MainWindow, which closes itself in its constructor when there is nothing to do.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // MainWindow keeps the detected theme when it changes the accent, and the accent when it
            // changes the theme, so a style must be in place before it starts.
            ThemeManager.ChangeAppStyle(this, ThemeManager.GetAccent("Blue"), ThemeManager.GetAppTheme("Default"));
        }
    }
}
