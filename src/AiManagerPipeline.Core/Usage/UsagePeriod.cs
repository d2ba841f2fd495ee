using System;

namespace AiManagerPipeline.Core.Usage
{
    /// <summary>Helpers for the calendar-month window used by the monthly budget cap.</summary>
    public static class UsagePeriod
    {
        /// <summary>First instant of the UTC calendar month containing <paramref name="now"/>.</summary>
        public static DateTimeOffset MonthStartUtc(DateTimeOffset now)
        {
            // Converting first makes the month boundary UTC-based: 2am on the 1st at +03:00 still
            // belongs to the previous UTC month.
            DateTimeOffset u = now.ToUniversalTime();
            return new DateTimeOffset(u.Year, u.Month, 1, 0, 0, 0, TimeSpan.Zero);
        }
    }
}
