/*
 * Runs a question-and-answer interview for one project as a chat log. Start resets all session
 * state and asks the workflow service for the first step. Each answer or skip is recorded in
 * _answers or _skipped and then calls Advance, which asks the service again with every question
 * asked so far and every answer given. ApplyStep then either opens the next suggested question
 * that has not been skipped or ends the interview, and updates the header, status and message
 * list. The accumulated questions and answers are also what export and PRD generation receive, and
 * Start must run first because every command's predicate depends on state that Start sets.
 */
using System.Collections.ObjectModel;
using AiManagerPipeline.App.Localization;
using AiManagerPipeline.App.Mvvm;
using AiManagerPipeline.Core;
using AiManagerPipeline.Core.Interview;
using AiManagerPipeline.Core.Models;

namespace AiManagerPipeline.App.ViewModels;

public sealed class InterviewChatViewModel : ObservableObject
{
    private readonly ProjectWorkflowService _workflow;
    private Project? _project;
    private Transcript? _transcript;
    /// <summary>
    /// Every question the service has proposed so far, in first-proposed order and without
    /// duplicate Ids. It is passed back on each step and to export and PRD generation, so it can
    /// hold questions that were never shown or answered.
    /// </summary>
    private readonly List<InterviewQuestion> _asked = [];
    /// <summary>
    /// Keyed by question Id, so answering the same Id again replaces the earlier text.
    /// </summary>
    private readonly Dictionary<string, InterviewAnswer> _answers = [];
    /// <summary>
    /// Skipped Ids stay local and are never passed to the service, so ApplyStep has to filter them
    /// out of each step's suggestions itself.
    /// </summary>
    private readonly HashSet<string> _skipped = [];
    /// <summary>
    /// Null before Start and after the interview ends; the send and skip commands are disabled
    /// while it is null.
    /// </summary>
    private PrioritizedQuestion? _currentQuestion;

    private string _answerText = string.Empty;
    private string _headerText = string.Empty;
    private double _completeness;
    private bool _isComplete;
    private string _statusMessage = string.Empty;
    /// <summary>
    /// Set by Start and never cleared, so export and PRD generation stay available after the
    /// interview completes.
    /// </summary>
    private bool _hasStarted;

    public ObservableCollection<InterviewMessageViewModel> Messages { get; } = [];

    public InterviewChatViewModel(ProjectWorkflowService workflow)
    {
        ArgumentNullException.ThrowIfNull(workflow);
        _workflow = workflow;

        // Send needs an open question and non-blank text; the AnswerText setter re-evaluates this
        // on every keystroke.
        SendAnswerCommand = new RelayCommand(SendAnswer, () => _currentQuestion is not null && !string.IsNullOrWhiteSpace(AnswerText));
        SkipQuestionCommand = new RelayCommand(SkipQuestion, () => _currentQuestion is not null);
        ExportInterviewCommand = new RelayCommand(ExportInterview, () => _hasStarted);
        GeneratePrdCommand = new RelayCommand(GeneratePrd, () => _hasStarted && _transcript is not null);

        HeaderText = Loc.T("Interview_NoProject");
    }

    public RelayCommand SendAnswerCommand { get; }
    public RelayCommand SkipQuestionCommand { get; }
    public RelayCommand ExportInterviewCommand { get; }
    public RelayCommand GeneratePrdCommand { get; }

    /// <summary>Title shown in the header — the project name, or how to get started when there isn't one.</summary>
    public string HeaderText
    {
        get => _headerText;
        private set => SetProperty(ref _headerText, value);
    }

    public string AnswerText
    {
        get => _answerText;
        set
        {
            if (SetProperty(ref _answerText, value))
            {
                SendAnswerCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// These computed properties raise no change events on their own, so
    /// NotifyCurrentQuestionChanged must run whenever _currentQuestion changes.
    /// </summary>
    public string CurrentQuestionText => _currentQuestion?.Question.Text ?? string.Empty;

    public string CurrentTopicTitle => _currentQuestion?.Question.TopicBlock.Title() ?? string.Empty;

    public string CurrentReason => _currentQuestion?.Reason ?? string.Empty;

    public bool HasCurrentQuestion => _currentQuestion is not null;

    public double Completeness
    {
        get => _completeness;
        private set
        {
            if (SetProperty(ref _completeness, value))
            {
                OnPropertyChanged(nameof(CompletenessPercent));
            }
        }
    }

    /// <summary>
    /// Score is treated as a fraction: 0.456 gives 46, and because Math.Round defaults to banker's
    /// rounding, 0.125 gives 12 rather than 13.
    /// </summary>
    public double CompletenessPercent => Math.Round(Completeness * 100);

    public bool IsComplete
    {
        get => _isComplete;
        private set => SetProperty(ref _isComplete, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    /// <summary>
    /// Calling Start again discards the previous session entirely, including messages, asked
    /// questions, answers and skips, and restarts for the given project and transcript.
    /// </summary>
    public void Start(Project project, Transcript transcript)
    {
        _project = project ?? throw new ArgumentNullException(nameof(project));
        _transcript = transcript ?? throw new ArgumentNullException(nameof(transcript));
        Messages.Clear();
        _asked.Clear();
        _answers.Clear();
        _skipped.Clear();
        _currentQuestion = null;
        AnswerText = string.Empty;
        IsComplete = false;
        _hasStarted = true;
        HeaderText = string.Format(Loc.T("Interview_HeaderFor"), project.Name);
        AddSystem(Loc.T("Interview_Intro"));

        // _asked and _answers are empty at this point, so the service picks the opening questions
        // with nothing answered yet.
        var step = _workflow.AdvanceInterview(project, transcript, _asked, _answers);
        // Records every proposed question, not only the one that gets displayed, and skips Ids
        // already present.
        foreach (var prioritized in step.NextQuestions)
        {
            if (!_asked.Any(q => q.Id == prioritized.Question.Id))
            {
                _asked.Add(prioritized.Question);
            }
        }

        ApplyStep(step);
        RefreshCommands();
    }

    private void SendAnswer()
    {
        if (_currentQuestion is null || _project is null || _transcript is null)
        {
            return;
        }

        var question = _currentQuestion.Question;
        // Trimmed before it is both shown and stored. Clearing AnswerText afterwards disables send
        // again until new text is typed.
        var text = AnswerText.Trim();
        AddAnswer(text);
        _answers[question.Id] = new InterviewAnswer { QuestionId = question.Id, Text = text };
        AnswerText = string.Empty;
        Advance();
    }

    private void SkipQuestion()
    {
        if (_currentQuestion is null)
        {
            return;
        }

        var questionId = _currentQuestion.Question.Id;
        AddSystem(string.Format(Loc.T("Interview_Skipped"), _currentQuestion.Question.TopicBlock.Title()));
        // The question stays in _asked with no answer; only this local set keeps it from being
        // offered again.
        _skipped.Add(questionId);
        AnswerText = string.Empty;
        Advance();
    }

    /// <summary>
    /// Uses the same deduplicating loop as Start, so _asked only grows with Ids it has not already
    /// seen.
    /// </summary>
    private void Advance()
    {
        if (_project is null || _transcript is null)
        {
            return;
        }

        var step = _workflow.AdvanceInterview(_project, _transcript, _asked, _answers);
        foreach (var prioritized in step.NextQuestions)
        {
            if (!_asked.Any(q => q.Id == prioritized.Question.Id))
            {
                _asked.Add(prioritized.Question);
            }
        }

        ApplyStep(step);
        RefreshCommands();
    }

    /// <summary>
    /// The interview ends when the service reports Done or when every suggestion has been skipped.
    /// For example, if the only suggestion is an Id already in _skipped, next is null and the
    /// interview completes even though the service state is not Done.
    /// </summary>
    private void ApplyStep(InterviewStep step)
    {
        // Set first so that CompletenessPercent in the messages below reflects this step's score.
        Completeness = step.Completeness.Score;
        var next = step.NextQuestions.FirstOrDefault(p => !_skipped.Contains(p.Question.Id));

        if (step.State == InterviewState.Done || next is null)
        {
            _currentQuestion = null;
            IsComplete = true;
            HeaderText = string.Format(Loc.T("Interview_HeaderFor"), _project?.Name ?? string.Empty);
            AddSystem(string.Format(Loc.T("Interview_Complete"), CompletenessPercent));
            StatusMessage = Loc.T("Interview_CompleteStatus");
        }
        else
        {
            _currentQuestion = next;
            IsComplete = false;
            HeaderText = string.Format(Loc.T("Interview_HeaderTopic"), _project?.Name ?? string.Empty, next.Question.TopicBlock.Title());
            AddQuestion(next);
            StatusMessage = string.Format(Loc.T("Interview_Progress"), CompletenessPercent);
        }

        NotifyCurrentQuestionChanged();
    }

    private void ExportInterview()
    {
        if (_project is null)
        {
            return;
        }

        // Only IOException becomes a status message; any other exception propagates out of the
        // command.
        try
        {
            // Export receives every proposed question, including skipped or unanswered ones,
            // alongside the answers that were given.
            var path = _workflow.ExportInterview(_project, _asked, _answers);
            StatusMessage = string.Format(Loc.T("Interview_Exported"), path);
        }
        catch (IOException ex)
        {
            StatusMessage = $"{Loc.T("Interview_ExportFailed")} {ex.Message}";
        }
    }

    private void GeneratePrd()
    {
        if (_project is null || _transcript is null)
        {
            return;
        }

        try
        {
            var result = _workflow.GeneratePrd(_project, _transcript, _asked, _answers);
            var findings = result.AgentResults.Sum(a => a.Findings.Count);
            // Passes the raw Score rather than CompletenessPercent, so the format string receives
            // the unscaled value.
            StatusMessage = string.Format(Loc.T("Interview_PrdGenerated"), result.WrittenArtifacts.Count, result.Completeness.Score, findings);
        }
        catch (IOException ex)
        {
            StatusMessage = $"{Loc.T("Interview_PrdFailed")} {ex.Message}";
        }
    }

    private void AddQuestion(PrioritizedQuestion question)
    {
        Messages.Add(new InterviewMessageViewModel(
            InterviewMessageRole.Question,
            question.Question.Text,
            question.Question.TopicBlock.Title(),
            question.Reason));
    }

    private void AddAnswer(string text)
    {
        Messages.Add(new InterviewMessageViewModel(InterviewMessageRole.Answer, text));
    }

    private void AddSystem(string text)
    {
        Messages.Add(new InterviewMessageViewModel(InterviewMessageRole.System, text));
    }

    private void NotifyCurrentQuestionChanged()
    {
        OnPropertyChanged(nameof(CurrentQuestionText));
        OnPropertyChanged(nameof(CurrentTopicTitle));
        OnPropertyChanged(nameof(CurrentReason));
        OnPropertyChanged(nameof(HasCurrentQuestion));
    }

    /// <summary>
    /// Runs after each step because the predicates read fields such as _currentQuestion and
    /// _transcript that change without going through a notifying setter.
    /// </summary>
    private void RefreshCommands()
    {
        SendAnswerCommand.RaiseCanExecuteChanged();
        SkipQuestionCommand.RaiseCanExecuteChanged();
        ExportInterviewCommand.RaiseCanExecuteChanged();
        GeneratePrdCommand.RaiseCanExecuteChanged();
    }
}
