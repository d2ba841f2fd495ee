/*
 * Holds one immutable chat entry: a role and text, plus an optional topic and reason that are
 * normalised from null to empty. The Has and Is flags let a view show or hide parts without
 * comparing strings or roles itself.
 */
using AiManagerPipeline.App.Mvvm;

namespace AiManagerPipeline.App.ViewModels;

public sealed class InterviewMessageViewModel : ObservableObject
{
    public InterviewMessageViewModel(InterviewMessageRole role, string text, string? topicTitle = null, string? reason = null)
    {
        Role = role;
        Text = text ?? string.Empty;
        TopicTitle = topicTitle ?? string.Empty;
        Reason = reason ?? string.Empty;
    }

    public InterviewMessageRole Role { get; }

    public string Text { get; }

    public string TopicTitle { get; }

    public string Reason { get; }

    public bool HasTopic => !string.IsNullOrWhiteSpace(TopicTitle);

    public bool HasReason => !string.IsNullOrWhiteSpace(Reason);

    public bool IsQuestion => Role == InterviewMessageRole.Question;

    public bool IsAnswer => Role == InterviewMessageRole.Answer;

    public bool IsSystem => Role == InterviewMessageRole.System;
}
