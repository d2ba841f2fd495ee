using System.Windows.Threading;

namespace AiManagerPipeline.App.Platform {
    
    /// <summary>Posts work onto the WPF UI thread through its dispatcher.</summary>
    public sealed class WpfUiDispatcher : IUiDispatcher {
        
        // Captured on construction: App.OnStartup runs on the UI thread, so this is its dispatcher
        // even when Post is later called from a listener thread.
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
        
        public void Post(Action action) {
            ArgumentNullException.ThrowIfNull(action);
            _dispatcher.BeginInvoke(action);
        }
    }
}
