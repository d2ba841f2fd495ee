namespace AiManagerPipeline.Core.Interview;

/// <summary>How complete the interview is, and what to do next.</summary>
public sealed class CompletenessScore
{
    /// <summary>Completeness in [0..1].</summary>
    public required double Score { get; init; }

    public required CompletenessRecommendation Recommendation { get; init; }
}
