/*
 * Scores how confident an interview answer looks, from 0 to 1, with text heuristics only. Score
 * weighs answer length against a word target and term overlap with the question, then subtracts
 * fixed penalties when a listed contradiction or uncertainty phrase appears.
 */
using System.Text.RegularExpressions;
using AiManagerPipeline.Core.Models;

namespace AiManagerPipeline.Core.Interview;

/// <summary>
/// Heuristic confidence score of an answer in [0..1]: answer depth (minimum
/// relative to the configured target), contradictions, uncertainty phrases and
/// terminology overlap with the question. No AI.
/// </summary>
public sealed class ConfidenceScorer
{
    // Word splitter: letters and digits, also for Cyrillic etc.
    private static readonly Regex WordSplitter = new(@"[^\p{L}\p{Nd}]+", RegexOptions.Compiled);

    private static readonly string[] ContradictionMarkers =
    {
        "but not", "however not", "on the other hand", "actually no", "scratch that",
        "aber nicht", "doch nicht", "eigentlich nicht"
    };

    private static readonly string[] UncertaintyMarkers =
    {
        "maybe", "not sure", "i guess", "perhaps", "dunno", "no idea",
        "vielleicht", "keine ahnung", "unsicher", "weiss nicht", "weiß nicht"
    };

    public AnswerConfidence Score(InterviewQuestion question, InterviewAnswer answer, int minAnswerWords = 5)
    {
        ArgumentNullException.ThrowIfNull(question);
        ArgumentNullException.ThrowIfNull(answer);

        var answerWords = Words(answer.Text);
        var wordCount = answerWords.Count;
        if (wordCount == 0)
        {
            return new AnswerConfidence { QuestionId = question.Id, Score = 0, WordCount = 0, HasContradiction = false };
        }

        // A target below 1 is raised to 1, so the division never divides by zero. For example, 3
        // words against a target of 5 give depth 0.6, and 8 words are capped at 1.
        var target = Math.Max(1, minAnswerWords);
        var depth = Math.Min(1.0, (double)wordCount / target);

        // Markers are matched as lower-case substrings anywhere in the text, so they can also
        // match inside longer words.
        var lower = answer.Text.ToLowerInvariant();
        var contradiction = ContradictionMarkers.Any(m => lower.Contains(m, StringComparison.Ordinal));
        var uncertainty = UncertaintyMarkers.Any(m => lower.Contains(m, StringComparison.Ordinal));

        var overlap = TerminologyOverlap(question.Text, answerWords);

        // For example, depth 0.6 and overlap 0.5 give 0.56. An uncertainty phrase lowers that to
        // 0.36, and a contradiction as well leaves 0.06.
        var raw = 0.6 * depth + 0.4 * overlap;
        if (uncertainty)
        {
            raw -= 0.2;
        }
        if (contradiction)
        {
            raw -= 0.3;
        }

        var score = Math.Clamp(raw, 0, 1);
        return new AnswerConfidence
        {
            QuestionId = question.Id,
            Score = Math.Round(score, 3),
            WordCount = wordCount,
            HasContradiction = contradiction
        };
    }

    /// <summary>Share of substantive question terms that reappear in the answer. No AI.</summary>
    private static double TerminologyOverlap(string question, IReadOnlyCollection<string> answerWords)
    {
        var questionTerms = Words(question)
            .Where(w => w.Length > 3)
            .Select(w => w.ToLowerInvariant())
            .ToHashSet();
        if (questionTerms.Count == 0)
        {
            // A question with no word longer than three characters gives a neutral 0.5 instead of
            // lowering the score.
            return 0.5;
        }

        var answerSet = answerWords.Select(w => w.ToLowerInvariant()).ToHashSet();
        var shared = questionTerms.Count(answerSet.Contains);
        // The denominator is capped at 5 terms, so any five shared terms reach 1. For example, 2
        // of 8 terms give 2/5 = 0.4.
        return Math.Min(1.0, (double)shared / Math.Min(questionTerms.Count, 5));
    }

    internal static List<string> Words(string? text) =>
        string.IsNullOrWhiteSpace(text)
            ? new List<string>()
            : WordSplitter.Split(text.Trim()).Where(w => w.Length > 0).ToList();
}
