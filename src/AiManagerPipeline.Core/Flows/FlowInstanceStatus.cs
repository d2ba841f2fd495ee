/*
 * Three flow instance statuses, declared as draft, reviewed, then exported.
 */
namespace AiManagerPipeline.Core.Flows;

public enum FlowInstanceStatus
{
    Draft,
    Reviewed,
    Exported,
}
