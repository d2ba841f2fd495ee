/*
 * Produces architecture Markdown by passing the context's project, transcript, requirements,
 * questions and answers to PrdDocumentGenerator.RenderArchitecture, then tags the result with
 * ArtifactKind.Architecture so the caller can write it.
 */
using AiManagerPipeline.Core.Markdown;
using AiManagerPipeline.Core.Models;

namespace AiManagerPipeline.Core.Agents;

// Drafts architecture.md — diagram-first — from requirements and
// tech/data answers. Thin over PrdDocumentGenerator so the document shape stays in one place.
public sealed class ArchitectAgent : IAgent
{
    private readonly PrdDocumentGenerator _generator;

    /// <summary>
    /// Passing null builds a fresh PrdDocumentGenerator, so the parameterless form needs no setup.
    /// </summary>
    public ArchitectAgent(PrdDocumentGenerator? generator = null) => _generator = generator ?? new PrdDocumentGenerator();

    public AgentRole Role => AgentRole.Architect;

    public AgentResult Run(AgentContext context)
    {
        ArgumentNullException.ThrowIfNull(context);

        var markdown = _generator.RenderArchitecture(
            context.Project, context.Transcript, context.Requirements, context.Questions, context.Answers);

        // Setting both Markdown and Artifact marks this result as one the caller should persist.
        return new AgentResult
        {
            Role = Role,
            Summary = "Drafted architecture.md from requirements and tech/data answers.",
            Markdown = markdown,
            Artifact = ArtifactKind.Architecture,
        };
    }
}
