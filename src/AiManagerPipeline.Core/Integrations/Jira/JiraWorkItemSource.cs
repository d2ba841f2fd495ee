/*
 * Fetches and searches Jira issues through REST API v3 with basic auth built from the account
 * email and API token, turning each response into a WorkItem. GetAsync upper-cases the key and
 * SearchAsync builds a JQL query from the text; both pass through SendAsync, which checks
 * IsConfigured, builds the absolute URL from the trimmed site address and leaves status handling
 * to ConnectorHttp. ToWorkItem flattens the description tree with the recursive AppendText and
 * maps issue type names to WorkItemType.
 */
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using AiManagerPipeline.Core.Settings;

namespace AiManagerPipeline.Core.Integrations.Jira;

/// <summary>
/// Jira Cloud connector: fetches an issue by key and searches issues by text through the REST API
/// v3, signing in with the account's email and API token (basic auth).
/// </summary>
public sealed class JiraWorkItemSource : IWorkItemSource
{
    /// <summary>
    /// Sent on both get and search, so both return the fields ToWorkItem reads.
    /// </summary>
    private const string Fields = "summary,description,issuetype,status,labels";

    private readonly AppSettings _settings;
    /// <summary>
    /// With no handler this is ConnectorHttp's shared client; with one, a new client that leaves
    /// the handler undisposed.
    /// </summary>
    private readonly HttpClient _http;

    public JiraWorkItemSource(AppSettings settings, HttpMessageHandler? handler = null)
    {
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        _http = ConnectorHttp.ClientFor(handler);
    }

    public WorkItemSourceDescriptor Descriptor { get; } = new()
    {
        Id = "jira",
        DisplayName = "Jira",
        Description = "Jira Cloud issues: stories, tasks, epics and bugs.",
        IdentifierLabel = "Issue key (e.g. PROJ-12)",
        ConfigurationHint = "Settings → Ticket systems & integrations → Jira",
        SupportsSearch = true,
    };

    /// <summary>
    /// All three settings must be non-blank, otherwise SendAsync throws before anything is sent.
    /// </summary>
    public bool IsConfigured =>
        !string.IsNullOrWhiteSpace(_settings.JiraBaseUrl)
        && !string.IsNullOrWhiteSpace(_settings.JiraEmail)
        && !string.IsNullOrWhiteSpace(_settings.JiraApiToken);

    public async Task<WorkItem> GetAsync(string id, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(id);
        // "proj-12" becomes "PROJ-12", then it is escaped for the URL path.
        var key = id.Trim().ToUpperInvariant();
        var issue = await SendAsync($"rest/api/3/issue/{Uri.EscapeDataString(key)}?fields={Fields}", $"Jira issue {key} was not found.", cancellationToken)
            .ConfigureAwait(false);
        return ToWorkItem(issue);
    }

    public async Task<IReadOnlyList<WorkItem>> SearchAsync(WorkItemQuery query, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(query);
        // The search endpoint only takes bounded JQL, so a blank search lists the recently updated issues.
        var text = query.Text.Trim();
        // Backslashes are doubled before quotes are escaped, so the backslashes added for quotes
        // stay single: fix "save" becomes text ~ "fix \"save\"" ORDER BY updated DESC.
        var jql = text.Length == 0
            ? "updated >= -30d ORDER BY updated DESC"
            : $"text ~ \"{text.Replace("\\", "\\\\").Replace("\"", "\\\"")}\" ORDER BY updated DESC";
        // The limit has a floor of 1 but no ceiling here, and the whole JQL is URL-escaped.
        var result = await SendAsync(
            $"rest/api/3/search/jql?jql={Uri.EscapeDataString(jql)}&maxResults={Math.Max(1, query.Limit)}&fields={Fields}",
            "Jira search endpoint was not found.",
            cancellationToken).ConfigureAwait(false);
        // A missing "issues" array gives an empty list; entries that are not objects are skipped.
        return (result["issues"] as JsonArray ?? []).OfType<JsonObject>().Select(ToWorkItem).ToList();
    }

    private async Task<JsonNode> SendAsync(string relativeUrl, string notFoundMessage, CancellationToken cancellationToken)
    {
        if (!IsConfigured)
        {
            throw new InvalidOperationException("Jira is not configured: set the site URL, email and API token in Settings.");
        }

        // BaseUrl has no trailing slash and the relative URL no leading one, so exactly one slash
        // joins them; a site address that is not absolute makes new Uri throw UriFormatException.
        using var request = new HttpRequestMessage(HttpMethod.Get, new Uri(BaseUrl + "/" + relativeUrl));
        // Basic auth is "email:token", both trimmed, encoded as UTF-8 and then Base64.
        var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{_settings.JiraEmail.Trim()}:{_settings.JiraApiToken.Trim()}"));
        request.Headers.Authorization = new AuthenticationHeaderValue("Basic", credentials);
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        return await ConnectorHttp.SendAsync(_http, request, "Jira", "Jira rejected the credentials", notFoundMessage, cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Also builds the browse link in ToWorkItem, so both use the same trimmed site address.
    /// </summary>
    private string BaseUrl => _settings.JiraBaseUrl.Trim().TrimEnd('/');

    private WorkItem ToWorkItem(JsonNode issue)
    {
        // An issue without a key throws, which fails the whole search rather than dropping that
        // issue.
        var key = (string?)issue["key"] ?? throw new HttpRequestException("Jira returned an issue without a key.");
        // "fields" may be absent, so every read through it is null-conditional and the title falls
        // back to the key.
        var fields = issue["fields"];
        var description = new StringBuilder();
        // Trimmed afterwards to drop the newline the last paragraph leaves.
        AppendText(fields?["description"], description);
        return new WorkItem
        {
            SourceId = Descriptor.Id,
            Id = key,
            Title = (string?)fields?["summary"] ?? key,
            Description = description.ToString().Trim(),
            Url = $"{BaseUrl}/browse/{key}",
            Type = MapType((string?)fields?["issuetype"]?["name"]),
            Status = (string?)fields?["status"]?["name"],
            Labels = (fields?["labels"] as JsonArray ?? []).Select(l => (string?)l).OfType<string>().ToList(),
        };
    }

    // Sub-tasks read as tasks; custom types and a missing type stay Unknown.
    private static WorkItemType MapType(string? issueType) => issueType?.Trim().ToLowerInvariant() switch
    {
        "bug" => WorkItemType.Bug,
        "story" => WorkItemType.Story,
        "epic" => WorkItemType.Epic,
        "feature" or "new feature" or "improvement" => WorkItemType.Feature,
        "task" or "sub-task" or "subtask" => WorkItemType.Task,
        _ => WorkItemType.Unknown,
    };

    // API v3 returns the description as an Atlassian Document Format tree: keep its text nodes,
    // one line per paragraph, heading or list item.
    private static void AppendText(JsonNode? node, StringBuilder sb)
    {
        // A description that is a plain JSON string is taken as it is.
        if (node is JsonValue value && value.TryGetValue<string>(out var plain))
        {
            sb.Append(plain);
            return;
        }

        // Arrays, numbers and nulls add nothing.
        if (node is not JsonObject obj)
        {
            return;
        }

        var type = (string?)obj["type"];
        if (type == "text")
        {
            sb.Append((string?)obj["text"]);
        }
        else if (type == "hardBreak")
        {
            sb.AppendLine();
        }

        // The marker comes before the children, so it precedes the item's paragraph, which ends
        // the line; nested items get no indent.
        if (type == "listItem")
        {
            sb.Append("- ");
        }

        // Children are visited depth first in document order.
        foreach (var child in obj["content"] as JsonArray ?? [])
        {
            AppendText(child, sb);
        }

        // A bullet list with paragraphs "a" and "b" yields "- a\n- b\n".
        if (type is "paragraph" or "heading" or "codeBlock")
        {
            sb.AppendLine();
        }
    }
}
