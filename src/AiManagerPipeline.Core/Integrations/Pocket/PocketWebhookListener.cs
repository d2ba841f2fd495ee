using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace AiManagerPipeline.Core.Integrations.Pocket;

/// <summary>
/// Receives Pocket webhooks on http://localhost:{port}{path}. A POST counts only when its
/// <c>X-Pocket-Signature</c> header is <c>sha256=</c> plus the hex HMAC-SHA256 of the raw body
/// keyed with the webhook secret. Answers: 200 for a verified <c>transcription.completed</c>
/// (the event is raised on a pool thread after the answer), 202 for other verified events
/// (ignored, so Pocket does not retry them), 400 for a body without event or recording id,
/// 401 for a missing or wrong signature, 404 for another path, 405 for another method.
/// </summary>
public sealed class PocketWebhookListener : IDisposable
{
    private const string SignatureHeader = "X-Pocket-Signature";
    private const string SignaturePrefix = "sha256=";

    private readonly HttpListener _listener = new();
    private readonly string _path;
    private readonly byte[] _secret;

    public PocketWebhookListener(int port, string path, string secret)
    {
        ArgumentOutOfRangeException.ThrowIfLessThan(port, 1);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(port, 65535);
        ArgumentNullException.ThrowIfNull(path);
        ArgumentNullException.ThrowIfNull(secret);
        _path = path;
        _secret = Encoding.UTF8.GetBytes(secret);
        // "localhost" rather than 127.0.0.1: on Windows only this prefix needs no admin URL reservation.
        _listener.Prefixes.Add($"http://localhost:{port}/");
    }

    public event EventHandler<PocketTranscriptionCompletedEventArgs>? TranscriptionCompleted;

    public bool IsRunning => _listener.IsListening;

    public void Start()
    {
        // Without a secret no request could be verified, so the receiver would refuse everything.
        if (_secret.Length == 0)
        {
            throw new InvalidOperationException("Set a Pocket webhook secret in Settings first.");
        }

        if (IsRunning)
        {
            return;
        }

        _listener.Start();
        _ = Task.Run(ListenAsync);
    }

    public void Dispose() => _listener.Close();

    private async Task ListenAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync().ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is HttpListenerException or ObjectDisposedException or InvalidOperationException)
            {
                return; // Dispose closed the listener
            }

            PocketWebhookEvent? accepted = null;
            try
            {
                var (status, webhookEvent) = await CheckAsync(context.Request).ConfigureAwait(false);
                accepted = webhookEvent;
                context.Response.StatusCode = status;
                context.Response.Close();
            }
            catch (Exception ex) when (ex is HttpListenerException or IOException or ObjectDisposedException)
            {
                // The sender went away mid-request; Pocket delivers again.
                continue;
            }

            if (accepted is not null)
            {
                TranscriptionCompleted?.Invoke(this, new PocketTranscriptionCompletedEventArgs(accepted));
            }
        }
    }

    private async Task<(int Status, PocketWebhookEvent? Event)> CheckAsync(HttpListenerRequest request)
    {
        if (!string.Equals(request.Url?.AbsolutePath.TrimEnd('/'), _path.TrimEnd('/'), StringComparison.Ordinal))
        {
            return (404, null);
        }

        if (request.HttpMethod != "POST")
        {
            return (405, null);
        }

        using var buffer = new MemoryStream();
        await request.InputStream.CopyToAsync(buffer).ConfigureAwait(false);
        var body = buffer.ToArray();
        if (!HasValidSignature(request.Headers[SignatureHeader], body))
        {
            return (401, null);
        }

        string? eventName, recordingId, title;
        try
        {
            using var document = JsonDocument.Parse(body);
            var root = document.RootElement;
            eventName = root.TryGetProperty("event", out var e) && e.ValueKind == JsonValueKind.String ? e.GetString() : null;
            var recording = root.TryGetProperty("recording", out var r) && r.ValueKind == JsonValueKind.Object ? r : default;
            recordingId = ReadString(recording, "id");
            title = ReadString(recording, "title");
        }
        catch (JsonException)
        {
            return (400, null);
        }

        if (eventName is null)
        {
            return (400, null);
        }

        if (eventName != "transcription.completed")
        {
            return (202, null);
        }

        return string.IsNullOrWhiteSpace(recordingId)
            ? (400, null)
            : (200, new PocketWebhookEvent { RecordingId = recordingId, RecordingTitle = title ?? string.Empty });
    }

    private bool HasValidSignature(string? header, byte[] body)
    {
        if (header is null || !header.StartsWith(SignaturePrefix, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        byte[] given;
        try
        {
            given = Convert.FromHexString(header.AsSpan(SignaturePrefix.Length).Trim());
        }
        catch (FormatException)
        {
            return false;
        }

        // Constant-time, so the answer's timing tells a forger nothing about the right bytes.
        return CryptographicOperations.FixedTimeEquals(given, HMACSHA256.HashData(_secret, body));
    }

    private static string? ReadString(JsonElement element, string name) =>
        element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : null;
}

/// <summary>A verified <c>transcription.completed</c> event.</summary>
public sealed class PocketWebhookEvent
{
    public required string RecordingId { get; init; }

    public string RecordingTitle { get; init; } = string.Empty;
}

/// <summary>Raised by <see cref="PocketWebhookListener"/> for each verified event.</summary>
public sealed class PocketTranscriptionCompletedEventArgs : EventArgs
{
    public PocketTranscriptionCompletedEventArgs(PocketWebhookEvent webhookEvent) =>
        WebhookEvent = webhookEvent ?? throw new ArgumentNullException(nameof(webhookEvent));

    public PocketWebhookEvent WebhookEvent { get; }
}
