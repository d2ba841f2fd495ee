using AiManagerPipeline.Core.Usage;

namespace AiManagerPipeline.Core.Llm;

/// <summary>
/// Zero-setup fallback LLM. It never calls a network: it returns a short
/// "offline" reply derived from the last user message so the pipeline always
/// produces something coherent even with no provider configured.
/// </summary>
public sealed class EchoLlmProvider : ILlmProvider
{
    public string Name => "echo";

    public bool IsAvailable => true;

    public Task<LlmResult> CompleteAsync(IReadOnlyList<LlmMessage> messages, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(messages);

        // Only the last message whose role is "user" in any casing is used; none, or null content,
        // yields an empty snippet and the reply "[offline] ".
        var lastUser = messages.LastOrDefault(m => string.Equals(m.Role, "user", StringComparison.OrdinalIgnoreCase))?.Content?.Trim() ?? string.Empty;
        // Replies are capped at 280 characters plus an ellipsis, e.g. a 500-character message
        // keeps its first 280.
        var snippet = lastUser.Length <= 280 ? lastUser : lastUser[..280] + "…";
        var reply = "[offline] " + snippet;

        // No real model here, so the token figures are a local estimate.
        return Task.FromResult(new LlmResult(
            reply,
            Name,
            IsDegraded: true,
            PromptTokens: TokenEstimator.EstimatePrompt(messages),
            CompletionTokens: TokenEstimator.Estimate(reply),
            Model: Name));
    }
}
