/*
 * Code-behind for LoginView; its constructor just loads the XAML layout.
 */
using System.Windows.Controls;

namespace AiManagerPipeline.App.Views {
    
    public partial class LoginView : UserControl {
        
        public LoginView() {
            InitializeComponent();
        }
    }
}
