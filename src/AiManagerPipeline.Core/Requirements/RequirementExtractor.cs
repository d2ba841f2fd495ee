using System.Text.RegularExpressions;
using AiManagerPipeline.Core.Models;
using AiManagerPipeline.Core.Transcripts;

namespace AiManagerPipeline.Core.Requirements;

/// <summary>
/// Finds requirements in a parsed transcript, sentence by sentence: a sentence with a modal phrase
/// ("must", "should", "needs to", "able to", "muss", "soll", ...) states a requirement, and it is
/// non-functional when it names a quality from the non-functional topic keywords (performance,
/// security, latency, ...). Rule-based and deterministic, no AI.
/// </summary>
public sealed class RequirementExtractor
{
    // Whole words only, so "mustard" or "shallow" do not count.
    private static readonly Regex ModalPhrase = new(
        @"\b(must|should|shall|needs? to|has to|have to|able to|required to|muss|müssen|soll|sollte|sollen)\b",
        RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    // A sentence ends at . ! or ? followed by whitespace, so "2.5 seconds" stays one sentence.
    internal static readonly Regex SentenceEnd = new(@"(?<=[.!?])\s+", RegexOptions.Compiled);

    /// <summary>
    /// Functional and non-functional requirements are numbered separately in transcript order
    /// (<c>PO-FR-1</c>, <c>PO-NFR-1</c>, ...), so text appended by a later import keeps the earlier
    /// ids.
    /// </summary>
    public IReadOnlyList<Requirement> Extract(Transcript transcript)
    {
        ArgumentNullException.ThrowIfNull(transcript);

        var qualityCues = TopicKeywords.Map[TopicBlock.NonFunctionalRequirements];
        var paragraphs = transcript.Paragraphs;
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var requirements = new List<Requirement>();
        var functional = 0;
        var nonFunctional = 0;

        for (var i = 0; i < paragraphs.Count; i++)
        {
            foreach (var sentence in SentenceEnd.Split(paragraphs[i]).Select(s => s.Trim()))
            {
                // A question asks for a decision rather than stating one, and a sentence repeated
                // by a later import adds nothing.
                if (sentence.EndsWith('?') || !ModalPhrase.IsMatch(sentence) || !seen.Add(sentence))
                {
                    continue;
                }

                var lower = sentence.ToLowerInvariant();
                var isQuality = qualityCues.Any(c => lower.Contains(c, StringComparison.Ordinal));
                requirements.Add(new Requirement
                {
                    Kind = isQuality ? RequirementKind.NonFunctional : RequirementKind.Functional,
                    Id = isQuality ? $"PO-NFR-{++nonFunctional}" : $"PO-FR-{++functional}",
                    Text = sentence,
                    Source = $"Transcript paragraph {i + 1}",
                });
            }
        }

        return requirements;
    }
}
