namespace AiManagerPipeline.Core.Auth;

/// <summary>Outcome of a sign-in attempt; <see cref="Session"/> is set only on success.</summary>
public sealed class AuthenticationResult
{
    public AuthenticationResult(bool success, string? message, GitHubSession? session)
    {
        Success = success;
        Message = message ?? string.Empty;
        Session = session;
    }

    public bool Success { get; }

    public string Message { get; }

    public GitHubSession? Session { get; }
}
