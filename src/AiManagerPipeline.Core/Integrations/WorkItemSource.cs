using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace AiManagerPipeline.Core.Integrations;

// A product/engineering system the workbench can pull a work item from into a project's saved
// transcript. None of the shared workbench code knows which one it is talking to.
public interface IWorkItemSource
{
    WorkItemSourceDescriptor Descriptor { get; }

    bool IsConfigured { get; }

    /// <summary>
    /// Cancellation tokens default to CancellationToken.None, so callers passing none cannot cancel
    /// the request.
    /// </summary>
    Task<WorkItem> GetAsync(string id, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<WorkItem>> SearchAsync(WorkItemQuery query, CancellationToken cancellationToken = default);
}

/// <summary>
/// Unknown is the zero value, so an unset type reads as Unknown.
/// </summary>
public enum WorkItemType
{
    Unknown,
    Story,
    Feature,
    Bug,
    Task,
    Epic,
}
