using System.Text.RegularExpressions;
using AiManagerPipeline.Core.Models;

namespace AiManagerPipeline.Core.Transcripts;

/// <summary>
/// Builds a <see cref="Transcript"/> from raw text.
/// Preserves the original casing and text in <see cref="Transcript.RawText"/>,
/// while the paragraph split and topic detection always operate on a whitespace-normalised (but still
/// natively cased) <see cref="Transcript.CleanedText"/>.
/// </summary>
public sealed class TranscriptParser
{
    private static readonly Regex MultiWhitespace = new Regex(@"[ \t]+", RegexOptions.Compiled);
    private static readonly Regex WordSplitter = new Regex(@"\s+", RegexOptions.Compiled);

    public Transcript Parse(string rawText)
    {
        if (string.IsNullOrWhiteSpace(rawText))
        {
            throw new ArgumentException("Transcript text must not be empty.", nameof(rawText));
        }

        // Line endings are unified to "\n" first so CleanLines and the "\n\n" paragraph split see
        // one separator; "\r\n" is replaced before lone "\r" so it yields one break, not two.
        string cleaned = CleanLines(rawText.Replace("\r\n", "\n").Replace('\r', '\n'));

        // Blank-line runs are capped at one, so "\n\n" marks every paragraph boundary; single
        // newlines inside a paragraph become spaces.
        List<string> paragraphs = cleaned.Split("\n\n", StringSplitOptions.RemoveEmptyEntries)
            .Select(p => p.Replace('\n', ' ').Trim())
            .Where(p => p.Length > 0)
            .ToList();

        // Cleaned text can still be empty here, giving zero words rather than one empty token.
        int wordCount = string.IsNullOrEmpty(cleaned)
            ? 0
            : WordSplitter.Split(cleaned).Count(w => w.Length > 0);

        HashSet<TopicBlock> detected = DetectTopics(cleaned);

        return new Transcript
        {
            RawText = rawText,
            CleanedText = cleaned,
            Paragraphs = paragraphs,
            WordCount = wordCount,
            DetectedTopics = detected
        };
    }

    /// <summary>
    /// Only collapses horizontal whitespace runs (never concatenates words) and caps consecutive blank lines at one,
    /// so the remaining text still contains real token boundaries for the simple word count.
    /// </summary>
    private static string CleanLines(string text)
    {
        string[] lines = text.Split('\n');
        var builder = new System.Text.StringBuilder();
        int blankRun = 0;

        foreach (string rawLine in lines)
        {
            string line = MultiWhitespace.Replace(rawLine, " ").Trim();

            if (line.Length == 0)
            {
                blankRun++;
                // Only the first blank line of a run adds a newline, so three blank lines give the
                // same "\n\n" as one.
                if (blankRun <= 1)
                {
                    builder.Append('\n');
                }

                continue;
            }

            blankRun = 0;
            builder.Append(line).Append('\n');
        }

        // Trim drops the leading or trailing newlines left by blank lines at either end.
        return builder.ToString().Trim();
    }

    private static HashSet<TopicBlock> DetectTopics(string cleaned)
    {
        // Keywords are lower-case, so lower-casing the text makes the ordinal substring match
        // case-insensitive; substrings also hit inside longer words, e.g. "user" inside "users".
        string lower = cleaned.ToLowerInvariant();
        var detected = new HashSet<TopicBlock>();

        foreach ((TopicBlock topic, IReadOnlyList<string> keywords) in TopicKeywords.Map)
        {
            if (keywords.Any(k => lower.Contains(k, StringComparison.Ordinal)))
            {
                detected.Add(topic);
            }
        }

        return detected;
    }
}
