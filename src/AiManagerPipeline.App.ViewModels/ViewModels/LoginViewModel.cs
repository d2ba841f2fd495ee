/*
 * Runs the GitHub device-code sign-in from a screen: it requests a code, shows it, opens the
 * verification page and waits for the user to approve. StartLoginAsync drives the whole flow
 * through AuthenticationService, while the cancel, copy and open commands act on the state it
 * sets. A single CancellationTokenSource that exists only during an attempt connects the cancel
 * command to both awaited service calls. Each property setter re-evaluates the command that
 * depends on it, so enabling follows state without extra calls.
 */
using System.Threading;
using System.Threading.Tasks;
using AiManagerPipeline.App.Mvvm;
using AiManagerPipeline.App.Platform;
using AiManagerPipeline.Core.Auth;

namespace AiManagerPipeline.App.ViewModels;

/// <summary>
/// Drives the GitHub device-code sign-in screen. The clipboard is handed to it through a service.
/// </summary>
public sealed class LoginViewModel : ObservableObject
{
    private readonly AuthenticationService _auth;
    /// <summary>
    /// Chooses between the models scopes and the default scopes when the device code is requested.
    /// </summary>
    private readonly bool _requestModelsScope;
    private readonly IClipboardService _clipboard;

    private bool _isAwaitingAuthorization;
    private bool _isBusy;
    /// <summary>
    /// Non-null only while StartLoginAsync runs, so CancelLogin does nothing to any token outside
    /// an attempt.
    /// </summary>
    private CancellationTokenSource? _cts;
    private string _statusMessage = "Click \"Login with GitHub\" to authorize this app with your GitHub account.";
    private string _userCode = string.Empty;
    private string _verificationUri = string.Empty;

    /// <param name="requestModelsScope">
    /// Set when signing in to chat with AI models: the request then also includes the <c>models</c> scope.
    /// </param>
    public LoginViewModel(AuthenticationService auth, bool requestModelsScope = false, IClipboardService? clipboard = null)
    {
        _auth = auth ?? throw new ArgumentNullException(nameof(auth));
        _requestModelsScope = requestModelsScope;
        // Falls back to a shared null implementation so CopyCode can call it without a null check.
        _clipboard = clipboard ?? NullClipboardService.Instance;

        // ConfigureAwait(true) resumes on the captured context, so the property changes after each
        // await happen there.
        LoginCommand = new RelayCommand(async () => await StartLoginAsync().ConfigureAwait(true), () => !IsBusy);
        CancelCommand = new RelayCommand(CancelLogin, () => IsAwaitingAuthorization);
        CopyCodeCommand = new RelayCommand(CopyCode, () => !string.IsNullOrEmpty(UserCode));
        OpenBrowserCommand = new RelayCommand(OpenBrowser, () => !string.IsNullOrEmpty(VerificationUri));
    }

    /// <summary>Raised once a real token has been obtained and saved; the host should then hand control back.</summary>
    public event EventHandler? LoginSucceeded;

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public string UserCode
    {
        get => _userCode;
        private set
        {
            if (SetProperty(ref _userCode, value))
            {
                CopyCodeCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public string VerificationUri
    {
        get => _verificationUri;
        private set
        {
            if (SetProperty(ref _verificationUri, value))
            {
                OpenBrowserCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public bool IsAwaitingAuthorization
    {
        get => _isAwaitingAuthorization;
        private set
        {
            if (SetProperty(ref _isAwaitingAuthorization, value))
            {
                CancelCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            if (SetProperty(ref _isBusy, value))
            {
                LoginCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public RelayCommand LoginCommand { get; }

    public RelayCommand CancelCommand { get; }

    public RelayCommand CopyCodeCommand { get; }

    public RelayCommand OpenBrowserCommand { get; }

    private async Task StartLoginAsync()
    {
        // Guards against re-entry even if the command is invoked while disabled.
        if (IsBusy)
        {
            return;
        }

        IsBusy = true;
        StatusMessage = "Requesting a device code from GitHub…";
        _cts = new CancellationTokenSource();
        try
        {
            var scope = _requestModelsScope ? GitHubOAuthConfig.ModelsScopes : GitHubOAuthConfig.DefaultScopes;
            var device = await _auth.BeginLoginAsync(scope, _cts.Token).ConfigureAwait(true);
            UserCode = device.UserCode;
            VerificationUri = device.VerificationUri;
            IsAwaitingAuthorization = true;
            StatusMessage = $"Enter the code {device.UserCode} at {device.VerificationUri} — opening your browser…";
            // Opens the browser before waiting so the user can approve while CompleteLoginAsync
            // waits; a failure to open only changes the status message.
            OpenBrowser();

            // Returns when the service produces a result. If the token is cancelled, an
            // OperationCanceledException is thrown and caught below.
            var result = await _auth.CompleteLoginAsync(device, null, _cts.Token).ConfigureAwait(true);
            IsAwaitingAuthorization = false;
            StatusMessage = result.Message;
            // On failure the code stays visible; on success it is cleared before LoginSucceeded
            // fires.
            if (result.Success)
            {
                UserCode = string.Empty;
                LoginSucceeded?.Invoke(this, EventArgs.Empty);
            }
        }
        catch (OperationCanceledException)
        {
            // A cancel from CancelLogin lands here, with the same message CancelLogin already set.
            StatusMessage = "Login cancelled.";
        }
        catch (Exception ex)
        {
            // Any other failure, including one from BeginLoginAsync, is reported instead of being
            // thrown out of the command's async lambda.
            StatusMessage = $"Login failed: {ex.Message}";
        }
        finally
        {
            // Runs on every exit path: it re-enables Login, disables Cancel and disposes the token
            // source so the next attempt starts fresh.
            IsAwaitingAuthorization = false;
            IsBusy = false;
            _cts?.Dispose();
            _cts = null;
        }
    }

    private void CancelLogin()
    {
        // Only signals the token; the finally block in StartLoginAsync still resets IsBusy and
        // disposes the source once its await ends.
        _cts?.Cancel();
        IsAwaitingAuthorization = false;
        StatusMessage = "Login cancelled.";
    }

    private void CopyCode()
    {
        if (string.IsNullOrEmpty(UserCode))
        {
            return;
        }
        // If copying fails, the status asks the user to copy the code by hand instead.
        if (_clipboard.TrySetText(UserCode))
        {
            StatusMessage = $"Code {UserCode} copied. Paste it at {VerificationUri}.";
        }
        else
        {
            StatusMessage = $"Copy the code {UserCode} and paste it at {VerificationUri}.";
        }
    }

    private void OpenBrowser()
    {
        if (string.IsNullOrEmpty(VerificationUri))
        {
            return;
        }
        try
        {
            // UseShellExecute lets the operating system open the URL with the default handler
            // instead of treating it as an executable path.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(VerificationUri) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            // Any launch failure is reported together with the URL so the user can open it
            // manually; nothing is rethrown.
            StatusMessage = $"Could not open the browser automatically. Open {VerificationUri} manually. ({ex.Message})";
        }
    }
}
