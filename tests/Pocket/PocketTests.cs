/*
 * Tests PocketViewModel against StubServer: loading recordings with an API key, importing the
 * ticked ones into a project, and a local webhook listener that checks an HMAC-SHA256 signature
 * and auto-imports into the project whose slug is in settings. NewPage gives each test a fresh
 * workspace, a project and a free loopback port for the listener. SendThroughStandIn asks the stub
 * to post a signed webhook to that listener. Tests that need no server point at port 9, so any
 * outbound fetch fails and would change the status.
 */
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using AiManagerPipeline.App.ViewModels;
using AiManagerPipeline.Core;
using AiManagerPipeline.Core.Models;
using AiManagerPipeline.Core.Settings;
using AiManagerPipeline.Stubs;
using AiManagerPipeline.Tests.TestSupport;

namespace AiManagerPipeline.Tests.Pocket;

public sealed class PocketTests
{
    // The stand-in's key and webhook secret (stubs/data/pocket.json).
    private const string ApiKey = "pk_standin_pocket_user";
    /// <summary>
    /// The same secret goes into settings and signs requests in the refusal theory, so only a
    /// different key fails verification.
    /// </summary>
    private const string Secret = "whsec_standin_pocket";

    [Fact]
    public async Task Loads_recordings_and_imports_the_ticked_ones_skipping_one_not_yet_transcribed()
    {
        var (app, baseUrl) = await StubServer.StartAsync();
        try
        {
            var (page, workflow, project) = NewPage(baseUrl);

            page.LoadRecordingsCommand.Execute(null);
            // Poll.Until returns whether the condition came true in time, and the status message
            // is the failure text if it did not.
            Assert.True(await Poll.Until(() => !page.IsBusy), page.StatusMessage);
            Assert.Equal("Loaded 3 recording(s). Tick the ones to import.", page.StatusMessage);
            Assert.Equal(["rec_idea_0314", "rec_standup_0312", "rec_customer_0310"], page.Recordings.Select(r => r.Recording.Id));

            // Ticking a row tells the bound Import button to check again.
            var requeried = 0;
            // The counter goes up once each time the command raises CanExecuteChanged.
            page.ImportSelectedCommand.CanExecuteChanged += (_, _) => requeried++;
            foreach (var item in page.Recordings)
            {
                item.IsSelected = true;
            }

            // Three ticks raise the event three times, once per row.
            Assert.Equal(3, requeried);
            page.ImportSelectedCommand.Execute(null);
            Assert.True(await Poll.Until(() => !page.IsBusy), page.StatusMessage);

            // All three were ticked; one recording had no ready transcript and was skipped.
            Assert.Equal("Imported 2 transcript(s); skipped 1 without a ready transcript.", page.StatusMessage);
            var text = workflow.LoadTranscript(project)!.RawText;
            Assert.Contains("## Checkout redesign kickoff", text);
            Assert.Contains("Jonas: Returning customers should get a one-tap checkout", text);
            Assert.Contains("Customer: Yes, as long as it includes the VAT number", text);
            // None of the skipped recording's content reached the transcript.
            Assert.DoesNotContain("offline mode", text);
        }
        finally
        {
            await app.DisposeAsync();
        }
    }

    [Theory]
    [InlineData("", "No Pocket API key configured. Add it in Settings first.")]
    [InlineData("pk_not_issued", "Could not load recordings: Pocket rejected the API key (401).")]
    public async Task Loading_without_a_valid_key_says_so(string key, string expected)
    {
        var (app, baseUrl) = await StubServer.StartAsync();
        try
        {
            // The change runs after the project is created and overrides the valid key.
            var (page, _, _) = NewPage(baseUrl, s => s.PocketApiKey = key);

            page.LoadRecordingsCommand.Execute(null);
            Assert.True(await Poll.Until(() => !page.IsBusy), page.StatusMessage);

            Assert.Equal(expected, page.StatusMessage);
            Assert.Empty(page.Recordings);
        }
        finally
        {
            await app.DisposeAsync();
        }
    }

    [Fact]
    public async Task A_signed_webhook_auto_imports_into_the_configured_project_and_stopping_frees_the_port()
    {
        var (app, baseUrl) = await StubServer.StartAsync();
        try
        {
            var (page, workflow, project) = NewPage(baseUrl);
            // Starting the webhook listens on the port from settings; the same command stops it
            // later.
            page.ToggleWebhookCommand.Execute(null);
            Assert.True(page.IsWebhookRunning);

            // The result is the status code the local listener returned to the stub's signed post.
            Assert.Equal(200, await SendThroughStandIn(baseUrl, "rec_customer_0310", page.WebhookEndpoint));
            Assert.True(await Poll.Until(() => page.StatusMessage.StartsWith("Auto-imported", StringComparison.Ordinal)), page.StatusMessage);

            Assert.Equal($"Auto-imported 'Customer call: invoice export' into '{project.Name}' via webhook.", page.StatusMessage);
            Assert.Contains("Lena: Would a monthly export button", workflow.LoadTranscript(project)!.RawText);

            page.ToggleWebhookCommand.Execute(null);
            Assert.False(page.IsWebhookRunning);
            // Binding the same loopback port again succeeds only once stopping has released it;
            // otherwise Start throws.
            var again = new TcpListener(IPAddress.Loopback, workflow.Settings.PocketWebhookPort);
            again.Start();
            again.Stop();
        }
        finally
        {
            await app.DisposeAsync();
        }
    }

    [Fact]
    public async Task A_webhook_for_an_unknown_auto_import_slug_imports_nothing()
    {
        var (app, baseUrl) = await StubServer.StartAsync();
        try
        {
            // The slug is overridden after the real project exists, so the webhook targets a
            // project that is not there.
            var (page, workflow, project) = NewPage(baseUrl, s => s.PocketAutoImportProjectSlug = "no-such-project");
            page.ToggleWebhookCommand.Execute(null);

            Assert.Equal(200, await SendThroughStandIn(baseUrl, "rec_standup_0312", page.WebhookEndpoint));
            Assert.True(await Poll.Until(() => page.StatusMessage.StartsWith("Auto-import ", StringComparison.Ordinal)), page.StatusMessage);

            Assert.Equal("Auto-import project 'no-such-project' not found. Check the slug in Settings.", page.StatusMessage);
            // The real project received nothing.
            Assert.Null(workflow.LoadTranscript(project));
            // The listener is stopped so its port is freed.
            page.ToggleWebhookCommand.Execute(null);
        }
        finally
        {
            await app.DisposeAsync();
        }
    }

    [Theory]
    [InlineData("not-the-secret", "/pocket/webhook", "transcription.completed", 401)]
    [InlineData(Secret, "/pocket/elsewhere", "transcription.completed", 404)]
    [InlineData(Secret, "/pocket/webhook", "summary.completed", 202)]
    public async Task Refused_or_other_webhooks_raise_nothing(string signWith, string path, string eventName, int expected)
    {
        // No stand-in: an event raised by mistake would fail its fetch and change the status.
        var (page, workflow, project) = NewPage("http://127.0.0.1:9");
        page.ToggleWebhookCommand.Execute(null);
        var listening = page.StatusMessage;
        // The triple-dollar raw string keeps JSON braces literal, while triple braces interpolate
        // the event name.
        var body = Encoding.UTF8.GetBytes($$$"""{"event":"{{{eventName}}}","recording":{"id":"rec_standup_0312","title":"Kickoff"}}""");
        // The request goes straight to the listener's port, with only the path varied.
        using var request = new HttpRequestMessage(HttpMethod.Post, $"http://localhost:{workflow.Settings.PocketWebhookPort}{path}")
        {
            Content = new ByteArrayContent(body),
        };
        // The signature is "sha256=" plus the lowercase hex HMAC-SHA256 of the exact body bytes. A
        // wrong key gets 401, a wrong path 404, and another event 202 without action.
        request.Headers.Add("X-Pocket-Signature", "sha256=" + Convert.ToHexStringLower(HMACSHA256.HashData(Encoding.UTF8.GetBytes(signWith), body)));

        using var http = new HttpClient();
        using var response = await http.SendAsync(request);
        // The pause gives any import started by mistake time to change the status before it is
        // compared.
        await Task.Delay(200);

        Assert.Equal(expected, (int)response.StatusCode);
        // The status must still be the message shown right after the listener started.
        Assert.Equal(listening, page.StatusMessage);
        Assert.Null(workflow.LoadTranscript(project));
        page.ToggleWebhookCommand.Execute(null);
    }

    private static (PocketViewModel Page, ProjectWorkflowService Workflow, Project Project) NewPage(string baseUrl, Action<AppSettings>? change = null)
    {
        var settings = new AppSettings
        {
            WorkspacePath = Path.Combine(Path.GetTempPath(), "pocket-tests-" + Guid.NewGuid().ToString("N")),
            PocketApiKey = ApiKey,
            PocketBaseUrl = baseUrl + "/pocket/api/v1",
            PocketWebhookSecret = Secret,
            PocketWebhookPort = FreePort(),
        };
        var workflow = new ProjectWorkflowService(settings);
        var project = workflow.CreateProject("Checkout Revamp", "blank");
        // The project's slug becomes the auto-import target before the change runs, so a test can
        // override it.
        settings.PocketAutoImportProjectSlug = project.Slug;
        change?.Invoke(settings);
        return (new PocketViewModel(workflow), workflow, project);
    }

    private static async Task<int> SendThroughStandIn(string baseUrl, string recordingId, string url)
    {
        using var http = new HttpClient();
        using var response = await http.PostAsJsonAsync(baseUrl + "/pocket-stub/send-webhook", new { recordingId, url });
        response.EnsureSuccessStatusCode();
        // The stub answers with JSON whose "status" field holds the listener's response code.
        return (int)JsonNode.Parse(await response.Content.ReadAsStringAsync())!["status"]!;
    }

    private static int FreePort()
    {
        // Port 0 lets the operating system pick a free loopback port, which is then released and
        // returned for the listener to bind.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }
}
