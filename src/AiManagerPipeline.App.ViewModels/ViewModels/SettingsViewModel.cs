/*
 * Lets a settings form edit one AppSettings snapshot and feeds the result back to storage, profile
 * files and connection tests. The constructor copies every setting into a backing field, and each
 * public property exposes one field through SetProperty. BuildSettings is the single path from
 * form to settings object: it reads the properties, adds a few values reloaded from the store that
 * the form never edits, and normalizes the result. ApplyToForm is the reverse path, used by import
 * and reset. Only Save writes through the store. Import, reset and the connection tests change the
 * form and StatusMessage, but nothing is kept until Save runs.
 */
using System.Collections.ObjectModel;
using AiManagerPipeline.App.Mvvm;
using AiManagerPipeline.App.Platform;
using AiManagerPipeline.Core.Llm;
using AiManagerPipeline.Core.Models;
using AiManagerPipeline.Core.Settings;
using AiManagerPipeline.Core.Templates;
using AiManagerPipeline.Core.Integrations.Pocket;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace AiManagerPipeline.App.ViewModels;

/// <summary>Editable view over <see cref="AppSettings"/>.</summary>
public sealed class SettingsViewModel : ObservableObject
{
    private readonly ISettingsStore _store;
    /// <summary>
    /// Called by Save with the normalized settings, and only after the store write succeeded.
    /// </summary>
    private readonly Action<AppSettings> _onSaved;
    /// <summary>
    /// Holds NullFilePicker.Instance when no picker is supplied, so export and import never
    /// dereference a null picker.
    /// </summary>
    private readonly IFilePicker _filePicker;
    /// <summary>
    /// Assigned in the constructor; the null-forgiving initializer only satisfies the nullable
    /// checker until then.
    /// </summary>
    private string _workspacePath = null!;
    private AppLanguage _language;
    private AppTheme _theme;
    private int _minAnswerWords;
    private ProjectTemplate? _defaultTemplate;
    private LlmProviderKind _llmProvider;
    private string _gitHubToken = string.Empty;
    private string _gitHubLogin = string.Empty;
    private string _gitHubClientId = string.Empty;
    private string _llmModel = string.Empty;
    private string _gitHubModelsEndpoint = string.Empty;
    private string _jiraBaseUrl = string.Empty;
    private string _jiraEmail = string.Empty;
    private string _jiraApiToken = string.Empty;
    private string _gitHubIssuesRepository = string.Empty;
    private string _wizApiUrl = string.Empty;
    private string _wizAuthUrl = string.Empty;
    private string _wizClientId = string.Empty;
    private string _wizClientSecret = string.Empty;
    private string _pocketApiKey = string.Empty;
    private string _pocketBaseUrl = string.Empty;
    private string _pocketWebhookSecret = string.Empty;
    private int _pocketWebhookPort;
    private string _pocketAutoImportProjectSlug = string.Empty;
    private bool _pocketWebhookAutoStart;
    private string _licenseServerUrl = string.Empty;
    private string _updateChannel = string.Empty;
    private ModelSelectionMode _modelSelection;
    private string _preferredModel = string.Empty;
    private int _tokenLimitPerRun;
    private int _tokenLimitPerMonth;
    private TokenLimitAction _onLimitReached;
    /// <summary>
    /// Created here rather than injected; export and import are the only users.
    /// </summary>
    private readonly SettingsProfileService _profiles = new();
    /// <summary>
    /// The single feedback line for the form. Every command overwrites it with its own outcome.
    /// </summary>
    private string _statusMessage = "Adjust settings and click Save.";

    /// <summary>
    /// Null checks run before any field is copied, so a half-built view model is never observable.
    /// Fields are assigned directly rather than through the properties, which bypasses SetProperty
    /// during construction.
    /// </summary>
    public SettingsViewModel(
        ISettingsStore store,
        AppSettings current,
        ProjectTemplateCatalog templates,
        Action<AppSettings> onSaved,
        IFilePicker? filePicker = null)
    {
        _store = store ?? throw new ArgumentNullException(nameof(store));
        ArgumentNullException.ThrowIfNull(current);
        ArgumentNullException.ThrowIfNull(templates);
        _onSaved = onSaved ?? throw new ArgumentNullException(nameof(onSaved));
        _filePicker = filePicker ?? NullFilePicker.Instance;

        Templates = new ObservableCollection<ProjectTemplate>(templates.Templates);
        _workspacePath = current.WorkspacePath;
        _language = current.Language;
        _theme = current.Theme;
        _minAnswerWords = current.MinAnswerWords;
        // Resolves the stored template id against the catalog. The nullable field allows the
        // lookup to leave no selection.
        _defaultTemplate = templates.GetByIdOrDefault(current.DefaultTemplateId);
        _llmProvider = current.LlmProvider;
        _gitHubToken = current.GitHubToken;
        _gitHubLogin = current.GitHubLogin;
        _gitHubClientId = current.GitHubClientId;
        _llmModel = current.LlmModel;
        _gitHubModelsEndpoint = current.GitHubModelsEndpoint;
        _jiraBaseUrl = current.JiraBaseUrl;
        _jiraEmail = current.JiraEmail;
        _jiraApiToken = current.JiraApiToken;
        _gitHubIssuesRepository = current.GitHubIssuesRepository;
        _wizApiUrl = current.WizApiUrl;
        _wizAuthUrl = current.WizAuthUrl;
        _wizClientId = current.WizClientId;
        _wizClientSecret = current.WizClientSecret;
        _pocketApiKey = current.PocketApiKey;
        _pocketBaseUrl = current.PocketBaseUrl;
        _pocketWebhookSecret = current.PocketWebhookSecret;
        _pocketWebhookPort = current.PocketWebhookPort;
        _pocketAutoImportProjectSlug = current.PocketAutoImportProjectSlug;
        _pocketWebhookAutoStart = current.PocketWebhookAutoStart;
        _licenseServerUrl = current.LicenseServerUrl;
        _updateChannel = current.UpdateChannel;
        _modelSelection = current.ModelSelection;
        _preferredModel = current.PreferredModel;
        _tokenLimitPerRun = current.TokenLimitPerRun;
        _tokenLimitPerMonth = current.TokenLimitPerMonth;
        _onLimitReached = current.OnLimitReached;
        // Builds one toggle per TopicBlock value, not per stored topic. A topic missing from
        // EnabledTopics therefore still appears, switched off.
        Topics = new ObservableCollection<TopicToggleViewModel>(
            Enum.GetValues<TopicBlock>().Select(t => new TopicToggleViewModel(t, current.EnabledTopics.Contains(t))));
        // Save, reset and the test commands are synchronous delegates. Export and import are
        // wrapped in async lambdas whose methods catch their own file errors.
        SaveCommand = new RelayCommand(Save);
        ResetCommand = new RelayCommand(Reset);
        ExportProfileCommand = new RelayCommand(async () => await ExportProfileAsync());
        ImportProfileCommand = new RelayCommand(async () => await ImportProfileAsync());
        ConnectGitHubCommand = new RelayCommand(ConnectGitHub);
        TestLlmCommand = new RelayCommand(TestLlm);
        UseGitHubCliCommand = new RelayCommand(UseGitHubCli);
        TestPocketCommand = new RelayCommand(TestPocket);
    }

    /// <summary>
    /// Enum value lists are computed once per instance and feed the form's choice lists.
    /// </summary>
    public IReadOnlyList<AppLanguage> Languages { get; } = Enum.GetValues<AppLanguage>();
    public IReadOnlyList<AppTheme> Themes { get; } = Enum.GetValues<AppTheme>();
    public ObservableCollection<ProjectTemplate> Templates { get; }
    public ObservableCollection<TopicToggleViewModel> Topics { get; }
    public RelayCommand SaveCommand { get; }
    public RelayCommand ResetCommand { get; }
    public RelayCommand ExportProfileCommand { get; }
    public RelayCommand ImportProfileCommand { get; }
    public RelayCommand ConnectGitHubCommand { get; }
    public RelayCommand TestLlmCommand { get; }
    public RelayCommand UseGitHubCliCommand { get; }
    public RelayCommand TestPocketCommand { get; }
    /// <summary>
    /// Each editable property follows the same pattern: the getter returns its field and the setter
    /// goes through SetProperty, which is how the form learns of changes.
    /// </summary>
    public string PocketApiKey
    {
        get => _pocketApiKey;
        set => SetProperty(ref _pocketApiKey, value);
    }

    public string PocketBaseUrl
    {
        get => _pocketBaseUrl;
        set => SetProperty(ref _pocketBaseUrl, value);
    }

    public string PocketWebhookSecret
    {
        get => _pocketWebhookSecret;
        set => SetProperty(ref _pocketWebhookSecret, value);
    }

    /// <summary>
    /// The setter accepts any int; this class itself never checks the port range.
    /// </summary>
    public int PocketWebhookPort
    {
        get => _pocketWebhookPort;
        set => SetProperty(ref _pocketWebhookPort, value);
    }

    public string PocketAutoImportProjectSlug
    {
        get => _pocketAutoImportProjectSlug;
        set => SetProperty(ref _pocketAutoImportProjectSlug, value);
    }

    public bool PocketWebhookAutoStart
    {
        get => _pocketWebhookAutoStart;
        set => SetProperty(ref _pocketWebhookAutoStart, value);
    }
    public string LicenseServerUrl
    {
        get => _licenseServerUrl;
        set => SetProperty(ref _licenseServerUrl, value);
    }
    public string UpdateChannel
    {
        get => _updateChannel;
        set => SetProperty(ref _updateChannel, value);
    }
    public ModelSelectionMode ModelSelection
    {
        get => _modelSelection;
        set => SetProperty(ref _modelSelection, value);
    }

    public IReadOnlyList<ModelSelectionMode> ModelSelectionModes { get; } = Enum.GetValues<ModelSelectionMode>();
    public string PreferredModel
    {
        get => _preferredModel;
        set => SetProperty(ref _preferredModel, value);
    }

    /// <summary>
    /// Token limits are plain ints with no range check here; whatever validation exists happens in
    /// Normalized on save.
    /// </summary>
    public int TokenLimitPerRun
    {
        get => _tokenLimitPerRun;
        set => SetProperty(ref _tokenLimitPerRun, value);
    }

    public int TokenLimitPerMonth
    {
        get => _tokenLimitPerMonth;
        set => SetProperty(ref _tokenLimitPerMonth, value);
    }

    public TokenLimitAction OnLimitReached
    {
        get => _onLimitReached;
        set => SetProperty(ref _onLimitReached, value);
    }

    public IReadOnlyList<TokenLimitAction> TokenLimitActions { get; } = Enum.GetValues<TokenLimitAction>();
    public IReadOnlyList<LlmProviderKind> LlmProviders { get; } = Enum.GetValues<LlmProviderKind>();
    public LlmProviderKind LlmProvider
    {
        get => _llmProvider;
        set => SetProperty(ref _llmProvider, value);
    }

    public string GitHubToken
    {
        get => _gitHubToken;
        set => SetProperty(ref _gitHubToken, value);
    }

    public string GitHubLogin
    {
        get => _gitHubLogin;
        set => SetProperty(ref _gitHubLogin, value);
    }

    public string GitHubClientId
    {
        get => _gitHubClientId;
        set => SetProperty(ref _gitHubClientId, value);
    }

    public string LlmModel
    {
        get => _llmModel;
        set => SetProperty(ref _llmModel, value);
    }

    public string GitHubModelsEndpoint
    {
        get => _gitHubModelsEndpoint;
        set => SetProperty(ref _gitHubModelsEndpoint, value);
    }

    public string JiraBaseUrl
    {
        get => _jiraBaseUrl;
        set => SetProperty(ref _jiraBaseUrl, value);
    }

    public string JiraEmail
    {
        get => _jiraEmail;
        set => SetProperty(ref _jiraEmail, value);
    }

    public string JiraApiToken
    {
        get => _jiraApiToken;
        set => SetProperty(ref _jiraApiToken, value);
    }

    public string GitHubIssuesRepository
    {
        get => _gitHubIssuesRepository;
        set => SetProperty(ref _gitHubIssuesRepository, value);
    }

    public string WizApiUrl
    {
        get => _wizApiUrl;
        set => SetProperty(ref _wizApiUrl, value);
    }

    public string WizAuthUrl
    {
        get => _wizAuthUrl;
        set => SetProperty(ref _wizAuthUrl, value);
    }

    public string WizClientId
    {
        get => _wizClientId;
        set => SetProperty(ref _wizClientId, value);
    }

    public string WizClientSecret
    {
        get => _wizClientSecret;
        set => SetProperty(ref _wizClientSecret, value);
    }

    public string WorkspacePath
    {
        get => _workspacePath;
        set => SetProperty(ref _workspacePath, value);
    }

    public AppLanguage Language
    {
        get => _language;
        set => SetProperty(ref _language, value);
    }

    public AppTheme Theme
    {
        get => _theme;
        set => SetProperty(ref _theme, value);
    }

    public int MinAnswerWords
    {
        get => _minAnswerWords;
        set => SetProperty(ref _minAnswerWords, value);
    }

    public ProjectTemplate? DefaultTemplate
    {
        get => _defaultTemplate;
        set => SetProperty(ref _defaultTemplate, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    /// <summary>
    /// Writes settings in a fixed order: build, persist, refresh the form, then notify. If the
    /// store throws, _onSaved is never called and the running application keeps its old settings.
    /// </summary>
    private void Save()
    {
        var updated = BuildSettings();

        try
        {
            _store.Save(updated);
            // Normalized may alter these two values, so they are copied back and the form shows
            // what was actually stored.
            WorkspacePath = updated.WorkspacePath;
            MinAnswerWords = updated.MinAnswerWords;
            _onSaved(updated);
            StatusMessage = "Settings saved and applied.";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            StatusMessage = $"Could not save settings: {ex.Message}";
        }
    }


    /// <summary>
    /// Turns the current form state into a new AppSettings. Export and the LLM test also use it, so
    /// they reflect unsaved edits.
    /// </summary>
    private AppSettings BuildSettings()
    {
        var enabled = Topics.Where(t => t.IsEnabled).Select(t => t.Topic).ToHashSet();
        // An empty topic selection is not allowed. For example, if the user clears every toggle,
        // the saved set becomes AppSettings.AllTopics() and every toggle is switched back on so
        // the form matches.
        if (enabled.Count == 0)
        {
            enabled = AppSettings.AllTopics();
            foreach (var t in Topics)
            {
                t.IsEnabled = true;
            }
        }

        // Reads the store on every call to carry over the licence, machine, user and tutorial
        // values the form has no fields for. Without this they would be saved as defaults and
        // lost.
        var loaded = _store.Load();
        // Form values and store-loaded values are combined into one object, and Normalized() is
        // applied last, so every consumer receives the normalized form.
        return new AppSettings
        {
            WorkspacePath = WorkspacePath,
            Language = Language,
            Theme = Theme,
            MinAnswerWords = MinAnswerWords,
            DefaultTemplateId = DefaultTemplate?.Id ?? "blank",
            EnabledTopics = enabled,
            LlmProvider = LlmProvider,
            GitHubToken = GitHubToken,
            GitHubLogin = GitHubLogin,
            GitHubClientId = GitHubClientId,
            LlmModel = LlmModel,
            GitHubModelsEndpoint = GitHubModelsEndpoint,
            JiraBaseUrl = JiraBaseUrl,
            JiraEmail = JiraEmail,
            JiraApiToken = JiraApiToken,
            GitHubIssuesRepository = GitHubIssuesRepository,
            WizApiUrl = WizApiUrl,
            WizAuthUrl = WizAuthUrl,
            WizClientId = WizClientId,
            WizClientSecret = WizClientSecret,
            PocketApiKey = PocketApiKey,
            PocketBaseUrl = PocketBaseUrl,
            PocketWebhookSecret = PocketWebhookSecret, PocketWebhookPort = PocketWebhookPort,
                PocketAutoImportProjectSlug = PocketAutoImportProjectSlug,
                PocketWebhookAutoStart = PocketWebhookAutoStart,
                LicenseServerUrl = LicenseServerUrl, UpdateChannel = UpdateChannel,
            ModelSelection = ModelSelection, PreferredModel = PreferredModel,
            TokenLimitPerRun = TokenLimitPerRun, TokenLimitPerMonth = TokenLimitPerMonth,
            OnLimitReached = OnLimitReached,
            LicenseKey = loaded.LicenseKey,
            MachineId = loaded.MachineId,
            UserDisplayName = loaded.UserDisplayName,
            UserEmail = loaded.UserEmail,
            TutorialCompleted = loaded.TutorialCompleted,
        }.Normalized();
    }

    /// <summary>
    /// A null path means the user cancelled the picker, so the method returns without touching
    /// StatusMessage.
    /// </summary>
    private async Task ExportProfileAsync()
    {
        var path = await _filePicker.PickSaveFileAsync(
            "Export configuration profile", "aimanagerpipeline-settings.json",
            new FilePickerFilter("JSON profile", "*.json"));
        if (path is null)
        {
            return;
        }

        try
        {
            // Exports the form's current, possibly unsaved, values together with the store-loaded
            // fields that BuildSettings adds.
            _profiles.Export(BuildSettings(), path);
            StatusMessage = $"Profile exported to {path}.";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            StatusMessage = $"Could not export profile: {ex.Message}";
        }
    }

    /// <summary>
    /// Fills the form from a profile file but does not persist it; the user must still click Save.
    /// </summary>
    private async Task ImportProfileAsync()
    {
        var path = await _filePicker.PickOpenFileAsync(
            "Import configuration profile",
            new FilePickerFilter("JSON profile", "*.json"));
        if (path is null)
        {
            return;
        }

        try
        {
            var imported = _profiles.Import(path);
            ApplyToForm(imported);
            StatusMessage = "Profile imported. Review and click Save to apply.";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException
                                       or InvalidDataException or JsonException)
        {
            StatusMessage = $"Could not import profile: {ex.Message}";
        }
    }
    /// <summary>
    /// Assigns through the properties rather than the fields, so each change raises a notification
    /// and the form refreshes. Store-only fields such as the licence key are not part of the form
    /// and are left alone.
    /// </summary>
    private void ApplyToForm(AppSettings settings)
    {
        WorkspacePath = settings.WorkspacePath;
        Language = settings.Language;
        Theme = settings.Theme;
        MinAnswerWords = settings.MinAnswerWords;
        // Matches the template id case-insensitively and falls back to the first catalog entry, so
        // this path expects the catalog to hold at least one template.
        DefaultTemplate = Templates.FirstOrDefault(t =>
            string.Equals(t.Id, settings.DefaultTemplateId, StringComparison.OrdinalIgnoreCase)) ?? Templates[0];
        LlmProvider = settings.LlmProvider;
        GitHubToken = settings.GitHubToken;
        GitHubLogin = settings.GitHubLogin;
        GitHubClientId = settings.GitHubClientId;
        LlmModel = settings.LlmModel;
        GitHubModelsEndpoint = settings.GitHubModelsEndpoint;
        JiraBaseUrl = settings.JiraBaseUrl;
        JiraEmail = settings.JiraEmail;
        JiraApiToken = settings.JiraApiToken;
        GitHubIssuesRepository = settings.GitHubIssuesRepository;
        WizApiUrl = settings.WizApiUrl;
        WizAuthUrl = settings.WizAuthUrl;
        WizClientId = settings.WizClientId;
        WizClientSecret = settings.WizClientSecret;
        PocketApiKey = settings.PocketApiKey;
        PocketBaseUrl = settings.PocketBaseUrl;
        PocketWebhookSecret = settings.PocketWebhookSecret; PocketWebhookPort = settings.PocketWebhookPort;
                PocketAutoImportProjectSlug = settings.PocketAutoImportProjectSlug;
                PocketWebhookAutoStart = settings.PocketWebhookAutoStart;
                LicenseServerUrl = settings.LicenseServerUrl; UpdateChannel = settings.UpdateChannel;
            ModelSelection = settings.ModelSelection; PreferredModel = settings.PreferredModel;
                TokenLimitPerRun = settings.TokenLimitPerRun;
                TokenLimitPerMonth = settings.TokenLimitPerMonth;
                OnLimitReached = settings.OnLimitReached;
        // Unlike BuildSettings, this has no empty-set fallback. An all-off topic set stays all-off
        // on screen until Save restores every topic.
        foreach (var topic in Topics)
        {
            topic.IsEnabled = settings.EnabledTopics.Contains(topic.Topic);
        }
    }

    /// <summary>
    /// An async void command handler; the catch-all keeps any exception from escaping the handler
    /// and turns it into a status message.
    /// </summary>
    private async void ConnectGitHub()
    {
        StatusMessage = "Connecting to GitHub…";
        try
        {
            using var account = new GitHubAccountClient();
            var result = await account.ValidateAsync(GitHubToken);
            // The login is copied from the result whether or not validation succeeded. It stays in
            // the form only until Save or Reset.
            GitHubLogin = result.Login;
            StatusMessage = result.Success
                ? $"GitHub connected as {result.Login}. Click Save to keep it."
                : $"GitHub connection failed: {result.Message}";
        }
        catch (Exception ex)
        {
            StatusMessage = $"GitHub connection error: {ex.Message}";
        }
    }

    /// <summary>
    /// Creates a provider from BuildSettings, so the unsaved provider, model and token on screen
    /// can be tried before saving.
    /// </summary>
    private async void TestLlm()
    {
        StatusMessage = "Testing LLM…";
        try
        {
            var provider = LlmProviderFactory.Create(BuildSettings());
            var messages = new List<LlmMessage>
            {
                new("system", "You are a test."),
                new("user", "Reply with the single word: ok"),
            };
            var result = await provider.CompleteAsync(messages);
            // When the result is degraded, the label reads "offline/degraded" instead of the
            // provider name.
            var label = result.IsDegraded ? "offline/degraded" : provider.Name;
            // Long replies are cut to 80 characters plus an ellipsis: a 100-character reply shows
            // its first 80 characters followed by "…", while a reply of 80 or fewer is shown
            // whole.
            var preview = result.Content.Length > 80 ? result.Content[..80] + "…" : result.Content;
            StatusMessage = $"LLM ({label}) responded: {preview}";
        }
        catch (Exception ex)
        {
            StatusMessage = $"LLM test failed: {ex.Message}";
        }
    }

    /// <summary>
    /// Fills the token and login from the GitHub CLI and switches the provider to GitHubModels. On
    /// failure it only shows the CLI's message.
    /// </summary>
    private async void UseGitHubCli()
    {
        StatusMessage = "Reading token from GitHub CLI…";
        try
        {
            // Task.Run moves the synchronous GetToken call off the calling thread, so the form
            // stays responsive while it runs.
            var result = await Task.Run(() => new GitHubCli().GetToken());
            if (!result.Success)
            {
                StatusMessage = result.Message;
                return;
            }

            GitHubToken = result.Token;
            GitHubLogin = result.Login;
            LlmProvider = LlmProviderKind.GitHubModels;
            StatusMessage = $"{result.Message} Click Save to keep it.";
        }
        catch (Exception ex)
        {
            StatusMessage = $"GitHub CLI error: {ex.Message}";
        }
    }

    private async void TestPocket()
    {
        StatusMessage = "Testing Pocket connection…";
        try
        {
            // The client is built from the unsaved key and base URL and disposed when the method
            // exits, including on the early return.
            using var client = new PocketApiClient(PocketApiKey, PocketBaseUrl);
            // The configuration check runs before any network call, so a blank key gives a hint
            // instead of a request error.
            if (!client.IsConfigured)
            {
                StatusMessage = "Enter a Pocket API key first.";
                return;
            }

            var recordings = await client.ListRecordingsAsync(1);
            // The message reports how many recordings came back, not a total for the account.
            StatusMessage = $"Pocket connected. {recordings.Count} recording(s) reachable. Click Save to keep it.";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Pocket test failed: {ex.Message}";
        }
    }
    /// <summary>
    /// Discards every unsaved edit by reapplying the stored settings to the form.
    /// </summary>
    private void Reset()
    {
        ApplyToForm(_store.Load());
        StatusMessage = "Settings reloaded from disk.";
    }
}
