namespace AiManagerPipeline.Core.Storage;

/// <summary>
/// A slim projection of a project, used by the project list.
/// </summary>
public sealed class ProjectIndexSummary
{
    public required string Slug { get; init; }

    public required string Name { get; init; }

    public required string Status { get; init; }

    /// <summary>
    /// Required, so an untagged project needs an empty list rather than null.
    /// </summary>
    public required IReadOnlyList<string> Tags { get; init; }

    public required int RequirementCount { get; init; }

    public required int InterviewCount { get; init; }

    public required int TranscriptCount { get; init; }
}
