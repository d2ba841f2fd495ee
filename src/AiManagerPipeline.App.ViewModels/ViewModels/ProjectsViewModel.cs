/*
 * Backs the Projects page by keeping a selected project, a paste box, repository fields and a grid
 * of interview questions in step with ProjectWorkflowService. Each command reads SelectedProject
 * and, where needed, re-reads the saved transcript from disk before calling the workflow. The grid
 * is filled from AdvanceInterview or an autonomous run. Asked and Answers turn the grid back into
 * the lists the workflow takes. Failures of the caught kinds end as a StatusMessage, while other
 * exceptions leave the command.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using AiManagerPipeline.App.Localization;
using AiManagerPipeline.App.Mvvm;
using AiManagerPipeline.App.Platform;
using AiManagerPipeline.Core;
using AiManagerPipeline.Core.Interview;
using AiManagerPipeline.Core.Models;
using AiManagerPipeline.Core.Templates;

namespace AiManagerPipeline.App.ViewModels;

/// <summary>
/// Drives the Projects page: create and select projects, import transcripts, answer the interview
/// in a grid, generate the PRD (by hand or autonomously), link a reference repository and hand
/// the project to the guided interview. Every missing input ends in a status message.
/// </summary>
public sealed class ProjectsViewModel : ObservableObject
{
    private readonly ProjectWorkflowService _workflow;
    private readonly InterviewChatViewModel _interview;
    private readonly IFilePicker _filePicker;
    /// <summary>
    /// Invoked by StartInterview once the interview view model has a session; it is the shell's way
    /// of switching navigation to the interview page.
    /// </summary>
    private readonly Action _showInterview;
    private Project? _selectedProject;
    private ProjectTemplate? _selectedTemplate;
    private string _newProjectName = string.Empty;
    private string _newProjectTags = string.Empty;
    private string _transcriptText = string.Empty;
    private string _repositoryUrl = string.Empty;
    private string _repositoryPath = string.Empty;
    private string _repositoryBranch = string.Empty;
    /// <summary>
    /// Kept until the first command runs, since the Refresh in the constructor changes the
    /// selection and fields but not the status.
    /// </summary>
    private string _statusMessage = "Create or select a project.";

    public ProjectsViewModel(
        ProjectWorkflowService workflow,
        ProjectTemplateCatalog templates,
        InterviewChatViewModel interview,
        IFilePicker filePicker,
        Action showInterview)
    {
        _workflow = workflow ?? throw new ArgumentNullException(nameof(workflow));
        ArgumentNullException.ThrowIfNull(templates);
        _interview = interview ?? throw new ArgumentNullException(nameof(interview));
        _filePicker = filePicker ?? throw new ArgumentNullException(nameof(filePicker));
        _showInterview = showInterview ?? throw new ArgumentNullException(nameof(showInterview));

        Templates = new ObservableCollection<ProjectTemplate>(templates.Templates);
        // May be null; CreateProject then falls back to the template id "blank".
        _selectedTemplate = templates.GetByIdOrDefault(workflow.Settings.DefaultTemplateId);

        // No can-execute checks: a click with something missing says what is missing.
        RefreshCommand = new RelayCommand(Refresh);
        CreateProjectCommand = new RelayCommand(CreateProject);
        ImportTranscriptCommand = new RelayCommand(ImportTranscript);
        // RelayCommand only takes an Action, so the async work is wrapped in an async lambda;
        // ConfigureAwait(true) resumes on the calling context, where Questions and StatusMessage
        // are updated.
        ImportFileCommand = new RelayCommand(async () => await ImportFileAsync().ConfigureAwait(true));
        AddFollowUpsCommand = new RelayCommand(AddFollowUps);
        ExportInterviewCommand = new RelayCommand(ExportInterview);
        GeneratePrdCommand = new RelayCommand(GeneratePrd);
        RunAutonomousCommand = new RelayCommand(RunAutonomous);
        SaveRepositoryCommand = new RelayCommand(SaveRepository);
        StartInterviewCommand = new RelayCommand(StartInterview);

        // Fills Projects and picks the first project, which runs Load through the SelectedProject
        // setter, so the grid is ready before the page is first shown.
        Refresh();
    }

    public ObservableCollection<Project> Projects { get; } = [];
    public ObservableCollection<ProjectTemplate> Templates { get; }
    public ObservableCollection<InterviewQuestionViewModel> Questions { get; } = [];

    public RelayCommand RefreshCommand { get; }
    public RelayCommand CreateProjectCommand { get; }
    public RelayCommand ImportTranscriptCommand { get; }
    public RelayCommand ImportFileCommand { get; }
    public RelayCommand AddFollowUpsCommand { get; }
    public RelayCommand ExportInterviewCommand { get; }
    public RelayCommand GeneratePrdCommand { get; }
    public RelayCommand RunAutonomousCommand { get; }
    public RelayCommand SaveRepositoryCommand { get; }
    public RelayCommand StartInterviewCommand { get; }

    /// <summary>
    /// Selecting a project loads its saved transcript and repository link and fills the question
    /// grid afresh; answers typed for the previous project are dropped.
    /// </summary>
    public Project? SelectedProject
    {
        get => _selectedProject;
        set
        {
            // SetProperty returns false when the same instance is assigned again, so re-selecting
            // it keeps the typed answers. Refresh hands over new instances, so after a Refresh,
            // Load always runs again.
            if (SetProperty(ref _selectedProject, value))
            {
                OnPropertyChanged(nameof(SelectedProjectName));
                Load(value);
            }
        }
    }

    /// <summary>
    /// Falls back to a localized "none" label while nothing is selected.
    /// </summary>
    public string SelectedProjectName => SelectedProject?.Name ?? Loc.T("Projects_None");

    public ProjectTemplate? SelectedTemplate
    {
        get => _selectedTemplate;
        set => SetProperty(ref _selectedTemplate, value);
    }

    public string NewProjectName
    {
        get => _newProjectName;
        set => SetProperty(ref _newProjectName, value);
    }

    /// <summary>Optional comma-separated tags for the new project, read by the Dashboard's tag filter.</summary>
    public string NewProjectTags
    {
        get => _newProjectTags;
        set => SetProperty(ref _newProjectTags, value);
    }

    public string TranscriptText
    {
        get => _transcriptText;
        set => SetProperty(ref _transcriptText, value);
    }

    public string RepositoryUrl
    {
        get => _repositoryUrl;
        set => SetProperty(ref _repositoryUrl, value);
    }

    public string RepositoryPath
    {
        get => _repositoryPath;
        set => SetProperty(ref _repositoryPath, value);
    }

    public string RepositoryBranch
    {
        get => _repositoryBranch;
        set => SetProperty(ref _repositoryBranch, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    public void Refresh()
    {
        // Matched by slug, because the reload returns new Project instances.
        var previous = SelectedProject?.Slug;
        Projects.Clear();
        foreach (var project in _workflow.ListProjects())
        {
            Projects.Add(project);
        }

        // Case-insensitive match: a previous slug "alpha" finds a reloaded project with slug
        // "Alpha". If that project is gone, the first one is taken. An empty list gives null, and
        // Load then clears the grid and fields.
        SelectedProject = Projects.FirstOrDefault(p => string.Equals(p.Slug, previous, StringComparison.OrdinalIgnoreCase))
            ?? Projects.FirstOrDefault();
    }

    private void Load(Project? project)
    {
        Questions.Clear();
        // The paste box is emptied, not filled: the saved transcript only feeds the question grid
        // below.
        TranscriptText = string.Empty;
        RepositoryUrl = project?.RepositoryUrl ?? string.Empty;
        RepositoryPath = project?.RepositoryPath ?? string.Empty;
        RepositoryBranch = project?.RepositoryBranch ?? string.Empty;
        // A project with no saved transcript gets null here and keeps an empty grid.
        var transcript = project is null ? null : _workflow.LoadTranscript(project);
        if (project is not null && transcript is not null)
        {
            FillQuestions(project, transcript);
        }
    }

    private void CreateProject()
    {
        // A name of only spaces trims to length 0 and is refused with a message.
        var name = NewProjectName.Trim();
        if (name.Length == 0)
        {
            StatusMessage = "Enter a name for the new project.";
            return;
        }

        try
        {
            var project = _workflow.CreateProject(name, SelectedTemplate?.Id ?? "blank");
            // Example: " ui, api ,,x " becomes ["ui", "api", "x"]. An empty field gives an empty
            // list.
            project.Tags = NewProjectTags.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries).ToList();
            // Saved a second time because the tags are set only after CreateProject has returned
            // the project.
            _workflow.Repository.Save(project);
            NewProjectName = string.Empty;
            NewProjectTags = string.Empty;
            // Added in place rather than through Refresh. Selecting it runs Load, which clears the
            // grid and fields for the new project.
            Projects.Add(project);
            SelectedProject = project;
            StatusMessage = $"Project '{project.Name}' created.";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            StatusMessage = $"Could not create the project: {ex.Message}";
        }
    }

    private void ImportTranscript()
    {
        if (string.IsNullOrWhiteSpace(TranscriptText))
        {
            StatusMessage = "Paste a transcript first.";
            return;
        }

        // The paste box is cleared only when the import succeeded, so a failed import keeps the
        // pasted text for another try.
        if (Import(TranscriptText, "paste"))
        {
            TranscriptText = string.Empty;
        }
    }

    private async Task ImportFileAsync()
    {
        if (SelectedProject is null)
        {
            StatusMessage = "Select a project first.";
            return;
        }

        // The first filter lists .txt and .md files; "All files" lets any other file be chosen.
        var path = await _filePicker.PickOpenFileAsync(
            Loc.T("Projects_ImportTranscript"),
            new FilePickerFilter("Text files", "*.txt;*.md"),
            new FilePickerFilter("All files", "*.*")).ConfigureAwait(true);
        if (path is null)
        {
            // A null path means the dialog was cancelled, so no message is shown.
            return;
        }

        try
        {
            var text = File.ReadAllText(path);
            if (string.IsNullOrWhiteSpace(text))
            {
                // A file that is empty or only whitespace is reported by its file name, without
                // the folder.
                StatusMessage = $"{Path.GetFileName(path)} holds no text.";
                return;
            }

            // The result is ignored: unlike the paste path, there is no box to clear after a file
            // import.
            Import(text, "file");
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            StatusMessage = $"Could not read {path}: {ex.Message}";
        }
    }

    /// <summary>Adds the text to the selected project's transcript and asks the interview again.</summary>
    private bool Import(string text, string sourceType)
    {
        var project = SelectedProject;
        if (project is null)
        {
            StatusMessage = "Select a project first.";
            return false;
        }

        try
        {
            // Returns the transcript after the new text is added; its WordCount and the rebuilt
            // grid go into the status line.
            var transcript = _workflow.ImportTranscript(project, text, sourceType);
            // The grid is rebuilt from the new transcript, so answers typed before the import are
            // dropped.
            Questions.Clear();
            FillQuestions(project, transcript);
            StatusMessage = $"Transcript imported into '{project.Name}' ({transcript.WordCount} words, {Questions.Count} question(s)).";
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            StatusMessage = $"Could not import the transcript: {ex.Message}";
            return false;
        }
    }

    private void FillQuestions(Project project, Transcript transcript)
    {
        // With no asked questions and no answers, the step's NextQuestions are the opening
        // questions for this transcript.
        var step = _workflow.AdvanceInterview(project, transcript, [], new Dictionary<string, InterviewAnswer>());
        foreach (var prioritized in step.NextQuestions)
        {
            Questions.Add(new InterviewQuestionViewModel(prioritized.Question));
        }
    }

    private void AddFollowUps()
    {
        if (!TryGetInterview(out var project, out var transcript))
        {
            return;
        }

        // The whole grid is passed as asked, with only its non-blank answers, so the step can
        // judge what is still open.
        var step = _workflow.AdvanceInterview(project, transcript, Asked(), Answers());
        // Only the follow-up state brings new questions; otherwise open ones are listed again.
        var added = 0;
        foreach (var prioritized in step.NextQuestions)
        {
            // Dedupe by Id: with q1 and q2 in the grid and a step returning q2 and q3, only q3 is
            // added and added is 1.
            if (!Questions.Any(q => q.Id == prioritized.Question.Id))
            {
                Questions.Add(new InterviewQuestionViewModel(prioritized.Question));
                added++;
            }
        }

        // Reported in order: new rows first, then a finished interview (Done), else a hint to
        // answer the open questions.
        StatusMessage = added > 0
            ? $"Added {added} follow-up question(s)."
            : step.State == InterviewState.Done
                ? "No follow-ups needed: the interview is complete."
                : "No follow-ups yet: answer the open questions first.";
    }

    private void ExportInterview()
    {
        // The transcript is not used, but TryGetInterview still requires one on disk and a
        // non-empty grid.
        if (!TryGetInterview(out var project, out _))
        {
            return;
        }

        try
        {
            // The workflow returns the written path, which fills the localized message's
            // placeholder. Only IOException is caught here.
            var path = _workflow.ExportInterview(project, Asked(), Answers());
            StatusMessage = string.Format(Loc.T("Interview_Exported"), path);
        }
        catch (IOException ex)
        {
            StatusMessage = $"{Loc.T("Interview_ExportFailed")} {ex.Message}";
        }
    }

    private void GeneratePrd()
    {
        if (!TryGetTranscript(out var project, out var transcript))
        {
            return;
        }

        try
        {
            // Uses the grid's questions and non-blank answers, so unanswered rows are still passed
            // as asked.
            StatusMessage = PrdGenerated(_workflow.GeneratePrd(project, transcript, Asked(), Answers()));
        }
        catch (IOException ex)
        {
            StatusMessage = $"{Loc.T("Interview_PrdFailed")} {ex.Message}";
        }
    }

    private void RunAutonomous()
    {
        if (!TryGetTranscript(out var project, out var transcript))
        {
            return;
        }

        try
        {
            // Runs without the grid's answers; the grid below is replaced by the questions of the
            // run itself.
            var result = _workflow.RunAutonomous(project, transcript);
            // The grid shows the interview the PRD came from, drafted answers filled in.
            Questions.Clear();
            foreach (var question in result.Questions)
            {
                // Each answer is looked up by question id; a question the run left unanswered gets
                // an empty row.
                Questions.Add(new InterviewQuestionViewModel(question)
                {
                    Answer = result.Run.Answers.TryGetValue(question.Id, out var answer) ? answer.Text : string.Empty,
                });
            }

            // Example: 7 drafted answers followed by the localized PRD summary built by
            // PrdGenerated.
            StatusMessage = $"Autonomous run drafted {result.Run.Answers.Count} answer(s); {PrdGenerated(result.Prd)}";
        }
        catch (IOException ex)
        {
            StatusMessage = $"{Loc.T("Interview_PrdFailed")} {ex.Message}";
        }
    }

    private void SaveRepository()
    {
        var project = SelectedProject;
        if (project is null)
        {
            StatusMessage = "Select a project first.";
            return;
        }

        // Either a URL or a local path is enough; the branch may stay blank and is then passed as
        // an empty string.
        if (string.IsNullOrWhiteSpace(RepositoryUrl) && string.IsNullOrWhiteSpace(RepositoryPath))
        {
            StatusMessage = "Enter a repository URL or local path.";
            return;
        }

        try
        {
            var result = _workflow.LinkRepository(project, RepositoryUrl.Trim(), RepositoryPath.Trim(), RepositoryBranch.Trim());
            // The workflow's own message is shown as it is, whether the link succeeded or not.
            StatusMessage = result.Message;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            StatusMessage = $"Could not import the repository context: {ex.Message}";
        }
    }

    private void StartInterview()
    {
        if (!TryGetTranscript(out var project, out var transcript))
        {
            return;
        }

        // The interview is started with the transcript just read from disk, then the shell is
        // asked to switch pages.
        _interview.Start(project, transcript);
        _showInterview();
    }

    /// <summary>
    /// Sets StatusMessage itself on failure, so callers only return when it yields false.
    /// </summary>
    private bool TryGetTranscript([NotNullWhen(true)] out Project? project, [NotNullWhen(true)] out Transcript? transcript)
    {
        project = SelectedProject;
        // Read from disk each time: the Pocket and Integrations pages and the webhook import into
        // the selected project too.
        transcript = project is null ? null : _workflow.LoadTranscript(project);
        // Missing project is checked before a missing transcript, so with nothing selected the
        // user is first asked to select a project.
        if (project is null)
        {
            StatusMessage = "Select a project first.";
            return false;
        }

        if (transcript is null)
        {
            StatusMessage = "Import a transcript first.";
            return false;
        }

        return true;
    }

    /// <summary>Export and follow-ups also need questions in the grid.</summary>
    private bool TryGetInterview([NotNullWhen(true)] out Project? project, [NotNullWhen(true)] out Transcript? transcript)
    {
        // The transcript check comes first, so its message wins over the empty-grid message.
        if (!TryGetTranscript(out project, out transcript))
        {
            return false;
        }

        // An empty grid means there are no questions to export or to build follow-ups on.
        if (Questions.Count == 0)
        {
            StatusMessage = "No interview questions yet.";
            return false;
        }

        return true;
    }

    /// <summary>
    /// Fills the localized message with the count of written artifacts, the completeness score and
    /// the findings summed over every agent; agents with 2 and 3 findings give 5.
    /// </summary>
    private static string PrdGenerated(PrdGenerationResult result) =>
        string.Format(Loc.T("Interview_PrdGenerated"), result.WrittenArtifacts.Count, result.Completeness.Score,
            result.AgentResults.Sum(a => a.Findings.Count));

    /// <summary>
    /// Every row counts as asked, answered or not, in the grid's order.
    /// </summary>
    private List<InterviewQuestion> Asked() => Questions.Select(q => q.Question).ToList();

    /// <summary>Blank rows count as unanswered and are left out.</summary>
    private Dictionary<string, InterviewAnswer> Answers() =>
        Questions.Where(q => !string.IsNullOrWhiteSpace(q.Answer))
            .ToDictionary(q => q.Id, q => new InterviewAnswer { QuestionId = q.Id, Text = q.Answer.Trim() });
}
