/*
 * Declares one call that records a named telemetry event at a level.
 */
namespace AiManagerPipeline.Core.Telemetry;

public interface IWorkflowTelemetry
{
    void Track(TelemetryLevel level, string name, string message = "");
}
