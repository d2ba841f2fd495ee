/*
 * Gives view models asynchronous access to native save and open file dialogs.
 */
using System.Threading.Tasks;

namespace AiManagerPipeline.App.Platform;

/// <summary>Abstraction over native file open/save dialogs.</summary>
public interface IFilePicker
{
    /// <summary>
    /// Returns a nullable path; filters may be omitted.
    /// </summary>
    Task<string?> PickSaveFileAsync(string title, string suggestedFileName,
        params FilePickerFilter[] filters);

    Task<string?> PickOpenFileAsync(string title, params FilePickerFilter[] filters);
}
