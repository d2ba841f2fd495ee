namespace AiManagerPipeline.Core.Auth;

/// <summary>
/// In-memory token holder. Sessions vanish when the process exits.
/// </summary>
public sealed class InMemoryTokenStore : ISecureTokenStore
{
    private GitHubSession? _session;

    public GitHubSession? Load() => _session;

    /// <summary>
    /// Replaces any earlier session. A null session throws, so Load returns null only before a Save
    /// or after a Clear.
    /// </summary>
    public void Save(GitHubSession session)
    {
        _session = session ?? throw new ArgumentNullException(nameof(session));
    }

    public void Clear() => _session = null;
}
