/*
 * Chooses the LLM backend: offline or GitHub Models.
 */
namespace AiManagerPipeline.Core.Settings;

public enum LlmProviderKind
{
    Offline,
    GitHubModels,
}
