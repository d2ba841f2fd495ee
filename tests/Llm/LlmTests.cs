/*
 * Drives SettingsViewModel's Test LLM command against StubServer's chat-completions endpoint, then
 * checks the status line and the token usage recorded in the workspace's SQLite index. Cases cover
 * the offline provider, GitHub Models under auto, manual and preferred model selection, a model
 * every call rejects, a stored GitHub session used when no token is set, and an already spent
 * monthly budget under each limit action. NewPage builds fresh settings and a workspace for each
 * test, and RunTestLlmAsync fires the command and waits for its status.
 */
using AiManagerPipeline.App.ViewModels;
using AiManagerPipeline.Core.Auth;
using AiManagerPipeline.Core.Platform;
using AiManagerPipeline.Core.Settings;
using AiManagerPipeline.Core.Storage;
using AiManagerPipeline.Core.Templates;
using AiManagerPipeline.Stubs;
using AiManagerPipeline.Tests.TestSupport;

namespace AiManagerPipeline.Tests.Llm;

public sealed class LlmTests
{
    /// <summary>
    /// Auto picks gpt-4o-mini. Manual ignores the preferred model and uses the settings' LlmModel,
    /// gpt-4.1. Preferred uses a known preferred model but falls back to gpt-4.1 for an unknown
    /// one. Offline usage is recorded under "echo".
    /// </summary>
    [Theory]
    [InlineData(LlmProviderKind.Offline, ModelSelectionMode.Auto, "", "LLM (offline/degraded) responded: [offline] Reply with", "echo")]
    [InlineData(LlmProviderKind.GitHubModels, ModelSelectionMode.Auto, "", "LLM (budgeted(github-models)) responded: [openai/gpt-4o-mini]", "openai/gpt-4o-mini")]
    [InlineData(LlmProviderKind.GitHubModels, ModelSelectionMode.Manual, "openai/gpt-4o", "LLM (budgeted(github-models)) responded: [openai/gpt-4.1]", "openai/gpt-4.1")]
    [InlineData(LlmProviderKind.GitHubModels, ModelSelectionMode.Preferred, "openai/gpt-4o", "LLM (budgeted(github-models)) responded: [openai/gpt-4o]", "openai/gpt-4o")]
    [InlineData(LlmProviderKind.GitHubModels, ModelSelectionMode.Preferred, "acme/no-such-model", "LLM (budgeted(github-models)) responded: [openai/gpt-4.1]", "openai/gpt-4.1")]
    public async Task Test_llm_answers_and_records_usage_in_the_workspace_index(
        LlmProviderKind provider, ModelSelectionMode selection, string preferred, string expectedStatus, string expectedModel)
    {
        var (app, baseUrl) = await StubServer.StartAsync();
        try
        {
            var (page, workspace) = NewPage(baseUrl);
            page.LlmProvider = provider;
            page.ModelSelection = selection;
            page.PreferredModel = preferred;

            var status = await RunTestLlmAsync(page);

            Assert.StartsWith(expectedStatus, status);
            using var index = new SqliteProjectIndex(AppPaths.IndexFile(workspace));
            // The workspace is fresh, so exactly one model's usage from the last hour means this
            // call's alone.
            var usage = Assert.Single(index.TokensByModelSince(DateTimeOffset.UtcNow.AddHours(-1)));
            Assert.Equal(expectedModel, usage.Key);
            Assert.True(index.SumTokensSince(DateTimeOffset.UtcNow.AddHours(-1)) > 0);
        }
        finally
        {
            await app.DisposeAsync();
        }
    }

    [Fact]
    public async Task Test_llm_reports_a_degraded_reply_when_every_model_fails()
    {
        var (app, baseUrl) = await StubServer.StartAsync();
        try
        {
            var (page, _) = NewPage(baseUrl);
            page.LlmProvider = LlmProviderKind.GitHubModels;
            page.ModelSelection = ModelSelectionMode.Manual;
            page.LlmModel = "acme/no-such-model";

            // With Manual and a model the server rejects, the reply degrades and quotes the HTTP
            // 404.
            Assert.StartsWith("LLM (offline/degraded) responded: [github-models] acme/no-such-model: HTTP 404 Unknown model", await RunTestLlmAsync(page));
        }
        finally
        {
            await app.DisposeAsync();
        }
    }

    [Fact]
    public async Task Test_llm_uses_a_stored_session_with_the_models_scope_when_no_token_is_set()
    {
        var (app, baseUrl) = await StubServer.StartAsync();
        // The session lives in the user's application-data folder, pointed here at a folder of its own.
        var appData = Directory.CreateTempSubdirectory("amp-appdata-").FullName;
        // The previous value is kept so the finally block can restore it for later tests.
        var previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
        // Windows ignores the variable, so the path may be the user's own session: keep it to put back.
        var sessionFile = AppPaths.SessionFile;
        // The user's existing session bytes, if any, are read before the test overwrites them.
        var existing = File.Exists(sessionFile) ? File.ReadAllBytes(sessionFile) : null;
        try
        {
            // The session carries the models scopes, and the page's token is emptied next, so the
            // call can only authenticate through this session.
            SecureTokenStoreFactory.Create(sessionFile)
                .Save(new GitHubSession("octocat", 1, GitHubOAuthConfig.ModelsScopes, "gho_session", DateTimeOffset.UtcNow));
            var (page, _) = NewPage(baseUrl);
            page.GitHubToken = string.Empty;
            page.LlmProvider = LlmProviderKind.GitHubModels;

            Assert.StartsWith("LLM (budgeted(github-models)) responded: [openai/gpt-4o-mini]", await RunTestLlmAsync(page));

            // User, host and machine id are no secret: a copy of the session file alone does not load.
            var copy = Path.Combine(appData, "copy", "session.bin");
            Directory.CreateDirectory(Path.GetDirectoryName(copy)!);
            File.Copy(sessionFile, copy);
            Assert.Null(new EncryptedFileTokenStore(copy).Load());
        }
        finally
        {
            // Either the user's earlier session is written back, or the one this test created is
            // removed.
            if (existing is not null)
            {
                File.WriteAllBytes(sessionFile, existing);
            }
            else if (File.Exists(sessionFile))
            {
                File.Delete(sessionFile);
            }

            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previous);
            Directory.Delete(appData, recursive: true);
            await app.DisposeAsync();
        }
    }

    /// <summary>
    /// The stored 95 tokens plus this call exceed the limit of 100. Block makes no call, so the sum
    /// stays at 95. Downgrade answers offline but still records usage. Warn calls the model as
    /// usual.
    /// </summary>
    [Theory]
    [InlineData(TokenLimitAction.Block, "LLM (offline/degraded) responded: [budget] Token limit reached", false)]
    [InlineData(TokenLimitAction.Downgrade, "LLM (offline/degraded) responded: [offline] Reply with", true)]
    [InlineData(TokenLimitAction.Warn, "LLM (budgeted(github-models)) responded: [openai/gpt-4o-mini]", true)]
    public async Task A_spent_monthly_budget_blocks_downgrades_or_warns_as_configured(TokenLimitAction onLimit, string expectedStatus, bool recorded)
    {
        var (app, baseUrl) = await StubServer.StartAsync();
        try
        {
            var (page, workspace) = NewPage(baseUrl);
            page.LlmProvider = LlmProviderKind.GitHubModels;
            page.TokenLimitPerMonth = 100;
            page.OnLimitReached = onLimit;
            // The index is written here before the workflow exists, so its folder has to be made
            // first.
            Directory.CreateDirectory(workspace);
            using (var index = new SqliteProjectIndex(AppPaths.IndexFile(workspace)))
            {
                // 90 prompt and 5 completion tokens, stamped now, count toward both this month and
                // the last hour.
                index.AddTokenUsage("openai/gpt-4o-mini", 90, 5, null, "earlier", DateTimeOffset.UtcNow);
            }

            var status = await RunTestLlmAsync(page);

            Assert.StartsWith(expectedStatus, status);
            using var after = new SqliteProjectIndex(AppPaths.IndexFile(workspace));
            // "Above 95" means this run added usage on top of the seeded 95.
            Assert.Equal(recorded, after.SumTokensSince(DateTimeOffset.UtcNow.AddHours(-1)) > 95);
        }
        finally
        {
            await app.DisposeAsync();
        }
    }

    private static (SettingsViewModel Page, string Workspace) NewPage(string baseUrl)
    {
        // The settings file and the workspace share one temp root per call.
        var root = Path.Combine(Path.GetTempPath(), "amp-llm-" + Guid.NewGuid().ToString("N"));
        var workspace = Path.Combine(root, "workspace");
        var store = new JsonSettingsStore(Path.Combine(root, "settings.json"));
        var settings = new AppSettings
        {
            WorkspacePath = workspace,
            GitHubToken = "gho_test",
            GitHubModelsEndpoint = baseUrl + "/inference/chat/completions",
            LlmModel = "openai/gpt-4.1",
        };
        // The chat endpoint points at the stub, and LlmModel gpt-4.1 is the model that Manual
        // selection uses.
        store.Save(settings);
        return (new SettingsViewModel(store, settings, new ProjectTemplateCatalog(), _ => { }), workspace);
    }

    private static async Task<string> RunTestLlmAsync(SettingsViewModel page)
    {
        page.TestLlmCommand.Execute(null);
        // TestLlm is async void: wait, bounded, for it to replace its "Testing" message.
        await Poll.Until(() => !page.StatusMessage.StartsWith("Testing", StringComparison.Ordinal));

        return page.StatusMessage;
    }
}
