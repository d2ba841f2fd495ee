namespace AiManagerPipeline.Core.Licensing;

// SKELETON: issue 6 writes the client.
public sealed class LicenseClient : IDisposable
{
    public LicenseClient(string serverUrl)
    {
    }

    public Task<LicenseStatusResult> ActivateAsync(string key, string machineId, string deviceName, CancellationToken cancellationToken = default) =>
        throw new NotImplementedException();

    public void Dispose()
    {
    }
}
