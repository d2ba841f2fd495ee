/*
 * Four product actions: import transcript, run interview, generate PRD, review.
 */
namespace AiManagerPipeline.Core.Autonomy;

public enum ProductAction
{
    ImportTranscript,
    RunInterview,
    GeneratePrd,
    Review,
}
