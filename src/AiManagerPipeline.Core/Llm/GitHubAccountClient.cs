using System.Net.Http.Json;
using System.Text.Json.Serialization;

namespace AiManagerPipeline.Core.Llm;

/// <summary>
/// Validates a GitHub personal access token against the real GitHub API and
/// identifies the authenticated account — the heart of the zero-CLI onboarding.
/// The HTTP transport is injectable so callers and tests never hit the network blindly.
/// </summary>
public sealed class GitHubAccountClient : IDisposable
{
    private static readonly Uri UserEndpoint = new("https://api.github.com/user");

    private readonly HttpClient _http;
    private readonly bool _ownsHttp;

    public GitHubAccountClient(HttpMessageHandler? handler = null)
    {
        // A client built here is disposed by this class; with an injected handler, neither the
        // handler nor the client is disposed by it.
        _ownsHttp = handler is null;
        _http = handler is null ? new HttpClient() : new HttpClient(handler, disposeHandler: false);
        // The GitHub API rejects requests that carry no User-Agent.
        _http.DefaultRequestHeaders.UserAgent.ParseAdd("AiManagerPipeline/1.0");
        _http.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/vnd.github+json"));
    }

    /// <summary>
    /// Calls GET /user with the token. Never throws for ordinary failures
    /// (bad token, no network, timeout) — returns a failed <see cref="GitHubAccountResult"/> instead.
    /// </summary>
    public async Task<GitHubAccountResult> ValidateAsync(string token, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(token))
        {
            return new GitHubAccountResult(false, string.Empty, "No token provided.", 0);
        }

        // The token goes on this request rather than on the default headers, so one client can
        // check several tokens.
        using var request = new HttpRequestMessage(HttpMethod.Get, UserEndpoint);

        // Preferred header is Authorization: Bearer <PAT>, sent per-request.
        request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token.Trim());

        try
        {
            using var response = await _http.SendAsync(request, cancellationToken).ConfigureAwait(false);

            // 401 is split out so a rejected token reads differently from other non-success codes.
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                return new GitHubAccountResult(false, string.Empty, "Token was rejected (401).", 0);
            }

            if (!response.IsSuccessStatusCode)
            {
                return new GitHubAccountResult(false, string.Empty, $"GitHub returned {(int)response.StatusCode}.", 0);
            }

            var user = await response.Content.ReadFromJsonAsync<GitHubUser>(cancellationToken).ConfigureAwait(false);
            var login = user?.Login ?? string.Empty;

            // A success response without a login still counts as a failure; the account id falls
            // back to 0 when absent.
            return string.IsNullOrEmpty(login)
                ? new GitHubAccountResult(false, string.Empty, "GitHub response had no login.", 0)
                : new GitHubAccountResult(true, login, "Connected as " + login + ".", user?.Id ?? 0);
        }
        catch (HttpRequestException ex)
        {
            return new GitHubAccountResult(false, string.Empty, "Network error: " + ex.Message, 0);
        }
        catch (TaskCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            return new GitHubAccountResult(false, string.Empty, "Request timed out.", 0);
        }
    }

    public void Dispose()
    {
        if (_ownsHttp)
        {
            _http.Dispose();
        }
    }

    private sealed class GitHubUser
    {
        [JsonPropertyName("login")]
        public string? Login { get; set; }

        [JsonPropertyName("id")]
        public long Id { get; set; }
    }
}
