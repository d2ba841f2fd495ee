using AiManagerPipeline.Core.Projects;
using AiManagerPipeline.Core.Storage;

namespace AiManagerPipeline.Core.KnowledgeBase;

// SKELETON: issue 3 writes the bodies.
public sealed class KnowledgeBaseService : IDisposable
{
    public KnowledgeBaseService(IProjectRepository repository, string indexPath)
    {
    }

    public int ReindexAll() => throw new NotImplementedException();

    public IReadOnlyList<ProjectIndexSummary> Summaries() => throw new NotImplementedException();

    public IReadOnlyList<RequirementHit> Search(string term) => throw new NotImplementedException();

    public IReadOnlyList<string> ProjectsByTag(string tag) => throw new NotImplementedException();

    public void Dispose()
    {
    }
}
