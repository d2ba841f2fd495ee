/*
 * Builds the Jira, GitHub issues and Wiz work-item connectors from one settings object and an
 * optional shared HTTP handler, and finds one by descriptor id. Every call to CreateSources,
 * Descriptors or Create constructs new connector instances, so nothing is cached between calls.
 */
using AiManagerPipeline.Core.Integrations.GitHub;
using AiManagerPipeline.Core.Integrations.Jira;
using AiManagerPipeline.Core.Integrations.Wiz;
using AiManagerPipeline.Core.Settings;

namespace AiManagerPipeline.Core.Integrations;

/// <summary>
/// Creates the available <see cref="IWorkItemSource"/> connectors from the
/// persisted settings. Keeps all providers behind one place.
/// </summary>
public sealed class IntegrationCatalog
{
    private readonly AppSettings _settings;
    private readonly HttpMessageHandler? _handler;

    public IntegrationCatalog(AppSettings settings, HttpMessageHandler? handler = null)
    {
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        _handler = handler;
    }

    public IReadOnlyList<IWorkItemSource> CreateSources() =>
    [
        new JiraWorkItemSource(_settings, _handler),
        new GitHubIssuesWorkItemSource(_settings, _handler),
        new WizWorkItemSource(_settings, _handler)
    ];

    public IReadOnlyList<WorkItemSourceDescriptor> Descriptors =>
        CreateSources().Select(s => s.Descriptor).ToList();

    /// <summary>
    /// Matching ignores case. A null, empty or blank id returns null without building any
    /// connector, and an unknown id also returns null.
    /// </summary>
    public IWorkItemSource? Create(string sourceId) =>
        string.IsNullOrWhiteSpace(sourceId)
            ? null
            : CreateSources().FirstOrDefault(s => string.Equals(s.Descriptor.Id, sourceId, StringComparison.OrdinalIgnoreCase));
}
