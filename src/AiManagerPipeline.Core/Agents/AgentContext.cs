using AiManagerPipeline.Core.Interview;
using AiManagerPipeline.Core.Models;

namespace AiManagerPipeline.Core.Agents;

// Everything an agent is allowed to read, and nothing more. Agents take this by value-immutable
// collections and never write to the project disk directly — they return artifact content through
// AgentResult, and the caller decides when to persist it.
public sealed class AgentContext
{
    /// <summary>
    /// Project and Transcript must be set; every other collection defaults to empty, so agents can
    /// enumerate without null checks.
    /// </summary>
    public required Project Project { get; init; }
    public required Transcript Transcript { get; init; }
    public IReadOnlyList<InterviewQuestion> Questions { get; init; } = Array.Empty<InterviewQuestion>();
    /// <summary>
    /// Keyed by question Id; the default empty dictionary compares keys case-sensitively.
    /// </summary>
    public IReadOnlyDictionary<string, InterviewAnswer> Answers { get; init; } =
        new Dictionary<string, InterviewAnswer>();
    public IReadOnlyList<Requirement> Requirements { get; init; } = Array.Empty<Requirement>();
    public IReadOnlyList<TopicCoverage> Coverage { get; init; } = Array.Empty<TopicCoverage>();
}
