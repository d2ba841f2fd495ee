using AiManagerPipeline.Core.Models;

namespace AiManagerPipeline.Core.Interview;

// SKELETON: filled in by the interview-logic work of issue 2.
public sealed class AdaptiveInterviewEngine
{
    public IReadOnlyList<InterviewQuestion> GenerateQuestions(Transcript transcript, InterviewOptions options) =>
        throw new NotImplementedException();

    public IReadOnlyList<TopicCoverage> AssessCoverage(
        Transcript transcript,
        IReadOnlyList<InterviewQuestion> questions,
        IReadOnlyDictionary<string, InterviewAnswer> answers,
        InterviewOptions options) =>
        throw new NotImplementedException();

    public IReadOnlyList<InterviewQuestion> GenerateFollowUps(
        IReadOnlyList<InterviewQuestion> questions,
        IReadOnlyDictionary<string, InterviewAnswer> answers,
        InterviewOptions options) =>
        throw new NotImplementedException();
}
