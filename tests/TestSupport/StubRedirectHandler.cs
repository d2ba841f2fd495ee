namespace AiManagerPipeline.Tests.TestSupport;

/// <summary>
/// Sends every request to the stand-in: rewrites the request's scheme, host and port to a base URL
/// and keeps its path and query, so clients with a fixed address (api.github.com) reach it.
/// </summary>
public sealed class StubRedirectHandler : DelegatingHandler
{
    private readonly Uri _baseUri;

    public StubRedirectHandler(string baseUrl)
        : base(new HttpClientHandler())
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(baseUrl);
        _baseUri = new Uri(baseUrl);
    }

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request.RequestUri);
        request.RequestUri = new UriBuilder(request.RequestUri)
        {
            Scheme = _baseUri.Scheme,
            Host = _baseUri.Host,
            Port = _baseUri.Port,
        }.Uri;
        return base.SendAsync(request, cancellationToken);
    }
}
