/*
 * Immutable result of an LLM call: text, provider, degraded flag and token usage.
 */
namespace AiManagerPipeline.Core.Llm;

public sealed record LlmResult(
    string Content,
    string Provider,
    bool IsDegraded,
    int PromptTokens = 0,
    int CompletionTokens = 0,
    string? Model = null)
{
    /// <summary>
    /// Zero when neither token count is passed, since both default to zero.
    /// </summary>
    public int TotalTokens => PromptTokens + CompletionTokens;
}
