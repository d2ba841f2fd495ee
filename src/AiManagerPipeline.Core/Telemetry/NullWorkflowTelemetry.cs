/*
 * Ignores every tracked event, so the single shared Instance can serve wherever a telemetry sink
 * is required.
 */
namespace AiManagerPipeline.Core.Telemetry;

/// <summary>Default no-op implementation.</summary>
public sealed class NullWorkflowTelemetry : IWorkflowTelemetry
{
    public static readonly NullWorkflowTelemetry Instance = new();

    public void Track(TelemetryLevel level, string name, string message = "")
    {
    }
}
