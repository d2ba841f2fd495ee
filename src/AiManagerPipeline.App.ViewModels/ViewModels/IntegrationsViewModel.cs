/*
 * Drives the Integrations page: connectors from the workflow's integration registry are wrapped
 * with their configuration state, a work item is fetched by identifier or found by text search,
 * and the chosen item is imported into a selected project in PRD or bug-spec mode. Selecting a
 * source clears earlier results, selecting a result presets the import mode from the item, and an
 * IsBusy flag disables fetch, search and import while one runs. Outcomes, including caught
 * failures, are reported through StatusMessage with localized text rather than thrown.
 */
using System.Collections.ObjectModel;
using AiManagerPipeline.App.Localization;
using AiManagerPipeline.App.Mvvm;
using AiManagerPipeline.Core;
using AiManagerPipeline.Core.Integrations;
using AiManagerPipeline.Core.Models;

namespace AiManagerPipeline.App.ViewModels;

/// <summary>
/// View-model wrapper around a registered <see cref="IWorkItemSource"/> connector, with its
/// configuration state resolved eagerly so binding never blocks the UI.
/// </summary>
public sealed class IntegrationSourceViewModel : ObservableObject
{
    /// <summary>
    /// IsConfigured is captured once here and never updated; Refresh rebuilds the wrappers, which
    /// is how badges pick up configuration changes.
    /// </summary>
    public IntegrationSourceViewModel(WorkItemSourceDescriptor descriptor, bool isConfigured)
    {
        Descriptor = descriptor ?? throw new ArgumentNullException(nameof(descriptor));
        IsConfigured = isConfigured;
    }

    public WorkItemSourceDescriptor Descriptor { get; }

    public string Id => Descriptor.Id;

    public string DisplayName => Descriptor.DisplayName;

    public string Description => Descriptor.Description;

    public bool IsConfigured { get; }

    /// <summary>
    /// Localized on each read from the captured flag.
    /// </summary>
    public string StatusBadge => IsConfigured ? Loc.T("Integrations_Ready") : Loc.T("Integrations_NeedsSetup");
}

/// <summary>A work item row in the fetch results list.</summary>
public sealed class WorkItemResultViewModel : ObservableObject
{
    public WorkItemResultViewModel(WorkItem item)
    {
        Item = item ?? throw new ArgumentNullException(nameof(item));
    }

    public WorkItem Item { get; }

    public string Title => Item.DisplayLabel;

    /// <summary>
    /// Joins the item type, a non-blank status and comma-separated labels with " · ", skipping
    /// absent parts; e.g. status "Open" and labels ui and p1 give "&lt;type&gt; · Open · ui, p1",
    /// and with neither only the type text remains.
    /// </summary>
    public string Subtitle
    {
        get
        {
            List<string> parts = [Item.Type.ToString()];
            if (!string.IsNullOrWhiteSpace(Item.Status))
            {
                parts.Add(Item.Status!);
            }

            if (Item.Labels.Count > 0)
            {
                parts.Add(string.Join(", ", Item.Labels));
            }

            return string.Join(" · ", parts);
        }
    }
}

/// <summary>
/// View model for the Integrations page: pick a registered connector, fetch or search a work
/// item, then import it into a project as a PRD (feature) or bug spec (bug).
/// </summary>
public sealed class IntegrationsViewModel : ObservableObject
{
    private readonly ProjectWorkflowService _workflow;
    private IntegrationSourceViewModel? _selectedSource;
    private Project? _selectedProject;
    private WorkItemResultViewModel? _selectedResult;
    /// <summary>
    /// Starts as PRD until a selected result supplies its own default.
    /// </summary>
    private WorkItemImportMode _mode = WorkItemImportMode.Prd;
    private bool _isBusy;
    private string _identifierText = string.Empty;
    private string _searchText = string.Empty;
    private string _statusMessage = string.Empty;

    public ObservableCollection<IntegrationSourceViewModel> Sources { get; } = new();

    public ObservableCollection<WorkItemResultViewModel> Results { get; } = new();

    public ObservableCollection<Project> Projects { get; } = new();

    /// <summary>
    /// The two modes offered in the mode picker.
    /// </summary>
    public IReadOnlyList<WorkItemImportMode> Modes { get; } =
        [WorkItemImportMode.Prd, WorkItemImportMode.BugSpec];

    public IntegrationsViewModel(ProjectWorkflowService workflow)
    {
        _workflow = workflow ?? throw new ArgumentNullException(nameof(workflow));

        // Commands are created before LoadSources and LoadProjects because those assign
        // SelectedSource and SelectedProject, whose setters call RaiseCanExecuteChanged on these
        // commands.
        FetchCommand = new RelayCommand(Fetch, () => !IsBusy && CanFetch);
        SearchCommand = new RelayCommand(Search, () => !IsBusy && CanSearch);
        ImportCommand = new RelayCommand(Import, () => !IsBusy && SelectedResult is not null && SelectedProject is not null);
        // Refresh has no CanExecute guard, so it stays available while busy.
        RefreshCommand = new RelayCommand(Refresh);

        LoadSources();
        LoadProjects();
        // Written to the backing field directly, so no change notification is raised during
        // construction.
        _statusMessage = Loc.T("Integrations_Intro");
    }

    public RelayCommand FetchCommand { get; }

    public RelayCommand SearchCommand { get; }

    public RelayCommand ImportCommand { get; }

    public RelayCommand RefreshCommand { get; }

    public IntegrationSourceViewModel? SelectedSource
    {
        get => _selectedSource;
        set
        {
            // Label, search support, hint and configured state all follow the source, and results
            // fetched from the previous connector are cleared and deselected.
            if (SetProperty(ref _selectedSource, value))
            {
                OnPropertyChanged(nameof(IdentifierLabel));
                OnPropertyChanged(nameof(SupportsSearch));
                OnPropertyChanged(nameof(ConfigurationHint));
                OnPropertyChanged(nameof(IsSelectedSourceConfigured));
                Results.Clear();
                SelectedResult = null;
                RaiseCommandStates();
            }
        }
    }

    public Project? SelectedProject
    {
        get => _selectedProject;
        set
        {
            if (SetProperty(ref _selectedProject, value))
            {
                ImportCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public WorkItemResultViewModel? SelectedResult
    {
        get => _selectedResult;
        set
        {
            if (SetProperty(ref _selectedResult, value))
            {
                // A null selection leaves Mode as it was.
                if (value is not null)
                {
                    // Default the import mode from the work item's type (a heuristic, not sticky).
                    Mode = value.Item.DefaultMode;
                }

                ImportCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public string IdentifierText
    {
        get => _identifierText;
        set
        {
            if (SetProperty(ref _identifierText, value))
            {
                // Fetch needs a non-blank identifier, so each edit re-evaluates it.
                FetchCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public string SearchText
    {
        get => _searchText;
        set
        {
            if (SetProperty(ref _searchText, value))
            {
                SearchCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public WorkItemImportMode Mode
    {
        get => _mode;
        set => SetProperty(ref _mode, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            if (SetProperty(ref _isBusy, value))
            {
                // One flag gates fetch, search and import at once.
                RaiseCommandStates();
            }
        }
    }

    public string IdentifierLabel => SelectedSource?.Descriptor.IdentifierLabel ?? Loc.T("Integrations_Identifier");

    public string ConfigurationHint => SelectedSource?.Descriptor.ConfigurationHint ?? string.Empty;

    public bool SupportsSearch => SelectedSource?.Descriptor.SupportsSearch ?? false;

    public bool IsSelectedSourceConfigured => SelectedSource?.IsConfigured ?? false;

    /// <summary>
    /// Whitespace-only identifiers do not enable Fetch.
    /// </summary>
    private bool CanFetch => SelectedSource is not null && !string.IsNullOrWhiteSpace(IdentifierText);

    /// <summary>
    /// No search text is required: an empty box still enables Search when the source supports it.
    /// </summary>
    private bool CanSearch => SelectedSource is not null && SupportsSearch;

    public void Refresh()
    {
        LoadSources();
        LoadProjects();
    }

    private void LoadSources()
    {
        // The selection is remembered by id so it survives the rebuild: a case-insensitive id
        // match reselects it, otherwise the first source is chosen, or null when none are
        // registered.
        string? previous = SelectedSource?.Id;
        Sources.Clear();
        foreach (IWorkItemSource source in _workflow.Integrations.CreateSources())
        {
            // IsConfigured is read once per connector here and frozen in the wrapper.
            Sources.Add(new IntegrationSourceViewModel(source.Descriptor, source.IsConfigured));
        }

        SelectedSource = Sources.FirstOrDefault(s => string.Equals(s.Id, previous, StringComparison.OrdinalIgnoreCase))
            ?? Sources.FirstOrDefault();
    }

    private void LoadProjects()
    {
        // Same keep-or-fall-back-to-first rule as LoadSources, keyed by project slug.
        string? previous = SelectedProject?.Slug;
        Projects.Clear();
        foreach (Project project in _workflow.ListProjects())
        {
            Projects.Add(project);
        }

        SelectedProject = Projects.FirstOrDefault(p => string.Equals(p.Slug, previous, StringComparison.OrdinalIgnoreCase))
            ?? Projects.FirstOrDefault();
    }

    /// <summary>
    /// Exceptions from the remote call are caught inside and turned into a status message, since no
    /// caller awaits this async void handler.
    /// </summary>
    private async void Fetch()
    {
        // Local snapshot so a selection change during the await does not swap the source mid-call.
        IntegrationSourceViewModel? selected = SelectedSource;
        if (selected is null)
        {
            return;
        }

        // A fresh connector is created by id and its configuration checked live, rather than
        // relying on the wrapper's captured flag.
        IWorkItemSource? source = _workflow.Integrations.Create(selected.Id);
        if (source is null)
        {
            StatusMessage = Loc.T("Integrations_NoConnector");
            return;
        }

        if (!source.IsConfigured)
        {
            StatusMessage = string.Format(Loc.T("Integrations_NotConfigured"), selected.DisplayName, selected.Descriptor.ConfigurationHint);
            return;
        }

        // Set only after the checks pass, so the early returns never leave the page stuck busy.
        IsBusy = true;
        StatusMessage = Loc.T("Integrations_Fetching");
        try
        {
            // ConfigureAwait(true) resumes on the captured context, so the collection and property
            // updates below run where the await began; the identifier is trimmed before the
            // lookup.
            WorkItem item = await source.GetAsync(IdentifierText.Trim()).ConfigureAwait(true);
            Results.Clear();
            WorkItemResultViewModel row = new(item);
            Results.Add(row);
            // Selecting the single row also presets Mode from the item's DefaultMode.
            SelectedResult = row;
            StatusMessage = string.Format(Loc.T("Integrations_Fetched"), item.DisplayLabel);
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format(Loc.T("Integrations_FetchFailed"), ex.Message);
        }
        finally
        {
            // Runs on success and failure alike, re-enabling the commands.
            IsBusy = false;
        }
    }

    private async void Search()
    {
        IntegrationSourceViewModel? selected = SelectedSource;
        if (selected is null)
        {
            return;
        }

        IWorkItemSource? source = _workflow.Integrations.Create(selected.Id);
        if (source is null)
        {
            StatusMessage = Loc.T("Integrations_NoConnector");
            return;
        }

        if (!source.IsConfigured)
        {
            StatusMessage = string.Format(Loc.T("Integrations_NotConfigured"), selected.DisplayName, selected.Descriptor.ConfigurationHint);
            return;
        }

        IsBusy = true;
        StatusMessage = Loc.T("Integrations_Searching");
        try
        {
            // The query text is trimmed and the result count is capped at 25 per search.
            IReadOnlyList<WorkItem> items = await source.SearchAsync(new WorkItemQuery { Text = SearchText.Trim(), Limit = 25 }).ConfigureAwait(true);
            Results.Clear();
            foreach (WorkItem item in items)
            {
                Results.Add(new WorkItemResultViewModel(item));
            }

            // Null when nothing was found, which also leaves Import disabled.
            SelectedResult = Results.FirstOrDefault();
            StatusMessage = items.Count == 0 ? Loc.T("Integrations_NoResults") : string.Format(Loc.T("Integrations_Found"), items.Count);
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format(Loc.T("Integrations_SearchFailed"), ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Synchronous, unlike Fetch and Search; IsBusy is raised and cleared within this one call.
    /// </summary>
    private void Import()
    {
        WorkItemResultViewModel? result = SelectedResult;
        Project? project = SelectedProject;
        if (result is null || project is null)
        {
            return;
        }

        IsBusy = true;
        try
        {
            // Uses the currently chosen Mode, which differs from the item's default if the user
            // changed it after selecting.
            var outcome = _workflow.ImportWorkItem(project, result.Item, Mode);
            // The label follows the mode reported by the import outcome, not the requested Mode.
            string modeLabel = outcome.Mode == WorkItemImportMode.BugSpec ? Loc.T("Integrations_ModeBugSpec") : Loc.T("Integrations_ModePrd");
            StatusMessage = string.Format(Loc.T("Integrations_Imported"), result.Item.DisplayLabel, modeLabel, project.Name);
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format(Loc.T("Integrations_ImportFailed"), ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Refresh is left out because it has no CanExecute guard.
    /// </summary>
    private void RaiseCommandStates()
    {
        FetchCommand.RaiseCanExecuteChanged();
        SearchCommand.RaiseCanExecuteChanged();
        ImportCommand.RaiseCanExecuteChanged();
    }
}
