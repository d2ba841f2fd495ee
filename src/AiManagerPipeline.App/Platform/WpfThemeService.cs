using System.Windows;
using System.Windows.Media;
using AiManagerPipeline.Core.Settings;

namespace AiManagerPipeline.App.Platform {
    
    /// <summary>
    /// Puts the brushes of the chosen theme into the application resources. The views read them by
    /// key as DynamicResource: WindowBackgroundBrush, ForegroundBrush, PanelBackgroundBrush,
    /// AccentBrush and BorderLineBrush.
    /// </summary>
    public static class WpfThemeService {
        
        /// <summary>Call before the main window is created, so it is built with the theme.</summary>
        public static void Attach(Application application, AppTheme theme) {
            ArgumentNullException.ThrowIfNull(application);
            bool dark = theme == AppTheme.Dark;
            ResourceDictionary resources = application.Resources;
            resources["WindowBackgroundBrush"] = Brush(dark ? "#1E1E1E" : "#FFFFFF");
            resources["ForegroundBrush"] = Brush(dark ? "#F0F0F0" : "#1E1E1E");
            resources["PanelBackgroundBrush"] = Brush(dark ? "#2D2D30" : "#F3F3F3");
            resources["AccentBrush"] = Brush(dark ? "#3794FF" : "#0063B1");
            resources["BorderLineBrush"] = Brush(dark ? "#3F3F46" : "#D0D0D0");
        }
        
        private static SolidColorBrush Brush(string color) {
            var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
            // Frozen brushes can be shared across the whole visual tree without change tracking.
            brush.Freeze();
            return brush;
        }
    }
}
