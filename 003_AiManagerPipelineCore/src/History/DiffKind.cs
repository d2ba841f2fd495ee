namespace AiManagerPipeline.Core.History;

/// <summary>
/// Unchanged is the zero value, so an unset DiffKind reads as Unchanged.
/// </summary>
public enum DiffKind
{
    Unchanged,
    Added,
    Removed,
}
