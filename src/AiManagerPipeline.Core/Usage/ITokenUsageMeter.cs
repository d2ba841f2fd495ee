/*
 * Records token usage and totals it since a given time or for this month, grouped by model or by
 * project.
 */
namespace AiManagerPipeline.Core.Usage;

public interface ITokenUsageMeter
{
    void Record(TokenUsageRecord record);

    int TotalTokensSince(DateTimeOffset sinceUtc);

    int TotalTokensThisMonth();

    IReadOnlyList<TokenUsageGroup> TokensByModelThisMonth();

    IReadOnlyList<TokenUsageGroup> TokensByProjectThisMonth();
}
