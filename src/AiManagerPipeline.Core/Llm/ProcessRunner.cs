using System.ComponentModel;
using System.Diagnostics;

namespace AiManagerPipeline.Core.Llm;

/// <summary>Runs a process with stdout/stderr redirected (no shell), waits, and reports the result.</summary>
public sealed class ProcessRunner : IProcessRunner
{
    public ProcessRunResult Run(string fileName, string arguments, CancellationToken cancellationToken = default)
    {
        var psi = new ProcessStartInfo
        {
            FileName = fileName,
            Arguments = arguments,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true
        };

        try
        {
            using var process = Process.Start(psi);
            if (process is null)
            {
                return new ProcessRunResult(false, -1, string.Empty, "Process could not be started.");
            }

            // Cancelling ends the child, which closes its pipes, so the reads and the wait below
            // return and the cancellation is thrown.
            using var cancellation = cancellationToken.Register(() => process.Kill(entireProcessTree: true));
            // Stderr is read in the background while stdout is read, so a child that fills the
            // stderr pipe first cannot stall both sides.
            var stderrRead = process.StandardError.ReadToEndAsync();
            var stdout = process.StandardOutput.ReadToEnd();
            var stderr = stderrRead.GetAwaiter().GetResult();
            process.WaitForExit();
            cancellationToken.ThrowIfCancellationRequested();

            // Started is true whatever the exit code; callers must check ExitCode themselves.
            return new ProcessRunResult(true, process.ExitCode, stdout.Trim(), stderr.Trim());
        }
        catch (Exception ex) when (ex is Win32Exception or InvalidOperationException)
        {
            return new ProcessRunResult(false, -1, string.Empty, ex.Message);
        }
    }
}
