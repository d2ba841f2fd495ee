namespace AiManagerPipeline.Core.Interview;

/// <summary>The user's answer to one interview question.</summary>
public sealed class InterviewAnswer
{
    /// <summary>Id of the answered question.</summary>
    public required string QuestionId { get; init; }

    /// <summary>The answer text as entered.</summary>
    public required string Text { get; init; }
}
