namespace AiManagerPipeline.Core.Models;

/// <summary>One interview question with a stable id, asked about one topic block.</summary>
public sealed class InterviewQuestion
{
    /// <summary>Stable identifier, e.g. <c>mvp-scope-1</c>; answers are keyed by it.</summary>
    public required string Id { get; init; }

    /// <summary>The topic block the question belongs to.</summary>
    public required TopicBlock TopicBlock { get; init; }

    /// <summary>The question text shown to the user.</summary>
    public required string Text { get; init; }
}
