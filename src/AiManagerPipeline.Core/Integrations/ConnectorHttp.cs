using System.Net;
using System.Text.Json.Nodes;

namespace AiManagerPipeline.Core.Integrations;

/// <summary>
/// HTTP the ticket connectors share: the client they send through and one send that turns the
/// service's answer into JSON or into the error the Integrations page shows.
/// </summary>
internal static class ConnectorHttp
{
    // One client for all connectors without a handler, so a fresh connector per call opens no new sockets.
    private static readonly HttpClient SharedHttp = new();

    public static HttpClient ClientFor(HttpMessageHandler? handler) =>
        handler is null ? SharedHttp : new HttpClient(handler, disposeHandler: false);

    // A 404 throws notFoundMessage when the caller gives one; 401/403 throw "<rejectedMessage> (status).";
    // any other failure "<service> returned <status>.".
    public static async Task<JsonNode> SendAsync(
        HttpClient http,
        HttpRequestMessage request,
        string service,
        string rejectedMessage,
        string? notFoundMessage,
        CancellationToken cancellationToken)
    {
        using var response = await http.SendAsync(request, cancellationToken).ConfigureAwait(false);
        if (notFoundMessage is not null && response.StatusCode == HttpStatusCode.NotFound)
        {
            throw new InvalidOperationException(notFoundMessage);
        }

        if (response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
        {
            throw new HttpRequestException($"{rejectedMessage} ({(int)response.StatusCode}).", null, response.StatusCode);
        }

        if (!response.IsSuccessStatusCode)
        {
            throw new HttpRequestException($"{service} returned {(int)response.StatusCode}.", null, response.StatusCode);
        }

        var body = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        return JsonNode.Parse(body) ?? throw new HttpRequestException($"{service} returned an empty response.");
    }
}
