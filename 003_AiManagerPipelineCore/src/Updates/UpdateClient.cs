namespace AiManagerPipeline.Core.Updates;

// SKELETON: issue 6 writes the client.
public sealed class UpdateClient : IDisposable
{
    public UpdateClient(string serverUrl, HttpMessageHandler? handler = null)
    {
    }

    public Task<UpdateCheckResult> CheckAsync(string channel, string currentVersion, CancellationToken cancellationToken = default) =>
        throw new NotImplementedException();

    public void Dispose()
    {
    }
}
