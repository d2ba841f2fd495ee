namespace AiManagerPipeline.Core.Integrations.Pocket;

// SKELETON: issue 5 writes the listener.
public sealed class PocketWebhookListener : IDisposable
{
    public PocketWebhookListener(int port, string path, string secret)
    {
    }

    public event EventHandler<PocketTranscriptionCompletedEventArgs>? TranscriptionCompleted;

    public bool IsRunning => throw new NotImplementedException();

    public void Start() => throw new NotImplementedException();

    public void Dispose()
    {
    }
}

/// <summary>A verified <c>transcription.completed</c> event.</summary>
public sealed class PocketWebhookEvent
{
    public required string RecordingId { get; init; }

    public string RecordingTitle { get; init; } = string.Empty;
}

/// <summary>Raised by <see cref="PocketWebhookListener"/> for each verified event.</summary>
public sealed class PocketTranscriptionCompletedEventArgs : EventArgs
{
    public PocketTranscriptionCompletedEventArgs(PocketWebhookEvent webhookEvent) =>
        WebhookEvent = webhookEvent ?? throw new ArgumentNullException(nameof(webhookEvent));

    public PocketWebhookEvent WebhookEvent { get; }
}
