/*
 * Turns cloud security issues read from the Wiz GraphQL API into bug-type WorkItem values.
 * GetAsync and SearchAsync each build a filter object, and QueryIssuesAsync first gets a bearer
 * token from RequestTokenAsync using client credentials. It then posts the shared issues query
 * with that filter and a page size, and maps each returned node through ToWorkItem. Both requests
 * go through SendAsync, which asks for JSON and hands off to ConnectorHttp with the client created
 * in the constructor. The token is not kept between calls, so each query makes two requests.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json.Nodes;
using AiManagerPipeline.Core.Settings;

namespace AiManagerPipeline.Core.Integrations.Wiz;

/// <summary>
/// Wiz connector: signs in with a service account (client credentials), then reads security issues
/// through the GraphQL API. Every issue imports as a remediation spec, so it maps to a bug.
/// </summary>
public sealed class WizWorkItemSource : IWorkItemSource
{
    /// <summary>
    /// Used whenever WizAuthUrl is blank or whitespace.
    /// </summary>
    private const string DefaultAuthUrl = "https://auth.app.wiz.io/oauth/token";

    // Fetch and search share one query; only the filter differs.
    private const string IssuesQuery =
        """
        query Issues($filterBy: IssueFilters, $first: Int) {
          issuesV2(filterBy: $filterBy, first: $first) {
            nodes {
              id
              status
              severity
              createdAt
              sourceRule {
                __typename
                ... on Control { id name description resolutionRecommendation }
                ... on CloudConfigurationRule { id name description remediationInstructions }
                ... on CloudEventRule { id name description }
              }
              entitySnapshot { id type name nativeType cloudPlatform region subscriptionName }
            }
          }
        }
        """;

    private readonly AppSettings _settings;
    private readonly HttpClient _http;

    public WizWorkItemSource(AppSettings settings, HttpMessageHandler? handler = null)
    {
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        // One client serves the token and query requests of every call on this instance.
        _http = ConnectorHttp.ClientFor(handler);
    }

    /// <summary>
    /// Its Id becomes the SourceId of every WorkItem that ToWorkItem builds.
    /// </summary>
    public WorkItemSourceDescriptor Descriptor { get; } = new()
    {
        Id = "wiz",
        DisplayName = "Wiz",
        Description = "Wiz cloud security issues, imported as remediation specs.",
        IdentifierLabel = "Issue id",
        ConfigurationHint = "Settings → Ticket systems & integrations → Wiz",
        SupportsSearch = true,
    };

    /// <summary>
    /// The auth URL is not required here because RequestTokenAsync falls back to DefaultAuthUrl.
    /// </summary>
    public bool IsConfigured =>
        !string.IsNullOrWhiteSpace(_settings.WizApiUrl)
        && !string.IsNullOrWhiteSpace(_settings.WizClientId)
        && !string.IsNullOrWhiteSpace(_settings.WizClientSecret);

    public async Task<WorkItem> GetAsync(string id, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(id);
        // Filtering on the trimmed id with a page size of 1 returns at most one node, and an
        // unknown id gives an empty list that the next line turns into InvalidOperationException.
        var nodes = await QueryIssuesAsync(new JsonObject { ["id"] = id.Trim() }, 1, cancellationToken).ConfigureAwait(false);
        return nodes.FirstOrDefault() ?? throw new InvalidOperationException($"Wiz issue {id.Trim()} was not found.");
    }

    public Task<IReadOnlyList<WorkItem>> SearchAsync(WorkItemQuery query, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(query);
        // With blank search text the filter stays an empty object, so the query is limited only by
        // the page size.
        var filter = new JsonObject();
        if (!string.IsNullOrWhiteSpace(query.Text))
        {
            filter["search"] = query.Text.Trim();
        }

        // The page size is kept at least 1: a Limit of 0 or -5 becomes 1, while the default 25
        // stays 25.
        return QueryIssuesAsync(filter, Math.Max(1, query.Limit), cancellationToken);
    }

    private async Task<IReadOnlyList<WorkItem>> QueryIssuesAsync(JsonObject filterBy, int first, CancellationToken cancellationToken)
    {
        // This check runs before any request, so a missing setting fails without contacting the
        // server.
        if (!IsConfigured)
        {
            throw new InvalidOperationException("Wiz is not configured: set the API endpoint, client id and client secret in Settings.");
        }

        // A token is requested again on every query.
        var token = await RequestTokenAsync(cancellationToken).ConfigureAwait(false);
        using var request = new HttpRequestMessage(HttpMethod.Post, _settings.WizApiUrl.Trim())
        {
            Content = JsonContent.Create(new JsonObject
            {
                ["query"] = IssuesQuery,
                ["variables"] = new JsonObject { ["filterBy"] = filterBy, ["first"] = first },
            }),
        };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        var result = await SendAsync(request, "Wiz rejected the access token", cancellationToken).ConfigureAwait(false);
        // GraphQL reports failures in an errors array beside an HTTP 200.
        if (result["errors"] is JsonArray { Count: > 0 } errors)
        {
            // Only the first error's message is reported, and an error without a message reads as
            // "unknown error".
            throw new HttpRequestException("Wiz query failed: " + ((string?)errors[0]?["message"] ?? "unknown error") + ".");
        }

        // If data, issuesV2 or nodes is absent, the result is an empty list rather than an
        // exception, and OfType skips any entry that is not an object.
        var nodes = result["data"]?["issuesV2"]?["nodes"] as JsonArray ?? [];
        return nodes.OfType<JsonObject>().Select(ToWorkItem).ToList();
    }

    private async Task<string> RequestTokenAsync(CancellationToken cancellationToken)
    {
        var authUrl = string.IsNullOrWhiteSpace(_settings.WizAuthUrl) ? DefaultAuthUrl : _settings.WizAuthUrl.Trim();
        using var request = new HttpRequestMessage(HttpMethod.Post, authUrl)
        {
            Content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "client_credentials",
                ["audience"] = "wiz-api",
                ["client_id"] = _settings.WizClientId.Trim(),
                ["client_secret"] = _settings.WizClientSecret.Trim(),
            }),
        };
        var result = await SendAsync(request, "Wiz rejected the client credentials", cancellationToken).ConfigureAwait(false);
        // A missing or empty access_token throws here, so no query is ever sent with an empty
        // bearer token.
        return (string?)result["access_token"] is { Length: > 0 } token
            ? token
            : throw new HttpRequestException("Wiz returned no access token.");
    }

    // No not-found message: a missing issue comes back as an empty node list, not a 404.
    private Task<JsonNode> SendAsync(HttpRequestMessage request, string rejectedMessage, CancellationToken cancellationToken)
    {
        // The header is added here, so the token request and the query both ask for JSON.
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        return ConnectorHttp.SendAsync(_http, request, "Wiz", rejectedMessage, null, cancellationToken);
    }

    // The text carries what a remediation spec needs: the finding, its severity, the affected
    // resource and how to fix it.
    private WorkItem ToWorkItem(JsonObject issue)
    {
        // The id is the only field a node must have; every other field falls back to a default or
        // is left out.
        var id = (string?)issue["id"] ?? throw new HttpRequestException("Wiz returned an issue without an id.");
        var rule = issue["sourceRule"];
        var entity = issue["entitySnapshot"];
        var finding = (string?)rule?["name"] ?? "Security finding";
        var resource = (string?)entity?["name"] ?? string.Empty;
        var severity = (string?)issue["severity"] ?? string.Empty;
        var platform = (string?)entity?["cloudPlatform"] ?? string.Empty;
        // Going by the query's fragments, a Control rule supplies resolutionRecommendation and a
        // CloudConfigurationRule supplies remediationInstructions. A CloudEventRule has neither,
        // so remediation stays null and the Remediation section is omitted.
        var remediation = (string?)rule?["resolutionRecommendation"] ?? (string?)rule?["remediationInstructions"];

        var text = new StringBuilder();
        text.AppendLine($"Finding: {finding}");
        text.AppendLine($"Severity: {severity}");
        // Blank parts are dropped: type "Bucket", region "eu-west-1" and every other part null
        // give "Bucket, eu-west-1", and the parentheses are omitted when nothing is left.
        var location = string.Join(", ", new[] { (string?)entity?["type"], (string?)entity?["nativeType"], platform, (string?)entity?["region"], (string?)entity?["subscriptionName"] }
            .Where(s => !string.IsNullOrWhiteSpace(s)));
        text.AppendLine($"Affected resource: {resource}" + (location.Length > 0 ? $" ({location})" : string.Empty));
        // The description is separated from the header lines by a blank line, and Trim later
        // removes the trailing newline.
        if ((string?)rule?["description"] is { Length: > 0 } description)
        {
            text.AppendLine().AppendLine(description);
        }

        if (!string.IsNullOrWhiteSpace(remediation))
        {
            text.AppendLine().AppendLine("Remediation: " + remediation);
        }

        // For example, finding "Public bucket" on resource "logs" gets the title "Public bucket on
        // logs", and with no resource name the title is just the finding.
        return new WorkItem
        {
            SourceId = Descriptor.Id,
            Id = id,
            Title = resource.Length > 0 ? $"{finding} on {resource}" : finding,
            Description = text.ToString().Trim(),
            Type = WorkItemType.Bug,
            Status = (string?)issue["status"],
            Labels = new[] { severity, platform }.Where(s => s.Length > 0).ToList(),
        };
    }
}
