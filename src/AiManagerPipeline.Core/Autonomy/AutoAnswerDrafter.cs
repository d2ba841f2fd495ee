using AiManagerPipeline.Core.Interview;
using AiManagerPipeline.Core.Models;
using AiManagerPipeline.Core.Requirements;
using AiManagerPipeline.Core.Transcripts;

namespace AiManagerPipeline.Core.Autonomy;

/// <summary>
/// Plays the user in an autonomous run: answers an open question only with what the transcript
/// says about its topic, i.e. the sentences holding one of the topic's <see cref="TopicKeywords"/>.
/// A question without such evidence stays unresolved; nothing is invented. No AI.
/// </summary>
public sealed class AutoAnswerDrafter
{
    // A drafted answer quotes at most this many sentences, so a long transcript does not become
    // one answer.
    private const int MaxEvidenceSentences = 3;

    public AutoAnswerDraft Draft(
        Transcript transcript,
        IReadOnlyList<InterviewQuestion> openQuestions,
        IReadOnlyDictionary<string, InterviewAnswer> answers)
    {
        ArgumentNullException.ThrowIfNull(transcript);
        ArgumentNullException.ThrowIfNull(openQuestions);
        ArgumentNullException.ThrowIfNull(answers);

        var sentences = transcript.Paragraphs
            .SelectMany(p => RequirementExtractor.SentenceEnd.Split(p))
            .Where(s => s.Length > 0)
            .ToList();
        var drafted = new Dictionary<string, InterviewAnswer>();
        var unresolved = new List<InterviewQuestion>();
        foreach (var question in openQuestions)
        {
            // An answer already given (by the user or an earlier round) is never overwritten.
            if (answers.TryGetValue(question.Id, out var existing) && !string.IsNullOrWhiteSpace(existing.Text))
            {
                continue;
            }

            // Matched like TranscriptParser detects topics: lower-case substrings.
            var keywords = TopicKeywords.Map.TryGetValue(question.TopicBlock, out var k) ? k : Array.Empty<string>();
            var evidence = sentences
                .Where(s => keywords.Any(kw => s.ToLowerInvariant().Contains(kw, StringComparison.Ordinal)))
                .Take(MaxEvidenceSentences)
                .ToList();
            if (evidence.Count == 0)
            {
                unresolved.Add(question);
                continue;
            }

            drafted[question.Id] = new InterviewAnswer { QuestionId = question.Id, Text = string.Join(" ", evidence) };
        }

        return new AutoAnswerDraft { Answers = drafted, Unresolved = unresolved };
    }
}

/// <summary>What one drafting pass produced: answers keyed by question id, and what it could not answer.</summary>
public sealed class AutoAnswerDraft
{
    public required IReadOnlyDictionary<string, InterviewAnswer> Answers { get; init; }

    public required IReadOnlyList<InterviewQuestion> Unresolved { get; init; }
}
