using Microsoft.Win32;

namespace AiManagerPipeline.App.Platform {
    
    /// <summary>Shows the Win32 open and save file dialogs.</summary>
    public sealed class WpfFilePicker : IFilePicker {
        
        public Task<string?> PickSaveFileAsync(string title, string suggestedFileName, params FilePickerFilter[] filters) {
            var dialog = new SaveFileDialog {
                Title = title,
                FileName = suggestedFileName,
                Filter = ToFilter(filters),
            };
            // ShowDialog is modal and returns null or false when the user cancels.
            return Task.FromResult(dialog.ShowDialog() == true ? dialog.FileName : null);
        }
        
        public Task<string?> PickOpenFileAsync(string title, params FilePickerFilter[] filters) {
            var dialog = new OpenFileDialog {
                Title = title,
                Filter = ToFilter(filters),
            };
            return Task.FromResult(dialog.ShowDialog() == true ? dialog.FileName : null);
        }
        
        /// <summary>
        /// The dialogs take "Name|Pattern|Name|Pattern"; no filters gives an empty string, which lists
        /// every file.
        /// </summary>
        private static string ToFilter(FilePickerFilter[] filters) {
            ArgumentNullException.ThrowIfNull(filters);
            return string.Join("|", filters.Select(f => $"{f.Name}|{f.Pattern}"));
        }
    }
}
