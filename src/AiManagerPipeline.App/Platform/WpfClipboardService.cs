using System.Runtime.InteropServices;
using System.Windows;

namespace AiManagerPipeline.App.Platform {
    
    /// <summary>Copies text to the Windows clipboard.</summary>
    public sealed class WpfClipboardService : IClipboardService {
        
        public bool TrySetText(string text) {
            ArgumentNullException.ThrowIfNull(text);
            try {
                Clipboard.SetText(text);
                return true;
            } catch (ExternalException) {
                // The clipboard is held open by another process (COMException derives from
                // ExternalException); the caller asks the user to copy by hand instead.
                return false;
            }
        }
    }
}
