// Stand-in for MahApps.Metro's dialogs: the progress dialog is a small borderless window over its owner.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MahApps.Metro.Controls.Dialogs
{
    public enum MetroDialogColorScheme
    {
        Theme,
        Accented
    }

    public class MetroDialogSettings
    {
        public MetroDialogColorScheme ColorScheme { get; set; }
        public string AffirmativeButtonText { get; set; }
    }

    public static class DialogManager
    {
        /// <summary>
        /// MahApps.Metro shows this dialog as an overlay inside the window and gives it a Cancel
        /// button when isCancelable is true. This stub opens a separate window with no buttons, and
        /// cancelling means closing that window.
        /// </summary>
        public static Task<ProgressDialogController> ShowProgressAsync(this MetroWindow window, string title, string message, bool isCancelable, MetroDialogSettings settings)
        {
            var titleText = new TextBlock { Text = title, FontSize = 20, TextWrapping = TextWrapping.Wrap };
            var messageText = new TextBlock { Text = message, Margin = new Thickness(0, 10, 0, 10), TextWrapping = TextWrapping.Wrap };
            var progressBar = new ProgressBar { Minimum = 0.0, Maximum = 1.0, Height = 8 };
            var panel = new StackPanel { Margin = new Thickness(20) };
            panel.Children.Add(titleText);
            panel.Children.Add(messageText);
            panel.Children.Add(progressBar);

            var dialog = new Window
            {
                Owner = window,
                Content = panel,
                Width = window.ActualWidth,
                SizeToContent = SizeToContent.Height,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            if (settings != null && settings.ColorScheme == MetroDialogColorScheme.Accented)
            {
                dialog.SetResourceReference(Control.BackgroundProperty, ThemeManager.AccentColorBrushKey);
                dialog.Foreground = Brushes.White;
            }
            else
            {
                dialog.SetResourceReference(Control.BackgroundProperty, ThemeManager.WindowBackgroundBrushKey);
                dialog.SetResourceReference(Control.ForegroundProperty, ThemeManager.WindowForegroundBrushKey);
            }

            var controller = new ProgressDialogController(window, dialog, messageText, progressBar);
            dialog.Closing += (s, e) => e.Cancel = !isCancelable && !controller.IsClosing;
            var shown = new TaskCompletionSource<ProgressDialogController>();
            dialog.Loaded += (s, e) => shown.TrySetResult(controller);

            // The window under the dialog takes no input while the dialog is open.
            window.IsEnabled = false;
            dialog.Show();
            return shown.Task;
        }
    }

    public class ProgressDialogController
    {
        private readonly Window m_owner;
        private readonly Window m_dialog;
        private readonly TextBlock m_message;
        private readonly ProgressBar m_progressBar;

        internal ProgressDialogController(Window owner, Window dialog, TextBlock message, ProgressBar progressBar)
        {
            m_owner = owner;
            m_dialog = dialog;
            m_message = message;
            m_progressBar = progressBar;
        }

        internal bool IsClosing { get; private set; }

        /// <summary>
        /// The library throws ArgumentOutOfRangeException for a value outside 0 to 1. Here the
        /// ProgressBar coerces the value into range without error.
        /// </summary>
        public void SetProgress(double value)
        {
            m_dialog.Dispatcher.Invoke(() => m_progressBar.Value = value);
        }

        public void SetMessage(string message)
        {
            m_dialog.Dispatcher.Invoke(() => m_message.Text = message);
        }

        public Task CloseAsync()
        {
            m_dialog.Dispatcher.Invoke(() =>
            {
                IsClosing = true;
                m_owner.IsEnabled = true;
                m_dialog.Close();
            });
            return Task.FromResult(true);
        }
    }
}
