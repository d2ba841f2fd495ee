using AiManagerPipeline.Core.Models;

namespace AiManagerPipeline.Core.Agents;

// What an agent returns. An agent decides the content; it does not write the file itself — a
// non-null Markdown + Artifact pair tells the caller "save this here".
public sealed class AgentResult
{
    public required AgentRole Role { get; init; }
    public required string Summary { get; init; }
    /// <summary>
    /// Markdown and Artifact stay null for report-only agents (Analyzer, Interview, Critic); only
    /// Architect and Prd set both.
    /// </summary>
    public string? Markdown { get; init; }
    public ArtifactKind? Artifact { get; init; }
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
}
