using AiManagerPipeline.Core.Models;

namespace AiManagerPipeline.Core.Interview;

/// <summary>A question with the priority the rule engine gave it and why.</summary>
public sealed class PrioritizedQuestion
{
    public required InterviewQuestion Question { get; init; }

    public required QuestionPriority Priority { get; init; }

    /// <summary>Short rationale shown next to the question.</summary>
    public required string Reason { get; init; }
}
