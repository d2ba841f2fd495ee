namespace AiManagerPipeline.Core.Models;

/// <summary>Helpers for <see cref="ArtifactKind"/>.</summary>
public static class ArtifactKindExtensions
{
    /// <summary>
    /// The file name of an artifact inside a project's <c>docs</c> folder; the generators link to
    /// these names, so they must not change.
    /// </summary>
    public static string FileName(this ArtifactKind kind) => kind switch
    {
        ArtifactKind.Transcript => "transcript.md",
        ArtifactKind.Interview => "interview.md",
        ArtifactKind.Context => "context.md",
        ArtifactKind.Requirements => "requirements.md",
        ArtifactKind.Risks => "risks.md",
        ArtifactKind.OpenQuestions => "open-questions.md",
        ArtifactKind.Prd => "prd.md",
        ArtifactKind.Architecture => "architecture.md",
        ArtifactKind.RepositoryContext => "repository-context.md",
        _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, "Unknown artifact kind.")
    };
}
