/*
 * Declaration order is sort order: AdaptiveRuleEngine's OrderBy puts Blocker first, UxDetail last.
 */
namespace AiManagerPipeline.Core.Interview;

public enum QuestionPriority
{
    Blocker,
    Architecture,
    ProductLogic,
    UxDetail,
}
