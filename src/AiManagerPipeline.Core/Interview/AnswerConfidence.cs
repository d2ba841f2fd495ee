namespace AiManagerPipeline.Core.Interview;

/// <summary>Heuristic confidence of one answer, as scored by <see cref="ConfidenceScorer"/>.</summary>
public sealed class AnswerConfidence
{
    public required string QuestionId { get; init; }

    /// <summary>Confidence in [0..1].</summary>
    public required double Score { get; init; }

    public required int WordCount { get; init; }

    public required bool HasContradiction { get; init; }
}
