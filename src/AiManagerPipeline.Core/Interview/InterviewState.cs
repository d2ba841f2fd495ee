/*
 * Interview state machine states; AskFollowUp is declared after Done, not beside
 * CheckCompleteness.
 */
namespace AiManagerPipeline.Core.Interview;

public enum InterviewState
{
    Init,
    AnalyzeTranscript,
    ExtractTopics,
    AskQuestionBatch,
    WaitForUser,
    EvaluateAnswer,
    UpdateContext,
    CheckCompleteness,
    Done,
    AskFollowUp,
}
