/*
 * Telemetry severity levels, declared from Trace up to Error.
 */
namespace AiManagerPipeline.Core.Telemetry;

public enum TelemetryLevel
{
    Trace,
    Debug,
    Info,
    Warn,
    Error,
}
