namespace AiManagerPipeline.App.Platform;

/// <summary>Abstraction over clipboard text copy. Implemented per platform.</summary>
public interface IClipboardService
{
    /// <summary>
    /// Returns false when the text could not be placed on the clipboard, so callers can react
    /// instead of catching an exception.
    /// </summary>
    bool TrySetText(string text);
}
