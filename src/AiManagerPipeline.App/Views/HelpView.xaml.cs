/*
 * Code-behind for HelpView; its constructor just loads the XAML layout.
 */
using System.Windows.Controls;

namespace AiManagerPipeline.App.Views {
    
    public partial class HelpView : UserControl {
        
        public HelpView() {
            InitializeComponent();
        }
    }
}
