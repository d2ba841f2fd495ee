using AiManagerPipeline.Core.History;

namespace AiManagerPipeline.Core.Autonomy;

/// <summary>
/// Summarises how the product has evolved between two PRD drafts, using the line-level diff from
/// the history layer. The autonomous product manager uses this to report what a round of
/// interviewing actually changed.
/// </summary>
public sealed class ProductEvolutionService
{
    /// <summary>Diffs two PRD drafts and summarises the per-line changes.</summary>
    public EvolutionSummary Summarize(string previousPrd, string currentPrd)
    {
        ArgumentNullException.ThrowIfNull(previousPrd);
        ArgumentNullException.ThrowIfNull(currentPrd);

        IReadOnlyList<DiffLine> diff = TextDiffer.Diff(previousPrd, currentPrd);
        return Summarize(diff);
    }

    /// <summary>Summarises a precomputed line-level diff.</summary>
    public EvolutionSummary Summarize(IReadOnlyList<DiffLine> diff)
    {
        ArgumentNullException.ThrowIfNull(diff);

        // Each diff line is counted once by its kind, so Added + Removed + Unchanged equals the
        // diff length only when no other kinds exist.
        int added = diff.Count(d => d.Kind == DiffKind.Added);
        int removed = diff.Count(d => d.Kind == DiffKind.Removed);
        int unchanged = diff.Count(d => d.Kind == DiffKind.Unchanged);

        return new EvolutionSummary
        {
            Added = added,
            Removed = removed,
            Unchanged = unchanged,
            RenderedDiff = TextDiffer.Render(diff)
        };
    }
}
