/*
 * A work item can be imported as a PRD or as a bug spec.
 */
namespace AiManagerPipeline.Core.Integrations;

public enum WorkItemImportMode
{
    Prd,

    BugSpec,
}
