/*
 * Where coverage came from: none, the transcript, or an answer.
 */
namespace AiManagerPipeline.Core.Interview;

public enum CoverageSource
{
    None,
    Transcript,
    Answer,
}
