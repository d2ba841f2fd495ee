using System;

namespace AiManagerPipeline.App.Platform;

/// <summary>Abstraction over posting work onto the platform's UI thread.</summary>
public interface IUiDispatcher
{
    /// <summary>
    /// Queues the action for the UI thread and returns without waiting for it to run.
    /// </summary>
    void Post(Action action);
}
