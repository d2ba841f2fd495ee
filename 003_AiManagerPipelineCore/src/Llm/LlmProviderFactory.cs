using AiManagerPipeline.Core.Settings;

namespace AiManagerPipeline.Core.Llm;

// SKELETON: issue 6 writes the factory.
public static class LlmProviderFactory
{
    public static ILlmProvider Create(AppSettings settings) => throw new NotImplementedException();
}
