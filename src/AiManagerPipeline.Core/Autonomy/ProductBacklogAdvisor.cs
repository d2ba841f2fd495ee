using AiManagerPipeline.Core.Storage;

namespace AiManagerPipeline.Core.Autonomy;

/// <summary>
/// Ranks projects in the project library by how much product-management attention they need
/// next, so the autonomous product manager always knows where to point itself.
///
/// A project with no transcripts has nothing to extract yet, a project with few extracted
/// requirements needs more interviewing, and a project with requirements but no interview
/// record is ready for a PRD.
/// </summary>
public sealed class ProductBacklogAdvisor
{
    /// <summary>A project this far short of requirements is still in early discovery.</summary>
    private const int MinRequirementsForPrd = 3;

    /// <summary>Recommends at most one action per project — the most urgent one.</summary>
    public IReadOnlyList<ProductRecommendation> Recommend(IReadOnlyList<ProjectIndexSummary> summaries)
    {
        ArgumentNullException.ThrowIfNull(summaries);

        // Evaluate always yields exactly one recommendation per summary; equal priorities fall
        // back to case-insensitive name order so the ranking is stable.
        return summaries
            .Select(Evaluate)
            .OrderByDescending(r => r.Priority)
            .ThenBy(r => r.ProjectName, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    private static ProductRecommendation Evaluate(ProjectIndexSummary summary)
    {
        // Checks run from most to least urgent and the first match wins, so a project with no
        // transcripts is never judged on its requirement count.
        if (summary.TranscriptCount == 0)
        {
            return Recommendation(summary, ProductAction.ImportTranscript, priority: 90,
                "No transcript imported yet — start product discovery.");
        }

        // Fewer than 3 requirements, including zero, sends the project back to interviewing before
        // any PRD work.
        if (summary.RequirementCount < MinRequirementsForPrd)
        {
            return Recommendation(summary, ProductAction.RunInterview, priority: 70,
                $"Only {summary.RequirementCount} requirement(s) extracted — run the interview to gather more.");
        }

        // Reached only with at least one transcript and 3 or more requirements.
        if (summary.InterviewCount == 0)
        {
            return Recommendation(summary, ProductAction.GeneratePrd, priority: 55,
                "Requirements are present but no interview recorded — generate the PRD.");
        }

        return Recommendation(summary, ProductAction.Review, priority: 20,
            "Project looks complete — keep the PRD under review.");
    }

    private static ProductRecommendation Recommendation(
        ProjectIndexSummary summary,
        ProductAction action,
        int priority,
        string reason)
        => new()
        {
            ProjectSlug = summary.Slug,
            ProjectName = summary.Name,
            Action = action,
            Priority = priority,
            Reason = reason
        };
}
