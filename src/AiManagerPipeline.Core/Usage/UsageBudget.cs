using System;

namespace AiManagerPipeline.Core.Usage
{
    /// <summary>
    /// Pre-call budget gate: combines the meter's monthly total with this in-process
    /// run's spend to answer "is this call allowed?".
    /// <c>0</c> means unlimited for both the per-run and per-month limits.
    /// </summary>
    public sealed class UsageBudget
    {
        private readonly ITokenUsageMeter _meter;
        private readonly int _perRunLimit;
        private readonly int _perMonthLimit;
        /// <summary>
        /// Plain int with no locking; concurrent AddRunSpend calls from multiple threads can lose
        /// updates.
        /// </summary>
        private int _spentThisRun;

        public UsageBudget(ITokenUsageMeter meter, int perRunLimit, int perMonthLimit)
        {
            _meter = meter ?? throw new ArgumentNullException(nameof(meter));
            // Negative limits are treated as 0, meaning unlimited rather than always blocked.
            _perRunLimit = perRunLimit < 0 ? 0 : perRunLimit;
            _perMonthLimit = perMonthLimit < 0 ? 0 : perMonthLimit;
        }

        /// <summary>Tokens committed through <see cref="AddRunSpend"/> so far in this process.</summary>
        public int SpentThisRun => _spentThisRun;

        /// <summary>True when both limits are 0 (no cap of any kind).</summary>
        public bool IsUnlimited => _perRunLimit == 0 && _perMonthLimit == 0;

        /// <summary>This run's limit minus <see cref="SpentThisRun"/>, clamped at 0; null when unlimited.</summary>
        public int? RemainingThisRun => _perRunLimit == 0 ? null : Math.Max(0, _perRunLimit - _spentThisRun);

        /// <summary>Monthly limit minus <c>meter.TotalTokensThisMonth()</c>, clamped at 0; null when unlimited.</summary>
        public int? RemainingThisMonth => _perMonthLimit == 0 ? null : Math.Max(0, _perMonthLimit - _meter.TotalTokensThisMonth());

        /// <summary>
        /// Whether a call estimated at <paramref name="estimatedTokens"/> fits within budget.
        /// Checks the per-run limit first, then the per-month limit; a limit of 0 is skipped.
        /// </summary>
        public BudgetVerdict Evaluate(int estimatedTokens)
        {
            // A negative estimate is treated as 0 so it cannot offset spend already made.
            int estimate = estimatedTokens < 0 ? 0 : estimatedTokens;

            // Strict greater-than: a call that lands exactly on the limit is allowed, e.g. limit
            // 1000, spent 900, estimate 100 passes.
            if (_perRunLimit > 0 && _spentThisRun + estimate > _perRunLimit)
                return BudgetVerdict.RunLimitExceeded;

            // Checked only after the run limit passes, so the meter query is skipped when the run
            // is already over; the estimate is not added to the meter here.
            if (_perMonthLimit > 0 && _meter.TotalTokensThisMonth() + estimate > _perMonthLimit)
                return BudgetVerdict.MonthLimitExceeded;

            return BudgetVerdict.WithinBudget;
        }

        /// <summary>Commits <paramref name="tokens"/> (typically the actual, reported usage) to this run's spend. Non-positive values are ignored.</summary>
        public void AddRunSpend(int tokens)
        {
            // Only this run's counter grows; the monthly total comes from whatever is recorded on
            // the meter.
            if (tokens > 0) _spentThisRun += tokens;
        }
    }
}
