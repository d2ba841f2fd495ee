/*
 * Writes each usage record through to the project index database and reads totals back from it, so
 * the figures survive restarts. Write failures are swallowed. The read methods have no catch, so
 * any errors they raise reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AiManagerPipeline.Core.Storage;

namespace AiManagerPipeline.Core.Usage
{
    /// <summary>
    /// Persistent <see cref="ITokenUsageMeter"/> backed by the
    /// <see cref="SqliteProjectIndex"/> database. Totals persist across restarts.
    /// </summary>
    public sealed class SqliteTokenUsageMeter : ITokenUsageMeter
    {
        private readonly SqliteProjectIndex _index;

        public SqliteTokenUsageMeter(SqliteProjectIndex index)
        {
            // A null index fails here, at construction, rather than on the first record or query.
            _index = index ?? throw new ArgumentNullException(nameof(index));
        }

        public void Record(TokenUsageRecord record)
        {
            if (record == null) return;
            try
            {
                // A blank or whitespace project slug is passed to the index as null rather than as
                // blank text.
                _index.AddTokenUsage(
                    record.Model,
                    record.PromptTokens,
                    record.CompletionTokens,
                    string.IsNullOrWhiteSpace(record.ProjectSlug) ? null : record.ProjectSlug,
                    record.Operation,
                    record.TimestampUtc);
            }
            catch (Microsoft.Data.Sqlite.SqliteException)
            {
                // DB unwritable/locked: losing one usage row is acceptable, never fatal.
            }
            catch (InvalidOperationException)
            {
                // Closed/busy connection: same policy, the row is dropped.
            }
        }

        /// <summary>
        /// Nothing is cached here, so each call goes back to the index for a fresh sum.
        /// </summary>
        public int TotalTokensSince(DateTimeOffset sinceUtc) => _index.SumTokensSince(sinceUtc);

        public int TotalTokensThisMonth() => TotalTokensSince(UsagePeriod.MonthStartUtc(DateTimeOffset.UtcNow));

        public IReadOnlyList<TokenUsageGroup> TokensByModelThisMonth()
        {
            // Each index row is copied into a TokenUsageGroup in the order the index returns it.
            // Unlike the in-memory meter, this method does not sort by total.
            return _index.TokensByModelSince(UsagePeriod.MonthStartUtc(DateTimeOffset.UtcNow))
                .Select(x => new TokenUsageGroup(x.Key, x.TotalTokens))
                .ToList();
        }

        public IReadOnlyList<TokenUsageGroup> TokensByProjectThisMonth()
        {
            return _index.TokensByProjectSince(UsagePeriod.MonthStartUtc(DateTimeOffset.UtcNow))
                .Select(x => new TokenUsageGroup(x.Key, x.TotalTokens))
                .ToList();
        }
    }
}
