using AiManagerPipeline.Core.Llm;

namespace AiManagerPipeline.Core.Auth;

/// <summary>
/// App-level façade over the GitHub Device Flow: starts a login, persists the resulting session,
/// restores it on launch, and exposes the current authenticated user to the rest of the app
/// through <see cref="CurrentSession"/>.
///
/// Splitting the device handshake (<see cref="BeginLoginAsync"/> → show the code → open the URL)
/// from completion (<see cref="CompleteLoginAsync"/>) lets the UI render the user code and let
/// the user cancel before blocking on the poll loop.
/// </summary>
public sealed class AuthenticationService : IDisposable
{
    private readonly GitHubDeviceAuthClient _deviceClient;
    private readonly GitHubAccountClient _accountClient;
    private readonly ISecureTokenStore _store;
    /// <summary>
    /// When false, the caller keeps ownership of both clients and Dispose leaves them open.
    /// </summary>
    private readonly bool _ownsClients;
    private GitHubSession? _current;

    public AuthenticationService(
        GitHubDeviceAuthClient deviceClient,
        GitHubAccountClient accountClient,
        ISecureTokenStore store,
        bool ownsClients = true)
    {
        _deviceClient = deviceClient ?? throw new ArgumentNullException(nameof(deviceClient));
        _accountClient = accountClient ?? throw new ArgumentNullException(nameof(accountClient));
        _store = store ?? throw new ArgumentNullException(nameof(store));
        _ownsClients = ownsClients;
    }

    // Raised on the thread that finished the login or sign-out — UI callers must marshal to their dispatcher.
    public event EventHandler? SessionChanged;

    public GitHubSession? CurrentSession => _current;

    /// <summary>
    /// A stored session that has become invalid reads as signed out even while CurrentSession is
    /// still set.
    /// </summary>
    public bool IsAuthenticated => _current?.IsValid ?? false;

    /// <summary>Loads a previously persisted session; returns whether a valid one was found.</summary>
    public bool RestoreSession()
    {
        var loaded = _store.Load();
        if (loaded is not null && loaded.IsValid)
        {
            _current = loaded;
            return true;
        }

        // Cleared even when a session was already in memory, so a failed restore always leaves the
        // service signed out.
        _current = null;
        return false;
    }

    /// <summary>
    /// Step 1: ask GitHub for a device + user code. Caller shows UserCode + VerificationUri; step 2
    /// then polls in the background.
    /// </summary>
    public Task<DeviceCodeResponse> BeginLoginAsync(
        string scopes = GitHubOAuthConfig.DefaultScopes,
        CancellationToken cancellationToken = default)
        => _deviceClient.RequestDeviceCodeAsync(scopes, cancellationToken);

    /// <summary>
    /// Step 2: poll until the user has authorised the device, then fetch the account and persist
    /// the session. Blocks the caller until completion, timeout, denial, or cancellation.
    /// </summary>
    public async Task<AuthenticationResult> CompleteLoginAsync(
        DeviceCodeResponse deviceCode,
        Func<TimeSpan, CancellationToken, Task>? delay = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(deviceCode);

        DeviceTokenResult token = await _deviceClient
            .PollForTokenAsync(deviceCode, delay, cancellationToken)
            .ConfigureAwait(false);

        if (!token.Success)
        {
            // A failed poll leaves the current session and the store unchanged and raises no
            // SessionChanged.
            return new AuthenticationResult(false, token.Message, session: null);
        }

        // The token is asserted non-null here, relying on a successful poll result always carrying
        // one.
        GitHubAccountResult account = await _accountClient
            .ValidateAsync(token.AccessToken!, cancellationToken)
            .ConfigureAwait(false);

        if (!account.Success)
        {
            return new AuthenticationResult(false,
                "Signed in with GitHub but could not read the account: " + account.Message,
                session: null);
        }

        var session = new GitHubSession(
            account.Login!,
            account.UserId,
            token.Scope,
            token.AccessToken!,
            ObtainedAt: DateTimeOffset.UtcNow,
            ExpiresAt: null);

        // Persisted before the in-memory swap and event, so a Save that throws leaves the previous
        // session in place and no event is raised.
        _store.Save(session);
        _current = session;
        SessionChanged?.Invoke(this, EventArgs.Empty);

        return new AuthenticationResult(true, "Signed in as " + session.Login + ".", session);
    }

    /// <summary>Drops the current session and clears persisted state. Fires <see cref="SessionChanged"/>.</summary>
    public void SignOut()
    {
        // Clear runs first; the event fires even if no session existed before.
        _store.Clear();
        _current = null;
        SessionChanged?.Invoke(this, EventArgs.Empty);
    }

    public void Dispose()
    {
        if (_ownsClients)
        {
            _deviceClient.Dispose();
            _accountClient.Dispose();
        }
    }
}
