/*
 * Wraps an interview question for editing. The id, topic title and text are read from the model,
 * and a separate answer starts empty and raises change notifications when it is edited.
 */
using AiManagerPipeline.App.Mvvm;
using AiManagerPipeline.Core.Models;

namespace AiManagerPipeline.App.ViewModels;

public sealed class InterviewQuestionViewModel : ObservableObject
{
    private string _answer = string.Empty;

    public InterviewQuestionViewModel(InterviewQuestion question)
    {
        Question = question ?? throw new ArgumentNullException(nameof(question));
    }

    public InterviewQuestion Question { get; }

    public string Id => Question.Id;

    public string TopicTitle => Question.TopicBlock.Title();

    public string Text => Question.Text;

    public string Answer
    {
        get => _answer;
        set => SetProperty(ref _answer, value);
    }
}
