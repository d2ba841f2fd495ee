/*
 * Holds the outcome of an update check, with optional details of the offered version.
 */
namespace AiManagerPipeline.Core.Updates;

public sealed record UpdateCheckResult(
    bool UpdateAvailable,
    string? Version = null,
    string? Notes = null,
    string? DownloadUrl = null,
    bool Mandatory = false,
    string? Message = null)
{
    /// <summary>
    /// Builds a no-update result in which only Message may be set.
    /// </summary>
    public static UpdateCheckResult None(string? message = null) => new(false, Message: message);
}
