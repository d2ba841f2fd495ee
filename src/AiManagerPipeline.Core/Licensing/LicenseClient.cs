using System.Net.Http.Json;
using System.Text.Json;

namespace AiManagerPipeline.Core.Licensing;

/// <summary>
/// Activates a licence key for this device on the licence server. Only the server's answer can
/// make a licence valid; every failure becomes an invalid <see cref="LicenseStatusResult"/>.
/// </summary>
public sealed class LicenseClient : IDisposable
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly string _serverUrl;
    private readonly HttpClient _http = new();

    public LicenseClient(string serverUrl)
    {
        _serverUrl = serverUrl?.Trim() ?? string.Empty;
        _http.DefaultRequestHeaders.UserAgent.ParseAdd("AiManagerPipeline/1.0");
    }

    /// <summary>
    /// POSTs the key, machine id and device name to {server}/api/licenses/activate. Never throws for
    /// a bad URL, a refusal or a network failure.
    /// </summary>
    public async Task<LicenseStatusResult> ActivateAsync(string key, string machineId, string deviceName, CancellationToken cancellationToken = default)
    {
        if (!Uri.TryCreate(_serverUrl.TrimEnd('/') + "/api/licenses/activate", UriKind.Absolute, out var uri))
        {
            return LicenseStatusResult.LocalError("invalid_server_url", "The license server URL is not valid.");
        }

        try
        {
            using var response = await _http.PostAsJsonAsync(uri, new ActivationRequest(key, machineId, deviceName), JsonOptions, cancellationToken).ConfigureAwait(false);
            var text = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            var body = TryParse(text);
            if (body is null)
            {
                return LicenseStatusResult.LocalError("server_error", $"License server returned {(int)response.StatusCode}.");
            }

            // A refusal may come with any status; only a success status that also says valid counts.
            var valid = response.IsSuccessStatusCode && body.Valid;
            return new LicenseStatusResult(
                valid,
                body.Status ?? (valid ? "active" : "refused"),
                body.Message ?? $"License server returned {(int)response.StatusCode}.",
                body.Plan,
                body.ExpiresAt,
                body.Login);
        }
        catch (HttpRequestException ex)
        {
            return LicenseStatusResult.LocalError("network_error", "Could not reach the license server: " + ex.Message);
        }
        catch (TaskCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            return LicenseStatusResult.LocalError("timeout", "The license server did not answer in time.");
        }
    }

    public void Dispose() => _http.Dispose();

    private static ActivationResponse? TryParse(string text)
    {
        try
        {
            return JsonSerializer.Deserialize<ActivationResponse>(text, JsonOptions);
        }
        catch (JsonException)
        {
            // Not JSON (e.g. a proxy's error page): reported by status code instead.
            return null;
        }
    }

    private sealed record ActivationRequest(string LicenseKey, string MachineId, string DeviceName);

    private sealed class ActivationResponse
    {
        public bool Valid { get; set; }
        public string? Status { get; set; }
        public string? Message { get; set; }
        public string? Plan { get; set; }
        public DateTimeOffset? ExpiresAt { get; set; }
        public string? Login { get; set; }
    }
}
