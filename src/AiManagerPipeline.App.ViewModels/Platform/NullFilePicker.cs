/*
 * Implements IFilePicker without opening any dialog: both methods return an already completed task
 * holding null, which callers such as ImportFileAsync treat as a cancelled pick.
 */
namespace AiManagerPipeline.App.Platform;

/// <summary>A file picker whose dialogs are always cancelled.</summary>
public sealed class NullFilePicker : IFilePicker
{
    public static NullFilePicker Instance { get; } = new();

    private NullFilePicker()
    {
    }

    public Task<string?> PickSaveFileAsync(string title, string suggestedFileName, params FilePickerFilter[] filters) =>
        Task.FromResult<string?>(null);

    public Task<string?> PickOpenFileAsync(string title, params FilePickerFilter[] filters) =>
        Task.FromResult<string?>(null);
}
