/*
 * Checks a remote server for a newer release on a named channel. The constructor stores the
 * trimmed server URL and sets a User-Agent on an HttpClient that this instance owns and releases
 * in Dispose. CheckAsync builds the query URI, sends a GET request, reads the JSON body into
 * LatestRelease and compares that version with the running one.
 */
using System.Net.Http.Json;
using System.Text.Json;

namespace AiManagerPipeline.Core.Updates;

/// <summary>
/// Asks the licence server for the newest version on an update channel and compares it with the
/// running version. Failures never throw: they give <see cref="UpdateCheckResult.None"/> with a message.
/// </summary>
public sealed class UpdateClient : IDisposable
{
    private readonly string _serverUrl;
    private readonly HttpClient _http = new();

    public UpdateClient(string serverUrl)
    {
        // A null URL becomes empty, so CheckAsync's blank check returns before any request is
        // sent.
        _serverUrl = serverUrl?.Trim() ?? string.Empty;
        _http.DefaultRequestHeaders.UserAgent.ParseAdd("AiManagerPipeline/1.0");
    }

    /// <summary>GET {server}/api/updates/latest?channel=…; an empty server URL means no check and no request.</summary>
    public async Task<UpdateCheckResult> CheckAsync(string channel, string currentVersion, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(_serverUrl))
        {
            return UpdateCheckResult.None();
        }

        // A blank channel falls back to "stable". The name is escaped in the URI, so "beta 2" is
        // sent as beta%202.
        var name = string.IsNullOrWhiteSpace(channel) ? "stable" : channel.Trim();
        // Trailing slashes are dropped to avoid a double slash before "api". A relative or
        // malformed server URL fails TryCreate and returns here.
        if (!Uri.TryCreate(_serverUrl.TrimEnd('/') + "/api/updates/latest?channel=" + Uri.EscapeDataString(name), UriKind.Absolute, out var uri))
        {
            return UpdateCheckResult.None("The update server URL is not valid.");
        }

        try
        {
            using var response = await _http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                return UpdateCheckResult.None($"Update server returned {(int)response.StatusCode}.");
            }

            var latest = await response.Content.ReadFromJsonAsync<LatestRelease>(cancellationToken).ConfigureAwait(false);
            // A null body and a body with no version both end here.
            if (string.IsNullOrWhiteSpace(latest?.Version))
            {
                return UpdateCheckResult.None("Update server named no version.");
            }

            // ClientSemanticVersion ignores pre-release suffixes, so 1.3.0-beta.1 counts as 1.3.0.
            return ClientSemanticVersion.Compare(latest.Version, currentVersion) > 0
                ? new UpdateCheckResult(true, latest.Version, latest.Notes, latest.DownloadUrl, latest.Mandatory)
                : UpdateCheckResult.None($"Version {currentVersion} is the newest on the {name} channel.");
        }
        catch (HttpRequestException ex)
        {
            return UpdateCheckResult.None("Could not reach the update server: " + ex.Message);
        }
        catch (TaskCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            // The filter keeps the caller's own cancellation propagating as an exception, so only
            // a cancellation the caller did not request, such as a timeout, is reported with this
            // message.
            return UpdateCheckResult.None("The update check timed out.");
        }
        catch (JsonException)
        {
            return UpdateCheckResult.None("Update server answer was not readable.");
        }
    }

    /// <summary>
    /// Releases the HttpClient created with this instance.
    /// </summary>
    public void Dispose() => _http.Dispose();

    /// <summary>
    /// ReadFromJsonAsync without options uses the web defaults, so JSON names are matched
    /// case-insensitively: "version" fills Version.
    /// </summary>
    private sealed class LatestRelease
    {
        public string? Version { get; set; }
        public string? Notes { get; set; }
        public string? DownloadUrl { get; set; }
        public bool Mandatory { get; set; }
    }
}
