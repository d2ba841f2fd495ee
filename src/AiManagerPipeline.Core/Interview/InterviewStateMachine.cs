using AiManagerPipeline.Core.Models;
using AiManagerPipeline.Core.Transcripts;

namespace AiManagerPipeline.Core.Interview;

/// <summary>Result of one state step: the new state, prioritised questions and all intermediate values.</summary>
public sealed class InterviewStep
{
    public required InterviewState State { get; init; }
    public required IReadOnlyList<PrioritizedQuestion> NextQuestions { get; init; }
    public required IReadOnlyList<TopicCoverage> Coverage { get; init; }
    public required IReadOnlyList<AnswerConfidence> Confidences { get; init; }
    public required CompletenessScore Completeness { get; init; }
}

/// <summary>
/// State step of the adaptive interview. One step yields coverage, confidences,
/// completeness and — depending on the state — the next prioritised questions;
/// all values live in the immutable <see cref="InterviewStep"/>. Pure domain
/// logic, every transition rule-based and deterministic, no AI.
/// </summary>
public sealed class InterviewStateMachine
{
    private readonly TranscriptParser _parser;
    private readonly AdaptiveInterviewEngine _engine;
    private readonly ConfidenceScorer _confidenceScorer;
    private readonly CompletenessScorer _completenessScorer;
    private readonly AdaptiveRuleEngine _ruleEngine;

    public InterviewStateMachine()
        : this(new TranscriptParser(), new AdaptiveInterviewEngine(), new ConfidenceScorer(),
            new CompletenessScorer(0.7, 0.3, 0.1), new AdaptiveRuleEngine())
    {
    }

    /// <summary>
    /// All collaborators are required; the parameterless constructor supplies the default set.
    /// </summary>
    public InterviewStateMachine(
        TranscriptParser parser,
        AdaptiveInterviewEngine engine,
        ConfidenceScorer confidenceScorer,
        CompletenessScorer completenessScorer,
        AdaptiveRuleEngine ruleEngine)
    {
        _parser = parser ?? throw new ArgumentNullException(nameof(parser));
        _engine = engine ?? throw new ArgumentNullException(nameof(engine));
        _confidenceScorer = confidenceScorer ?? throw new ArgumentNullException(nameof(confidenceScorer));
        _completenessScorer = completenessScorer ?? throw new ArgumentNullException(nameof(completenessScorer));
        _ruleEngine = ruleEngine ?? throw new ArgumentNullException(nameof(ruleEngine));
    }

    /// <summary>
    /// Advances one step: parses the transcript (offline), scores coverage and
    /// answers (including follow-ups), and decides the next state.
    /// </summary>
    /// <param name="asked">Already asked questions; empty on the first step.</param>
    /// <param name="answers">Answers by question id (text as currently entered).</param>
    public InterviewStep Advance(
        string rawTranscript,
        IReadOnlyList<InterviewQuestion> asked,
        IReadOnlyDictionary<string, InterviewAnswer> answers,
        InterviewOptions options) =>
        Advance(_parser.Parse(rawTranscript), asked, answers, options);

    /// <inheritdoc cref="Advance(string,IReadOnlyList{InterviewQuestion},IReadOnlyDictionary{string,InterviewAnswer},InterviewOptions)"/>
    public InterviewStep Advance(
        Transcript transcript,
        IReadOnlyList<InterviewQuestion> asked,
        IReadOnlyDictionary<string, InterviewAnswer> answers,
        InterviewOptions options)
    {
        ArgumentNullException.ThrowIfNull(transcript);
        ArgumentNullException.ThrowIfNull(asked);
        ArgumentNullException.ThrowIfNull(answers);
        ArgumentNullException.ThrowIfNull(options);

        // First step: generate the questions from the transcript — no answer yet.
        var all = asked.Count == 0 ? _engine.GenerateQuestions(transcript, options) : asked;

        // Answer confidences per asked question that has an answer.
        var confidences = new List<AnswerConfidence>();
        // Only questions with non-blank answers get a confidence entry, so the list can be shorter
        // than the question list.
        foreach (var q in all)
        {
            if (answers.TryGetValue(q.Id, out var answer) && !string.IsNullOrWhiteSpace(answer.Text))
            {
                confidences.Add(_confidenceScorer.Score(q, answer, options.MinAnswerWords));
            }
        }

        var coverage = _engine.AssessCoverage(transcript, all, answers, options);
        var completeness = _completenessScorer.Evaluate(coverage, confidences);
        // Blank answers count as unanswered, the same test used for confidences.
        var unanswered = all.Where(q =>
            !answers.TryGetValue(q.Id, out var a) || string.IsNullOrWhiteSpace(a.Text)).ToList();

        var followUps = _engine.GenerateFollowUps(all, answers, options);

        InterviewState state;
        IReadOnlyList<InterviewQuestion> questions;
        // Done needs both the scorer's recommendation and no open question; an open question
        // always takes priority over follow-ups.
        if (completeness.Recommendation == CompletenessRecommendation.Done && unanswered.Count == 0)
        {
            state = InterviewState.Done;
            questions = Array.Empty<InterviewQuestion>();
        }
        else if (unanswered.Count > 0)
        {
            // On the first step the open questions are core questions; later, open ones remain
            // after answers were assessed.
            state = asked.Count == 0 ? InterviewState.AskQuestionBatch : InterviewState.EvaluateAnswer;
            questions = unanswered;
        }
        else if (followUps.Count > 0)
        {
            state = InterviewState.AskFollowUp;
            questions = followUps;
        }
        else
        {
            // Nothing open and no follow-ups ends the interview even if the scorer did not
            // recommend Done.
            state = InterviewState.Done;
            questions = Array.Empty<InterviewQuestion>();
        }

        // Questions are prioritised only at the end, whichever branch chose them.
        return new InterviewStep
        {
            State = state,
            NextQuestions = _ruleEngine.Prioritize(questions),
            Coverage = coverage,
            Confidences = confidences,
            Completeness = completeness
        };
    }
}
