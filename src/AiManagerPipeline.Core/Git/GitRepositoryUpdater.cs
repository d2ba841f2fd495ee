using System.Text;
using System.Threading;
using AiManagerPipeline.Core.Llm;

namespace AiManagerPipeline.Core.Git;

/// <summary>
/// Pulls the latest changes for a pipeline's repository branch before the pipeline runs,
/// using the locally installed <c>git</c> executable. Deliberately conservative: it updates
/// only when the working tree is clean (never discards local work), only fast-forwards
/// (never merges or rewrites history), and never throws — every non-success outcome is
/// reported in the returned <see cref="GitUpdateResult"/> so the caller can log it and
/// continue running without blocking the pipeline.
/// </summary>
public sealed class GitRepositoryUpdater
{
    private readonly IProcessRunner _runner;
    private readonly string _executable;

    /// <summary>
    /// A blank executable name falls back to "git"; the runner parameter lets a different
    /// IProcessRunner be passed in.
    /// </summary>
    public GitRepositoryUpdater(IProcessRunner? runner = null, string executable = "git")
    {
        _runner = runner ?? new ProcessRunner();
        _executable = string.IsNullOrWhiteSpace(executable) ? "git" : executable;
    }

    /// <summary>
    /// Fetches and (when safe) fast-forwards <paramref name="repositoryPath"/> to the
    /// latest <paramref name="branch"/>. Never throws; the outcome always reflects why.
    /// </summary>
    public GitUpdateResult Update(string repositoryPath, string branch, CancellationToken cancellationToken = default)
    {
        var repo = (repositoryPath ?? string.Empty).Trim();
        var target = (branch ?? string.Empty).Trim();
        if (string.IsNullOrEmpty(repo) || string.IsNullOrEmpty(target))
        {
            // A missing configuration is reported as Skipped rather than Failed, so an
            // unconfigured pipeline does not show an error.
            return new GitUpdateResult(GitUpdateStatus.Skipped, target, "No repository path or tracked branch configured; skipping pull.");
        }

        // A branch beginning with '-' would be read by git as an option in checkout/pull, so it is
        // rejected before any command runs.
        if (target.StartsWith('-'))
        {
            return new GitUpdateResult(GitUpdateStatus.Failed, target, $"Invalid branch name: {target}");
        }

        if (!Directory.Exists(repo))
        {
            return new GitUpdateResult(GitUpdateStatus.Failed, target, $"Repository path not found: {repo}");
        }

        // The only check here is whether the process could be started; an unstartable executable
        // is reported as git being absent.
        if (!Run("--version", repo, cancellationToken).Started)
        {
            return new GitUpdateResult(GitUpdateStatus.Failed, target, "Git is not installed or not on PATH; skipping pull.");
        }

        var insideWorkTree = Run("rev-parse --is-inside-work-tree", repo, cancellationToken);
        // The output is matched on its prefix after trimming, so the trailing newline and casing
        // do not matter.
        if (!insideWorkTree.Started || insideWorkTree.ExitCode != 0
            || !insideWorkTree.StandardOutput.Trim().StartsWith("true", StringComparison.OrdinalIgnoreCase))
        {
            return new GitUpdateResult(GitUpdateStatus.Failed, target, $"Path is not a Git repository: {repo}");
        }

        var status = Run("status --porcelain", repo, cancellationToken);
        // Only a successful, non-empty porcelain listing blocks the update. If status fails or
        // cannot start, the code goes on to fetch, and later git commands report their own errors.
        if (status.Started && status.ExitCode == 0 && !string.IsNullOrWhiteSpace(status.StandardOutput))
        {
            return new GitUpdateResult(
                GitUpdateStatus.DirtyWorkingTree,
                target,
                $"Working tree has uncommitted changes; skipped pulling '{target}' to avoid data loss.");
        }

        // Fetch runs before checkout so that a branch existing only on the remote can be checked
        // out.
        var fetch = Run("fetch --prune", repo, cancellationToken);
        if (!fetch.Started || fetch.ExitCode != 0)
        {
            return new GitUpdateResult(GitUpdateStatus.Failed, target, $"git fetch failed: {Describe(fetch)}");
        }

        var checkout = Run($"checkout {Quote(target)}", repo, cancellationToken);
        if (!checkout.Started || checkout.ExitCode != 0)
        {
            return new GitUpdateResult(GitUpdateStatus.Failed, target, $"Could not check out branch '{target}': {Describe(checkout)}");
        }

        // With --ff-only the pull exits non-zero instead of merging when local and remote have
        // diverged; that case ends as Failed.
        var pull = Run($"pull --ff-only origin {Quote(target)}", repo, cancellationToken);
        if (!pull.Started || pull.ExitCode != 0)
        {
            return new GitUpdateResult(GitUpdateStatus.Failed, target, $"git pull failed for '{target}': {Describe(pull)}");
        }

        return new GitUpdateResult(GitUpdateStatus.Updated, target, $"Pulled latest changes for branch '{target}'.");
    }

    /// <summary>The files git tracks under the path, or null when the path is no git work tree.</summary>
    internal IReadOnlyList<string>? TrackedFiles(string path)
    {
        if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
        {
            return null;
        }

        // quotepath=off lists non-ASCII names as they are.
        var listing = Run("-c core.quotepath=off ls-files", path, CancellationToken.None);
        if (!listing.Started || listing.ExitCode != 0)
        {
            return null;
        }

        return listing.StandardOutput.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    }

    private ProcessRunResult Run(string arguments, string workingDirectory, CancellationToken cancellationToken)
    {
        // git's own -C flag targets the repository instead of the runner's default directory.
        return _runner.Run(_executable, $"-C {Quote(workingDirectory)} {arguments}", cancellationToken);
    }

    /// <summary>
    /// This quotes a value as one Windows-style command-line argument. Backslashes are doubled only
    /// where they come before a quote, and each embedded quote is escaped. For example, a\b"c
    /// becomes "a\b\"c", and C:\x\ becomes "C:\x\\".
    /// </summary>
    private static string Quote(string value)
    {
        var builder = new StringBuilder("\"");
        var backslashes = 0;
        foreach (var ch in value)
        {
            if (ch == '\\')
            {
                backslashes++;
                continue;
            }

            builder.Append('\\', ch == '"' ? backslashes * 2 + 1 : backslashes).Append(ch);
            backslashes = 0;
        }

        // Trailing backslashes are doubled so that the closing quote is not escaped.
        return builder.Append('\\', backslashes * 2).Append('"').ToString();
    }

    /// <summary>
    /// In the message, stderr is preferred, then stdout, and finally the bare exit code.
    /// </summary>
    private static string Describe(ProcessRunResult result)
    {
        if (!string.IsNullOrWhiteSpace(result.StandardError))
        {
            return result.StandardError.Trim();
        }

        if (!string.IsNullOrWhiteSpace(result.StandardOutput))
        {
            return result.StandardOutput.Trim();
        }

        return $"exit code {result.ExitCode}";
    }
}
