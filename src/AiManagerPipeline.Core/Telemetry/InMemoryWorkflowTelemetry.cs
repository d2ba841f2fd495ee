namespace AiManagerPipeline.Core.Telemetry;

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
