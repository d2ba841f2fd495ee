using System.Linq;
using AiManagerPipeline.Core.Interview;
using AiManagerPipeline.Core.Models;

namespace AiManagerPipeline.Core.Agents;

// Challenges consistency — inconsistent answers, uncovered topics — without ever writing project
// content. Findings are reported back, not acted on.
public sealed class CriticAgent : IAgent
{
    private readonly ConfidenceScorer _confidenceScorer;

    public CriticAgent(ConfidenceScorer? confidenceScorer = null) =>
        _confidenceScorer = confidenceScorer ?? new ConfidenceScorer();

    public AgentRole Role => AgentRole.Critic;

    public AgentResult Run(AgentContext context)
    {
        ArgumentNullException.ThrowIfNull(context);

        var findings = new List<string>();

        // Uncovered-topic findings come first, in Coverage order, then contradiction findings in
        // Questions order.
        foreach (var topic in context.Coverage.Where(c => !c.IsCovered))
        {
            findings.Add($"Topic '{topic.Topic.Title()}' is not covered.");
        }

        foreach (var question in context.Questions)
        {
            // Missing or blank answers are skipped, so only real answer text is scored.
            // minAnswerWords is fixed at 5, whatever the settings hold.
            if (context.Answers.TryGetValue(question.Id, out var answer) &&
                !string.IsNullOrWhiteSpace(answer.Text) &&
                _confidenceScorer.Score(question, answer, minAnswerWords: 5).HasContradiction)
            {
                findings.Add($"Answer to '{question.Id}' looks self-contradictory.");
            }
        }

        // Example: two uncovered topics and one contradiction give "Found 3 consistency issue(s)."
        var summary = findings.Count == 0
            ? "No consistency issues found."
            : $"Found {findings.Count} consistency issue(s).";

        return new AgentResult { Role = Role, Summary = summary, Findings = findings };
    }
}
