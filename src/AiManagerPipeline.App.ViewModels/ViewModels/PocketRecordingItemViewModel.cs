using AiManagerPipeline.App.Mvvm;
using AiManagerPipeline.Core.Integrations.Pocket;

namespace AiManagerPipeline.App.ViewModels;

/// <summary>One row of the Pocket page's recording list, ticked to be imported.</summary>
public sealed class PocketRecordingItemViewModel : ObservableObject
{
    private bool _isSelected;

    public PocketRecordingItemViewModel(PocketRecording recording)
    {
        Recording = recording ?? throw new ArgumentNullException(nameof(recording));
    }

    public PocketRecording Recording { get; }

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }
}
