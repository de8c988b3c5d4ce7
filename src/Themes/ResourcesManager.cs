using Gigabyte.SkinColor;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace DualBiosRescue.Themes
{
    public static class ResourcesManager
    {
        private const string THEMES_FOLDER = "/DualBiosRescue;component/Themes/";

        /// <summary>
        /// Puts the image resources of a colour (Blue, Green, Orange or Red) in place of the
        /// previous colour's among the application's resources.
        /// </summary>
        public static void ApplyResource(Application app, string nodeName)
        {
            var merged = app.Resources.MergedDictionaries;
            var previous = merged.Where(d => d.Source != null && d.Source.OriginalString.Contains(THEMES_FOLDER)).ToList();
            merged.Add(new ResourceDictionary { Source = new Uri(THEMES_FOLDER + nodeName + ".xaml", UriKind.Relative) });
            foreach (ResourceDictionary dictionary in previous)
            {
                merged.Remove(dictionary);
            }
        }
    }

    public static class AppColorThemeFinder
    {
        private const string ACCENT_COLOR_BRUSH = "AccentColorBrush";

        /// <summary>
        /// Every board type known here glows in the accent colour. With bFindInApplication the
        /// brush is looked up in every resource the element reaches, the application's included;
        /// without it, in the element's own resources only.
        /// </summary>
        public static Brush FindWindowGlowBrush(FrameworkElement element, MotherboardProductTypes motherboardType, bool bFindInApplication)
        {
            object brush = bFindInApplication ? element.TryFindResource(ACCENT_COLOR_BRUSH) : element.Resources[ACCENT_COLOR_BRUSH];
            return brush as Brush;
        }
    }
}
