/*
 * Three autonomy outcomes: answers drafted, awaiting a human, or completed.
 */
namespace AiManagerPipeline.Core.Autonomy;

public enum AutonomyAction
{
    DraftedAnswers,

    AwaitingHuman,

    Completed,
}
