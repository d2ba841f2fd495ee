using AiManagerPipeline.App.Mvvm;
using AiManagerPipeline.Core.Models;

namespace AiManagerPipeline.App.ViewModels;

/// <summary>One interview topic on the Settings page, ticked when the interview asks about it.</summary>
public sealed class TopicToggleViewModel : ObservableObject
{
    private bool _isEnabled;

    public TopicToggleViewModel(TopicBlock topic, bool isEnabled)
    {
        Topic = topic;
        _isEnabled = isEnabled;
    }

    public TopicBlock Topic { get; }

    public string Title => Topic.Title();

    public bool IsEnabled
    {
        get => _isEnabled;
        set => SetProperty(ref _isEnabled, value);
    }
}
