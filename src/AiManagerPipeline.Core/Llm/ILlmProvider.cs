/*
 * Chat-completion backend contract; the GitHub Models implementation returns failures as degraded
 * LlmResults instead of throwing, and reports whether a token is available.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace AiManagerPipeline.Core.Llm;

public interface ILlmProvider
{
    string Name { get; }

    bool IsAvailable { get; }

    Task<LlmResult> CompleteAsync(IReadOnlyList<LlmMessage> messages, CancellationToken cancellationToken = default);
}
