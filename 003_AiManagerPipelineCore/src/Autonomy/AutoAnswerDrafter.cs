using AiManagerPipeline.Core.Interview;
using AiManagerPipeline.Core.Models;

namespace AiManagerPipeline.Core.Autonomy;

// SKELETON: filled in by the interview-logic work of issue 2.
public sealed class AutoAnswerDrafter
{
    public AutoAnswerDraft Draft(
        Transcript transcript,
        IReadOnlyList<InterviewQuestion> openQuestions,
        IReadOnlyDictionary<string, InterviewAnswer> answers) =>
        throw new NotImplementedException();
}

/// <summary>What one drafting pass produced: answers keyed by question id, and what it could not answer.</summary>
public sealed class AutoAnswerDraft
{
    public required IReadOnlyDictionary<string, InterviewAnswer> Answers { get; init; }

    public required IReadOnlyList<InterviewQuestion> Unresolved { get; init; }
}
