namespace AiManagerPipeline.Core.Plugins;

/// <summary>What a plug-in receives when it runs; it carries nothing yet.</summary>
public sealed class PluginContext
{
}
