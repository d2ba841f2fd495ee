/*
 * Completeness advice: ask more questions, ask targeted follow-ups, or done.
 */
namespace AiManagerPipeline.Core.Interview;

public enum CompletenessRecommendation
{
    AskMoreQuestions,
    AskTargetedFollowUps,
    Done,
}
