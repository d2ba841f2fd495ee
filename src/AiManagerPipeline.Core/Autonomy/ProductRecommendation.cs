namespace AiManagerPipeline.Core.Autonomy;

/// <summary>The next product-management action recommended for one project.</summary>
public sealed class ProductRecommendation
{
    public required string ProjectSlug { get; init; }

    public required string ProjectName { get; init; }

    public required ProductAction Action { get; init; }

    /// <summary>
    /// Higher means more urgent; the advisor sorts descending on this, so the values 90, 70, 55 and
    /// 20 only matter relative to each other.
    /// </summary>
    public required int Priority { get; init; }

    public required string Reason { get; init; }
}
