/*
 * Runs the Jira, GitHub Issues and Wiz work-item sources against the in-process StubServer, which
 * is started before each test and disposed after it along with the workspace folder. Each
 * happy-path test fetches or searches for an item, checks the mapped fields, then imports the item
 * through ProjectWorkflowService in its default mode and reads the resulting PRD or bug-spec file.
 * A theory covers not-found, rejected credentials and missing configuration for each source and
 * checks the message returned. Jira and Wiz reach the stub by URL, while GitHub's requests are
 * rerouted by StubRedirectHandler.
 */
using AiManagerPipeline.Core;
using AiManagerPipeline.Core.Integrations;
using AiManagerPipeline.Core.Models;
using AiManagerPipeline.Core.Settings;
using AiManagerPipeline.Stubs;
using AiManagerPipeline.Tests.TestSupport;
using Microsoft.AspNetCore.Builder;

namespace AiManagerPipeline.Tests.Integrations;

public sealed class IntegrationTests : IAsyncLifetime
{
    /// <summary>
    /// The workspace is unique per test instance and is deleted in DisposeAsync only if something
    /// created it.
    /// </summary>
    private readonly string _workspace = Path.Combine(Path.GetTempPath(), "aimp-integrations-" + Guid.NewGuid().ToString("N"));
    private WebApplication? _app;
    private string _baseUrl = string.Empty;

    /// <summary>
    /// The stub's base URL is known only once it has started, and Settings builds every address
    /// from it.
    /// </summary>
    public async Task InitializeAsync() => (_app, _baseUrl) = await StubServer.StartAsync();

    public async Task DisposeAsync()
    {
        // _app is always set here, because xUnit runs InitializeAsync before any test.
        await _app!.DisposeAsync();
        if (Directory.Exists(_workspace))
        {
            Directory.Delete(_workspace, recursive: true);
        }
    }

    [Fact]
    public async Task Jira_story_is_fetched_and_imported_as_a_prd()
    {
        var workflow = new ProjectWorkflowService(Settings());
        var project = workflow.CreateProject("Voice notes", "blank");

        // The lowercase key comes back as PROJ-1, so the lookup does not depend on case.
        var item = await workflow.Integrations.Create("jira")!.GetAsync("proj-1");
        Assert.Equal(("PROJ-1", WorkItemType.Story, "To Do", WorkItemImportMode.Prd), (item.Id, item.Type, item.Status, item.DefaultMode));
        Assert.Contains("speaker names and timestamps", item.Description);
        Assert.Equal(["export", "sharing"], item.Labels);

        // A story defaults to PRD mode, which writes prd.md and makes the item's text the
        // project's transcript.
        var result = workflow.ImportWorkItem(project, item, item.DefaultMode);

        Assert.Equal(WorkItemImportMode.Prd, result.Mode);
        var prd = project.ArtifactPath(ArtifactKind.Prd);
        Assert.Equal("prd.md", Path.GetFileName(prd));
        Assert.True(File.Exists(prd));
        Assert.Contains("Voice notes export to shared team folder", workflow.LoadTranscript(project)!.RawText);
    }

    [Fact]
    public async Task GitHub_bug_is_found_by_search_and_imported_as_a_bug_spec()
    {
        // Only this source gets the redirecting handler. The import needs no network, so the
        // workflow is built without it.
        using var handler = new StubRedirectHandler(_baseUrl);
        var workflow = new ProjectWorkflowService(Settings());
        var project = workflow.CreateProject("Transcripts", "blank");
        var source = new IntegrationCatalog(Settings(), handler).Create("github-issues")!;

        // A text search finds exactly one bug, while an empty query lists everything, including
        // two features.
        var item = Assert.Single(await source.SearchAsync(new WorkItemQuery { Text = "last paragraph" }));
        Assert.Equal(("acme/voice-app#7", WorkItemType.Bug, WorkItemImportMode.BugSpec), (item.Id, item.Type, item.DefaultMode));
        Assert.Equal(2, (await source.SearchAsync(new WorkItemQuery())).Count(i => i.Type == WorkItemType.Feature));

        var result = workflow.ImportWorkItem(project, item, item.DefaultMode);

        Assert.Equal(WorkItemImportMode.BugSpec, result.Mode);
        // The file name puts the bug-spec- prefix before the item id, with its slash and hash
        // turned into hyphens.
        var spec = File.ReadAllText(Path.Combine(project.DocsPath, "bug-spec-acme-voice-app-7.md"));
        // The spec has numbered steps, Expected and Actual lines, and the item's URL.
        Assert.Contains("1. Paste a transcript without a trailing newline", spec);
        Assert.Contains("- Expected: the whole text is saved", spec);
        Assert.Contains("- Actual: the last paragraph is missing", spec);
        Assert.Contains(item.Url, spec);
    }

    [Fact]
    public async Task Wiz_finding_is_searched_fetched_and_imported_as_a_remediation_spec()
    {
        var workflow = new ProjectWorkflowService(Settings());
        var project = workflow.CreateProject("Cloud hardening", "blank");
        var source = workflow.Integrations.Create("wiz")!;

        // The search text matches one finding, and a different one is then fetched by id.
        Assert.Equal("wiz-issue-1002", Assert.Single(await source.SearchAsync(new WorkItemQuery { Text = "ssh internet" })).Id);
        var item = await source.GetAsync("wiz-issue-1001");
        Assert.Equal(("Storage bucket allows public read access on voice-recordings-prod", WorkItemImportMode.BugSpec), (item.Title, item.DefaultMode));
        Assert.Equal(["HIGH", "GCP"], item.Labels);

        workflow.ImportWorkItem(project, item, item.DefaultMode);

        // BugSpecGenerator.FileName gives the name, so the test follows whatever naming the
        // generator uses.
        var spec = File.ReadAllText(Path.Combine(project.DocsPath, BugSpecGenerator.FileName(item)));
        Assert.Contains("- Severity: HIGH", spec);
        // The resource's name comes first, followed by its type, kind, cloud, region and project
        // in parentheses.
        Assert.Contains("- Affected resource: voice-recordings-prod (BUCKET, storage#bucket, GCP, europe-west3, voice-prod)", spec);
        Assert.Contains("- Expected: Remove the allUsers and allAuthenticatedUsers bindings", spec);
    }

    [Theory]
    [InlineData("jira", "PROJ-99", "unknown", "Jira issue PROJ-99 was not found.")]
    [InlineData("github-issues", "acme/voice-app#99", "unknown", "GitHub issue acme/voice-app#99 was not found.")]
    [InlineData("wiz", "wiz-issue-9", "unknown", "Wiz issue wiz-issue-9 was not found.")]
    [InlineData("jira", "PROJ-1", "bad credentials", "Jira rejected the credentials (401).")]
    [InlineData("github-issues", "7", "bad credentials", "GitHub rejected the token (401).")]
    [InlineData("wiz", "wiz-issue-1001", "bad credentials", "Wiz rejected the client credentials (401).")]
    [InlineData("jira", "PROJ-1", "not configured", "Jira is not configured")]
    [InlineData("github-issues", "7", "not configured", "GitHub Issues is not configured")]
    [InlineData("wiz", "wiz-issue-1001", "not configured", "Wiz is not configured")]
    public async Task Failures_come_back_as_errors_the_page_shows(string sourceId, string id, string failure, string message)
    {
        // The credential fields of all three sources are overridden together, so one set of
        // overrides serves whichever source the row names.
        var settings = Settings();
        // Wrong secrets still count as configured, while empty ones make IsConfigured false.
        if (failure == "bad credentials")
        {
            (settings.JiraApiToken, settings.GitHubToken, settings.WizClientSecret) = ("wrong", "wrong", "wrong");
        }
        else if (failure == "not configured")
        {
            (settings.JiraApiToken, settings.GitHubToken, settings.WizClientSecret) = ("", "", "");
        }

        using var handler = new StubRedirectHandler(_baseUrl);
        var source = new IntegrationCatalog(settings, handler).Create(sourceId)!;

        Assert.Equal(failure != "not configured", source.IsConfigured);
        var error = await Assert.ThrowsAnyAsync<Exception>(() => source.GetAsync(id));
        // IsType wants the exact type: a 401 surfaces as HttpRequestException, while an unknown id
        // or missing configuration surfaces as InvalidOperationException.
        Assert.IsType(failure == "bad credentials" ? typeof(HttpRequestException) : typeof(InvalidOperationException), error);
        // StartsWith allows the message to go on after the expected text.
        Assert.StartsWith(message, error.Message);
    }

    // Jira and Wiz take their addresses from the settings; GitHub's fixed one goes through the handler.
    private AppSettings Settings() => new()
    {
        WorkspacePath = _workspace,
        JiraBaseUrl = _baseUrl + "/jira",
        JiraEmail = "pm@example.com",
        JiraApiToken = "jira-token-pm",
        GitHubToken = "ghp_standin_octo_pm",
        GitHubIssuesRepository = "acme/voice-app",
        WizApiUrl = _baseUrl + "/wiz/graphql",
        WizAuthUrl = _baseUrl + "/wiz/oauth/token",
        WizClientId = "wiz-client-standin",
        WizClientSecret = "wiz-secret-standin",
    };
}
