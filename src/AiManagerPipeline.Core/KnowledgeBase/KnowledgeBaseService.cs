using AiManagerPipeline.Core.Models;
using AiManagerPipeline.Core.Projects;
using AiManagerPipeline.Core.Requirements;
using AiManagerPipeline.Core.Storage;

namespace AiManagerPipeline.Core.KnowledgeBase;

/// <summary>
/// The workspace's knowledge base: brings the projects of a repository, with the transcripts
/// saved in their folders and the requirements extracted from them, into the SQLite index and
/// answers the Dashboard's summaries, searches and tag filters from it. Holds the index open until
/// disposed.
/// </summary>
public sealed class KnowledgeBaseService : IDisposable
{
    private readonly IProjectRepository _repository;
    private readonly SqliteProjectIndex _index;

    public KnowledgeBaseService(IProjectRepository repository, string indexPath)
    {
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        ArgumentNullException.ThrowIfNull(indexPath);
        // A fresh workspace folder may not exist yet, and SQLite does not create folders.
        var folder = Path.GetDirectoryName(indexPath);
        if (!string.IsNullOrEmpty(folder))
        {
            Directory.CreateDirectory(folder);
        }

        _index = new SqliteProjectIndex(indexPath);
    }

    /// <summary>Indexes every project of the repository and returns how many there are.</summary>
    public int ReindexAll()
    {
        var projects = _repository.GetAll();
        foreach (var project in projects)
        {
            Index(_index, project);
        }

        return projects.Count;
    }

    public IReadOnlyList<ProjectIndexSummary> Summaries() => _index.GetProjectSummaries();

    public IReadOnlyList<RequirementHit> Search(string term) => _index.SearchRequirements(term);

    public IReadOnlyList<string> ProjectsByTag(string tag) => _index.GetProjectsByTag(tag);

    /// <summary>
    /// Writes one project, its saved transcripts and the requirements of their combined text into
    /// the index; the workflow calls it after each import too.
    /// </summary>
    internal static void Index(SqliteProjectIndex index, Project project)
    {
        index.UpsertProject(project);
        var transcripts = WorkspaceProjectRepository.ReadTranscripts(project);
        foreach (var (id, sourceType, text) in transcripts)
        {
            // Transcript ids must be unique across the workspace, hence the slug before the file name.
            index.AddTranscript($"{project.Slug}/{id}", project.Slug, text, sourceType);
        }

        var combined = WorkspaceProjectRepository.CombinedTranscript(transcripts);
        if (combined is null)
        {
            return;
        }

        foreach (var requirement in new RequirementExtractor().Extract(combined))
        {
            index.AddRequirement(requirement, project.Slug);
        }
    }

    public void Dispose() => _index.Dispose();
}
