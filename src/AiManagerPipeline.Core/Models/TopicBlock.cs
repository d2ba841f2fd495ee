/*
 * Ten interview topic blocks; AdaptiveRuleEngine maps each to a priority, Roadmap falling to
 * UxDetail.
 */
namespace AiManagerPipeline.Core.Models;

public enum TopicBlock
{
    ProblemAndVision,
    TargetAudience,
    GoalsAndNonGoals,
    FunctionalRequirements,
    NonFunctionalRequirements,
    DataAndPrivacy,
    TechAndArchitecture,
    Risks,
    MvpScope,
    Roadmap,
}
