/*
 * Supplies the Help page's fixed reference content and a step-by-step tutorial wizard. Topics and
 * steps are built once from static lists in the constructor. The wizard's state is just an active
 * flag and a step index, and each change to either pushes CanExecuteChanged to the four guarded
 * wizard commands so the navigation buttons enable and disable correctly. Finishing or skipping
 * closes the wizard and calls an optional callback supplied by whoever creates the view model.
 */
using System.Collections.ObjectModel;
using AiManagerPipeline.App.Mvvm;

namespace AiManagerPipeline.App.ViewModels;

/// <summary>Reference documentation entry shown on the Help page.</summary>
public sealed class HelpTopic
{
    /// <summary>
    /// details is copied into a new ObservableCollection, so later changes to the passed list do
    /// not appear here; the icon string is passed through to the view unchanged.
    /// </summary>
    public HelpTopic(string icon, string title, string summary, IReadOnlyList<string> details)
    {
        Icon = icon;
        Title = title;
        Summary = summary;
        Details = new ObservableCollection<string>(details);
    }

    public string Icon { get; }
    public string Title { get; }
    public string Summary { get; }
    public ObservableCollection<string> Details { get; }
}

/// <summary>One step of the guided tutorial.</summary>
public sealed class TutorialStep
{
    /// <summary>
    /// Immutable data for one wizard page; nothing here validates or transforms the strings.
    /// </summary>
    public TutorialStep(string icon, string title, string body)
    {
        Icon = icon;
        Title = title;
        Body = body;
    }

    public string Icon { get; }
    public string Title { get; }
    public string Body { get; }
}

/// <summary>
/// View model for the Help &amp; Tutorial page: a wizard-style onboarding that explains the
/// voice-to-PRD workflow, plus a reference section covering every page. GUI-only — it never
/// writes files or configuration.
/// </summary>
public sealed class HelpViewModel : ObservableObject
{
    /// <summary>
    /// Optional; when null, finishing or skipping the tutorial only closes the wizard.
    /// </summary>
    private readonly Action? _onTutorialCompleted;
    /// <summary>
    /// Together with _currentStepIndex, the only mutable wizard state; both change solely through
    /// their private setters so command states stay in sync.
    /// </summary>
    private bool _isWizardActive;
    private int _currentStepIndex;

    public HelpViewModel(Action? onTutorialCompleted = null)
    {
        _onTutorialCompleted = onTutorialCompleted;

        Topics = new ObservableCollection<HelpTopic>(BuildTopics());
        Steps = new ObservableCollection<TutorialStep>(BuildSteps());

        StartTutorialCommand = new RelayCommand(StartTutorial);
        // Each predicate reads IsWizardActive and the step index, which is why their setters call
        // RaiseWizardCommands; StartTutorialCommand has no predicate and stays enabled.
        NextStepCommand = new RelayCommand(NextStep, () => IsWizardActive && !IsLastStep);
        PreviousStepCommand = new RelayCommand(PreviousStep, () => IsWizardActive && CurrentStepIndex > 0);
        FinishTutorialCommand = new RelayCommand(FinishTutorial, () => IsWizardActive);
        SkipTutorialCommand = new RelayCommand(SkipTutorial, () => IsWizardActive);
    }

    public ObservableCollection<HelpTopic> Topics { get; }
    public ObservableCollection<TutorialStep> Steps { get; }

    public RelayCommand StartTutorialCommand { get; }
    public RelayCommand NextStepCommand { get; }
    public RelayCommand PreviousStepCommand { get; }
    public RelayCommand FinishTutorialCommand { get; }
    public RelayCommand SkipTutorialCommand { get; }

    public bool IsWizardActive
    {
        get => _isWizardActive;
        private set
        {
            // SetProperty reports whether the value actually changed, so the command refresh only
            // runs on a real transition.
            if (SetProperty(ref _isWizardActive, value))
            {
                RaiseWizardCommands();
            }
        }
    }

    public int CurrentStepIndex
    {
        get => _currentStepIndex;
        private set
        {
            // CurrentStep, StepProgress and IsLastStep are all derived from the index, so each
            // needs its own notification whenever it changes.
            if (SetProperty(ref _currentStepIndex, value))
            {
                OnPropertyChanged(nameof(CurrentStep));
                OnPropertyChanged(nameof(StepProgress));
                OnPropertyChanged(nameof(IsLastStep));
                RaiseWizardCommands();
            }
        }
    }

    /// <summary>
    /// Never throws: with no steps it returns a blank placeholder, otherwise the index is clamped
    /// into range, e.g. index 9 with 8 steps shows the step at index 7.
    /// </summary>
    public TutorialStep CurrentStep => Steps.Count == 0
        ? new TutorialStep("", "", "")
        : Steps[Math.Clamp(CurrentStepIndex, 0, Steps.Count - 1)];

    /// <summary>
    /// One-based for display: with the 8 steps built below, index 0 reads "Step 1 of 8".
    /// </summary>
    public string StepProgress => $"Step {CurrentStepIndex + 1} of {Steps.Count}";

    /// <summary>
    /// With 8 steps this is true at index 7; with no steps Count - 1 is -1, so it is already true
    /// at index 0 and Next stays disabled.
    /// </summary>
    public bool IsLastStep => CurrentStepIndex >= Steps.Count - 1;

    /// <summary>
    /// Public, unlike the other wizard actions, so code outside the view can open the tour; the
    /// index is reset before activation so CurrentStep already shows the first step when
    /// IsWizardActive turns true.
    /// </summary>
    public void StartTutorial()
    {
        CurrentStepIndex = 0;
        IsWizardActive = true;
    }

    private void NextStep()
    {
        // Repeats the command guard so a direct call cannot move past the last step.
        if (!IsLastStep)
        {
            CurrentStepIndex++;
        }
    }

    private void PreviousStep()
    {
        // The same guard at the low end keeps the index from going below 0.
        if (CurrentStepIndex > 0)
        {
            CurrentStepIndex--;
        }
    }

    /// <summary>
    /// Closes the wizard first, which disables all guarded commands, then reports completion.
    /// </summary>
    private void FinishTutorial()
    {
        IsWizardActive = false;
        _onTutorialCompleted?.Invoke();
    }

    /// <summary>
    /// Identical to FinishTutorial, so the callback cannot tell a skipped tour from a finished one.
    /// </summary>
    private void SkipTutorial()
    {
        IsWizardActive = false;
        _onTutorialCompleted?.Invoke();
    }

    /// <summary>
    /// All four guarded commands are refreshed together because every predicate depends on
    /// IsWizardActive, and Next and Previous also on the index.
    /// </summary>
    private void RaiseWizardCommands()
    {
        NextStepCommand.RaiseCanExecuteChanged();
        PreviousStepCommand.RaiseCanExecuteChanged();
        FinishTutorialCommand.RaiseCanExecuteChanged();
        SkipTutorialCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Fixed reference text for six topics; each call builds new objects, and the constructor calls
    /// it once.
    /// </summary>
    private static IReadOnlyList<HelpTopic> BuildTopics() =>
    [
        new HelpTopic("\uE8B7", "Projects", "Create projects and turn transcripts into a PRD.",
        [
            "Click 'New project' (optionally pick a template) to create a project folder under your workspace.",
            "Paste a transcript, upload a document, or import one from Pocket — the parser detects topics and extracts requirements.",
            "Answer the adaptive interview questions in the grid; short/empty answers trigger follow-ups.",
            "Use 'Generate PRD' to produce prd.md, or 'Run Autonomous' to let the assistant draft evidence-based answers and generate the PRD for you.",
            "Link a reference repository so its structure is included as context."
        ]),
        new HelpTopic("\uE80F", "Dashboard", "See all projects at a glance and what to do next.",
        [
            "Lists every project from the searchable SQLite knowledge base index.",
            "The 'AI Product OS — recommended next actions' panel suggests the highest-priority next step per project.",
            "Use it to decide where to import a transcript, run an interview, or generate a PRD."
        ]),
        new HelpTopic("\uE720", "Pocket", "Browse and import voice transcripts from Pocket AI.",
        [
            "Add your Pocket API key on the Profile or Settings page first.",
            "Click 'Load recordings' to fetch your Pocket recordings, tick the ones you want and choose a target project.",
            "'Import selected' downloads the transcripts and adds them to the project.",
            "Start the webhook receiver (or enable auto-start in Settings) to auto-import new transcriptions as they finish."
        ]),
        new HelpTopic("\uE77B", "Profile", "Your identity and personal accounts for this install.",
        [
            "Set your display name and email (identification only).",
            "Link your GitHub account with a PAT, or reuse an authenticated GitHub CLI session ('Use GitHub CLI').",
            "Add your Pocket API key here for quick setup.",
            "Credentials are stored locally in your Windows user profile — nothing is shared between machines."
        ]),
        new HelpTopic("\uE713", "Settings", "Configure everything from the UI — no config files.",
        [
            "Workspace path, language and theme.",
            "Interview topics and the minimum answer word count.",
            "LLM provider (offline stub or GitHub Models) plus model and endpoint.",
            "Pocket API key, base URL, webhook secret/port, auto-import project and webhook auto-start.",
            "Import/export a configuration profile to move settings between machines."
        ]),
        new HelpTopic("\uE897", "Help & Tutorial", "This page — learn how everything fits together.",
        [
            "Read the per-page reference below any time.",
            "Click 'Start guided tour' for a step-by-step walkthrough of the whole workflow.",
            "The tour also appears automatically the first time you launch the app."
        ])
    ];

    /// <summary>
    /// Eight steps in display order; their count drives StepProgress and IsLastStep, so adding or
    /// removing entries moves where the wizard ends.
    /// </summary>
    private static IReadOnlyList<TutorialStep> BuildSteps() =>
    [
        new TutorialStep("\uE9A9", "Welcome to Voice-to-PRD", "This assistant turns voice transcripts into a complete Product Requirements Document (PRD). This short tour walks you through the whole flow — from setup to a finished PRD. You can skip it any time and reopen it from the Help page."),
        new TutorialStep("\uE77B", "1. Set up your profile", "Open the Profile page and enter your name. Link your GitHub account (paste a PAT or click 'Use GitHub CLI') so the app can use the GitHub Models LLM, and add your Pocket API key if you record with Pocket AI. Everything is stored locally for your user only."),
        new TutorialStep("\uE713", "2. Check your settings", "On Settings you choose your workspace folder, the LLM provider (offline works with no account), the interview topics, and Pocket options. All configuration is done here in the UI — you never edit a config file by hand."),
        new TutorialStep("\uE8B7", "3. Create a project", "Go to Projects and click 'New project'. Each project gets its own folder with Markdown artefacts (transcript, interview, requirements, risks, PRD). Optionally choose a template to pre-fill the structure."),
        new TutorialStep("\uE720", "4. Add a transcript", "Add source material in one of three ways: paste text directly, upload a document, or open the Pocket page to browse your recordings and import their transcripts. The parser detects topics and extracts requirements automatically."),
        new TutorialStep("\uE90A", "5. Run the adaptive interview", "Answer the questions in the interview grid. The engine scores completeness and only asks for what's missing — short or empty answers trigger targeted follow-ups. Prefer hands-off? Use 'Run Autonomous' to let the assistant draft evidence-based answers from the transcript."),
        new TutorialStep("\uE8A5", "6. Generate the PRD", "Click 'Generate PRD' to produce prd.md with goals, user stories, acceptance criteria, risks and an implementation plan. Regenerate any time — version history lets you compare how the PRD evolved."),
        new TutorialStep("\uE80F", "7. Track everything on the Dashboard", "The Dashboard lists all projects and recommends the next best action for each. That's the full loop — you're ready to build your first PRD. Reopen this tour any time from the Help page.")
    ];
}
