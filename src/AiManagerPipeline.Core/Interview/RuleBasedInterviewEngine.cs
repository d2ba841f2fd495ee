using AiManagerPipeline.Core.Models;

namespace AiManagerPipeline.Core.Interview;

/// <summary>
/// Question generation per block with a preset, stable question text and stable
/// ids: asks the questions of every block the transcript does not cover yet.
/// Fully local, no AI, no account, no network.
/// </summary>
public sealed class RuleBasedInterviewEngine
{
    /// <summary>Questions of all blocks not yet covered by the transcript.</summary>
    public IReadOnlyList<InterviewQuestion> GenerateQuestions(Transcript transcript)
    {
        ArgumentNullException.ThrowIfNull(transcript);
        return Build(transcript.DetectedTopics);
    }

    /// <summary>All questions of all blocks, regardless of the transcript.</summary>
    public IReadOnlyList<InterviewQuestion> GenerateAllQuestions() =>
        Build(new HashSet<TopicBlock>());

    /// <summary>
    /// Full block set minus covered blocks: remaining questions in block order,
    /// empty for covered blocks. Blocks with no question text emit nothing.
    /// </summary>
    private static IReadOnlyList<InterviewQuestion> Build(IReadOnlySet<TopicBlock> covered)
    {
        // Questions come in enum declaration order of the blocks, so reordering the enum reorders
        // the interview.
        var questions = new List<InterviewQuestion>();
        foreach (var block in Enum.GetValues<TopicBlock>())
        {
            // A covered block is skipped entirely, including all of its questions.
            if (!covered.Contains(block))
            {
                questions.AddRange(InterviewQuestionBank.QuestionsFor(block));
            }
        }
        return questions;
    }
}
