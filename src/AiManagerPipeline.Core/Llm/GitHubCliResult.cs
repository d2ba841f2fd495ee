/*
 * Immutable outcome record with a success flag and message; Token and Login are nullable.
 */
namespace AiManagerPipeline.Core.Llm;

public sealed record GitHubCliResult(bool Success, string? Token, string? Login, string Message);
