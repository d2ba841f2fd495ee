using System.Text;
using AiManagerPipeline.Core.Agents;
using AiManagerPipeline.Core.Autonomy;
using AiManagerPipeline.Core.Git;
using AiManagerPipeline.Core.Integrations;
using AiManagerPipeline.Core.Integrations.Pocket;
using AiManagerPipeline.Core.Interview;
using AiManagerPipeline.Core.KnowledgeBase;
using AiManagerPipeline.Core.Markdown;
using AiManagerPipeline.Core.Models;
using AiManagerPipeline.Core.Platform;
using AiManagerPipeline.Core.Projects;
using AiManagerPipeline.Core.Requirements;
using AiManagerPipeline.Core.Settings;
using AiManagerPipeline.Core.Storage;
using AiManagerPipeline.Core.Templates;

namespace AiManagerPipeline.Core;

/// <summary>
/// What the pages call to work on projects: create, import transcripts and tickets, interview,
/// generate the PRD and link a repository.
/// </summary>
public sealed class ProjectWorkflowService
{
    private readonly ProjectTemplateCatalog _templates = new();
    private readonly RequirementExtractor _extractor = new();
    private readonly InterviewStateMachine _stateMachine = new();
    private readonly RuleBasedAgentOrchestrator _orchestrator = new();
    private readonly MarkdownGenerator _markdown = new();
    private readonly PrdDocumentGenerator _documents = new();

    public ProjectWorkflowService(AppSettings settings)
    {
        Settings = settings ?? throw new ArgumentNullException(nameof(settings));
    }

    public AppSettings Settings { get; set; }

    // Built from the current Settings on each use, so a workspace changed on the Settings page
    // takes effect at the next call.
    public IProjectRepository Repository => new WorkspaceProjectRepository(Settings.WorkspacePath);

    public string IndexPath => AppPaths.IndexFile(Settings.WorkspacePath);

    public IntegrationCatalog Integrations => new(Settings);

    public IReadOnlyList<Project> ListProjects() => Repository.GetAll();

    /// <summary>
    /// Creates the project folder from a template (unknown ids fall back to the default template);
    /// the template's seed text becomes the description. A blank name throws ArgumentException.
    /// </summary>
    public Project CreateProject(string name, string templateId)
    {
        var template = _templates.GetByIdOrDefault(templateId);
        return Repository.Create(name, template.SeedDescription, template.Id);
    }

    /// <summary>
    /// Adds one transcript to what the project already has, rewrites transcript.md and
    /// requirements.md from the combined text, updates the index and returns the combined
    /// transcript.
    /// </summary>
    public Transcript ImportTranscript(Project project, string text, string sourceType)
    {
        ArgumentNullException.ThrowIfNull(project);
        if (string.IsNullOrWhiteSpace(text))
        {
            throw new ArgumentException("Transcript text must not be empty.", nameof(text));
        }

        WorkspaceProjectRepository.AddTranscript(project, text, sourceType);
        var transcript = LoadTranscript(project)!;
        var repository = Repository;
        repository.WriteArtifact(project, ArtifactKind.Transcript, _markdown.RenderTranscript(project, transcript));
        repository.WriteArtifact(project, ArtifactKind.Requirements,
            _markdown.RenderRequirements(project, _extractor.Extract(transcript)));

        using var index = new SqliteProjectIndex(IndexPath);
        KnowledgeBaseService.Index(index, project);
        return transcript;
    }

    /// <summary>Every transcript imported into the project, combined in import order; null when none was.</summary>
    public Transcript? LoadTranscript(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);
        return WorkspaceProjectRepository.CombinedTranscript(WorkspaceProjectRepository.ReadTranscripts(project));
    }

    public InterviewStep AdvanceInterview(
        Project project,
        Transcript transcript,
        IReadOnlyList<InterviewQuestion> asked,
        IReadOnlyDictionary<string, InterviewAnswer> answers)
    {
        ArgumentNullException.ThrowIfNull(project);
        return _stateMachine.Advance(transcript, asked, answers, OptionsFor(project));
    }

    public string ExportInterview(
        Project project,
        IReadOnlyList<InterviewQuestion> asked,
        IReadOnlyDictionary<string, InterviewAnswer> answers)
    {
        ArgumentNullException.ThrowIfNull(project);
        return Repository.WriteArtifact(project, ArtifactKind.Interview, _markdown.RenderInterview(project, asked, answers));
    }

    public PrdGenerationResult GeneratePrd(
        Project project,
        Transcript transcript,
        IReadOnlyList<InterviewQuestion> asked,
        IReadOnlyDictionary<string, InterviewAnswer> answers)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(asked);
        ArgumentNullException.ThrowIfNull(answers);

        var step = _stateMachine.Advance(transcript, asked, answers, OptionsFor(project));
        // With nothing asked yet the state machine generated the questions; they are the interview.
        var questions = asked.Count > 0 ? asked : step.NextQuestions.Select(q => q.Question).ToList();
        var requirements = _extractor.Extract(transcript);
        var results = _orchestrator.RunAll(new AgentContext
        {
            Project = project,
            Transcript = transcript,
            Questions = questions,
            Answers = answers,
            Requirements = requirements,
            Coverage = step.Coverage,
        });

        var repository = Repository;
        var written = new List<string>();
        foreach (var result in results.Where(r => r.Markdown is not null && r.Artifact is not null))
        {
            written.Add(repository.WriteArtifact(project, result.Artifact!.Value, result.Markdown!));
        }

        var context = _markdown.RenderContext(project, transcript, requirements, step.Coverage);
        written.Add(repository.WriteArtifact(project, ArtifactKind.Transcript, _markdown.RenderTranscript(project, transcript)));
        written.Add(repository.WriteArtifact(project, ArtifactKind.Requirements, _markdown.RenderRequirements(project, requirements)));
        written.Add(repository.WriteArtifact(project, ArtifactKind.Context, context));
        written.Add(repository.WriteArtifact(project, ArtifactKind.Interview, _markdown.RenderInterview(project, questions, answers)));
        written.Add(repository.WriteArtifact(project, ArtifactKind.Risks, _documents.RenderRisks(project, step.Coverage, step.Confidences)));
        written.Add(repository.WriteArtifact(project, ArtifactKind.OpenQuestions, _documents.RenderOpenQuestions(project, step.NextQuestions)));

        using var index = new SqliteProjectIndex(IndexPath);
        KnowledgeBaseService.Index(index, project);
        // The step scored the answered questions, so its confidences name what to record.
        var byId = questions.DistinctBy(q => q.Id).ToDictionary(q => q.Id);
        foreach (var confidence in step.Confidences.Where(c => byId.ContainsKey(c.QuestionId)))
        {
            var question = byId[confidence.QuestionId];
            index.AddInterview($"{project.Slug}:{question.Id}", project.Slug, question.Text,
                answers[question.Id].Text, confidence.Score, question.TopicBlock.ToString());
        }

        index.AddContextSnapshot($"{project.Slug}:{DateTimeOffset.UtcNow:yyyyMMddTHHmmssfffffff}", project.Slug, context);

        return new PrdGenerationResult
        {
            AgentResults = results,
            WrittenArtifacts = written,
            Completeness = step.Completeness,
        };
    }

    /// <summary>
    /// Runs the interview with self-drafted answers, then generates the PRD from them; the
    /// answered bank questions and the unresolved ones make up the interview.
    /// </summary>
    public AutonomousPrdResult RunAutonomous(Project project, Transcript transcript)
    {
        ArgumentNullException.ThrowIfNull(project);
        var run = new AutonomousProductManager().Run(transcript, OptionsFor(project));

        var answered = Enum.GetValues<TopicBlock>()
            .SelectMany(InterviewQuestionBank.QuestionsFor)
            .Where(q => run.Answers.ContainsKey(q.Id));
        var questions = answered.Concat(run.Unresolved).DistinctBy(q => q.Id).ToList();

        return new AutonomousPrdResult { Run = run, Questions = questions, Prd = GeneratePrd(project, transcript, questions, run.Answers) };
    }

    /// <summary>
    /// Stores the reference repository on the project and pulls it. When the local path is a git
    /// work tree its tracked files are written as repository-context.md whatever the pull gave,
    /// since a repository without a reachable remote still has a structure worth knowing.
    /// </summary>
    public GitUpdateResult LinkRepository(Project project, string repositoryUrl, string localPath, string branch)
    {
        ArgumentNullException.ThrowIfNull(project);
        project.RepositoryUrl = repositoryUrl?.Trim() ?? string.Empty;
        project.RepositoryPath = localPath?.Trim() ?? string.Empty;
        project.RepositoryBranch = branch?.Trim() ?? string.Empty;
        var repository = Repository;
        repository.Save(project);

        var git = new GitRepositoryUpdater();
        var result = git.Update(project.RepositoryPath, project.RepositoryBranch);
        var files = git.TrackedFiles(project.RepositoryPath);
        if (files is not null)
        {
            repository.WriteArtifact(project, ArtifactKind.RepositoryContext, RenderRepositoryContext(project, files));
        }

        return result;
    }

    /// <summary>Imports a Pocket recording's transcript: its title as a heading, then one "Speaker: text" paragraph per segment.</summary>
    public Transcript ImportPocketRecording(Project project, PocketRecordingDetails details)
    {
        ArgumentNullException.ThrowIfNull(details);
        var text = new StringBuilder().Append("## ").AppendLine(details.Recording.Title);
        foreach (var segment in details.Transcript)
        {
            // A blank line between segments keeps each speaker's turn its own paragraph.
            text.AppendLine().AppendLine(string.IsNullOrWhiteSpace(segment.Speaker) ? segment.Text : $"{segment.Speaker}: {segment.Text}");
        }

        return ImportTranscript(project, text.ToString(), "pocket");
    }

    /// <summary>
    /// Imports a ticket as project source text, then writes the PRD (Prd mode, with no interview
    /// yet) or an enhanced bug spec document (BugSpec mode).
    /// </summary>
    public WorkItemImportResult ImportWorkItem(Project project, WorkItem item, WorkItemImportMode mode)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(item);
        var transcript = ImportTranscript(project, WorkItemText(item), item.SourceId);
        if (mode == WorkItemImportMode.BugSpec)
        {
            Repository.WriteDocument(project, BugSpecGenerator.FileName(item), new BugSpecGenerator().Render(project, item));
        }
        else
        {
            GeneratePrd(project, transcript, Array.Empty<InterviewQuestion>(), new Dictionary<string, InterviewAnswer>());
        }

        return new WorkItemImportResult { Mode = mode };
    }

    /// <summary>The ticket as readable source text: its title, facts and link, then its description.</summary>
    private static string WorkItemText(WorkItem item)
    {
        var text = new StringBuilder().Append("## ").AppendLine(item.Title).AppendLine();
        text.AppendLine($"{item.Type} {item.Id}" + (string.IsNullOrWhiteSpace(item.Status) ? "." : $", status {item.Status}."));
        if (item.Labels.Count > 0)
        {
            text.AppendLine($"Labels: {string.Join(", ", item.Labels)}.");
        }

        if (!string.IsNullOrWhiteSpace(item.Url))
        {
            text.AppendLine($"Link: {item.Url}");
        }

        return text.AppendLine().AppendLine(item.Description).ToString();
    }

    private InterviewOptions OptionsFor(Project project) =>
        InterviewOptions.From(Settings, _templates.GetById(project.TemplateId));

    /// <summary>The linked repository and its tracked files as an indented tree in path order.</summary>
    private static string RenderRepositoryContext(Project project, IReadOnlyList<string> files)
    {
        var sb = new StringBuilder();
        PrdDocumentGenerator.AppendFrontmatter(sb, "Repository Context", project, "[repository]");
        sb.AppendLine("# Repository Context").AppendLine();
        sb.AppendLine($"- **URL:** {(project.RepositoryUrl.Length == 0 ? "_none_" : project.RepositoryUrl)}");
        sb.AppendLine($"- **Branch:** {(project.RepositoryBranch.Length == 0 ? "_none_" : project.RepositoryBranch)}");
        sb.AppendLine($"- **Local path:** {project.RepositoryPath}");
        sb.AppendLine($"- **Tracked files:** {files.Count}").AppendLine();
        sb.AppendLine("## File Structure").AppendLine();
        sb.AppendLine("```text");
        // Each path prints only the folders it does not share with the path before it, so the
        // sorted listing reads as a tree.
        var previous = Array.Empty<string>();
        foreach (var file in files.OrderBy(f => f, StringComparer.Ordinal))
        {
            var parts = file.Split('/');
            var shared = 0;
            while (shared < parts.Length - 1 && shared < previous.Length - 1 && parts[shared] == previous[shared])
            {
                shared++;
            }

            for (var i = shared; i < parts.Length; i++)
            {
                sb.Append(' ', i * 2).Append(parts[i]).AppendLine(i < parts.Length - 1 ? "/" : string.Empty);
            }

            previous = parts;
        }

        sb.AppendLine("```");
        return sb.ToString();
    }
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

    /// <summary>The interview the PRD was generated from: answered questions, then unresolved ones.</summary>
    public required IReadOnlyList<InterviewQuestion> Questions { get; init; }

    public required PrdGenerationResult Prd { get; init; }
}

/// <summary>What a ticket import produced.</summary>
public sealed class WorkItemImportResult
{
    public required WorkItemImportMode Mode { get; init; }
}
