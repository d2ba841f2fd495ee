namespace AiManagerPipeline.Core.Models;

/// <summary>
/// A logical project with a name and a GitHub repository URL.
/// <para>
/// Each project has one folder under the workspace's <c>Projects/</c> directory; generated
/// documents live in its <c>docs</c> subfolder.
/// </para>
/// </summary>
public sealed class Project
{
    /// <summary>The project's <c>docs</c> folder under <see cref="RootPath"/>, or empty when no root is set.</summary>
    public string DocsPath
    {
        // An unset root yields an empty path rather than a bare "docs" relative to the current
        // directory, so callers can test for empty before writing artifacts.
        get
        {
            if (!string.IsNullOrEmpty(RootPath))
            {
                return Path.Combine(RootPath, "docs");
            }

            // With no root, ArtifactPath combines an empty folder with the file name, giving just
            // the file name.
            return string.Empty;
        }
    }

    /// <summary>The full path of the given artifact inside <see cref="DocsPath"/>.</summary>
    public string ArtifactPath(ArtifactKind kind) => Path.Combine(DocsPath, ArtifactKindExtensions.FileName(kind));

    /// <summary>Display name (free text). May contain spaces, Japanese, etc.</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>Filesystem-safe slug derived from <see cref="Name"/>; equals the workspace folder name under <c>Projects/</c>.</summary>
    public string Slug { get; set; } = string.Empty;

    /// <summary>One-line project description (free text).</summary>
    public string Description { get; set; } = string.Empty;

    /// <summary>Identifier of the template the project was created from.</summary>
    public string TemplateId { get; set; } = "blank";

    /// <summary>Free-form tags attached to the project.</summary>
    public IList<string> Tags { get; set; } = new List<string>();

    /// <summary>The GitHub repository URL that anchors this project (single repository per project).</summary>
    public string RepositoryUrl { get; set; } = string.Empty;

    /// <summary>The absolute path the repository is materialized to, or empty until it has been cloned.</summary>
    public string RepositoryPath { get; set; } = string.Empty;

    /// <summary>Local branch checked out for this project's repository. Empty until set.</summary>
    public string RepositoryBranch { get; set; } = string.Empty;

    /// <summary>UTC creation timestamp.</summary>
    public DateTimeOffset CreatedUtc { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>The absolute path of this project's workspace folder (<c>Projects/&lt;slug&gt;/</c>); empty until the project folder has been created.</summary>
    public string RootPath { get; set; } = string.Empty;
}
