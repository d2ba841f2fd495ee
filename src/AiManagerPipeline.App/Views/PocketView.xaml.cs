/*
 * Code-behind for PocketView; its constructor just loads the XAML layout.
 */
using System.Windows.Controls;

namespace AiManagerPipeline.App.Views {
    
    public partial class PocketView : UserControl {
        
        public PocketView() {
            InitializeComponent();
        }
    }
}
