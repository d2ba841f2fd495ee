namespace AiManagerPipeline.Core.Integrations;

/// <summary>
/// A ticket, issue or finding fetched from an external system, with the text a project import
/// needs.
/// </summary>
public sealed class WorkItem
{
    /// <summary>Id of the connector the item came from, e.g. <c>jira</c>.</summary>
    public required string SourceId { get; init; }

    /// <summary>The item's key in its system, e.g. <c>PROJ-12</c> or <c>owner/repo#7</c>.</summary>
    public required string Id { get; init; }

    public required string Title { get; init; }

    /// <summary>The item's body text (description, issue body, finding details).</summary>
    public string Description { get; init; } = string.Empty;

    /// <summary>Link to the item in its system, or empty.</summary>
    public string Url { get; init; } = string.Empty;

    public WorkItemType Type { get; init; }

    public string? Status { get; init; }

    public IReadOnlyList<string> Labels { get; init; } = Array.Empty<string>();

    /// <summary>Key and title, as the result list shows them.</summary>
    public string DisplayLabel => $"{Id} — {Title}";

    /// <summary>A bug defaults to an enhanced bug spec; everything else to a PRD.</summary>
    public WorkItemImportMode DefaultMode => Type == WorkItemType.Bug ? WorkItemImportMode.BugSpec : WorkItemImportMode.Prd;
}

/// <summary>A free-text search across one connector.</summary>
public sealed class WorkItemQuery
{
    public string Text { get; init; } = string.Empty;

    /// <summary>Most items to return.</summary>
    public int Limit { get; init; } = 25;
}

/// <summary>What the Integrations page shows about a connector.</summary>
public sealed class WorkItemSourceDescriptor
{
    public required string Id { get; init; }

    public required string DisplayName { get; init; }

    public string Description { get; init; } = string.Empty;

    /// <summary>Label of the identifier box, e.g. "Issue key".</summary>
    public string IdentifierLabel { get; init; } = string.Empty;

    /// <summary>Where the connector is set up, shown when it is not configured.</summary>
    public string ConfigurationHint { get; init; } = string.Empty;

    public bool SupportsSearch { get; init; }
}
