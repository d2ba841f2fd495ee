/*
 * Code-behind for IntegrationsView; its constructor just loads the XAML-defined layout.
 */
using System.Windows.Controls;

namespace AiManagerPipeline.App.Views {
    
    public partial class IntegrationsView : UserControl {
        
        public IntegrationsView() {
            InitializeComponent();
        }
    }
}
