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

            // Stdout is read to the end before stderr; a child that fills the stderr pipe first
            // can stall both sides.
            var stdout = process.StandardOutput.ReadToEnd();
            var stderr = process.StandardError.ReadToEnd();
            // The wait has no timeout and the cancellation token is never used, so a process that
            // doesn't exit blocks this call.
            process.WaitForExit();

            // Started is true whatever the exit code; callers must check ExitCode themselves.
            return new ProcessRunResult(true, process.ExitCode, stdout.Trim(), stderr.Trim());
        }
        catch (Exception ex) when (ex is Win32Exception or InvalidOperationException)
        {
            return new ProcessRunResult(false, -1, string.Empty, ex.Message);
        }
    }
}
