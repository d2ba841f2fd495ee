namespace AiManagerPipeline.Core.Auth;

/// <summary>
/// Public OAuth client identifier for the AiManagerPipeline GitHub OAuth App.
/// GitHub's device flow uses public clients (no client secret).
/// </summary>
public static class GitHubOAuthConfig
{
    /// <summary>
    /// IsConfigured stays true for this value, so requests are sent with it unless an override is
    /// given.
    /// </summary>
    public const string DefaultClientId = "YOUR_GITHUB_OAUTH_CLIENT_ID";

    public const string DefaultScopes = "repo read:user";

    /// <summary>
    /// Same as DefaultScopes plus the models scope.
    /// </summary>
    public const string ModelsScopes = "repo read:user models";

    /// <summary>
    /// Resolves the active client id, preferring an explicit override,
    /// falling back to the bundled default.
    /// </summary>
    public static string ResolveClientId(string? overrideClientId)
    {
        // An override that is null or only whitespace falls through to the default.
        if (!string.IsNullOrWhiteSpace(overrideClientId))
        {
            return overrideClientId.Trim();
        }

        return DefaultClientId;
    }
}
