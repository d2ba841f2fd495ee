/*
 * Runs the OAuth device flow against GitHub. RequestDeviceCodeAsync posts the client id and
 * optional scopes and returns a device code, a user code and polling settings. PollForTokenAsync
 * then calls ExchangeOnceAsync with that device code again and again until a final status arrives.
 * ExchangeOnceAsync passes the token response or its error code through MapError and returns a
 * DeviceTokenResult instead of throwing. Every request goes through one HttpClient that carries
 * fixed User-Agent and JSON Accept headers. Call order is request a device code, show the user
 * code and verification URI, then poll.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace AiManagerPipeline.Core.Auth;

/// <summary>
/// Implements GitHub's device-flow OAuth flow.
/// No client secret is required (device flow is the public OAuth flavour).
/// </summary>
public sealed class GitHubDeviceAuthClient : IDisposable
{
    /// <summary>
    /// The grant_type value sent with every access-token request so the endpoint treats it as a
    /// device-code exchange.
    /// </summary>
    public const string DeviceGrantType = "urn:ietf:params:oauth:grant-type:device_code";

    /// <summary>
    /// Default endpoints, used only when the constructor receives no replacements.
    /// </summary>
    private static readonly Uri DeviceCodeEndpoint = new("https://github.com/login/device/code");
    private static readonly Uri AccessTokenEndpoint = new("https://github.com/login/oauth/access_token");

    private readonly HttpClient _http;
    /// <summary>
    /// True only when the constructor built the HttpClient itself, and Dispose checks it.
    /// </summary>
    private readonly bool _ownsHttp;
    private readonly string _clientId;

    public GitHubDeviceAuthClient(string clientId, HttpMessageHandler? handler = null, Uri? deviceCodeEndpoint = null, Uri? accessTokenEndpoint = null)
    {
        // A null or blank id becomes empty, which makes IsConfigured false and makes
        // RequestDeviceCodeAsync throw. ExchangeOnceAsync does not check it and would send an
        // empty client_id.
        _clientId = clientId?.Trim() ?? string.Empty;
        DeviceCodeUri = deviceCodeEndpoint ?? DeviceCodeEndpoint;
        AccessTokenUri = accessTokenEndpoint ?? AccessTokenEndpoint;
        _ownsHttp = handler is null;
        // When the caller passes a handler, disposeHandler false leaves that handler for the
        // caller to dispose.
        _http = handler is null ? new HttpClient() : new HttpClient(handler, disposeHandler: false);
        _http.DefaultRequestHeaders.UserAgent.ParseAdd("AiManagerPipeline/1.0");
        // Both responses are read with ReadFromJsonAsync, so every request asks for JSON.
        _http.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
    }

    public Uri DeviceCodeUri { get; }
    public Uri AccessTokenUri { get; }
    public bool IsConfigured => !string.IsNullOrWhiteSpace(_clientId);

    /// <summary>
    /// The scopes string is space-separated, such as GitHubOAuthConfig.DefaultScopes. An empty or
    /// blank value leaves the scope field out of the form.
    /// </summary>
    public async Task<DeviceCodeResponse> RequestDeviceCodeAsync(string scopes = "", CancellationToken cancellationToken = default)
    {
        if (!IsConfigured)
        {
            throw new InvalidOperationException("No GitHub OAuth client id configured.");
        }

        var form = new Dictionary<string, string>
        {
            ["client_id"] = _clientId,
        };
        if (!string.IsNullOrWhiteSpace(scopes))
        {
            form["scope"] = scopes.Trim();
        }

        using var request = new HttpRequestMessage(HttpMethod.Post, DeviceCodeUri)
        {
            Content = new FormUrlEncodedContent(form),
        };

        using var response = await _http.SendAsync(request, cancellationToken).ConfigureAwait(false);
        // A non-success status throws with only the numeric code, and the body is never read.
        if (!response.IsSuccessStatusCode)
        {
            throw new HttpRequestException($"Device code request failed with {(int)response.StatusCode}.");
        }

        var payload = await response.Content.ReadFromJsonAsync<DeviceCodePayload>(cancellationToken).ConfigureAwait(false);
        // Device code and user code are required, while the other fields get defaults below.
        if (payload is null || string.IsNullOrEmpty(payload.DeviceCode) || string.IsNullOrEmpty(payload.UserCode))
        {
            throw new HttpRequestException("Device code response was empty or malformed.");
        }

        // An interval of zero or less becomes 5 seconds, an expiry of zero or less becomes 900
        // seconds, and a missing verification URI becomes the standard device page. For example, a
        // payload with interval 0 and expires_in 0 yields (5, 900).
        return new DeviceCodeResponse(
            payload.DeviceCode,
            payload.UserCode,
            string.IsNullOrEmpty(payload.VerificationUri) ? "https://github.com/login/device" : payload.VerificationUri,
            payload.Interval <= 0 ? 5 : payload.Interval,
            payload.ExpiresIn <= 0 ? 900 : payload.ExpiresIn);
    }

    /// <summary>
    /// Makes one token request and never throws for a network failure, a timeout or a body that is
    /// not JSON. Each comes back as an Error result, and only a cancellation by the caller escapes.
    /// </summary>
    public async Task<DeviceTokenResult> ExchangeOnceAsync(string deviceCode, CancellationToken cancellationToken = default)
    {
        var form = new Dictionary<string, string>
        {
            ["client_id"] = _clientId,
            ["device_code"] = deviceCode,
            ["grant_type"] = DeviceGrantType,
        };

        using var request = new HttpRequestMessage(HttpMethod.Post, AccessTokenUri)
        {
            Content = new FormUrlEncodedContent(form),
        };

        try
        {
            // The status code is not checked. Any body is parsed, and a body without an
            // access_token is classified by its error field.
            using var response = await _http.SendAsync(request, cancellationToken).ConfigureAwait(false);
            var payload = await response.Content.ReadFromJsonAsync<AccessTokenPayload>(cancellationToken).ConfigureAwait(false);
            if (payload is null)
            {
                return new DeviceTokenResult(DeviceTokenStatus.Error, string.Empty, string.Empty, "Empty token response.");
            }

            // A present access token counts as success even if an error field is also set. A
            // missing scope becomes empty.
            if (!string.IsNullOrEmpty(payload.AccessToken))
            {
                return new DeviceTokenResult(DeviceTokenStatus.Success, payload.AccessToken, payload.Scope ?? string.Empty, "Authorized.");
            }

            return MapError(payload.Error);
        }
        catch (HttpRequestException exception)
        {
            return new DeviceTokenResult(DeviceTokenStatus.Error, string.Empty, string.Empty, "Network error: " + exception.Message);
        }
        catch (TaskCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            return new DeviceTokenResult(DeviceTokenStatus.Error, string.Empty, string.Empty, "Token request timed out.");
        }
        catch (JsonException)
        {
            return new DeviceTokenResult(DeviceTokenStatus.Error, string.Empty, string.Empty, "Malformed token response.");
        }
    }

    /// <summary>
    /// The delay parameter replaces Task.Delay, so waiting can be controlled without real time
    /// passing.
    /// </summary>
    public async Task<DeviceTokenResult> PollForTokenAsync(
        DeviceCodeResponse deviceCode,
        Func<TimeSpan, CancellationToken, Task>? delay = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(deviceCode);
        delay ??= Task.Delay;
        // The wait is at least 1 second even if the response object carries zero or a negative
        // interval.
        var intervalSeconds = Math.Max(1, deviceCode.Interval);
        while (!cancellationToken.IsCancellationRequested)
        {
            // The wait also comes before the first exchange. With the default Task.Delay,
            // cancelling during the wait throws rather than reaching the cancelled result at the
            // end.
            await delay(TimeSpan.FromSeconds(intervalSeconds), cancellationToken).ConfigureAwait(false);
            var result = await ExchangeOnceAsync(deviceCode.DeviceCode, cancellationToken).ConfigureAwait(false);
            // slow_down adds 5 seconds to every later wait, for example 5, then 10, then 15.
            if (result.Status == DeviceTokenStatus.SlowDown)
            {
                intervalSeconds += 5;
                continue;
            }

            // Only a pending status keeps looping. Success, denial, expiry and every Error result,
            // including network errors, are returned. The loop has no deadline of its own and
            // ignores ExpiresIn.
            if (result.Status != DeviceTokenStatus.AuthorizationPending)
            {
                return result;
            }
        }

        return new DeviceTokenResult(DeviceTokenStatus.Error, string.Empty, string.Empty, "Login was cancelled.");
    }

    /// <summary>
    /// Turns the error string into a status and message. Null and empty both reach the "no token
    /// and no error" case, and unknown codes are echoed in the message.
    /// </summary>
    private static DeviceTokenResult MapError(string? error)
    {
        var normalized = error ?? string.Empty;
        return normalized switch
        {
            "authorization_pending" => new(DeviceTokenStatus.AuthorizationPending, string.Empty, string.Empty, "Waiting for you to authorize in the browser…"),
            "slow_down" => new(DeviceTokenStatus.SlowDown, string.Empty, string.Empty, "Slowing down polling…"),
            "expired_token" => new(DeviceTokenStatus.ExpiredToken, string.Empty, string.Empty, "The code expired. Please start the login again."),
            "access_denied" => new(DeviceTokenStatus.AccessDenied, string.Empty, string.Empty, "Authorization was denied."),
            "" => new(DeviceTokenStatus.Error, string.Empty, string.Empty, "No token and no error returned."),
            _ => new(DeviceTokenStatus.Error, string.Empty, string.Empty, "GitHub error: " + error + "."),
        };
    }

    /// <summary>
    /// The HttpClient is disposed only if this object created it, and a caller's handler is never
    /// touched.
    /// </summary>
    public void Dispose()
    {
        if (_ownsHttp)
        {
            _http.Dispose();
        }
    }

    /// <summary>
    /// JSON shape of the device-code response, mapped from its snake_case field names.
    /// </summary>
    private sealed class DeviceCodePayload
    {
        [JsonPropertyName("device_code")] public string? DeviceCode { get; set; }
        [JsonPropertyName("user_code")] public string? UserCode { get; set; }
        [JsonPropertyName("verification_uri")] public string? VerificationUri { get; set; }
        [JsonPropertyName("interval")] public int Interval { get; set; }
        [JsonPropertyName("expires_in")] public int ExpiresIn { get; set; }
    }

    /// <summary>
    /// JSON shape of the token response, where either access_token or error is expected.
    /// </summary>
    private sealed class AccessTokenPayload
    {
        [JsonPropertyName("access_token")] public string? AccessToken { get; set; }
        [JsonPropertyName("scope")] public string? Scope { get; set; }
        [JsonPropertyName("error")] public string? Error { get; set; }
    }
}
