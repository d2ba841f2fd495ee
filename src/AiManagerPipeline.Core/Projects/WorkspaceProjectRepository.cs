using System.Globalization;
using System.Text;
using System.Text.Json;
using AiManagerPipeline.Core.Files;
using AiManagerPipeline.Core.Models;
using AiManagerPipeline.Core.Transcripts;

namespace AiManagerPipeline.Core.Projects;

/// <summary>
/// Keeps projects in the workspace folder: <c>Projects/&lt;slug&gt;/project.json</c> holds a
/// project's metadata, <c>docs/</c> its artefacts and <c>transcripts/NNN-&lt;source&gt;.txt</c> every
/// transcript imported into it, in import order.
/// </summary>
public sealed class WorkspaceProjectRepository : IProjectRepository
{
    private const string MetadataFileName = "project.json";
    private const string TranscriptsFolderName = "transcripts";

    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    private readonly string _projectsRoot;

    public WorkspaceProjectRepository(string workspacePath)
    {
        if (string.IsNullOrWhiteSpace(workspacePath))
        {
            throw new ArgumentException("Workspace path must be provided.", nameof(workspacePath));
        }

        _projectsRoot = Path.Combine(Path.GetFullPath(workspacePath), "Projects");
    }

    public Project Create(string name, string description = "", string templateId = "blank")
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException("Project name must not be empty.", nameof(name));
        }

        var baseSlug = Slugify(name);
        if (baseSlug.Length == 0)
        {
            // A name of punctuation only still needs a folder.
            baseSlug = "project";
        }

        var slug = baseSlug;
        for (var n = 2; Directory.Exists(Path.Combine(_projectsRoot, slug)); n++)
        {
            slug = $"{baseSlug}-{n}";
        }

        var project = new Project
        {
            Name = name.Trim(),
            Slug = slug,
            Description = description ?? string.Empty,
            TemplateId = string.IsNullOrWhiteSpace(templateId) ? "blank" : templateId,
        };
        Save(project);
        return project;
    }

    public IReadOnlyList<Project> GetAll()
    {
        if (!Directory.Exists(_projectsRoot))
        {
            return Array.Empty<Project>();
        }

        return Directory.GetDirectories(_projectsRoot)
            .Where(d => File.Exists(Path.Combine(d, MetadataFileName)))
            .Select(Load)
            .OrderBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
            .ThenBy(p => p.Slug, StringComparer.Ordinal)
            .ToList();
    }

    public Project? GetBySlug(string slug)
    {
        // Only a name this repository could have made is looked up, so "../x" never leaves the
        // Projects folder.
        if (string.IsNullOrWhiteSpace(slug) || Slugify(slug) != slug)
        {
            return null;
        }

        var folder = Path.Combine(_projectsRoot, slug);
        return File.Exists(Path.Combine(folder, MetadataFileName)) ? Load(folder) : null;
    }

    public void Save(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);
        if (string.IsNullOrWhiteSpace(project.Slug))
        {
            throw new ArgumentException("Project slug must be set.", nameof(project));
        }

        project.RootPath = Path.Combine(_projectsRoot, project.Slug);
        Directory.CreateDirectory(project.DocsPath);
        SafeFileOperations.WriteAllTextAtomic(Path.Combine(project.RootPath, MetadataFileName), JsonSerializer.Serialize(project, JsonOptions));
    }

    public string WriteArtifact(Project project, ArtifactKind kind, string content)
    {
        ArgumentNullException.ThrowIfNull(project);
        return Write(project, project.ArtifactPath(kind), content);
    }

    public string WriteDocument(Project project, string fileName, string content)
    {
        ArgumentNullException.ThrowIfNull(project);
        if (string.IsNullOrWhiteSpace(fileName) || Path.GetFileName(fileName) != fileName)
        {
            throw new ArgumentException("A plain file name is expected.", nameof(fileName));
        }

        return Write(project, Path.Combine(project.DocsPath, fileName), content);
    }

    /// <summary>
    /// Saves one imported transcript as the project's next <c>transcripts/NNN-&lt;source&gt;.txt</c>
    /// and returns its path.
    /// </summary>
    internal static string AddTranscript(Project project, string text, string sourceType)
    {
        var folder = TranscriptsFolder(project);
        Directory.CreateDirectory(folder);
        // The highest number plus one, so a deleted earlier file never makes a later one be
        // overwritten.
        var next = Directory.GetFiles(folder, "*.txt").Select(Number).DefaultIfEmpty(0).Max() + 1;
        var source = Slugify(sourceType ?? string.Empty);
        var path = Path.Combine(folder, $"{next:000}-{(source.Length == 0 ? "text" : source)}.txt");
        File.WriteAllText(path, text);
        return path;
    }

    /// <summary>The project's saved transcripts in import order: file name without extension, source and text.</summary>
    internal static IReadOnlyList<(string Id, string SourceType, string Text)> ReadTranscripts(Project project)
    {
        // A project without a folder has nothing saved.
        var folder = string.IsNullOrEmpty(project.RootPath) ? string.Empty : TranscriptsFolder(project);
        if (!Directory.Exists(folder))
        {
            return Array.Empty<(string, string, string)>();
        }

        return Directory.GetFiles(folder, "*.txt")
            .OrderBy(Number)
            .ThenBy(f => f, StringComparer.Ordinal)
            .Select(f =>
            {
                var id = Path.GetFileNameWithoutExtension(f);
                var dash = id.IndexOf('-');
                return (id, dash < 0 ? "text" : id[(dash + 1)..], File.ReadAllText(f));
            })
            .ToList();
    }

    /// <summary>The saved transcripts' texts joined in import order and parsed; null when none holds text.</summary>
    internal static Transcript? CombinedTranscript(IEnumerable<(string Id, string SourceType, string Text)> transcripts)
    {
        var combined = string.Join("\n\n", transcripts.Select(t => t.Text));
        return string.IsNullOrWhiteSpace(combined) ? null : new TranscriptParser().Parse(combined);
    }

    /// <summary>
    /// Letters, digits and combining marks of any script, lower-cased; every other run of
    /// characters becomes one dash. "My App 2" gives "my-app-2", "Проект Альфа" gives
    /// "проект-альфа".
    /// </summary>
    internal static string Slugify(string text)
    {
        var sb = new StringBuilder();
        foreach (var rune in text.Normalize().EnumerateRunes())
        {
            var category = Rune.GetUnicodeCategory(rune);
            if (Rune.IsLetterOrDigit(rune)
                || category is UnicodeCategory.NonSpacingMark or UnicodeCategory.SpacingCombiningMark)
            {
                sb.Append(Rune.ToLowerInvariant(rune).ToString());
            }
            else if (sb.Length > 0 && sb[^1] != '-')
            {
                sb.Append('-');
            }
        }

        return sb.ToString().TrimEnd('-');
    }

    private static string TranscriptsFolder(Project project)
    {
        if (string.IsNullOrEmpty(project.RootPath))
        {
            throw new InvalidOperationException($"Project '{project.Slug}' has no folder in the workspace.");
        }

        return Path.Combine(project.RootPath, TranscriptsFolderName);
    }

    private static int Number(string path) =>
        int.TryParse(Path.GetFileName(path).Split('-')[0], NumberStyles.None, CultureInfo.InvariantCulture, out var n) ? n : 0;

    private static Project Load(string folder)
    {
        var project = JsonSerializer.Deserialize<Project>(File.ReadAllText(Path.Combine(folder, MetadataFileName)), JsonOptions)
            ?? throw new InvalidDataException($"Empty project metadata in '{folder}'.");
        // The folder is the truth for where the project lives, whatever the file says.
        project.RootPath = folder;
        project.Slug = Path.GetFileName(folder);
        return project;
    }

    private static string Write(Project project, string path, string content)
    {
        if (string.IsNullOrEmpty(project.DocsPath))
        {
            throw new InvalidOperationException($"Project '{project.Slug}' has no folder in the workspace.");
        }

        Directory.CreateDirectory(project.DocsPath);
        File.WriteAllText(path, content ?? string.Empty);
        return path;
    }
}
