/*
 * One process run's outcome: whether it started, its exit code, stdout and stderr.
 */
namespace AiManagerPipeline.Core.Llm;

public sealed record ProcessRunResult(bool Started, int ExitCode, string StandardOutput, string StandardError);
