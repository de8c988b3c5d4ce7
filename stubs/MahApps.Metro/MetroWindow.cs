// Stand-in for MahApps.Metro's MetroWindow: a plain Window that draws its border with the glow brushes.
using System;
using System.Windows;
using System.Windows.Media;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        public static readonly DependencyProperty GlowBrushProperty = DependencyProperty.Register("GlowBrush", typeof(Brush), typeof(MetroWindow), new PropertyMetadata(null, OnGlowBrushChanged));
        public static readonly DependencyProperty NonActiveGlowBrushProperty = DependencyProperty.Register("NonActiveGlowBrush", typeof(Brush), typeof(MetroWindow), new PropertyMetadata(null, OnGlowBrushChanged));

        public MetroWindow()
        {
            BorderThickness = new Thickness(1);
            SetResourceReference(BackgroundProperty, ThemeManager.WindowBackgroundBrushKey);
            SetResourceReference(ForegroundProperty, ThemeManager.WindowForegroundBrushKey);
        }

        public Brush GlowBrush
        {
            get { return (Brush)GetValue(GlowBrushProperty); }
            set { SetValue(GlowBrushProperty, value); }
        }

        public Brush NonActiveGlowBrush
        {
            get { return (Brush)GetValue(NonActiveGlowBrushProperty); }
            set { SetValue(NonActiveGlowBrushProperty, value); }
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            UpdateBorderBrush();
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            UpdateBorderBrush();
        }

        private static void OnGlowBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MetroWindow)d).UpdateBorderBrush();
        }

        /// <summary>
        /// MahApps.Metro draws these brushes as a glow outside the window's edges. This stub paints
        /// the one-pixel BorderBrush with them instead, replacing any border brush set elsewhere.
        /// </summary>
        private void UpdateBorderBrush()
        {
            BorderBrush = IsActive ? GlowBrush : NonActiveGlowBrush;
        }
    }
}
