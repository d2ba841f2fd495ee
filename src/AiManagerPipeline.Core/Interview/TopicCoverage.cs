using AiManagerPipeline.Core.Models;

namespace AiManagerPipeline.Core.Interview;

/// <summary>Coverage of one topic block.</summary>
public sealed class TopicCoverage
{
    /// <summary>
    /// One entry per topic block.
    /// </summary>
    public required TopicBlock Topic { get; init; }
    /// <summary>Whether the topic counts as covered.</summary>
    public required bool IsCovered { get; init; }
    /// <summary>Where the coverage of the topic came from.</summary>
    public required CoverageSource Source { get; init; }
    /// <summary>Coverage score [0..1].</summary>
    public required double Score { get; init; }
}
