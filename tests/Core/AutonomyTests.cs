/*
 * Checks the autonomous path. A transcript with one sentence per topic lets
 * AutonomousProductManager draft every answer and finish after a single drafting step. A second
 * test checks that the drafter never returns a draft for a question the user has already answered.
 */
using AiManagerPipeline.Core.Autonomy;
using AiManagerPipeline.Core.Interview;
using AiManagerPipeline.Core.Models;
using AiManagerPipeline.Core.Transcripts;

namespace AiManagerPipeline.Tests;

public sealed class AutonomyTests
{
    // One sentence per topic, each holding a keyword of its topic and words of its bank question.
    private const string FullTranscript = """
        The problem this product should solve is lost meeting decisions, and the long-term vision is one searchable record.
        Our primary users are product managers whose key needs are speed and traceability.
        The main goals for this project are fewer meetings; mobile apps are explicitly out of scope as non-goals.
        Core features the system must provide are import, interview and PRD export.
        Performance and security constraints matter: usability comes before raw speed.
        Only meeting data is processed, and privacy and compliance follow the GDPR.
        Preferred technologies are .NET on Windows, with a local database as the architectural choice.
        The biggest risks are poor transcripts and the open assumption that users review drafts.
        The MVP is the minimum set of features for a first usable version: paste, interview, PRD.
        After the MVP the roadmap adds Jira import and team sharing as the next milestone.
        """;

    [Fact]
    public void Autonomous_run_drafts_every_answer_from_the_transcript_and_completes()
    {
        var run = new AutonomousProductManager().Run(FullTranscript, new InterviewOptions());

        Assert.True(run.ReachedCompletion);
        // Exactly two iterations, in this order: one drafting pass and then completion, so this
        // transcript needs no second drafting round.
        Assert.Equal(
            new[] { AutonomyAction.DraftedAnswers, AutonomyAction.Completed },
            run.Iterations.Select(i => i.Action));
        // There are 11 answers against 10 transcript sentences, so the count is of answers, not of
        // sentences.
        Assert.Equal(11, run.Answers.Count);
        Assert.Empty(run.Unresolved);
    }

    [Fact]
    public void Drafter_keeps_existing_answers()
    {
        var transcript = new TranscriptParser().Parse("The roadmap is open.");
        var open = InterviewQuestionBank.QuestionsFor(TopicBlock.Roadmap).ToList();
        // roadmap-1 is treated as already answered by the user, while the transcript still
        // mentions the roadmap and gives the drafter material for it.
        var answers = new Dictionary<string, InterviewAnswer>
        {
            ["roadmap-1"] = new() { QuestionId = "roadmap-1", Text = "Given by the user." }
        };

        var draft = new AutoAnswerDrafter().Draft(transcript, open, answers);

        // Only the key is checked: the user's answer must be absent from the draft, not replaced
        // in it.
        Assert.DoesNotContain("roadmap-1", draft.Answers.Keys);
    }
}
