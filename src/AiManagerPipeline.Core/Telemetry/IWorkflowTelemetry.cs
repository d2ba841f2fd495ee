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

/// <summary>Default no-op implementation.</summary>
public sealed class NullWorkflowTelemetry : IWorkflowTelemetry
{
    /// <summary>
    /// One shared instance is enough because the tracker holds no state.
    /// </summary>
    public static readonly NullWorkflowTelemetry Instance = new();

    public void Track(TelemetryLevel level, string name, string message = "")
    {
    }
}

/// <summary>
/// A simple in-memory collector that lets callers read back recorded events.
/// </summary>
public sealed class InMemoryWorkflowTelemetry : IWorkflowTelemetry
{
    /// <summary>
    /// A concurrent queue lets Track run from several threads and keeps events in enqueue order.
    /// </summary>
    private readonly System.Collections.Concurrent.ConcurrentQueue<TelemetryEvent> _events = new();

    /// <summary>
    /// Returns a snapshot array, so callers can enumerate while other threads keep tracking.
    /// </summary>
    public IReadOnlyList<TelemetryEvent> Events => _events.ToArray();

    public void Track(TelemetryLevel level, string name, string message = "")
    {
        _events.Enqueue(new TelemetryEvent { Level = level, Name = name, Message = message });
    }
}
