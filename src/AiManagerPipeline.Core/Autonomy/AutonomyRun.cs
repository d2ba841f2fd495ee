/*
 * Holds one autonomous interview run's per-round records, accumulated answers, questions still
 * open and the completeness score from its final state-machine step.
 */
using AiManagerPipeline.Core.Interview;
using AiManagerPipeline.Core.Models;

namespace AiManagerPipeline.Core.Autonomy;

/// <summary>Outcome of one autonomous interview run.</summary>
public sealed class AutonomyRun
{
    public required IReadOnlyList<AutonomyIteration> Iterations { get; init; }

    public required IReadOnlyDictionary<string, InterviewAnswer> Answers { get; init; }

    public required IReadOnlyList<InterviewQuestion> Unresolved { get; init; }

    public required CompletenessScore Completeness { get; init; }

    /// <summary>
    /// True only when that score recommends Done, whichever round ended the run.
    /// </summary>
    public bool ReachedCompletion => Completeness.Recommendation == CompletenessRecommendation.Done;
}
