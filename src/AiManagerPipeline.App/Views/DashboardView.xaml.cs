/*
 * Code-behind for DashboardView; its constructor just loads the XAML layout.
 */
using System.Windows.Controls;

namespace AiManagerPipeline.App.Views {
    
    public partial class DashboardView : UserControl {
        
        public DashboardView() {
            InitializeComponent();
        }
    }
}
