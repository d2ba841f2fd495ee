/*
 * Immutable outcome record with a success flag, login and message; UserId is zero unless supplied.
 */
namespace AiManagerPipeline.Core.Llm;

public sealed record GitHubAccountResult(bool Success, string Login, string Message, long UserId = 0);
