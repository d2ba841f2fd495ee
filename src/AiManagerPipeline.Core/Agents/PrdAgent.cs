using AiManagerPipeline.Core.Markdown;
using AiManagerPipeline.Core.Models;

namespace AiManagerPipeline.Core.Agents;

// Regenerates prd.md through PrdDocumentGenerator — the agent never re-derives document content
// independently, so the PRD an agent produces is identical to one the workbench produces.
public sealed class PrdAgent : IAgent
{
    private readonly PrdDocumentGenerator _generator;

    /// <summary>
    /// A null generator falls back to a new default one.
    /// </summary>
    public PrdAgent(PrdDocumentGenerator? generator = null) => _generator = generator ?? new PrdDocumentGenerator();

    public AgentRole Role => AgentRole.Prd;

    public AgentResult Run(AgentContext context)
    {
        ArgumentNullException.ThrowIfNull(context);

        // Same inputs as ArchitectAgent plus Coverage; the result carries ArtifactKind.Prd so the
        // caller knows where to save it.
        var markdown = _generator.RenderPrd(context.Project, context.Transcript, context.Requirements,
            context.Coverage, context.Questions, context.Answers);

        return new AgentResult
        {
            Role = Role,
            Summary = "Generated prd.md.",
            Markdown = markdown,
            Artifact = ArtifactKind.Prd,
        };
    }
}
