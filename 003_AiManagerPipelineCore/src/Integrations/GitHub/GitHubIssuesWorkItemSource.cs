using AiManagerPipeline.Core.Settings;

namespace AiManagerPipeline.Core.Integrations.GitHub;

// SKELETON: issue 4 writes the connector.
public sealed class GitHubIssuesWorkItemSource : IWorkItemSource
{
    public GitHubIssuesWorkItemSource(AppSettings settings, HttpMessageHandler? handler = null)
    {
    }

    public WorkItemSourceDescriptor Descriptor => throw new NotImplementedException();

    public bool IsConfigured => throw new NotImplementedException();

    public Task<WorkItem> GetAsync(string id, CancellationToken cancellationToken = default) =>
        throw new NotImplementedException();

    public Task<IReadOnlyList<WorkItem>> SearchAsync(WorkItemQuery query, CancellationToken cancellationToken = default) =>
        throw new NotImplementedException();
}
