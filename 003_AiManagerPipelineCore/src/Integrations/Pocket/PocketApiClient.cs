namespace AiManagerPipeline.Core.Integrations.Pocket;

// SKELETON: issue 5 writes the client.
public sealed class PocketApiClient : IDisposable
{
    public PocketApiClient(string apiKey, string baseUrl)
    {
    }

    public bool IsConfigured => throw new NotImplementedException();

    public Task<IReadOnlyList<PocketRecording>> ListRecordingsAsync(int limit, CancellationToken cancellationToken = default) =>
        throw new NotImplementedException();

    public Task<PocketRecordingDetails> GetRecordingAsync(string id, bool includeTranscript, CancellationToken cancellationToken = default) =>
        throw new NotImplementedException();

    public void Dispose()
    {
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
