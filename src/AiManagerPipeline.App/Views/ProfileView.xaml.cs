/*
 * Code-behind for ProfileView; its constructor just loads the XAML layout.
 */
using System.Windows.Controls;

namespace AiManagerPipeline.App.Views {
    
    public partial class ProfileView : UserControl {
        
        public ProfileView() {
            InitializeComponent();
        }
    }
}
