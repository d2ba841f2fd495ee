/*
 * Classifies interview messages as question, answer or system entries.
 */
namespace AiManagerPipeline.App.ViewModels;

public enum InterviewMessageRole
{
    Question,
    Answer,
    System
}
