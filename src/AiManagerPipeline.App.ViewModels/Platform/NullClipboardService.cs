namespace AiManagerPipeline.App.Platform;

/// <summary>A clipboard that is never available; callers fall back to asking the user to copy.</summary>
public sealed class NullClipboardService : IClipboardService
{
    public static NullClipboardService Instance { get; } = new();

    private NullClipboardService()
    {
    }

    public bool TrySetText(string text) => false;
}
