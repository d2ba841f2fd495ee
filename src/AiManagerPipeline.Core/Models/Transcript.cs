namespace AiManagerPipeline.Core.Models;

/// <summary>A normalised product requirements transcript ready for requirements analysis.</summary>
public sealed class Transcript
{
    /// <summary>The raw transcript as received from the source document.</summary>
    public string RawText { get; init; } = string.Empty;

    /// <summary>The cleaned transcript (whitespace and filler removed, structure normalised).</summary>
    public string CleanedText { get; init; } = string.Empty;

    /// <summary>Number of words in <see cref="CleanedText"/>.</summary>
    public int WordCount { get; init; }

    /// <summary>Paragraph-level chunks derived from <see cref="CleanedText"/>.</summary>
    public IReadOnlyList<string> Paragraphs { get; init; } = Array.Empty<string>();

    /// <summary>Topic blocks that were detected as present (used by the interview loop).</summary>
    public IReadOnlySet<TopicBlock> DetectedTopics { get; init; } = new HashSet<TopicBlock>();
}
