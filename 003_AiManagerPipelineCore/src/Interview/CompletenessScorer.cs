namespace AiManagerPipeline.Core.Interview;

// SKELETON: filled in by the interview-logic work of issue 2.
public sealed class CompletenessScorer
{
    public CompletenessScorer(double a, double b, double c)
    {
    }

    public CompletenessScore Evaluate(IReadOnlyList<TopicCoverage> coverage, IReadOnlyList<AnswerConfidence> confidences) =>
        throw new NotImplementedException();
}
