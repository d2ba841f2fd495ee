namespace AiManagerPipeline.Core.Telemetry;

/// <summary>
/// A single signal emitted around a backend workflow run, with a short diagnostic
/// (<see cref="TelemetryEvent.Message"/>).
/// </summary>
public sealed class TelemetryEvent
{
    public required TelemetryLevel Level { get; init; }

    public required string Name { get; init; }

    /// <summary>
    /// Stamped when the event object is created, which for the in-memory collector is the Track
    /// call.
    /// </summary>
    public DateTimeOffset TimestampUtc { get; init; } = DateTimeOffset.UtcNow;

    public string Message { get; init; } = string.Empty;
}
