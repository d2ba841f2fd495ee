/*
 * Code-behind for SettingsView; its constructor just loads the XAML layout.
 */
using System.Windows.Controls;

namespace AiManagerPipeline.App.Views {
    
    public partial class SettingsView : UserControl {
        
        public SettingsView() {
            InitializeComponent();
        }
    }
}
