/*
 * Turns an issue identifier or search text into a GitHub REST call and maps the returned issue
 * JSON to a WorkItem. GetAsync parses the identifier into repository and number, falling back to
 * the default repository from settings, while SearchAsync confines the search query to that
 * repository. Both go through the private SendAsync, which refuses to send without a token and
 * adds the bearer header, and through ToWorkItem, which marks an issue as a bug when it carries a
 * "bug" label in any letter case.
 */
using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using AiManagerPipeline.Core.Settings;

namespace AiManagerPipeline.Core.Integrations.GitHub;

/// <summary>
/// GitHub Issues connector: fetches an issue by number (resolved against the default repository)
/// or by <c>owner/repo#number</c>, and searches the default repository's issues, with the GitHub
/// token from the Settings page.
/// </summary>
public sealed class GitHubIssuesWorkItemSource : IWorkItemSource
{
    private const string ApiBase = "https://api.github.com";

    private readonly AppSettings _settings;
    /// <summary>
    /// With no handler this is ConnectorHttp's shared client; with one, a new client that leaves
    /// the handler undisposed.
    /// </summary>
    private readonly HttpClient _http;

    public GitHubIssuesWorkItemSource(AppSettings settings, HttpMessageHandler? handler = null)
    {
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        _http = ConnectorHttp.ClientFor(handler);
    }

    public WorkItemSourceDescriptor Descriptor { get; } = new()
    {
        Id = "github-issues",
        DisplayName = "GitHub Issues",
        Description = "Issues of a GitHub repository; a \"bug\" label marks a bug.",
        IdentifierLabel = "Issue number or owner/repo#number",
        ConfigurationHint = "Settings → GitHub token and Ticket systems & integrations → GitHub Issues repository",
        SupportsSearch = true,
    };

    public bool IsConfigured => !string.IsNullOrWhiteSpace(_settings.GitHubToken);

    /// <summary>
    /// Spaces and slashes at both ends are trimmed, so "/octo/app/" becomes "octo/app"; it is empty
    /// when no repository is set.
    /// </summary>
    private string DefaultRepository => _settings.GitHubIssuesRepository.Trim().Trim('/');

    public async Task<WorkItem> GetAsync(string id, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(id);
        var (repository, number) = ParseIdentifier(id.Trim());
        var issue = await SendAsync(
            $"{ApiBase}/repos/{repository}/issues/{number}",
            $"GitHub issue {repository}#{number} was not found.",
            cancellationToken).ConfigureAwait(false);
        // The parsed repository is passed on so the item id reads "octo/app#42" whichever form was
        // entered.
        return ToWorkItem(issue, repository);
    }

    public async Task<IReadOnlyList<WorkItem>> SearchAsync(WorkItemQuery query, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(query);
        // Without a repository the search would cover all of GitHub.
        if (DefaultRepository.Length == 0)
        {
            throw new InvalidOperationException("Set the GitHub Issues repository (owner/repo) in Settings to search its issues.");
        }

        // Text "crash" with repository "octo/app" gives "crash repo:octo/app is:issue"; blank text
        // gives "repo:octo/app is:issue" once the leading space is trimmed.
        var q = $"{query.Text.Trim()} repo:{DefaultRepository} is:issue".TrimStart();
        // The limit is clamped, so 0 asks for 1 result and 500 for 100; a 404 here is blamed on
        // the repository.
        var result = await SendAsync(
            $"{ApiBase}/search/issues?q={Uri.EscapeDataString(q)}&per_page={Math.Clamp(query.Limit, 1, 100)}",
            $"GitHub repository {DefaultRepository} was not found.",
            cancellationToken).ConfigureAwait(false);
        // A missing "items" array gives an empty list, and entries that are not objects are
        // skipped.
        return (result["items"] as JsonArray ?? []).OfType<JsonObject>().Select(i => ToWorkItem(i, DefaultRepository)).ToList();
    }

    // "42" or "#42" uses the default repository; "owner/repo#42" names its own.
    private (string Repository, int Number) ParseIdentifier(string id)
    {
        // "#42" gives 0 and "42" gives -1, so both fall back to the default repository;
        // "octo/app#7" gives 8, naming "octo/app".
        var hash = id.LastIndexOf('#');
        var repository = hash > 0 ? id[..hash].Trim().Trim('/') : DefaultRepository;
        // Only a positive number passes, so "#0", "#-3" and "octo/app#x" all throw.
        if (!int.TryParse(id[(hash + 1)..].Trim(), out var number) || number <= 0)
        {
            throw new InvalidOperationException($"'{id}' is not an issue number or owner/repo#number.");
        }

        // Exactly two non-empty parts are required; "octo", "a/b/c" and "a//b" all fail.
        if (repository.Split('/') is not [{ Length: > 0 }, { Length: > 0 }])
        {
            throw new InvalidOperationException(hash > 0
                ? $"'{repository}' is not an owner/repo name."
                : "Set the GitHub Issues repository in Settings, or enter owner/repo#number.");
        }

        return (repository, number);
    }

    private async Task<JsonNode> SendAsync(string url, string notFoundMessage, CancellationToken cancellationToken)
    {
        // Runs before any request; SearchAsync checks the repository first, so a search with
        // neither set reports the repository.
        if (!IsConfigured)
        {
            throw new InvalidOperationException("GitHub Issues is not configured: set a GitHub token in Settings (or Use GitHub CLI).");
        }

        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _settings.GitHubToken.Trim());
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/vnd.github+json"));
        // GitHub's API rejects requests that carry no User-Agent header.
        request.Headers.UserAgent.ParseAdd("AiManagerPipeline/1.0");
        // A 404 throws notFoundMessage as InvalidOperationException; 401 or 403 throws "GitHub
        // rejected the token (401)." and the like.
        return await ConnectorHttp.SendAsync(_http, request, "GitHub", "GitHub rejected the token", notFoundMessage, cancellationToken)
            .ConfigureAwait(false);
    }

    private WorkItem ToWorkItem(JsonNode issue, string repository)
    {
        // An issue without a number throws, which fails the whole search rather than dropping that
        // issue.
        var number = (int?)issue["number"] ?? throw new HttpRequestException("GitHub returned an issue without a number.");
        // Labels whose name is missing or null are dropped; a missing title falls back to "#42".
        var labels = (issue["labels"] as JsonArray ?? []).Select(l => (string?)l?["name"]).OfType<string>().ToList();
        return new WorkItem
        {
            SourceId = Descriptor.Id,
            Id = $"{repository}#{number}",
            Title = (string?)issue["title"] ?? $"#{number}",
            Description = (string?)issue["body"] ?? string.Empty,
            Url = (string?)issue["html_url"] ?? string.Empty,
            Type = labels.Contains("bug", StringComparer.OrdinalIgnoreCase) ? WorkItemType.Bug : WorkItemType.Feature,
            Status = (string?)issue["state"],
            Labels = labels,
        };
    }
}
