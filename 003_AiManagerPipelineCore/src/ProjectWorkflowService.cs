using AiManagerPipeline.Core.Agents;
using AiManagerPipeline.Core.Autonomy;
using AiManagerPipeline.Core.Git;
using AiManagerPipeline.Core.Integrations;
using AiManagerPipeline.Core.Interview;
using AiManagerPipeline.Core.Models;
using AiManagerPipeline.Core.Platform;
using AiManagerPipeline.Core.Projects;
using AiManagerPipeline.Core.Settings;

namespace AiManagerPipeline.Core;

// SKELETON: the contract the view models call; issue 3 writes the bodies, issues 4 and 5 add the
// ticket and Pocket imports.
public sealed class ProjectWorkflowService
{
    private readonly HttpMessageHandler? _httpHandler;

    public ProjectWorkflowService(AppSettings settings, HttpMessageHandler? httpHandler = null)
    {
        Settings = settings ?? throw new ArgumentNullException(nameof(settings));
        _httpHandler = httpHandler;
    }

    public AppSettings Settings { get; set; }

    public IProjectRepository Repository => throw new NotImplementedException();

    public string IndexPath => AppPaths.IndexFile(Settings.WorkspacePath);

    public IntegrationCatalog Integrations => new(Settings, _httpHandler);

    public IReadOnlyList<Project> ListProjects() => throw new NotImplementedException();

    public Project CreateProject(string name, string templateId) => throw new NotImplementedException();

    public Transcript ImportTranscript(Project project, string text, string sourceType) => throw new NotImplementedException();

    public Transcript? LoadTranscript(Project project) => throw new NotImplementedException();

    public InterviewStep AdvanceInterview(
        Project project,
        Transcript transcript,
        IReadOnlyList<InterviewQuestion> asked,
        IReadOnlyDictionary<string, InterviewAnswer> answers) => throw new NotImplementedException();

    public string ExportInterview(
        Project project,
        IReadOnlyList<InterviewQuestion> asked,
        IReadOnlyDictionary<string, InterviewAnswer> answers) => throw new NotImplementedException();

    public PrdGenerationResult GeneratePrd(
        Project project,
        Transcript transcript,
        IReadOnlyList<InterviewQuestion> asked,
        IReadOnlyDictionary<string, InterviewAnswer> answers) => throw new NotImplementedException();

    public AutonomousPrdResult RunAutonomous(Project project, Transcript transcript) => throw new NotImplementedException();

    public GitUpdateResult LinkRepository(Project project, string repositoryUrl, string localPath, string branch) =>
        throw new NotImplementedException();

    public Transcript ImportPocketRecording(Project project, Integrations.Pocket.PocketRecordingDetails details) =>
        throw new NotImplementedException();

    public WorkItemImportResult ImportWorkItem(Project project, WorkItem item, WorkItemImportMode mode) =>
        throw new NotImplementedException();
}

/// <summary>What one PRD generation wrote and found.</summary>
public sealed class PrdGenerationResult
{
    public required IReadOnlyList<AgentResult> AgentResults { get; init; }

    /// <summary>Full paths of every file written.</summary>
    public required IReadOnlyList<string> WrittenArtifacts { get; init; }

    public required CompletenessScore Completeness { get; init; }
}

/// <summary>An autonomous interview run and the PRD generated from its answers.</summary>
public sealed class AutonomousPrdResult
{
    public required AutonomyRun Run { get; init; }

    public required PrdGenerationResult Prd { get; init; }
}

/// <summary>What a ticket import produced.</summary>
public sealed class WorkItemImportResult
{
    public required WorkItemImportMode Mode { get; init; }

    /// <summary>The PRD or bug spec written.</summary>
    public required string DocumentPath { get; init; }
}
