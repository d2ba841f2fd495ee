namespace AiManagerPipeline.App.Platform;

/// <summary>Runs posted work at once on the calling thread, for hosts without a UI thread.</summary>
public sealed class InlineUiDispatcher : IUiDispatcher
{
    public static InlineUiDispatcher Instance { get; } = new();

    private InlineUiDispatcher()
    {
    }

    public void Post(Action action)
    {
        ArgumentNullException.ThrowIfNull(action);
        action();
    }
}
