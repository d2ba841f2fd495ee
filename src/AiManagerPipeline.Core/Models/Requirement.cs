namespace AiManagerPipeline.Core.Models;

/// <summary>A single functional or non-functional requirement extracted from a transcript.</summary>
public sealed class Requirement
{
    /// <summary>Whether this is a functional or non-functional requirement.</summary>
    public RequirementKind Kind { get; init; }

    /// <summary>Stable identifier, e.g. <c>PO-FR-1</c> or <c>PO-NFR-2</c>.</summary>
    public string Id { get; init; } = string.Empty;

    /// <summary>The requirement statement.</summary>
    public string Text { get; init; } = string.Empty;

    /// <summary>A short rationale describing where the requirement was found/why.</summary>
    public string Source { get; init; } = string.Empty;
}
