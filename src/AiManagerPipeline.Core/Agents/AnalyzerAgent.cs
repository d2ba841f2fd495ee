/*
 * Builds a one-line summary of how many topics and requirements were detected; it sets no Markdown
 * or Artifact, so the caller has nothing to save.
 */
using System.Linq;
using AiManagerPipeline.Core.Models;

namespace AiManagerPipeline.Core.Agents;

// Summarizes what was actually extracted — topics and requirements.
public sealed class AnalyzerAgent : IAgent
{
    public AgentRole Role => AgentRole.Analyzer;

    public AgentResult Run(AgentContext context)
    {
        ArgumentNullException.ThrowIfNull(context);

        // Titles are only joined when the summary is built; with no topics the sentence ends
        // "Topics: .".
        var topics = context.Transcript.DetectedTopics.Select(t => t.Title());
        var summary = $"Detected {context.Transcript.DetectedTopics.Count} topic(s) and " +
                      $"{context.Requirements.Count} requirement(s). Topics: {string.Join(", ", topics)}.";
        return new AgentResult { Role = Role, Summary = summary };
    }
}
