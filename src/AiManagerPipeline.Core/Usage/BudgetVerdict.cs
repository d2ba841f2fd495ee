/*
 * Result of a token budget check: within budget or which limit was exceeded.
 */
namespace AiManagerPipeline.Core.Usage;

public enum BudgetVerdict
{
    WithinBudget,
    RunLimitExceeded,
    MonthLimitExceeded,
}
