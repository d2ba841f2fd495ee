using AiManagerPipeline.Core.Agents;
using AiManagerPipeline.Core.Interview;
using AiManagerPipeline.Core.Models;
using AiManagerPipeline.Core.Projects;
using AiManagerPipeline.Core.Requirements;

namespace AiManagerPipeline.Core.Autonomy;

/// <summary>
/// DraftedAnswers is the zero value and what an unset AutonomyAction reads as.
/// </summary>
public enum AutonomyAction
{
    DraftedAnswers,

    AwaitingHuman,

    Completed,
}
