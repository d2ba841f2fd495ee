/*
 * Loads, saves and clears a GitHubSession; Load's nullable return allows "no session".
 */
namespace AiManagerPipeline.Core.Auth;

public interface ISecureTokenStore
{
    GitHubSession? Load();

    void Save(GitHubSession session);

    void Clear();
}
