namespace AiManagerPipeline.Core.Interview;

/// <summary>
/// Scores how complete an interview is and recommends the next move. The score is
/// <c>coverageWeight × covered share + confidenceWeight × mean answer confidence</c>, clamped to
/// [0..1]; without answers the covered share stands in for the confidence, as nothing was asked.
/// Done only when every topic is covered and the score is at least <c>1 − tolerance</c> (the
/// default 0.7, 0.3, 0.1 needs a mean confidence of about 0.67); every topic covered but a lower
/// score asks targeted follow-ups; any uncovered topic (or no topics at all) asks more questions.
/// </summary>
public sealed class CompletenessScorer
{
    private readonly double _coverageWeight;
    private readonly double _confidenceWeight;
    private readonly double _tolerance;

    public CompletenessScorer(double coverageWeight, double confidenceWeight, double tolerance)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(coverageWeight);
        ArgumentOutOfRangeException.ThrowIfNegative(confidenceWeight);
        ArgumentOutOfRangeException.ThrowIfNegative(tolerance);
        _coverageWeight = coverageWeight;
        _confidenceWeight = confidenceWeight;
        _tolerance = tolerance;
    }

    public CompletenessScore Evaluate(IReadOnlyList<TopicCoverage> coverage, IReadOnlyList<AnswerConfidence> confidences)
    {
        ArgumentNullException.ThrowIfNull(coverage);
        ArgumentNullException.ThrowIfNull(confidences);

        // Empty lists give share 0 rather than dividing by zero; no topics is never complete.
        var coveredShare = coverage.Count == 0 ? 0 : (double)coverage.Count(c => c.IsCovered) / coverage.Count;
        var confidence = confidences.Count == 0 ? coveredShare : confidences.Average(c => c.Score);
        // Rounded like ConfidenceScorer, so 0.9 compares as 0.9 and not 0.8999999.
        var score = Math.Round(Math.Clamp(_coverageWeight * coveredShare + _confidenceWeight * confidence, 0, 1), 3);

        var allCovered = coverage.Count > 0 && coveredShare >= 1;
        var recommendation = !allCovered
            ? CompletenessRecommendation.AskMoreQuestions
            : score >= 1 - _tolerance
                ? CompletenessRecommendation.Done
                : CompletenessRecommendation.AskTargetedFollowUps;
        return new CompletenessScore { Score = score, Recommendation = recommendation };
    }
}
