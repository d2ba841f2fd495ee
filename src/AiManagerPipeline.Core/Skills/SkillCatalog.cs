namespace AiManagerPipeline.Core.Skills;

/// <summary>
/// A metadata-only view of one markdown skill. The body is never held here;
/// only <see cref="Name"/> / <see cref="Description"/> ever become part of the model context.
/// </summary>
public sealed class SkillDefinition
{
    public required string Name { get; init; }

    public string Description { get; init; } = string.Empty;

    /// <summary>Top-level folder the skill lives under, e.g. "core", "discovery".</summary>
    public string Category { get; init; } = string.Empty;

    public string Path { get; init; } = string.Empty;

    /// <summary>False when the SKILL.md sets <c>disable-model-invocation: true</c>.</summary>
    public bool ModelInvocationEnabled { get; init; } = true;
}

/// <summary>
/// Discovers markdown skills under a directory and exposes <b>metadata only</b> —
/// the catalog an AI layer is allowed to see. Callers load an actual skill body
/// by path, on demand, keeping raw instruction text out of normal model context.
/// </summary>
public sealed class SkillCatalog
{
    private readonly List<SkillDefinition> _skills;

    private SkillCatalog(List<SkillDefinition> skills) => _skills = skills;

    public IReadOnlyList<SkillDefinition> Skills => _skills;

    public SkillDefinition? GetByName(string name) =>
        _skills.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Scans <paramref name="skillsRoot"/> for SKILL.md files. <paramref name="excludedCategories"/>
    /// defaults to excluding the "deprecated" and "in-progress" categories.
    /// </summary>
    public static SkillCatalog Load(
        string skillsRoot,
        IReadOnlySet<string>? excludedCategories = null)
    {
        var results = new List<SkillDefinition>();
        if (string.IsNullOrWhiteSpace(skillsRoot) || !Directory.Exists(skillsRoot))
        {
            return new SkillCatalog(results);
        }

        // The default set ignores case, but a caller-supplied set is used as given, comparer
        // included.
        excludedCategories ??= new HashSet<string>(
            ["deprecated", "in-progress"],
            StringComparer.OrdinalIgnoreCase);

        foreach (var file in Directory.EnumerateFiles(skillsRoot, "SKILL.md", SearchOption.AllDirectories))
        {
            var skill = Parse(file, skillsRoot);
            if (skill is not null && !excludedCategories.Contains(skill.Category))
            {
                results.Add(skill);
            }
        }

        // Sorting by category and then name makes the order independent of the order the file
        // system enumerates files in.
        results.Sort((a, b) =>
        {
            var category = string.Compare(a.Category, b.Category, StringComparison.OrdinalIgnoreCase);
            return category == 0
                ? string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase)
                : category;
        });

        return new SkillCatalog(results);
    }

    /// <summary>
    /// Returns null when the file cannot be read or has no frontmatter, and such files are left out
    /// of the catalog.
    /// </summary>
    private static SkillDefinition? Parse(string file, string skillsRoot)
    {
        var frontmatter = ReadFrontmatter(file);
        if (frontmatter is null)
        {
            return null;
        }

        var name = frontmatter.GetValueOrDefault("name");
        if (string.IsNullOrWhiteSpace(name))
        {
            // Without a name key the skill takes its folder name, e.g.
            // ".../discovery/interview/SKILL.md" becomes "interview".
            name = Path.GetFileName(Path.GetDirectoryName(file))!;
        }

        var category = CategoryOf(file, skillsRoot);
        // Only the exact value "true", in any case, turns model invocation off; any other value
        // leaves it on.
        var invocable = !string.Equals(
            frontmatter.GetValueOrDefault("disable-model-invocation"), "true",
            StringComparison.OrdinalIgnoreCase);

        return new SkillDefinition
        {
            Name = name,
            Description = frontmatter.GetValueOrDefault("description") ?? string.Empty,
            Category = category,
            Path = Path.GetFullPath(file),
            ModelInvocationEnabled = invocable,
        };
    }

    private static string CategoryOf(string file, string skillsRoot)
    {
        // skills/<category>/<skill-name>/SKILL.md -> "<category>"; a SKILL.md
        // sitting directly under the root (no category folder) gets an empty one.
        var relative = Path.GetRelativePath(skillsRoot, file)
            .Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        return relative.Length > 1 ? relative[0] : string.Empty;
    }

    /// <summary>
    /// This is a minimal line reader, not full YAML: it reads flat "key: value" pairs, keeps the
    /// last duplicate key and ignores lines without a colon.
    /// </summary>
    private static Dictionary<string, string>? ReadFrontmatter(string file)
    {
        string[] lines;
        try
        {
            lines = File.ReadAllLines(file);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }

        // The first line must be "---"; otherwise the file is treated as having no metadata.
        if (lines.Length == 0 || lines[0].Trim() != "---")
        {
            return null;
        }

        var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        for (int i = 1; i < lines.Length; i++)
        {
            var line = lines[i];
            // The closing "---" ends the scan, so colons in the body are never read as keys; a
            // missing closer makes the whole file be scanned.
            if (line.Trim() == "---")
            {
                break;
            }

            var colon = line.IndexOf(':');
            if (colon <= 0)
            {
                continue;
            }

            var key = line[..colon].Trim();
            // Only the first colon splits, so "description: a: b" gives "a: b"; surrounding double
            // quotes are removed.
            var value = line[(colon + 1)..].Trim().Trim('"');
            if (key.Length > 0)
            {
                result[key] = value;
            }
        }

        return result;
    }
}
