using AiManagerPipeline.Core.Models;
using AiManagerPipeline.Core.Settings;
using AiManagerPipeline.Core.Templates;

namespace AiManagerPipeline.Core.Interview;

/// <summary>
/// Which question areas should be asked (configurable) and optionally a focus
/// preset of a project template. No AI.
/// </summary>
public sealed class InterviewOptions
{
    /// <summary>All areas are enabled by default.</summary>
    public IReadOnlySet<TopicBlock> EnabledTopics { get; init; } = AppSettings.AllTopics();

    /// <summary>Topics asked with priority (e.g. from a project template).</summary>
    public IReadOnlyList<TopicBlock> FocusTopics { get; init; } = Array.Empty<TopicBlock>();

    /// <summary>Below this word count an answer counts as not substantial. Minimum 1.</summary>
    public int MinAnswerWords { get; init; } = 5;

    /// <summary>
    /// Normalises settings: an empty topic set means all topics, and the minimum word count is
    /// raised to at least 1.
    /// </summary>
    public static InterviewOptions From(AppSettings settings, ProjectTemplate? template = null)
    {
        ArgumentNullException.ThrowIfNull(settings);
        // The enabled topics are copied into a new set, so later changes to the settings list do
        // not affect these options.
        return new InterviewOptions
        {
            EnabledTopics = settings.EnabledTopics.Count == 0
                ? AppSettings.AllTopics()
                : new HashSet<TopicBlock>(settings.EnabledTopics),
            FocusTopics = template?.FocusTopics ?? Array.Empty<TopicBlock>(),
            MinAnswerWords = settings.MinAnswerWords < 1 ? 1 : settings.MinAnswerWords
        };
    }
}
