using AiManagerPipeline.Core.Interview;

namespace AiManagerPipeline.Core.Autonomy;

/// <summary>One round of an autonomous interview run.</summary>
public sealed class AutonomyIteration
{
    /// <summary>1-based round number.</summary>
    public required int Number { get; init; }

    /// <summary>The state the state machine reported for this round.</summary>
    public required InterviewState State { get; init; }

    public required AutonomyAction Action { get; init; }

    /// <summary>How many answers this round drafted.</summary>
    public required int DraftedCount { get; init; }

    /// <summary>Completeness score seen at the start of the round.</summary>
    public required double CompletenessScore { get; init; }
}
