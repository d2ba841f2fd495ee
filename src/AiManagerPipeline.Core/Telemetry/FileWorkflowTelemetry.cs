namespace AiManagerPipeline.Core.Telemetry;

/// <summary>
/// Levels rise with severity, so numeric comparison filters by minimum level.
/// </summary>
public enum TelemetryLevel
{
    Trace,
    Debug,
    Info,
    Warn,
    Error,
}

public interface IWorkflowTelemetry
{
    void Track(TelemetryLevel level, string name, string message = "");
}
