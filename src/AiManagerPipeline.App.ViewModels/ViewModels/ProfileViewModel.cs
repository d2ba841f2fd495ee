/*
 * Edits profile and account fields that are copied from an AppSettings snapshot at construction
 * and written back through the settings store. Save loads the stored settings, clones them,
 * overlays the six page fields, normalizes them, stores the result and hands it to the onSaved
 * callback. The GitHub, GitHub CLI and Pocket commands change only the in-memory fields and the
 * status, so Save is still needed to persist them. RegisterLicense writes the key and a machine id
 * to the store itself before it contacts the licence server. The session properties read the
 * authentication service live and reach the UI only when RefreshSession is called.
 */
using AiManagerPipeline.App.Mvvm;
using AiManagerPipeline.Core.Auth;
using AiManagerPipeline.Core.Licensing;
using AiManagerPipeline.Core.Llm;
using AiManagerPipeline.Core.Settings;

namespace AiManagerPipeline.App.ViewModels;

/// <summary>
/// Drives the Profile page: account and integration settings (GitHub/Copilot, Pocket, licence).
/// These are persisted through the same <see cref="ISettingsStore"/> the Settings page uses,
/// so anything saved here is picked up by the workflow immediately.
/// </summary>
public sealed class ProfileViewModel : ObservableObject
{
    private readonly ISettingsStore _store;
    /// <summary>
    /// Receives the normalized settings after each store write, from both Save and RegisterLicense.
    /// </summary>
    private readonly Action<AppSettings> _onSaved;
    private readonly AuthenticationService _auth;
    /// <summary>
    /// Bound directly to SignOutCommand; this class does no sign-out work of its own.
    /// </summary>
    private readonly Action _onSignOut;

    public ProfileViewModel(ISettingsStore store, AppSettings current, Action<AppSettings> onSaved, AuthenticationService auth, Action onSignOut)
    {
        _store = store ?? throw new ArgumentNullException(nameof(store));
        // The snapshot is read only in this constructor and is not kept.
        ArgumentNullException.ThrowIfNull(current);
        _onSaved = onSaved ?? throw new ArgumentNullException(nameof(onSaved));
        _auth = auth ?? throw new ArgumentNullException(nameof(auth));
        _onSignOut = onSignOut ?? throw new ArgumentNullException(nameof(onSignOut));

        // Seeded once; later changes to the stored settings do not appear here until a new
        // instance is built.
        _userDisplayName = current.UserDisplayName;
        _userEmail = current.UserEmail;
        _gitHubToken = current.GitHubToken;
        _gitHubLogin = current.GitHubLogin;
        _pocketApiKey = current.PocketApiKey;
        _licenseKey = current.LicenseKey;

        SaveCommand = new RelayCommand(Save);
        ConnectGitHubCommand = new RelayCommand(ConnectGitHub);
        UseGitHubCliCommand = new RelayCommand(UseGitHubCli);
        TestPocketCommand = new RelayCommand(TestPocket);
        RegisterLicenseCommand = new RelayCommand(RegisterLicense);
        SignOutCommand = new RelayCommand(_onSignOut);
    }

    // ---- sign-in state (read-only mirror of the active session) ---------------

    /// <summary>GitHub login of the authenticated user, or empty when signed out.</summary>
    public string SessionLogin => _auth.CurrentSession?.Login ?? string.Empty;

    /// <summary>OAuth scopes granted to the current session, or empty when signed out.</summary>
    public string SessionScopes => _auth.CurrentSession?.Scopes ?? string.Empty;

    /// <summary>
    /// Like the other session properties, this has no notification of its own; RefreshSession
    /// raises it.
    /// </summary>
    public bool IsSignedIn => _auth.IsAuthenticated;

    /// <summary>True when the signed-in token cannot call GitHub Copilot models.</summary>
    public bool NeedsModelsScope => _auth.CurrentSession?.NeedsModelsScope ?? false;

    /// <summary>Called after a sign-in or sign-out so the bound session mirror is read again.</summary>
    public void RefreshSession()
    {
        OnPropertyChanged(nameof(SessionLogin));
        OnPropertyChanged(nameof(SessionScopes));
        OnPropertyChanged(nameof(IsSignedIn));
        OnPropertyChanged(nameof(NeedsModelsScope));
    }

    // ---- user ----------------------------------------------------------------

    private string _userDisplayName;
    public string UserDisplayName { get => _userDisplayName; set => SetProperty(ref _userDisplayName, value); }

    private string _userEmail;
    public string UserEmail { get => _userEmail; set => SetProperty(ref _userEmail, value); }

    // ---- GitHub / Copilot ----------------------------------------------------

    private string _gitHubToken;
    public string GitHubToken { get => _gitHubToken; set => SetProperty(ref _gitHubToken, value); }

    private string _gitHubLogin;
    public string GitHubLogin { get => _gitHubLogin; set => SetProperty(ref _gitHubLogin, value); }

    // ---- Pocket --------------------------------------------------------------

    private string _pocketApiKey;
    public string PocketApiKey { get => _pocketApiKey; set => SetProperty(ref _pocketApiKey, value); }

    // ---- licence -------------------------------------------------------------

    private string _licenseKey;
    public string LicenseKey { get => _licenseKey; set => SetProperty(ref _licenseKey, value); }

    /// <summary>
    /// Kept apart from StatusMessage and written only by RegisterLicense.
    /// </summary>
    private string _licenseStatus = "Enter your license key and click Register to activate this device.";
    public string LicenseStatus { get => _licenseStatus; set => SetProperty(ref _licenseStatus, value); }

    // ---- status --------------------------------------------------------------

    private string _statusMessage = "Set up your profile and accounts, then click Save.";
    public string StatusMessage { get => _statusMessage; set => SetProperty(ref _statusMessage, value); }

    public RelayCommand SaveCommand { get; }
    public RelayCommand ConnectGitHubCommand { get; }
    public RelayCommand UseGitHubCliCommand { get; }
    public RelayCommand TestPocketCommand { get; }
    public RelayCommand RegisterLicenseCommand { get; }
    public RelayCommand SignOutCommand { get; }

    private void Save()
    {
        // Starting from the stored settings rather than the constructor snapshot keeps the fields
        // this page does not edit as they are currently saved.
        var settings = _store.Load().Clone();
        settings.UserDisplayName = UserDisplayName;
        settings.UserEmail = UserEmail;
        settings.GitHubToken = GitHubToken;
        settings.GitHubLogin = GitHubLogin;
        settings.PocketApiKey = PocketApiKey;
        settings.LicenseKey = LicenseKey;
        // The normalized settings are stored and passed on, but the page fields keep the values as
        // typed.
        var normalized = settings.Normalized();

        try
        {
            _store.Save(normalized);
            _onSaved(normalized);
            StatusMessage = "Profile saved and applied.";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            StatusMessage = "Could not save profile: " + ex.Message;
        }
    }

    private async void ConnectGitHub()
    {
        StatusMessage = "Connecting to GitHub…";
        try
        {
            using var client = new GitHubAccountClient();
            // Validates the token as currently typed, which may not be saved yet.
            var result = await client.ValidateAsync(GitHubToken).ConfigureAwait(true);
            // Assigned whether or not validation succeeded.
            GitHubLogin = result.Login;
            StatusMessage = result.Success
                ? "GitHub connected as " + result.Login + ". Click Save to keep it."
                : "GitHub connection failed: " + result.Message;
        }
        catch (Exception ex)
        {
            StatusMessage = "GitHub connection error: " + ex.Message;
        }
    }

    private async void UseGitHubCli()
    {
        StatusMessage = "Reading token from GitHub CLI…";
        try
        {
            // Task.Run keeps the CLI read off the calling thread; resuming on the captured context
            // lets the properties be assigned afterwards.
            var cli = await Task.Run(() => new GitHubCli().GetToken()).ConfigureAwait(true);
            if (!cli.Success)
            {
                StatusMessage = cli.Message;
                return;
            }

            // The null-forgiving operator relies on a successful result carrying a token.
            GitHubToken = cli.Token!;
            GitHubLogin = cli.Login;
            StatusMessage = cli.Message + " Click Save to keep it.";
        }
        catch (Exception ex)
        {
            StatusMessage = "GitHub CLI error: " + ex.Message;
        }
    }

    private async void TestPocket()
    {
        StatusMessage = "Testing Pocket connection…";
        try
        {
            // Only the base URL comes from the store; the key is the one typed on the page, so an
            // unsaved key can be tested.
            var current = _store.Load();
            using var client = new AiManagerPipeline.Core.Integrations.Pocket.PocketApiClient(PocketApiKey, current.PocketBaseUrl);
            if (!client.IsConfigured)
            {
                StatusMessage = "Enter a Pocket API key first.";
                return;
            }

            // Only one recording is requested, so the count confirms access rather than the
            // account total.
            var recordings = await client.ListRecordingsAsync(limit: 1).ConfigureAwait(true);
            StatusMessage = $"Pocket connected. {recordings.Count} recording(s) reachable. Click Save to keep it.";
        }
        catch (Exception ex)
        {
            StatusMessage = "Pocket test failed: " + ex.Message;
        }
    }

    private async void RegisterLicense()
    {
        // Null means the key was rejected; otherwise the page field is replaced with the
        // normalized form.
        var normalized = LicenseKeyValidator.Normalize(LicenseKey);
        if (normalized is null)
        {
            LicenseStatus = "That does not look like a valid license key.";
            return;
        }

        LicenseKey = normalized;

        // Works on stored settings, so other unsaved edits on this page are not included in the
        // write below.
        var current = _store.Load().Clone();
        if (string.IsNullOrWhiteSpace(current.LicenseServerUrl))
        {
            LicenseStatus = "Set the license server URL in Settings first.";
            return;
        }

        if (string.IsNullOrWhiteSpace(current.MachineId))
        {
            // Generated only when missing and then saved, so later activations reuse the same id.
            current.MachineId = Guid.NewGuid().ToString("N");
        }
        current.LicenseKey = normalized;
        current = current.Normalized();
        // Saved before the server is contacted, so the key and machine id persist even if
        // activation fails.
        _store.Save(current);
        _onSaved(current);

        LicenseStatus = "Activating license…";
        try
        {
            using var client = new LicenseClient(current.LicenseServerUrl);
            // Label the device so the licence holder can recognise it in the seat list,
            // not just by a bare machine id. The instance key is the stable machine id.
            var deviceName = string.IsNullOrWhiteSpace(current.UserDisplayName)
                ? Environment.MachineName
                : $"{current.UserDisplayName} ({Environment.MachineName})";
            // MachineId is non-empty here because it was filled in above when blank.
            var result = await client.ActivateAsync(normalized, current.MachineId!, deviceName).ConfigureAwait(true);
            // Example: a valid result with no plan and no expiry reads "License active —
            // licensed."
            LicenseStatus = result.Valid
                ? $"License active — {result.Plan ?? "licensed"}." + (result.ExpiresAt is { } expiry ? $" Expires {expiry:yyyy-MM-dd}." : string.Empty)
                : "License not activated: " + result.Message;
        }
        catch (Exception ex)
        {
            LicenseStatus = "License activation error: " + ex.Message;
        }
    }
}
