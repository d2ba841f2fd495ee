/*
 * Holds a signed-in GitHub session, computing validity and scope checks from its fields and
 * keeping those computed flags out of JSON.
 */
using System.Text.Json.Serialization;

namespace AiManagerPipeline.Core.Auth;

/// <summary>Represents an active GitHub session after successful OAuth authentication.</summary>
public sealed record GitHubSession(
    string Login,
    long UserId,
    string Scopes,
    string AccessToken,
    DateTimeOffset ObtainedAt,
    DateTimeOffset? ExpiresAt = null)
{
    /// <summary>
    /// A null expiry counts as never expiring.
    /// </summary>
    [JsonIgnore]
    public bool IsValid => !string.IsNullOrWhiteSpace(AccessToken) && !string.IsNullOrWhiteSpace(Login) && (ExpiresAt is null || ExpiresAt > DateTimeOffset.UtcNow);

    [JsonIgnore]
    public bool NeedsModelsScope => !HasScope("models");

    public bool HasScope(string scope)
    {
        if (string.IsNullOrWhiteSpace(scope) || string.IsNullOrWhiteSpace(Scopes)) return false;
        // Scopes may be split by spaces or commas, so "repo, models" yields "repo" and "models".
        var scopes = Scopes.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
        // Matching ignores case.
        return scopes.Any(s => string.Equals(s, scope, StringComparison.OrdinalIgnoreCase));
    }
}
