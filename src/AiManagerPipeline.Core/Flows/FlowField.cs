namespace AiManagerPipeline.Core.Flows;

/// <summary>
/// One field the pipeline extracts from a recording per <see cref="FlowTemplate"/>: a
/// labelled target (e.g. "Product name", "Key obligations") with the cues — keywords or
/// a free-text hint — used to find it in the transcript.
/// </summary>
public sealed class FlowField
{
    /// <summary>Stable identifier within the template.</summary>
    public required string Key { get; init; }

    /// <summary>The label of the field (e.g. "Product name").</summary>
    public required string Label { get; init; }

    /// <summary>The kind of value the field holds.</summary>
    public FlowFieldType Type { get; init; }

    /// <summary>True when the field must be filled.</summary>
    public bool Required { get; init; }

    /// <summary>Guidance text for the field.</summary>
    public string Help { get; init; } = string.Empty;

    /// <summary>
    /// Free-text guidance for the extractor: what this field means, with synonyms and hints.
    /// </summary>
    public string ExtractionHint { get; init; } = string.Empty;

    /// <summary>
    /// Cue phrases for the extractor: a segment matching any keyword can fill the field.
    /// </summary>
    public IReadOnlyList<string> Keywords { get; init; } = Array.Empty<string>();

    /// <summary>
    /// For <see cref="FlowFieldType.Choice"/>: the allowed labels.
    /// </summary>
    public IReadOnlyList<string> Options { get; init; } = Array.Empty<string>();
}
