/*
 * Exercises the interview pipeline step by step. The tests cover the state machine going from a
 * question batch through a follow-up to Done, topic coverage from the transcript or from answers,
 * the completeness score and its recommendation, and question prioritizing. The shared transcript
 * covers only the problem and vision, so the other enabled topics can only be covered through
 * answers.
 */
using AiManagerPipeline.Core.Interview;
using AiManagerPipeline.Core.Models;
using AiManagerPipeline.Core.Transcripts;

namespace AiManagerPipeline.Tests;

public sealed class InterviewTests
{
    // Mentions the problem and the vision only: no audience, tech or roadmap keyword.
    private const string Transcript = "The problem is that meeting notes get lost.\n\nOur vision is one place for every decision.";

    /// <summary>
    /// Only these four topics are enabled, so both the asked questions and the coverage entries are
    /// limited to them; enabling another topic here changes both sets of assertions.
    /// </summary>
    private static readonly InterviewOptions Options = new()
    {
        EnabledTopics = new HashSet<TopicBlock> { TopicBlock.ProblemAndVision, TopicBlock.TargetAudience, TopicBlock.TechAndArchitecture, TopicBlock.Roadmap }
    };

    /// <summary>
    /// The dictionary indexer replaces any earlier answer with the same id.
    /// </summary>
    private static void Answer(Dictionary<string, InterviewAnswer> answers, string id, string text) =>
        answers[id] = new InterviewAnswer { QuestionId = id, Text = text };

    [Fact]
    public void Interview_runs_from_transcript_through_a_follow_up_to_done()
    {
        // Between calls the test appends asked questions and answers itself, and each Advance call
        // is given the transcript and the full history again.
        var machine = new InterviewStateMachine();
        var asked = new List<InterviewQuestion>();
        var answers = new Dictionary<string, InterviewAnswer>();

        var step = machine.Advance(Transcript, asked, answers, Options);
        Assert.Equal(InterviewState.AskQuestionBatch, step.State);
        // The transcript covers the problem, so only the other enabled topics are asked, blockers first.
        Assert.Equal(new[] { "target-audience-1", "tech-and-architecture-1", "roadmap-1" }, step.NextQuestions.Select(q => q.Question.Id));
        asked.AddRange(step.NextQuestions.Select(q => q.Question));

        Answer(answers, "target-audience-1", "Product managers in small teams who lose decisions between meetings.");
        Answer(answers, "tech-and-architecture-1", "A Windows desktop app on .NET with a local SQLite index.");
        // Three words are thin enough to draw a roadmap follow-up, while the two longer answers
        // draw none.
        Answer(answers, "roadmap-1", "Mobile later.");
        step = machine.Advance(Transcript, asked, answers, Options);
        Assert.Equal(InterviewState.AskFollowUp, step.State);
        var followUp = Assert.Single(step.NextQuestions).Question;
        // The follow-up id is the parent id with -followup appended, and it keeps the parent's
        // topic.
        Assert.Equal(("roadmap-1-followup", TopicBlock.Roadmap), (followUp.Id, followUp.TopicBlock));
        asked.Add(followUp);

        // Even a short answer to the follow-up ends the interview: a follow-up gets no follow-up.
        Answer(answers, followUp.Id, "Not decided.");
        step = machine.Advance(Transcript, asked, answers, Options);
        Assert.Equal(InterviewState.Done, step.State);
        Assert.Empty(step.NextQuestions);
        // Roadmap stays uncovered because neither "Mobile later." nor "Not decided." is
        // substantial, yet the interview still ends as Done.
        Assert.False(step.Coverage.Single(c => c.Topic == TopicBlock.Roadmap).IsCovered);
    }

    [Fact]
    public void Coverage_comes_from_the_transcript_or_from_substantial_answers()
    {
        var transcript = new TranscriptParser().Parse(Transcript);
        // A hand-made follow-up is added to the generated questions so that AssessCoverage can
        // credit an answer that has no bank question of its own.
        var questions = new AdaptiveInterviewEngine().GenerateQuestions(transcript, Options)
            .Append(new InterviewQuestion { Id = "roadmap-1-followup", TopicBlock = TopicBlock.Roadmap, Text = "More?" })
            .ToList();
        var answers = new Dictionary<string, InterviewAnswer>();
        Answer(answers, "target-audience-1", "Short.");
        Answer(answers, "tech-and-architecture-1", "No");
        Answer(answers, "roadmap-1", "Mobile later.");
        // This eight-word answer is the one that covers Roadmap, with source Answer and score 1.0.
        Answer(answers, "roadmap-1-followup", "A mobile companion app follows the desktop release.");

        var coverage = new AdaptiveInterviewEngine().AssessCoverage(transcript, questions, answers, Options);

        // One entry per enabled topic in enum order; a thin answer covers nothing, its substantial follow-up does.
        Assert.Equal(
            new[]
            {
                (TopicBlock.ProblemAndVision, true, CoverageSource.Transcript, 1.0),
                (TopicBlock.TargetAudience, false, CoverageSource.None, 0.0),
                (TopicBlock.TechAndArchitecture, false, CoverageSource.None, 0.0),
                (TopicBlock.Roadmap, true, CoverageSource.Answer, 1.0)
            },
            coverage.Select(c => (c.Topic, c.IsCovered, c.Source, c.Score)));
    }

    /// <summary>
    /// The expected scores fit 0.7 × covered share + 0.3 × mean answer confidence. Row one gives
    /// 0.7 × 2/2 + 0.3 × 0.67 = 0.901, row two gives 0.7 + 0.3 × 0.66 = 0.898, and row four gives
    /// 0.7 × 1/2 + 0.3 × 1.0 = 0.65. With no confidences the mean counts as 1.0, and with no topics
    /// the score is 0.
    /// </summary>
    [Theory]
    [InlineData(2, 2, new double[] { 0.7, 0.64 }, 0.901, CompletenessRecommendation.Done)]
    [InlineData(2, 2, new double[] { 0.66 }, 0.898, CompletenessRecommendation.AskTargetedFollowUps)]
    [InlineData(2, 2, new double[0], 1.0, CompletenessRecommendation.Done)]
    [InlineData(1, 2, new double[] { 1.0 }, 0.65, CompletenessRecommendation.AskMoreQuestions)]
    [InlineData(0, 0, new double[0], 0.0, CompletenessRecommendation.AskMoreQuestions)]
    public void Completeness_is_done_only_when_every_topic_is_covered_and_answers_are_strong(
        int covered, int topics, double[] confidences, double score, CompletenessRecommendation expected)
    {
        // Topics are the first n enum values, with the first "covered" of them marked covered;
        // every entry has source Answer and score 1, so only IsCovered varies between rows.
        var coverage = Enumerable.Range(0, topics)
            .Select(i => new TopicCoverage { Topic = (TopicBlock)i, IsCovered = i < covered, Source = CoverageSource.Answer, Score = 1 })
            .ToList();
        // Word count and the contradiction flag are held fixed, so only the confidence score moves
        // the result.
        var scores = confidences
            .Select((s, i) => new AnswerConfidence { QuestionId = $"q{i}", Score = s, WordCount = 5, HasContradiction = false })
            .ToList();

        var result = new CompletenessScorer(0.7, 0.3, 0.1).Evaluate(coverage, scores);

        Assert.Equal((score, expected), (result.Score, result.Recommendation));
    }

    [Fact]
    public void Blockers_come_first_and_equal_priorities_keep_their_order()
    {
        // The topics are given out of priority order. Each one contributes exactly one bank
        // question, as the five-item expectation requires.
        var questions = new[] { TopicBlock.Roadmap, TopicBlock.Risks, TopicBlock.MvpScope, TopicBlock.DataAndPrivacy, TopicBlock.ProblemAndVision }
            .SelectMany(InterviewQuestionBank.QuestionsFor)
            .ToList();

        var prioritized = new AdaptiveRuleEngine().Prioritize(questions);

        // Both Blocker questions keep their input order, MvpScope before ProblemAndVision, which
        // shows equal priorities are not reordered. Architecture, ProductLogic and UxDetail follow
        // in that order.
        Assert.Equal(
            new[]
            {
                ("mvp-scope-1", QuestionPriority.Blocker),
                ("problem-and-vision-1", QuestionPriority.Blocker),
                ("data-and-privacy-1", QuestionPriority.Architecture),
                ("risks-1", QuestionPriority.ProductLogic),
                ("roadmap-1", QuestionPriority.UxDetail)
            },
            prioritized.Select(p => (p.Question.Id, p.Priority)));
        Assert.All(prioritized, p => Assert.False(string.IsNullOrWhiteSpace(p.Reason)));
    }
}
