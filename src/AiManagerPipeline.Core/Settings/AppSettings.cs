/*
 * Holds every user-configurable value as a mutable property that starts at its default. Clone
 * copies the instance and gives EnabledTopics its own set, so the two copies never share that set.
 * Normalized starts from Clone and repairs blank text, out-of-range numbers and untrimmed values
 * on the copy, leaving the original untouched. Callers that read or write settings can therefore
 * work on a normalized copy without changing the instance they were given.
 */
using AiManagerPipeline.Core.Models;
using AiManagerPipeline.Core.Platform;

namespace AiManagerPipeline.Core.Settings;

/// <summary>
/// Everything the user configures on the Settings and Profile pages, persisted through an
/// <see cref="ISettingsStore"/>.
/// </summary>
public sealed class AppSettings
{
    /// <summary>
    /// Public so other code can refer to it; Normalized also falls back to it whenever LlmModel is
    /// blank or whitespace.
    /// </summary>
    public const string DefaultLlmModel = "openai/gpt-4o-mini";
    private const string DefaultGitHubModelsEndpoint = "https://models.github.ai/inference/chat/completions";
    private const string DefaultPocketBaseUrl = "https://public.heypocketai.com/api/v1";
    /// <summary>
    /// Normalized also restores this value whenever the stored port falls outside 1..65535.
    /// </summary>
    private const int DefaultPocketWebhookPort = 8787;

    // ---- workspace & interview ----
    public string WorkspacePath { get; set; } = AppPaths.DefaultWorkspace;
    public AppLanguage Language { get; set; } = AppLanguage.English;
    public AppTheme Theme { get; set; } = AppTheme.Light;
    /// <summary>
    /// Normalized raises anything below 1 to 1, so 0 or -3 both become 1.
    /// </summary>
    public int MinAnswerWords { get; set; } = 5;
    public string DefaultTemplateId { get; set; } = "blank";
    /// <summary>
    /// AllTopics returns a new set on each call, so every instance starts with its own set rather
    /// than a shared one.
    /// </summary>
    public HashSet<TopicBlock> EnabledTopics { get; set; } = AllTopics();
    public bool TutorialCompleted { get; set; }

    // ---- user ----
    public string UserDisplayName { get; set; } = string.Empty;
    public string UserEmail { get; set; } = string.Empty;

    // ---- LLM & GitHub ----
    public LlmProviderKind LlmProvider { get; set; } = LlmProviderKind.Offline;
    public string GitHubToken { get; set; } = string.Empty;
    public string GitHubLogin { get; set; } = string.Empty;
    public string GitHubClientId { get; set; } = string.Empty;
    public string LlmModel { get; set; } = DefaultLlmModel;
    public string GitHubModelsEndpoint { get; set; } = DefaultGitHubModelsEndpoint;
    public ModelSelectionMode ModelSelection { get; set; } = ModelSelectionMode.Auto;
    public string PreferredModel { get; set; } = string.Empty;
    /// <summary>0 means unlimited.</summary>
    public int TokenLimitPerRun { get; set; }
    /// <summary>0 means unlimited.</summary>
    public int TokenLimitPerMonth { get; set; }
    public TokenLimitAction OnLimitReached { get; set; } = TokenLimitAction.Warn;

    // ---- ticket systems ----
    public string JiraBaseUrl { get; set; } = string.Empty;
    public string JiraEmail { get; set; } = string.Empty;
    public string JiraApiToken { get; set; } = string.Empty;
    public string GitHubIssuesRepository { get; set; } = string.Empty;
    public string WizApiUrl { get; set; } = string.Empty;
    public string WizAuthUrl { get; set; } = string.Empty;
    public string WizClientId { get; set; } = string.Empty;
    public string WizClientSecret { get; set; } = string.Empty;

    // ---- Pocket ----
    public string PocketApiKey { get; set; } = string.Empty;
    public string PocketBaseUrl { get; set; } = DefaultPocketBaseUrl;
    public string PocketWebhookSecret { get; set; } = string.Empty;
    public int PocketWebhookPort { get; set; } = DefaultPocketWebhookPort;
    public string PocketAutoImportProjectSlug { get; set; } = string.Empty;
    public bool PocketWebhookAutoStart { get; set; }

    // ---- licence & updates ----
    public string LicenseServerUrl { get; set; } = string.Empty;
    public string UpdateChannel { get; set; } = "stable";
    public string LicenseKey { get; set; } = string.Empty;
    /// <summary>Created on the first licence registration and reused afterwards.</summary>
    public string? MachineId { get; set; }

    /// <summary>A new set holding every topic block.</summary>
    public static HashSet<TopicBlock> AllTopics() => new(Enum.GetValues<TopicBlock>());

    /// <summary>A copy that shares no mutable state with this instance.</summary>
    public AppSettings Clone()
    {
        // MemberwiseClone copies fields shallowly. Strings and value types are safe to share, but
        // the copy would still point at this instance's topic set, so the next line replaces it.
        var copy = (AppSettings)MemberwiseClone();
        copy.EnabledTopics = new HashSet<TopicBlock>(EnabledTopics);
        return copy;
    }

    /// <summary>
    /// A copy with blanks and out-of-range values replaced by their defaults and text trimmed:
    /// an empty topic set means all topics, the minimum answer length is at least 1 and the
    /// webhook port stays within 1..65535.
    /// </summary>
    public AppSettings Normalized()
    {
        // The repairs go onto a clone, so this instance keeps whatever values it held.
        var n = Clone();
        n.WorkspacePath = OrDefault(WorkspacePath, AppPaths.DefaultWorkspace);
        n.MinAnswerWords = Math.Max(1, MinAnswerWords);
        n.DefaultTemplateId = OrDefault(DefaultTemplateId, "blank");
        // The clone's own set is checked, so an empty topic set, for example one read back from a
        // file, becomes a fresh set of all topics.
        if (n.EnabledTopics.Count == 0)
        {
            n.EnabledTopics = AllTopics();
        }

        n.LlmModel = OrDefault(LlmModel, DefaultLlmModel);
        n.GitHubModelsEndpoint = OrDefault(GitHubModelsEndpoint, DefaultGitHubModelsEndpoint);
        n.PocketBaseUrl = OrDefault(PocketBaseUrl, DefaultPocketBaseUrl);
        // 0 or 70000 fall back to the default, while 8080 is kept.
        n.PocketWebhookPort = PocketWebhookPort is > 0 and <= 65535 ? PocketWebhookPort : DefaultPocketWebhookPort;
        n.UpdateChannel = OrDefault(UpdateChannel, "stable");
        // A negative limit becomes 0, which the property comments define as unlimited, so -5 means
        // no per-run cap.
        n.TokenLimitPerRun = Math.Max(0, TokenLimitPerRun);
        n.TokenLimitPerMonth = Math.Max(0, TokenLimitPerMonth);
        // These fields have no default to fall back to, so they are only trimmed, and null becomes
        // the empty string.
        n.GitHubToken = GitHubToken?.Trim() ?? string.Empty;
        n.PocketApiKey = PocketApiKey?.Trim() ?? string.Empty;
        n.JiraBaseUrl = JiraBaseUrl?.Trim() ?? string.Empty;
        n.WizApiUrl = WizApiUrl?.Trim() ?? string.Empty;
        n.LicenseServerUrl = LicenseServerUrl?.Trim() ?? string.Empty;
        n.PocketAutoImportProjectSlug = PocketAutoImportProjectSlug?.Trim() ?? string.Empty;
        return n;
    }

    /// <summary>
    /// Whitespace-only input counts as blank, so "   " gives the fallback and "  x  " gives "x".
    /// </summary>
    private static string OrDefault(string? value, string fallback) =>
        string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
}
