using AiManagerPipeline.Core.Models;

namespace AiManagerPipeline.Core.Interview;

/// <summary>
/// Chooses the interview's questions from <see cref="InterviewQuestionBank"/>: only enabled topics
/// the transcript leaves open, focus topics first. Judges topic coverage from the transcript and
/// substantial answers, and asks one follow-up per thin answer. Rule-based and deterministic, no AI.
/// </summary>
public sealed class AdaptiveInterviewEngine
{
    /// <summary>A follow-up's id is its question's id plus this suffix, e.g. "roadmap-1-followup".</summary>
    private const string FollowUpSuffix = "-followup";

    /// <summary>
    /// Questions of every enabled topic the transcript does not cover: focus topics in the
    /// template's order, then the rest in enum order.
    /// </summary>
    public IReadOnlyList<InterviewQuestion> GenerateQuestions(Transcript transcript, InterviewOptions options)
    {
        ArgumentNullException.ThrowIfNull(transcript);
        ArgumentNullException.ThrowIfNull(options);

        // Distinct keeps a focus topic's first place and drops its later repeat from the enum walk.
        return options.FocusTopics
            .Concat(Enum.GetValues<TopicBlock>())
            .Distinct()
            .Where(t => options.EnabledTopics.Contains(t) && !transcript.DetectedTopics.Contains(t))
            .SelectMany(InterviewQuestionBank.QuestionsFor)
            .ToList();
    }

    /// <summary>
    /// One entry per enabled topic in enum order. A topic the transcript mentions is covered with
    /// score 1; otherwise its score is the share of its questions answered with at least
    /// <see cref="InterviewOptions.MinAnswerWords"/> words (directly or in the follow-up), and any
    /// such answer covers it.
    /// </summary>
    public IReadOnlyList<TopicCoverage> AssessCoverage(
        Transcript transcript,
        IReadOnlyList<InterviewQuestion> questions,
        IReadOnlyDictionary<string, InterviewAnswer> answers,
        InterviewOptions options)
    {
        ArgumentNullException.ThrowIfNull(transcript);
        ArgumentNullException.ThrowIfNull(questions);
        ArgumentNullException.ThrowIfNull(answers);
        ArgumentNullException.ThrowIfNull(options);

        var coverage = new List<TopicCoverage>();
        foreach (var topic in Enum.GetValues<TopicBlock>().Where(options.EnabledTopics.Contains))
        {
            if (transcript.DetectedTopics.Contains(topic))
            {
                coverage.Add(new TopicCoverage { Topic = topic, IsCovered = true, Source = CoverageSource.Transcript, Score = 1.0 });
                continue;
            }

            // Follow-ups are not counted on their own: a substantial follow-up answer resolves its
            // original question instead, so the share never exceeds 1.
            var asked = questions.Where(q => q.TopicBlock == topic && !IsFollowUp(q)).ToList();
            var resolved = asked.Count(q =>
                IsSubstantial(answers, q.Id, options) || IsSubstantial(answers, q.Id + FollowUpSuffix, options));
            coverage.Add(new TopicCoverage
            {
                Topic = topic,
                IsCovered = resolved > 0,
                Source = resolved > 0 ? CoverageSource.Answer : CoverageSource.None,
                Score = asked.Count == 0 ? 0 : Math.Round((double)resolved / asked.Count, 3)
            });
        }

        return coverage;
    }

    /// <summary>
    /// One follow-up per answered question whose answer is shorter than
    /// <see cref="InterviewOptions.MinAnswerWords"/>. A follow-up never gets a follow-up and one
    /// already asked is not generated again, so the interview always ends.
    /// </summary>
    public IReadOnlyList<InterviewQuestion> GenerateFollowUps(
        IReadOnlyList<InterviewQuestion> questions,
        IReadOnlyDictionary<string, InterviewAnswer> answers,
        InterviewOptions options)
    {
        ArgumentNullException.ThrowIfNull(questions);
        ArgumentNullException.ThrowIfNull(answers);
        ArgumentNullException.ThrowIfNull(options);

        var askedIds = questions.Select(q => q.Id).ToHashSet();
        var followUps = new List<InterviewQuestion>();
        foreach (var question in questions)
        {
            // Blank answers count as unanswered: the question is still open, not thin.
            if (IsFollowUp(question)
                || !answers.TryGetValue(question.Id, out var answer)
                || string.IsNullOrWhiteSpace(answer.Text)
                || IsSubstantial(answers, question.Id, options)
                || askedIds.Contains(question.Id + FollowUpSuffix))
            {
                continue;
            }

            followUps.Add(new InterviewQuestion
            {
                Id = question.Id + FollowUpSuffix,
                TopicBlock = question.TopicBlock,
                Text = $"Could you go into more detail? {question.Text}"
            });
        }

        return followUps;
    }

    private static bool IsFollowUp(InterviewQuestion question) =>
        question.Id.EndsWith(FollowUpSuffix, StringComparison.Ordinal);

    private static bool IsSubstantial(
        IReadOnlyDictionary<string, InterviewAnswer> answers,
        string questionId,
        InterviewOptions options) =>
        answers.TryGetValue(questionId, out var answer)
        && ConfidenceScorer.Words(answer.Text).Count >= options.MinAnswerWords;
}
