/*
 * Lets the user fetch up to 100 Pocket recordings, tick some, and import their transcripts into a
 * chosen project through the workflow service. It can also run a webhook listener that imports
 * each completed recording into a project named by a slug in settings. Every operation builds its
 * own PocketApiClient from the settings current at that moment and disposes it afterwards. IsBusy
 * gates loading and importing, StatusMessage reports every outcome, and _listener holds the
 * receiver, or null when it is stopped. Listener events are posted through the dispatcher before
 * any observable state is touched.
 */
using System.Collections.ObjectModel;
using AiManagerPipeline.App.Mvvm;
using AiManagerPipeline.App.Platform;
using AiManagerPipeline.Core;
using AiManagerPipeline.Core.Integrations.Pocket;
using AiManagerPipeline.Core.Models;

namespace AiManagerPipeline.App.ViewModels;

/// <summary>
/// Drives the Pocket view: pull recordings on demand, import selected ones into a project,
/// and run the optional webhook receiver for near-real-time ingestion.
/// </summary>
public sealed class PocketViewModel : ObservableObject
{
    /// <summary>
    /// Supplies settings, the project list and the import operation; Settings is read at the start
    /// of each operation rather than cached here.
    /// </summary>
    private readonly ProjectWorkflowService _workflow;
    private readonly IUiDispatcher _dispatcher;
    /// <summary>
    /// Null whenever the receiver is stopped or failed to start; IsWebhookRunning and the button
    /// text are derived from it.
    /// </summary>
    private PocketWebhookListener? _listener;
    private Project? _selectedProject;
    private bool _isBusy;
    private string _statusMessage = "Enter your Pocket API key in Settings, then load recordings.";

    public PocketViewModel(ProjectWorkflowService workflow, IUiDispatcher? dispatcher = null)
    {
        _workflow = workflow ?? throw new ArgumentNullException(nameof(workflow));
        _dispatcher = dispatcher ?? InlineUiDispatcher.Instance;

        // Loading and importing are refused while IsBusy; ToggleWebhook and RefreshProjects are
        // never gated.
        LoadRecordingsCommand = new RelayCommand(LoadRecordings, () => !IsBusy);
        // This is re-evaluated when SelectedProject, IsBusy or a row's tick change. ImportSelected
        // repeats the project and tick checks itself, so a stale enabled state still ends in a
        // status message.
        ImportSelectedCommand = new RelayCommand(ImportSelected, () => !IsBusy && SelectedProject is not null && Recordings.Any(r => r.IsSelected));
        ToggleWebhookCommand = new RelayCommand(ToggleWebhook);
        RefreshProjectsCommand = new RelayCommand(LoadProjects);

        // Loading once here means a project is preselected (the first, if any) before the view
        // binds.
        LoadProjects();
    }

    public ObservableCollection<PocketRecordingItemViewModel> Recordings { get; } = new();
    public ObservableCollection<Project> Projects { get; } = new();

    public RelayCommand LoadRecordingsCommand { get; }
    public RelayCommand ImportSelectedCommand { get; }
    public RelayCommand ToggleWebhookCommand { get; }
    public RelayCommand RefreshProjectsCommand { get; }

    public Project? SelectedProject
    {
        get => _selectedProject;
        set
        {
            // Notifies only on a real change, since import availability depends on a target
            // project existing.
            if (SetProperty(ref _selectedProject, value))
            {
                ImportSelectedCommand.RaiseCanExecuteChanged();
            }
        }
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
            // Both gated commands read IsBusy in their CanExecute, so each flip must re-query
            // them.
            if (SetProperty(ref _isBusy, value))
            {
                LoadRecordingsCommand.RaiseCanExecuteChanged();
                ImportSelectedCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Has no backing field or notification of its own; RaiseWebhookState must be called after
    /// every change to _listener.
    /// </summary>
    public bool IsWebhookRunning => _listener?.IsRunning ?? false;

    public string WebhookButtonText => IsWebhookRunning ? "Stop webhook receiver" : "Start webhook receiver";

    /// <summary>
    /// The path here must match the one passed to the listener in StartWebhook; the port is re-read
    /// from settings on every get.
    /// </summary>
    public string WebhookEndpoint => $"http://localhost:{_workflow.Settings.PocketWebhookPort}/pocket/webhook";

    private void LoadProjects()
    {
        // Remembers the slug so a reload keeps the same project selected, matched
        // case-insensitively; e.g. "alpha" reselects a reloaded "Alpha". If it is gone, or nothing
        // was selected, the first project is chosen, or null when the list is empty.
        var previous = SelectedProject?.Slug;
        Projects.Clear();
        foreach (var project in _workflow.ListProjects())
        {
            Projects.Add(project);
        }

        SelectedProject = Projects.FirstOrDefault(p => string.Equals(p.Slug, previous, StringComparison.OrdinalIgnoreCase))
            ?? Projects.FirstOrDefault();
    }

    private async void LoadRecordings()
    {
        IsBusy = true;
        StatusMessage = "Loading recordings from Pocket…";

        try
        {
            var settings = _workflow.Settings;
            using var client = new PocketApiClient(settings.PocketApiKey, settings.PocketBaseUrl);
            // Returning here still runs the finally block, so IsBusy is cleared.
            if (!client.IsConfigured)
            {
                StatusMessage = "No Pocket API key configured. Add it in Settings first.";
                return;
            }

            // Resuming on the captured context keeps the collection updates below on the calling
            // thread; at most 100 recordings are requested.
            var recordings = await client.ListRecordingsAsync(100).ConfigureAwait(true);
            // Cleared only after the fetch succeeds, so a failed load leaves the previous list in
            // place.
            Recordings.Clear();
            foreach (var recording in recordings)
            {
                var item = new PocketRecordingItemViewModel(recording);
                // Any property change on a row, including its tick, re-queries the import
                // command's CanExecute.
                item.PropertyChanged += (_, _) => ImportSelectedCommand.RaiseCanExecuteChanged();
                Recordings.Add(item);
            }

            StatusMessage = recordings.Count == 0
                ? "No recordings found in your Pocket account."
                : $"Loaded {recordings.Count} recording(s). Tick the ones to import.";
        }
        catch (Exception ex)
        {
            StatusMessage = "Could not load recordings: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async void ImportSelected()
    {
        // Captured once so the target and the messages stay fixed even if the selection changes
        // during the awaits below.
        var project = SelectedProject;
        if (project is null)
        {
            StatusMessage = "Select a target project first.";
            return;
        }

        // ToList takes a snapshot of the ticked rows before anything is awaited.
        var selected = Recordings.Where(r => r.IsSelected).ToList();
        if (selected.Count == 0)
        {
            StatusMessage = "Tick at least one recording to import.";
            return;
        }

        IsBusy = true;
        StatusMessage = $"Importing {selected.Count} recording(s) into '{project.Name}'…";

        try
        {
            var settings = _workflow.Settings;
            using var client = new PocketApiClient(settings.PocketApiKey, settings.PocketBaseUrl);

            int imported = 0, skipped = 0;
            // Recordings are fetched one at a time; an exception aborts the rest, while imports
            // already done stay done and only the failure is reported.
            foreach (var item in selected)
            {
                var details = await client.GetRecordingAsync(item.Recording.Id, includeTranscript: true).ConfigureAwait(true);
                // Example: with three ticked and one still untranscribed, imported is 2 and
                // skipped is 1, so the second message is shown.
                if (details.Transcript.Count == 0)
                {
                    skipped++;
                    continue; // Pocket has not finished transcribing this one yet
                }

                _workflow.ImportPocketRecording(project, details);
                imported++;
            }

            StatusMessage = skipped == 0
                ? $"Imported {imported} transcript(s) into '{project.Name}'."
                : $"Imported {imported} transcript(s); skipped {skipped} without a ready transcript.";
        }
        catch (Exception ex)
        {
            StatusMessage = "Import failed: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    private void ToggleWebhook()
    {
        if (IsWebhookRunning)
        {
            StopWebhook();
            return;
        }

        StartWebhook(auto: false);
    }

    /// <summary>
    /// Does nothing when auto-start is off or a receiver is already running, so repeated calls
    /// never create a second listener.
    /// </summary>
    public void StartWebhookIfEnabled()
    {
        if (!_workflow.Settings.PocketWebhookAutoStart || IsWebhookRunning)
        {
            return;
        }

        StartWebhook(auto: true);
    }

    /// <summary>
    /// The auto flag only adds a prefix to the status message.
    /// </summary>
    private void StartWebhook(bool auto)
    {
        var settings = _workflow.Settings;
        try
        {
            _listener = new PocketWebhookListener(settings.PocketWebhookPort, "/pocket/webhook", settings.PocketWebhookSecret);
            _listener.TranscriptionCompleted += OnTranscriptionCompleted;
            _listener.Start();
            var prefix = auto ? "Auto-started: " : string.Empty;
            StatusMessage = prefix + "Webhook receiver listening on " + WebhookEndpoint + ". Point Pocket here via a tunnel or automation relay.";
        }
        catch (Exception ex)
        {
            // Clean up the listener so a failed start doesn't leave a half-initialised receiver.
            _listener?.Dispose();
            _listener = null;
            StatusMessage = "Could not start webhook receiver: " + ex.Message;
        }

        // Runs after both success and failure so the button text and state match the outcome.
        RaiseWebhookState();
    }

    private void StopWebhook()
    {
        if (_listener is not null)
        {
            // Detaching first means this view model no longer reacts to events from the disposed
            // listener.
            _listener.TranscriptionCompleted -= OnTranscriptionCompleted;
            _listener.Dispose();
            _listener = null;
        }

        // The message and notifications are raised even when there was no listener.
        StatusMessage = "Webhook receiver stopped.";
        RaiseWebhookState();
    }

    private void OnTranscriptionCompleted(object? sender, PocketTranscriptionCompletedEventArgs e)
    {
        // The listener callback runs off the UI thread; marshal back before touching observable state.
        _dispatcher.Post(() => AutoImportAsync(e.WebhookEvent));
    }

    /// <summary>
    /// Targets the project from settings, not SelectedProject, and never touches IsBusy, so it can
    /// run alongside a manual import.
    /// </summary>
    private async Task AutoImportAsync(PocketWebhookEvent webhookEvent)
    {
        var settings = _workflow.Settings;
        if (string.IsNullOrWhiteSpace(settings.PocketAutoImportProjectSlug))
        {
            StatusMessage = $"Webhook received for '{webhookEvent.RecordingTitle}', but no auto-import project is configured (set one in Settings).";
            return;
        }

        // The project list is re-read on each event, so a project created after the receiver
        // started is still found.
        var project = _workflow.ListProjects()
            .FirstOrDefault(p => string.Equals(p.Slug, settings.PocketAutoImportProjectSlug, StringComparison.OrdinalIgnoreCase));
        if (project is null)
        {
            StatusMessage = $"Auto-import project '{settings.PocketAutoImportProjectSlug}' not found. Check the slug in Settings.";
            return;
        }

        try
        {
            using var client = new PocketApiClient(settings.PocketApiKey, settings.PocketBaseUrl);
            var details = await client.GetRecordingAsync(webhookEvent.RecordingId, includeTranscript: true).ConfigureAwait(true);
            // An event for a recording without a transcript yet only updates the status; nothing
            // is imported.
            if (details.Transcript.Count == 0)
            {
                StatusMessage = $"Webhook: recording '{webhookEvent.RecordingId}' has no transcript yet.";
                return;
            }

            _workflow.ImportPocketRecording(project, details);
            StatusMessage = $"Auto-imported '{details.Recording.Title}' into '{project.Name}' via webhook.";
        }
        catch (Exception ex)
        {
            StatusMessage = "Auto-import failed: " + ex.Message;
        }
    }

    /// <summary>
    /// Raises all three properties that depend on the listener or on the webhook port.
    /// </summary>
    private void RaiseWebhookState()
    {
        OnPropertyChanged(nameof(IsWebhookRunning));
        OnPropertyChanged(nameof(WebhookButtonText));
        OnPropertyChanged(nameof(WebhookEndpoint));
    }
}
