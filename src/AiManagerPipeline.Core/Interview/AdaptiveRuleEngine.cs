using AiManagerPipeline.Core.Models;

namespace AiManagerPipeline.Core.Interview;

/// <summary>
/// Gives every question a <see cref="QuestionPriority"/> by its topic block, with a short reason:
/// problem, audience, goals and MVP scope block the PRD; tech, data and non-functional topics shape
/// the architecture; features and risks are product logic; the roadmap is detail that can wait.
/// Blockers come first. Rule-based and deterministic, no AI.
/// </summary>
public sealed class AdaptiveRuleEngine
{
    public IReadOnlyList<PrioritizedQuestion> Prioritize(IReadOnlyList<InterviewQuestion> questions)
    {
        ArgumentNullException.ThrowIfNull(questions);

        // OrderBy is a stable sort, so questions of equal priority keep the order they came in.
        return questions
            .Select(q =>
            {
                var (priority, reason) = Rule(q.TopicBlock);
                return new PrioritizedQuestion { Question = q, Priority = priority, Reason = reason };
            })
            .OrderBy(p => p.Priority)
            .ToList();
    }

    private static (QuestionPriority Priority, string Reason) Rule(TopicBlock topic) => topic switch
    {
        TopicBlock.ProblemAndVision or TopicBlock.TargetAudience or TopicBlock.GoalsAndNonGoals or TopicBlock.MvpScope =>
            (QuestionPriority.Blocker, "Blocks the PRD: scope and purpose must be clear first."),
        TopicBlock.TechAndArchitecture or TopicBlock.DataAndPrivacy or TopicBlock.NonFunctionalRequirements =>
            (QuestionPriority.Architecture, "Shapes the architecture; costly to change later."),
        TopicBlock.FunctionalRequirements or TopicBlock.Risks =>
            (QuestionPriority.ProductLogic, "Defines product behaviour and its risks."),
        _ => (QuestionPriority.UxDetail, "Refines later planning; can wait for the first draft.")
    };
}
