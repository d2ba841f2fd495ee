using AiManagerPipeline.Core.Auth;
using AiManagerPipeline.Core.Platform;
using AiManagerPipeline.Core.Settings;
using AiManagerPipeline.Core.Storage;
using AiManagerPipeline.Core.Usage;

namespace AiManagerPipeline.Core.Llm;

/// <summary>
/// Builds the provider the settings choose, wrapped in the user's token budget and metered on the
/// workspace's index, so the Dashboard's monthly token usage counts every call.
/// </summary>
public static class LlmProviderFactory
{
    public static ILlmProvider Create(AppSettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);

        ILlmProvider inner = settings.LlmProvider == LlmProviderKind.GitHubModels
            ? new GitHubModelsLlmProvider(settings, SessionModelsToken())
            : new EchoLlmProvider();

        // The index lives in the workspace, which may not exist yet on a first run.
        Directory.CreateDirectory(settings.WorkspacePath);
        var meter = new SqliteTokenUsageMeter(new SqliteProjectIndex(AppPaths.IndexFile(settings.WorkspacePath)));
        var budget = new UsageBudget(meter, settings.TokenLimitPerRun, settings.TokenLimitPerMonth);
        return new BudgetedLlmProvider(inner, budget, meter, settings.OnLimitReached, "llm");
    }

    /// <summary>
    /// The access token of the session App.xaml.cs stores beside the settings, when it is valid and
    /// was signed in with the models scope; read on each call and never copied into the settings.
    /// </summary>
    private static string? SessionModelsToken()
    {
        var session = SecureTokenStoreFactory.Create(AppPaths.SessionFile).Load();
        return session is { IsValid: true, NeedsModelsScope: false } ? session.AccessToken : null;
    }
}
