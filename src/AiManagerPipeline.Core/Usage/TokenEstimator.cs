using System;
using System.Collections.Generic;
using AiManagerPipeline.Core.Llm;

namespace AiManagerPipeline.Core.Usage
{
    /// <summary>
    /// Char-based token estimator: ~4 characters per token, rounded UP, minimum 1 for any
    /// non-empty text. Always an approximation.
    /// </summary>
    public static class TokenEstimator
    {
        public static int Estimate(string text)
        {
            if (string.IsNullOrEmpty(text)) return 0;
            // Example: 1 char gives 1, 4 chars give 1, 5 chars give 2; the Max keeps any non-empty
            // text at least 1.
            return Math.Max(1, (int)Math.Ceiling(text.Length / 4.0));
        }

        /// <summary>Sum of <see cref="Estimate"/> over each message's content (roles ignored).</summary>
        public static int EstimatePrompt(IReadOnlyList<LlmMessage> messages)
        {
            if (messages == null || messages.Count == 0) return 0;
            int total = 0;
            // Each message is rounded up separately, so three 1-char messages estimate 3, not 1.
            foreach (var m in messages) total += Estimate(m.Content);
            return total;
        }
    }
}
