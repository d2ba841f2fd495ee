/*
 * Carries the line counts and rendered text of a diff between two PRD drafts.
 */
namespace AiManagerPipeline.Core.Autonomy;

/// <summary>Line counts and rendered diff between two PRD drafts.</summary>
public sealed class EvolutionSummary
{
    public required int Added { get; init; }

    public required int Removed { get; init; }

    public required int Unchanged { get; init; }

    public required string RenderedDiff { get; init; }

    public bool HasChanges => Added > 0 || Removed > 0;

    /// <summary>
    /// Unchanged lines don't count; Added 3, Removed 0 gives "+3 / -0 lines changed".
    /// </summary>
    public string Headline => !HasChanges
        ? "No changes"
        : $"+{Added} / -{Removed} lines changed";
}
