/*
 * Keeps usage records in a list guarded by one lock, and builds totals and per-model or
 * per-project breakdowns by filtering that list on each query. The monthly queries take the UTC
 * month start at call time, so a new month starts a new window with no reset step.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AiManagerPipeline.Core.Usage
{
    /// <summary>
    /// Thread-safe, process-local <see cref="ITokenUsageMeter"/>. Records accumulate in
    /// memory only – counts survive for the lifetime of the process, not across restarts.
    /// </summary>
    public sealed class InMemoryTokenUsageMeter : ITokenUsageMeter
    {
        private readonly List<TokenUsageRecord> _records = new List<TokenUsageRecord>();
        /// <summary>
        /// The same lock guards writes and reads, so a query never walks the list while Record is
        /// adding to it.
        /// </summary>
        private readonly object _gate = new object();

        public void Record(TokenUsageRecord record)
        {
            if (record == null) return;
            lock (_gate) { _records.Add(record); }
        }

        public int TotalTokensSince(DateTimeOffset sinceUtc)
        {
            lock (_gate)
            {
                // The cutoff is inclusive: a record stamped exactly at sinceUtc counts toward the
                // total.
                return _records.Where(r => r.TimestampUtc >= sinceUtc).Sum(r => r.TotalTokens);
            }
        }

        public int TotalTokensThisMonth()
        {
            return TotalTokensSince(UsagePeriod.MonthStartUtc(DateTimeOffset.UtcNow));
        }

        public IReadOnlyList<TokenUsageGroup> TokensByModelThisMonth()
        {
            DateTimeOffset since = UsagePeriod.MonthStartUtc(DateTimeOffset.UtcNow);
            lock (_gate)
            {
                // ToList runs the query while the lock is held; returning the lazy query would
                // walk the list after the lock is released. A null Model groups under the empty
                // string. For example, model A rows of 300 and 200 and a model B row of 700 give B
                // 700, then A 500.
                return _records.Where(r => r.TimestampUtc >= since)
                    .GroupBy(r => r.Model ?? string.Empty)
                    .Select(g => new TokenUsageGroup(g.Key, g.Sum(r => r.TotalTokens)))
                    .OrderByDescending(g => g.TotalTokens)
                    .ToList();
            }
        }

        public IReadOnlyList<TokenUsageGroup> TokensByProjectThisMonth()
        {
            DateTimeOffset since = UsagePeriod.MonthStartUtc(DateTimeOffset.UtcNow);
            lock (_gate)
            {
                return _records.Where(r => r.TimestampUtc >= since)
                    .GroupBy(r => r.ProjectSlug ?? string.Empty)
                    .Select(g => new TokenUsageGroup(g.Key, g.Sum(r => r.TotalTokens)))
                    .OrderByDescending(g => g.TotalTokens)
                    .ToList();
            }
        }
    }
}
