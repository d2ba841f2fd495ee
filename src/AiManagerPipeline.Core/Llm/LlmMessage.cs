/*
 * One LLM chat message: the sender's role and its text content.
 */
namespace AiManagerPipeline.Core.Llm;

public sealed record LlmMessage(string Role, string Content);
