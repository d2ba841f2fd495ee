namespace AiManagerPipeline.Core.Llm;

/// <summary>
/// When the GitHub CLI (gh) is installed and logged in, reuses its already-present
/// session to obtain a token and resolve the account, so the common GitHub case
/// needs zero manual input.
/// </summary>
public sealed class GitHubCli
{
    private readonly IProcessRunner _runner;
    private readonly string _executable;

    public GitHubCli(IProcessRunner? runner = null, string executable = "gh")
    {
        _runner = runner ?? new ProcessRunner();
        _executable = string.IsNullOrWhiteSpace(executable) ? "gh" : executable;
    }

    /// <summary>True when `gh --version` runs successfully (CLI present).</summary>
    public bool IsInstalled(CancellationToken cancellationToken = default)
    {
        var result = _runner.Run(_executable, "--version", cancellationToken);
        return result.Started && result.ExitCode == 0;
    }

    /// <summary>Obtains a token from an existing `gh auth` session plus the account name.</summary>
    public GitHubCliResult GetToken(CancellationToken cancellationToken = default)
    {
        // Does gh exist at all?
        var version = _runner.Run(_executable, "--version", cancellationToken);
        // Only whether gh started is checked here, not its exit code, so a gh that starts but
        // fails --version still goes on to "auth token".
        if (!version.Started)
        {
            return new GitHubCliResult(false, string.Empty, string.Empty, "GitHub CLI (gh) is not installed or not on PATH.");
        }

        var tokenResult = _runner.Run(_executable, "auth token", cancellationToken);
        // Failure needs no start, a nonzero exit, or empty stdout; gh's own stderr is shown when
        // present, otherwise a login hint.
        if (!tokenResult.Started || tokenResult.ExitCode != 0 || string.IsNullOrWhiteSpace(tokenResult.StandardOutput))
        {
            var detail = string.IsNullOrWhiteSpace(tokenResult.StandardError)
                ? "not logged in — run 'gh auth login'."
                : tokenResult.StandardError;
            return new GitHubCliResult(false, string.Empty, string.Empty, "Could not read token from gh: " + detail);
        }

        var token = tokenResult.StandardOutput.Trim();
        // The login lookup is best-effort: if it fails, the token is still returned with an empty
        // login and no " as …" in the message.
        var login = GetLogin(cancellationToken);
        var who = string.IsNullOrEmpty(login) ? string.Empty : " as " + login;
        return new GitHubCliResult(true, token, login, "Token obtained from GitHub CLI" + who + ".");
    }

    private string GetLogin(CancellationToken cancellationToken)
    {
        // Uses gh's own session and its --jq filter, so only the login string is printed.
        var result = _runner.Run(_executable, "api user --jq .login", cancellationToken);
        if (!result.Started || result.ExitCode != 0)
        {
            return string.Empty;
        }

        return result.StandardOutput.Trim();
    }
}
