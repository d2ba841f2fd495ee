namespace AiManagerPipeline.Core.Storage;

/// <summary>A requirement found by a knowledge-base search, with the project it belongs to.</summary>
public sealed record RequirementHit(string ProjectSlug, string Id, string Content);
