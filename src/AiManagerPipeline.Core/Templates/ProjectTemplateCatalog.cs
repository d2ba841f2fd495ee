/*
 * Holds a list of project templates and resolves them by id. The parameterless constructor
 * supplies five built-in templates, while the other accepts any non-empty list. Lookups by id
 * ignore case and return null for blank ids. Default and GetByIdOrDefault fall back to the
 * template whose id is "blank", or to the first template when none has that id.
 */
using AiManagerPipeline.Core.Models;

namespace AiManagerPipeline.Core.Templates;

/// <summary>
/// The set of available <see cref="ProjectTemplate"/>s, with case-insensitive lookup by id and a
/// fallback to the "blank" template (or the first one).
/// </summary>
public sealed class ProjectTemplateCatalog
{
    /// <summary>
    /// Stored as given, without a copy. Its order decides which template is the first fallback and
    /// which one wins when ids are duplicated.
    /// </summary>
    private readonly IReadOnlyList<ProjectTemplate> _templates;

    public ProjectTemplateCatalog()
        : this(BuildDefaults())
    {
    }

    public ProjectTemplateCatalog(IReadOnlyList<ProjectTemplate> templates)
    {
        ArgumentNullException.ThrowIfNull(templates);
        // An empty list is rejected because Default indexes element zero as its last fallback.
        if (templates.Count == 0)
        {
            throw new ArgumentException("Catalog must contain at least one template.", nameof(templates));
        }

        _templates = templates;
    }

    public IReadOnlyList<ProjectTemplate> Templates => _templates;

    /// <summary>
    /// Example: a list whose ids are web-app and api-service has no blank entry, so Default returns
    /// web-app. Each read repeats the lookup.
    /// </summary>
    public ProjectTemplate Default => GetById("blank") ?? _templates[0];

    public ProjectTemplate? GetById(string id)
    {
        // Null, empty or whitespace-only ids match nothing, so callers get null instead of a
        // comparison against a blank id.
        if (string.IsNullOrWhiteSpace(id))
        {
            return null;
        }

        // When ids differ only in case, such as Web-App and web-app, the first one in list order
        // wins. An input of WEB-APP matches web-app.
        return _templates.FirstOrDefault(t => string.Equals(t.Id, id, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Never returns null, because an unknown or blank id yields Default.
    /// </summary>
    public ProjectTemplate GetByIdOrDefault(string id) => GetById(id) ?? Default;

    private static IReadOnlyList<ProjectTemplate> BuildDefaults()
    {
        // Each constructor call builds a new list, so catalogs do not share instances. Blank comes
        // first and is also the id Default looks for.
        return new List<ProjectTemplate>
        {
            new ProjectTemplate
            {
                Id = "blank",
                Name = "Blank",
                Description = "An empty project with no pre-filled content.",
                SeedDescription = string.Empty,
                FocusTopics = Array.Empty<TopicBlock>()
            },
            new ProjectTemplate
            {
                Id = "web-app",
                Name = "Web Application",
                Description = "A user-facing web application (frontend + backend).",
                SeedDescription = "A web application. Capture the target users, core user journeys, and the functional scope, then define non-functional needs (performance, security).",
                FocusTopics = new[]
                {
                    TopicBlock.TargetAudience, TopicBlock.FunctionalRequirements,
                    TopicBlock.NonFunctionalRequirements, TopicBlock.TechAndArchitecture
                }
            },
            new ProjectTemplate
            {
                Id = "mobile-app",
                Name = "Mobile App",
                Description = "A native or cross-platform mobile application.",
                SeedDescription = "A mobile app. Focus on the primary users, the key on-the-go workflows, offline behaviour, and platform constraints (iOS/Android).",
                FocusTopics = new[]
                {
                    TopicBlock.TargetAudience, TopicBlock.FunctionalRequirements,
                    TopicBlock.DataAndPrivacy, TopicBlock.MvpScope
                }
            },
            new ProjectTemplate
            {
                Id = "api-service",
                Name = "API / Backend Service",
                Description = "A backend service or public API with no UI of its own.",
                SeedDescription = "A backend service/API. Emphasise the consumers, the contract (endpoints/data), reliability and security, plus deployment and architecture.",
                FocusTopics = new[]
                {
                    TopicBlock.FunctionalRequirements, TopicBlock.NonFunctionalRequirements,
                    TopicBlock.DataAndPrivacy, TopicBlock.TechAndArchitecture
                }
            },
            new ProjectTemplate
            {
                Id = "internal-tool",
                Name = "Internal Tool",
                Description = "A tool used inside the organisation to streamline a workflow.",
                SeedDescription = "An internal tool. Clarify the problem it removes, who uses it, the must-have features for a first version, and the biggest risks.",
                FocusTopics = new[]
                {
                    TopicBlock.ProblemAndVision, TopicBlock.FunctionalRequirements,
                    TopicBlock.MvpScope, TopicBlock.Risks
                }
            }
        };
    }
}
