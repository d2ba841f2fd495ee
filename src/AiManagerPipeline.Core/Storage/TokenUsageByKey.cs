namespace AiManagerPipeline.Core.Storage;

/// <summary>Tokens summed for one key (a model or a project slug).</summary>
public sealed record TokenUsageByKey(string Key, int TotalTokens);
