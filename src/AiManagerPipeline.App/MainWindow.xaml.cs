/*
 * Code-behind for the main window; its constructor just loads the XAML layout.
 */
using System.Windows;

namespace AiManagerPipeline.App {
    
    public partial class MainWindow : Window {
        
        public MainWindow() {
            InitializeComponent();
        }
    }
}
