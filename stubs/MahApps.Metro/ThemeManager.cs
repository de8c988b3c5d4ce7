// Stand-in for MahApps.Metro's accents, app themes and ThemeManager: each accent and theme is one
// resource dictionary that ChangeAppStyle swaps among the application's merged dictionaries.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace MahApps.Metro
{
    public class Accent
    {
        public Accent(string name, Color color)
        {
            Name = name;
            Resources = new ResourceDictionary();
            Resources[ThemeManager.AccentColorBrushKey] = new SolidColorBrush(color);
        }

        public string Name { get; private set; }
        public ResourceDictionary Resources { get; private set; }
    }

    public class AppTheme
    {
        public AppTheme(string name, Color background, Color foreground)
        {
            Name = name;
            Resources = new ResourceDictionary();
            Resources[ThemeManager.WindowBackgroundBrushKey] = new SolidColorBrush(background);
            Resources[ThemeManager.WindowForegroundBrushKey] = new SolidColorBrush(foreground);
        }

        public string Name { get; private set; }
        public ResourceDictionary Resources { get; private set; }
    }

    public static class ThemeManager
    {
        public const string AccentColorBrushKey = "AccentColorBrush";
        public const string WindowBackgroundBrushKey = "WindowBackgroundBrush";
        public const string WindowForegroundBrushKey = "WindowForegroundBrush";

        /// <summary>
        /// MahApps.Metro ships many more accents, each a full set of accent colours and brushes.
        /// Each of these four holds only AccentColorBrush.
        /// </summary>
        private static readonly List<Accent> s_accents = new List<Accent>
        {
            new Accent("Blue", Color.FromRgb(0x1E, 0x7B, 0xD8)),
            new Accent("Green", Color.FromRgb(0x3C, 0x9D, 0x2F)),
            new Accent("Orange", Color.FromRgb(0xE8, 0x7A, 0x10)),
            new Accent("Red", Color.FromRgb(0xD0, 0x21, 0x21)),
        };

        /// <summary>
        /// The library's themes are named BaseLight and BaseDark, so GetAppTheme("Default") finds a
        /// theme only in this stub.
        /// </summary>
        private static readonly List<AppTheme> s_appThemes = new List<AppTheme>
        {
            new AppTheme("Default", Colors.White, Colors.Black),
            new AppTheme("Dark", Color.FromRgb(0x25, 0x25, 0x25), Colors.White),
        };

        public static IEnumerable<Accent> Accents
        {
            get { return s_accents; }
        }

        public static Accent GetAccent(string name)
        {
            return s_accents.FirstOrDefault(a => string.Compare(a.Name, name, true) == 0);
        }

        public static AppTheme GetAppTheme(string name)
        {
            return s_appThemes.FirstOrDefault(t => string.Compare(t.Name, name, true) == 0);
        }

        public static Tuple<AppTheme, Accent> DetectAppStyle(Application app)
        {
            var merged = app.Resources.MergedDictionaries;
            AppTheme theme = s_appThemes.FirstOrDefault(t => merged.Contains(t.Resources));
            Accent accent = s_accents.FirstOrDefault(a => merged.Contains(a.Resources));
            return (theme == null || accent == null) ? null : Tuple.Create(theme, accent);
        }

        /// <summary>
        /// Unlike the library, this raises no IsThemeChanged event.
        /// </summary>
        public static void ChangeAppStyle(Application app, Accent newAccent, AppTheme newTheme)
        {
            var merged = app.Resources.MergedDictionaries;
            foreach (var old in s_accents.Select(a => a.Resources).Concat(s_appThemes.Select(t => t.Resources)))
            {
                merged.Remove(old);
            }
            merged.Add(newAccent.Resources);
            merged.Add(newTheme.Resources);
        }
    }
}
