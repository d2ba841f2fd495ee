using AiManagerPipeline.Core.Models;

namespace AiManagerPipeline.Core.Interview;

// SKELETON: filled in by the interview-logic work of issue 2.
public sealed class AdaptiveRuleEngine
{
    public IReadOnlyList<PrioritizedQuestion> Prioritize(IReadOnlyList<InterviewQuestion> questions) =>
        throw new NotImplementedException();
}
