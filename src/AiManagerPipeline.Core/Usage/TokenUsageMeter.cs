using Microsoft.Data.Sqlite;

namespace AiManagerPipeline.Core.Usage;

/// <summary>
/// WithinBudget is the zero value, so an unset verdict reads as within budget.
/// </summary>
public enum BudgetVerdict
{
    WithinBudget,
    RunLimitExceeded,
    MonthLimitExceeded,
}

public interface ITokenUsageMeter
{
    void Record(TokenUsageRecord record);

    int TotalTokensSince(DateTimeOffset sinceUtc);

    int TotalTokensThisMonth();

    IReadOnlyList<TokenUsageGroup> TokensByModelThisMonth();

    IReadOnlyList<TokenUsageGroup> TokensByProjectThisMonth();
}
