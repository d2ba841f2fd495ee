using AiManagerPipeline.Core.Interview;
using AiManagerPipeline.Core.Models;
using AiManagerPipeline.Core.Settings;
using AiManagerPipeline.Core.Transcripts;

namespace AiManagerPipeline.Core.Autonomy;

/// <summary>
/// Drives the interview forward with zero human input by playing <i>both</i> the AI product
/// manager (it pops the open questions) and the user (it self-drafts an answer to each one).
///
/// The PM asks, the user answers, and the loop keeps going until the state machine reports
/// <see cref="InterviewState.Done"/>, a round drafts nothing new, or the iteration budget is spent.
/// </summary>
public sealed class AutonomousProductManager
{
    /// <summary>Loop guard. A handful of iterations is plenty — each round either resolves a
    /// question or drafts nothing, which ends the run early.</summary>
    public const int DefaultMaxIterations = 8;

    private readonly InterviewStateMachine _stateMachine;
    private readonly AutoAnswerDrafter _drafter;
    private readonly TranscriptParser _parser;

    public AutonomousProductManager()
        : this(new InterviewStateMachine(), new AutoAnswerDrafter(), new TranscriptParser())
    {
    }

    public AutonomousProductManager(
        InterviewStateMachine stateMachine,
        AutoAnswerDrafter drafter,
        TranscriptParser parser)
    {
        _stateMachine = stateMachine ?? throw new ArgumentNullException(nameof(stateMachine));
        _drafter = drafter ?? throw new ArgumentNullException(nameof(drafter));
        _parser = parser ?? throw new ArgumentNullException(nameof(parser));
    }

    /// <summary>Parses the raw transcript and runs the autonomous interview against it.</summary>
    public AutonomyRun Run(string rawTranscript, InterviewOptions options, int maxIterations = DefaultMaxIterations)
        => Run(_parser.Parse(rawTranscript), options, maxIterations);

    /// <summary>
    /// Runs the interview to completion (or until the iteration budget is exhausted) with no
    /// human input. Every question the state machine still has open is handed to the drafter.
    /// </summary>
    public AutonomyRun Run(Transcript transcript, InterviewOptions options, int maxIterations = DefaultMaxIterations)
    {
        ArgumentNullException.ThrowIfNull(transcript);
        ArgumentNullException.ThrowIfNull(options);
        if (maxIterations < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(maxIterations));
        }

        var answers = new Dictionary<string, InterviewAnswer>();
        var iterations = new List<AutonomyIteration>();
        // Stays empty if the first round reports Done, so a run that finishes at once returns no
        // unresolved questions.
        IReadOnlyList<InterviewQuestion> unresolved = Array.Empty<InterviewQuestion>();

        // Every question asked so far, carried forward so the state machine keeps pacing across
        // rounds instead of re-asking from the top.
        var asked = BuildQuestionSet(options);

        for (var round = 1; round <= maxIterations; round++)
        {
            // Each round passes the full asked set and all answers so far, so the state machine
            // sees the whole history and not just the last round.
            var step = _stateMachine.Advance(transcript, asked, answers, options);
            var open = step.NextQuestions.Select(q => q.Question).ToList();
            // Merged before the Done check so the final Advance after the loop sees every question
            // opened in every round.
            asked = MergeAsked(asked, open);

            if (step.State == InterviewState.Done)
            {
                iterations.Add(new AutonomyIteration
                {
                    Number = round,
                    State = step.State,
                    Action = AutonomyAction.Completed,
                    DraftedCount = 0,
                    CompletenessScore = step.Completeness.Score
                });
                // A Done round drafts nothing and counts as a completed iteration with zero
                // drafted answers.
                return Build(iterations, answers, unresolved, step.Completeness);
            }

            var draft = _drafter.Draft(transcript, open, answers);
            // Replaced each round rather than accumulated, so it reflects only what the latest
            // draft could not answer.
            unresolved = draft.Unresolved;

            // Carry the accepted answers into the next round.
            foreach (var entry in draft.Answers)
            {
                // Later drafts overwrite earlier answers with the same key, so a question
                // re-answered in a later round keeps only its newest answer.
                answers[entry.Key] = entry.Value;
            }

            var action = draft.Answers.Count > 0
                ? AutonomyAction.DraftedAnswers
                : AutonomyAction.AwaitingHuman;

            iterations.Add(new AutonomyIteration
            {
                Number = round,
                State = step.State,
                Action = action,
                DraftedCount = draft.Answers.Count,
                CompletenessScore = step.Completeness.Score
            });

            // Nothing newly answerable: another round would only re-ask the same thing. Stop here
            // rather than burn the whole iteration budget on a loop that cannot make progress.
            if (draft.Answers.Count == 0)
            {
                // Returns the completeness seen before this round's drafting; nothing new was
                // drafted, so a fresh Advance would add no answers.
                return Build(iterations, answers, unresolved, step.Completeness);
            }
        }

        // Iteration budget spent without hitting Done — return whatever the last round produced.
        var finalStep = _stateMachine.Advance(transcript, asked, answers, options);
        // One extra Advance past the budget so the returned completeness and unresolved list
        // include the last round's answers, not the state before them.
        return Build(iterations, answers, finalStep.NextQuestions.Select(q => q.Question).ToList(), finalStep.Completeness);
    }

    /// <summary>
    /// Every question for every enabled topic, in topic order. No enabled topics means all topics.
    /// </summary>
    private static IReadOnlyList<InterviewQuestion> BuildQuestionSet(InterviewOptions options)
    {
        // An empty enabled set means every topic, not none, so empty options still yield a full
        // question set.
        IReadOnlySet<TopicBlock> enabled = options.EnabledTopics.Count > 0
            ? options.EnabledTopics
            : AppSettings.AllTopics();

        var all = new List<InterviewQuestion>();
        // Walks the enum rather than the set so questions come out in declaration order no matter
        // how the set orders its items.
        foreach (TopicBlock topic in Enum.GetValues<TopicBlock>())
        {
            if (!enabled.Contains(topic))
            {
                continue;
            }

            all.AddRange(InterviewQuestionBank.QuestionsFor(topic));
        }

        return all;
    }

    /// <summary>
    /// Adds the still-open questions to the ones already asked, keyed by question id so an open
    /// question replaces its earlier copy instead of being duplicated.
    /// </summary>
    private static IReadOnlyList<InterviewQuestion> MergeAsked(
        IReadOnlyList<InterviewQuestion> asked,
        IReadOnlyList<InterviewQuestion> open)
    {
        if (open.Count == 0)
        {
            return asked;
        }

        // Dictionary order is not guaranteed, so the merged list may not keep the earlier asking
        // order.
        var byId = new Dictionary<string, InterviewQuestion>();
        foreach (var question in asked)
        {
            byId[question.Id] = question;
        }

        foreach (var question in open)
        {
            // Open questions are written last so their copy wins for any shared id.
            byId[question.Id] = question;
        }

        return byId.Values.ToList();
    }

    private static AutonomyRun Build(
        IReadOnlyList<AutonomyIteration> iterations,
        IReadOnlyDictionary<string, InterviewAnswer> answers,
        IReadOnlyList<InterviewQuestion> unresolved,
        CompletenessScore completeness)
        => new()
        {
            Iterations = iterations,
            Answers = answers,
            Unresolved = unresolved,
            Completeness = completeness
        };
}
