/*
 * Describes a content sync outcome: whether anything changed, the pack version, counts of items
 * written and removed, and a message.
 */
namespace AiManagerPipeline.Core.Content;

public sealed record ContentSyncResult(
    bool Changed,
    string? PackVersion = null,
    int ItemsWritten = 0,
    int ItemsRemoved = 0,
    string? Message = null)
{
    /// <summary>
    /// Builds an unchanged result with both counts zero.
    /// </summary>
    public static ContentSyncResult NoChange(string? version = null, string? message = null)
    {
        return new ContentSyncResult(false, version, 0, 0, message);
    }
}
