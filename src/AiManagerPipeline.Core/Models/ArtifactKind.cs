/*
 * Artifact kinds used by AgentResult.Artifact and IProjectRepository.WriteArtifact to choose
 * targets.
 */
namespace AiManagerPipeline.Core.Models;

public enum ArtifactKind
{
    Transcript,
    Interview,
    Context,
    Requirements,
    Risks,
    OpenQuestions,
    Prd,
    Architecture,
    RepositoryContext,
}
