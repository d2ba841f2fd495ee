using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json.Serialization;

namespace AiManagerPipeline.Core.Integrations.Pocket;

/// <summary>
/// Reads the user's recordings and their transcripts from the Pocket AI REST API
/// (GET {base}/recordings, GET {base}/recordings/{id}) with the API key as a bearer token.
/// A failed request throws with a message the pages show as it is.
/// </summary>
public sealed class PocketApiClient : IDisposable
{
    private readonly HttpClient _http = new();
    private readonly string _apiKey;
    private readonly string _baseUrl;

    public PocketApiClient(string apiKey, string baseUrl)
    {
        ArgumentNullException.ThrowIfNull(apiKey);
        ArgumentNullException.ThrowIfNull(baseUrl);
        _apiKey = apiKey.Trim();
        // Paths are appended to the base, so a trailing slash would double up.
        _baseUrl = baseUrl.Trim().TrimEnd('/');
    }

    public bool IsConfigured => _apiKey.Length > 0;

    public async Task<IReadOnlyList<PocketRecording>> ListRecordingsAsync(int limit, CancellationToken cancellationToken = default)
    {
        var page = await GetAsync<RecordingListDto>($"/recordings?limit={limit}", recordingId: null, cancellationToken).ConfigureAwait(false);
        return (page.Recordings ?? []).Select(ToRecording).ToList();
    }

    public async Task<PocketRecordingDetails> GetRecordingAsync(string id, bool includeTranscript, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(id);
        var query = includeTranscript ? "?include=transcript" : string.Empty;
        var dto = await GetAsync<RecordingDto>($"/recordings/{Uri.EscapeDataString(id)}{query}", id, cancellationToken).ConfigureAwait(false);

        // A recording Pocket has not transcribed yet comes without segments; callers skip it.
        var segments = (dto.Transcript ?? [])
            .Where(s => !string.IsNullOrWhiteSpace(s.Text))
            .Select(s => new PocketTranscriptSegment { Speaker = s.Speaker ?? string.Empty, Text = s.Text!.Trim() })
            .ToList();
        return new PocketRecordingDetails { Recording = ToRecording(dto), Transcript = segments };
    }

    public void Dispose() => _http.Dispose();

    private async Task<T> GetAsync<T>(string pathAndQuery, string? recordingId, CancellationToken cancellationToken)
    {
        if (!IsConfigured)
        {
            throw new InvalidOperationException("No Pocket API key configured.");
        }

        if (!Uri.TryCreate(_baseUrl + pathAndQuery, UriKind.Absolute, out var uri))
        {
            throw new InvalidOperationException($"The Pocket base URL '{_baseUrl}' is not a valid address.");
        }

        // The key goes on each request, so it is never left in the client's default headers.
        using var request = new HttpRequestMessage(HttpMethod.Get, uri);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _apiKey);
        using var response = await _http.SendAsync(request, cancellationToken).ConfigureAwait(false);

        if (response.StatusCode == HttpStatusCode.Unauthorized)
        {
            throw new HttpRequestException("Pocket rejected the API key (401).", null, response.StatusCode);
        }

        if (response.StatusCode == HttpStatusCode.NotFound && recordingId is not null)
        {
            throw new HttpRequestException($"Recording {recordingId} was not found.", null, response.StatusCode);
        }

        if (!response.IsSuccessStatusCode)
        {
            throw new HttpRequestException($"Pocket returned {(int)response.StatusCode} {response.ReasonPhrase}.", null, response.StatusCode);
        }

        return await response.Content.ReadFromJsonAsync<T>(cancellationToken).ConfigureAwait(false)
            ?? throw new InvalidOperationException("Pocket sent an empty response.");
    }

    private static PocketRecording ToRecording(RecordingDto dto) => new()
    {
        Id = dto.Id ?? throw new InvalidOperationException("Pocket sent a recording without an id."),
        Title = string.IsNullOrWhiteSpace(dto.Title) ? dto.Id : dto.Title,
    };

    private sealed class RecordingListDto
    {
        [JsonPropertyName("recordings")]
        public List<RecordingDto>? Recordings { get; set; }
    }

    private sealed class RecordingDto
    {
        [JsonPropertyName("id")]
        public string? Id { get; set; }

        [JsonPropertyName("title")]
        public string? Title { get; set; }

        [JsonPropertyName("transcript")]
        public List<SegmentDto>? Transcript { get; set; }
    }

    private sealed class SegmentDto
    {
        [JsonPropertyName("speaker")]
        public string? Speaker { get; set; }

        [JsonPropertyName("text")]
        public string? Text { get; set; }
    }
}

/// <summary>A recording in the user's Pocket account.</summary>
public sealed class PocketRecording
{
    public required string Id { get; init; }

    public required string Title { get; init; }
}

/// <summary>A recording with its transcript segments (empty until Pocket has transcribed it).</summary>
public sealed class PocketRecordingDetails
{
    public required PocketRecording Recording { get; init; }

    public required IReadOnlyList<PocketTranscriptSegment> Transcript { get; init; }
}

/// <summary>One spoken segment of a transcript.</summary>
public sealed class PocketTranscriptSegment
{
    public string Speaker { get; init; } = string.Empty;

    public required string Text { get; init; }
}
