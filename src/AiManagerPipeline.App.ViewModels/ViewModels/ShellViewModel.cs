using System.Diagnostics;
using AiManagerPipeline.App.Localization;
using AiManagerPipeline.App.Mvvm;
using AiManagerPipeline.App.Platform;
using AiManagerPipeline.Core;
using AiManagerPipeline.Core.Auth;
using AiManagerPipeline.Core.Settings;
using AiManagerPipeline.Core.Templates;
using AiManagerPipeline.Core.Updates;

namespace AiManagerPipeline.App.ViewModels;

/// <summary>One entry of the navigation list: a Loc key for its label and the page it shows.</summary>
public sealed class NavigationItem : ObservableObject
{
    private object _page;

    public NavigationItem(string labelKey, object page)
    {
        LabelKey = labelKey ?? throw new ArgumentNullException(nameof(labelKey));
        _page = page ?? throw new ArgumentNullException(nameof(page));
    }

    public string LabelKey { get; }

    public string Label => Loc.T(LabelKey);

    public object Page
    {
        get => _page;
        set => SetProperty(ref _page, value);
    }

    /// <summary>Called after a language switch so the bound label is read again.</summary>
    public void RefreshLabel() => OnPropertyChanged(nameof(Label));
}

/// <summary>
/// Composition root of the main window: loads the settings, holds the sign-in state, creates one
/// view model per page over a single <see cref="ProjectWorkflowService"/> and switches between
/// them. Shows the login page until a GitHub session exists.
/// </summary>
public sealed class ShellViewModel : ObservableObject
{
    private readonly ISettingsStore _store;
    private readonly AuthenticationService _auth;
    private readonly IUiDispatcher _dispatcher;
    private readonly IClipboardService _clipboard;
    private readonly ProjectWorkflowService _workflow;
    private readonly NavigationItem _interviewItem;
    private readonly NavigationItem _dashboardItem;
    private readonly NavigationItem _helpItem;
    private LoginViewModel _login;
    private object _currentPage;
    private NavigationItem? _selectedNavigation;
    private bool _isLoggedIn;
    private bool _isUpdateAvailable;
    private string _updateText = string.Empty;
    private string? _updateUrl;
    private string _statusMessage = string.Empty;

    public ShellViewModel(
        ISettingsStore settingsStore,
        AuthenticationService authService,
        IUiDispatcher dispatcher,
        IClipboardService clipboard,
        IFilePicker filePicker)
    {
        _store = settingsStore ?? throw new ArgumentNullException(nameof(settingsStore));
        _auth = authService ?? throw new ArgumentNullException(nameof(authService));
        _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
        _clipboard = clipboard ?? throw new ArgumentNullException(nameof(clipboard));
        ArgumentNullException.ThrowIfNull(filePicker);

        var settings = _store.Load();
        Loc.Instance.SetLanguage(settings.Language);
        _workflow = new ProjectWorkflowService(settings);

        var templates = new ProjectTemplateCatalog();
        Dashboard = new DashboardViewModel(_workflow.Repository, _workflow.IndexPath);
        Interview = new InterviewChatViewModel(_workflow);
        Projects = new ProjectsViewModel(_workflow, templates, Interview, filePicker, ShowInterview);
        Pocket = new PocketViewModel(_workflow, _dispatcher);
        Integrations = new IntegrationsViewModel(_workflow);
        Profile = new ProfileViewModel(_store, settings, ApplySettings, _auth, _auth.SignOut);
        Settings = new SettingsViewModel(_store, settings, templates, ApplySettings, filePicker);
        Help = new HelpViewModel(SaveTutorialCompleted);

        _interviewItem = new NavigationItem("Nav_Interview", Interview);
        _dashboardItem = new NavigationItem("Nav_Dashboard", Dashboard);
        _helpItem = new NavigationItem("Nav_Help", Help);
        Navigation =
        [
            new NavigationItem("Nav_Projects", Projects),
            _dashboardItem,
            _interviewItem,
            new NavigationItem("Nav_Pocket", Pocket),
            new NavigationItem("Nav_Integrations", Integrations),
            new NavigationItem("Nav_Profile", Profile),
            new NavigationItem("Nav_Settings", Settings),
            _helpItem,
        ];

        DownloadUpdateCommand = new RelayCommand(DownloadUpdate, () => IsUpdateAvailable);
        DismissUpdateCommand = new RelayCommand(() => IsUpdateAvailable = false, () => IsUpdateAvailable);

        // The tour opens on the first launch; later launches start on Projects.
        if (!settings.TutorialCompleted)
        {
            Help.StartTutorial();
            _selectedNavigation = _helpItem;
        }
        else
        {
            _selectedNavigation = Navigation[0];
        }

        // Login and sign-out both switch pages here; SessionChanged is raised on whichever thread
        // finished them.
        _auth.SessionChanged += (_, _) => _dispatcher.Post(ApplySession);
        _isLoggedIn = _auth.RestoreSession();
        _login = CreateLogin(settings);
        _currentPage = _isLoggedIn ? _selectedNavigation.Page : _login;

        Pocket.StartWebhookIfEnabled();
        _ = CheckForUpdateAsync(settings);
    }

    public LoginViewModel Login
    {
        get => _login;
        private set => SetProperty(ref _login, value);
    }

    public DashboardViewModel Dashboard { get; private set; }
    public ProjectsViewModel Projects { get; }
    public InterviewChatViewModel Interview { get; }
    public PocketViewModel Pocket { get; }
    public IntegrationsViewModel Integrations { get; }
    public ProfileViewModel Profile { get; }
    public SettingsViewModel Settings { get; }
    public HelpViewModel Help { get; }

    public IReadOnlyList<NavigationItem> Navigation { get; }

    public RelayCommand DownloadUpdateCommand { get; }
    public RelayCommand DismissUpdateCommand { get; }

    /// <summary>The page on screen: the login page while signed out, else the selected entry's page.</summary>
    public object CurrentPage
    {
        get => _currentPage;
        private set => SetProperty(ref _currentPage, value);
    }

    public NavigationItem? SelectedNavigation
    {
        get => _selectedNavigation;
        set
        {
            if (SetProperty(ref _selectedNavigation, value) && value is not null && IsLoggedIn)
            {
                CurrentPage = value.Page;
            }
        }
    }

    public bool IsLoggedIn
    {
        get => _isLoggedIn;
        private set => SetProperty(ref _isLoggedIn, value);
    }

    public bool IsUpdateAvailable
    {
        get => _isUpdateAvailable;
        private set
        {
            if (SetProperty(ref _isUpdateAvailable, value))
            {
                DownloadUpdateCommand.RaiseCanExecuteChanged();
                DismissUpdateCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public string UpdateText
    {
        get => _updateText;
        private set => SetProperty(ref _updateText, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    private LoginViewModel CreateLogin(AppSettings settings) =>
        new(_auth, settings.LlmProvider == LlmProviderKind.GitHubModels, _clipboard);

    /// <summary>Switches between the login page and the main pages to match the session.</summary>
    private void ApplySession()
    {
        var loggedIn = _auth.IsAuthenticated;
        if (loggedIn == IsLoggedIn)
        {
            return;
        }

        if (!loggedIn)
        {
            // A fresh login page, so the last code and status are gone and the scope follows the
            // provider chosen since.
            Login = CreateLogin(_workflow.Settings);
        }

        IsLoggedIn = loggedIn;
        Profile.RefreshSession();
        CurrentPage = loggedIn ? SelectedNavigation?.Page ?? Projects : Login;
    }

    private void ShowInterview() => SelectedNavigation = _interviewItem;

    /// <summary>The onSaved callback of Settings and Profile.</summary>
    private void ApplySettings(AppSettings settings)
    {
        var workspaceChanged = !string.Equals(_workflow.Settings.WorkspacePath, settings.WorkspacePath, StringComparison.Ordinal);
        _workflow.Settings = settings;
        Loc.Instance.SetLanguage(settings.Language);
        foreach (var item in Navigation)
        {
            item.RefreshLabel();
        }

        // Profile and Settings both edit these three; each page shows what the other saved, so
        // its next Save keeps them.
        Profile.GitHubToken = Settings.GitHubToken = settings.GitHubToken;
        Profile.GitHubLogin = Settings.GitHubLogin = settings.GitHubLogin;
        Profile.PocketApiKey = Settings.PocketApiKey = settings.PocketApiKey;

        // Connector badges read the settings when listed.
        Integrations.Refresh();
        if (workspaceChanged)
        {
            // The Dashboard is bound to one workspace's index, so a new workspace needs a new one;
            // the project lists are read again from the new workspace.
            Dashboard = new DashboardViewModel(_workflow.Repository, _workflow.IndexPath);
            OnPropertyChanged(nameof(Dashboard));
            _dashboardItem.Page = Dashboard;
            if (IsLoggedIn && SelectedNavigation == _dashboardItem)
            {
                CurrentPage = Dashboard;
            }

            Projects.Refresh();
            Pocket.RefreshProjectsCommand.Execute(null);
        }

        Pocket.StartWebhookIfEnabled();
    }

    private void SaveTutorialCompleted()
    {
        // Read from the store so edits not yet saved on the Settings page are not written here.
        var updated = _store.Load().Clone();
        updated.TutorialCompleted = true;
        try
        {
            _store.Save(updated);
            _workflow.Settings = updated;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            StatusMessage = $"Could not save settings: {ex.Message}";
        }
    }

    /// <summary>
    /// Runs once at start. UpdateClient asks nothing without a server address and turns failures
    /// into "no update", so a failed check only leaves the banner hidden.
    /// </summary>
    private async Task CheckForUpdateAsync(AppSettings settings)
    {
        var version = typeof(ShellViewModel).Assembly.GetName().Version?.ToString(3) ?? "0.0.0";
        using var client = new UpdateClient(settings.LicenseServerUrl);
        var result = await client.CheckAsync(settings.UpdateChannel, version).ConfigureAwait(true);
        if (result.UpdateAvailable)
        {
            _updateUrl = result.DownloadUrl;
            UpdateText = string.IsNullOrWhiteSpace(result.Notes)
                ? $"Version {result.Version} is available."
                : $"Version {result.Version} is available: {result.Notes}";
            IsUpdateAvailable = true;
        }
    }

    private void DownloadUpdate()
    {
        if (string.IsNullOrWhiteSpace(_updateUrl))
        {
            return;
        }

        try
        {
            // Shell execute hands the address to the default browser.
            Process.Start(new ProcessStartInfo(_updateUrl) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            StatusMessage = $"Could not open the browser. Open {_updateUrl} manually. ({ex.Message})";
        }
    }
}
