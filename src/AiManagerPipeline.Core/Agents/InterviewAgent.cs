using System.Linq;
using AiManagerPipeline.Core.Interview;

namespace AiManagerPipeline.Core.Agents;

// Reports on open interview work, using AdaptiveRuleEngine's priority order — blockers first.
// An agent's job here is to optimize the next question, not to re-run the interview state
// machine; the workbench stays the source of truth for what gets asked.
public sealed class InterviewAgent : IAgent
{
    private readonly AdaptiveRuleEngine _ruleEngine;

    public InterviewAgent(AdaptiveRuleEngine? ruleEngine = null) => _ruleEngine = ruleEngine ?? new AdaptiveRuleEngine();

    public AgentRole Role => AgentRole.Interview;

    public AgentResult Run(AgentContext context)
    {
        ArgumentNullException.ThrowIfNull(context);

        // A question counts as open when it has no answer or only whitespace.
        var openQuestions = context.Questions
            .Where(q => !context.Answers.TryGetValue(q.Id, out var a) || string.IsNullOrWhiteSpace(a.Text))
            .ToList();
        var prioritized = _ruleEngine.Prioritize(openQuestions);

        // At most three texts, fewer when fewer are open, joined by " | "; five open questions
        // give "5 open question(s). Highest priority: a | b | c".
        var top = prioritized.Take(3).Select(p => p.Question.Text);
        var summary = prioritized.Count == 0
            ? "No open questions remain."
            : $"{prioritized.Count} open question(s). Highest priority: {string.Join(" | ", top)}";

        return new AgentResult { Role = Role, Summary = summary };
    }
}
