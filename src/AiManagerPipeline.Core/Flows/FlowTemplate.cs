namespace AiManagerPipeline.Core.Flows;

/// <summary>
/// A document type the pipeline can fill from a recording: named sections of
/// <see cref="FlowField"/>s, written to <see cref="OutputFileName"/>.
/// </summary>
public sealed class FlowTemplate
{
    public required string Id { get; init; }

    public required string Name { get; init; }

    /// <summary>The industry the template is meant for, e.g. "Legal".</summary>
    public string Industry { get; init; } = string.Empty;

    public string Description { get; init; } = string.Empty;

    /// <summary>File name of the filled document, e.g. <c>offer.md</c>.</summary>
    public string OutputFileName { get; init; } = string.Empty;

    public IReadOnlyList<FlowSection> Sections { get; init; } = Array.Empty<FlowSection>();
}

/// <summary>A titled group of fields within a <see cref="FlowTemplate"/>.</summary>
public sealed class FlowSection
{
    /// <summary>Stable identifier within the template.</summary>
    public required string Key { get; init; }

    public required string Title { get; init; }

    public IReadOnlyList<FlowField> Fields { get; init; } = Array.Empty<FlowField>();
}
