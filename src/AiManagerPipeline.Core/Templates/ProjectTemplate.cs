using AiManagerPipeline.Core.Models;

namespace AiManagerPipeline.Core.Templates;

/// <summary>
/// A named starter profile for a new project (Web app, Mobile app, API service, …): suggests which
/// interview topics are usually relevant and can pre-fill the project description. It is pure catalog data —
/// templates are looked up through <see cref="ProjectTemplateCatalog"/>.
/// </summary>
public sealed class ProjectTemplate
{
    /// <summary>Stable identifier, e.g. <c>web-app</c>.</summary>
    public required string Id { get; init; }

    /// <summary>Display name, e.g. "Web Application".</summary>
    public required string Name { get; init; }

    /// <summary>One-line description of what projects of this type need.</summary>
    public string Description { get; init; } = string.Empty;

    /// <summary>Suggested project description text.</summary>
    public string SeedDescription { get; init; } = string.Empty;

    /// <summary>Topics that are usually relevant for this project type.</summary>
    public IReadOnlyList<TopicBlock> FocusTopics { get; init; } = Array.Empty<TopicBlock>();
}
