/*
 * Code-behind for ProjectsView; its constructor just loads the XAML layout.
 */
using System.Windows.Controls;

namespace AiManagerPipeline.App.Views {
    
    public partial class ProjectsView : UserControl {
        
        public ProjectsView() {
            InitializeComponent();
        }
    }
}
