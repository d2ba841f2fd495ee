using System.Text;
using System.Text.RegularExpressions;
using AiManagerPipeline.Core.Markdown;
using AiManagerPipeline.Core.Models;
using AiManagerPipeline.Core.Projects;

namespace AiManagerPipeline.Core.Integrations;

/// <summary>
/// Renders an enhanced bug spec (<c>bug-spec-&lt;id&gt;.md</c>) from an imported ticket: summary,
/// environment, steps, expected versus actual behaviour, acceptance criteria and the link back.
/// </summary>
public sealed class BugSpecGenerator
{
    // "1. ", "2) ", "- " or "* " at the start of a line marks a step.
    private static readonly Regex StepMarker = new(@"^(\d+[.)]|[-*])\s+", RegexOptions.Compiled);

    /// <summary>The document's file name: the item id slugged as project folders are, "item" when nothing is left.</summary>
    public static string FileName(WorkItem item)
    {
        ArgumentNullException.ThrowIfNull(item);
        var slug = WorkspaceProjectRepository.Slugify(item.Id);
        return $"bug-spec-{(slug.Length == 0 ? "item" : slug)}.md";
    }

    public string Render(Project project, WorkItem item)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(item);

        var lines = item.Description.Split('\n', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        var sb = new StringBuilder();
        PrdDocumentGenerator.AppendFrontmatter(sb, $"Bug spec {item.Id}", project, "[bug-spec]");
        sb.AppendLine($"# Bug spec — {item.Title}").AppendLine();

        sb.AppendLine("## Summary").AppendLine();
        sb.AppendLine($"{item.Title} ({item.Type}, {item.SourceId} {item.Id}).").AppendLine();

        sb.AppendLine("## Environment & labels").AppendLine();
        sb.AppendLine($"- Status: {(string.IsNullOrWhiteSpace(item.Status) ? "unknown" : item.Status)}");
        sb.AppendLine($"- Labels: {(item.Labels.Count == 0 ? "none" : string.Join(", ", item.Labels))}");
        foreach (var line in lines.Where(l => StartsWithAny(l, "Environment", "Affected resource", "Severity", "Version", "Browser", "OS")))
        {
            sb.AppendLine($"- {line}");
        }

        sb.AppendLine();
        sb.AppendLine("## Steps to reproduce").AppendLine();
        // Numbered or bulleted lines of the ticket read as its steps.
        var steps = lines.Where(l => StepMarker.IsMatch(l)).Select(l => StepMarker.Replace(l, string.Empty)).ToList();
        if (steps.Count == 0)
        {
            sb.AppendLine("_The ticket lists no steps; add the steps that reproduce it._");
        }

        for (var i = 0; i < steps.Count; i++)
        {
            sb.AppendLine($"{i + 1}. {steps[i]}");
        }

        sb.AppendLine().AppendLine("## Description").AppendLine();
        sb.AppendLine(lines.Length == 0 ? "_No description in the ticket._" : string.Join("\n\n", lines)).AppendLine();

        // "Expected" / "Actual" / "Remediation" lines of the ticket fill the comparison; a missing
        // side stays a placeholder to confirm.
        var expected = ValueAfter(lines, "Expected") ?? ValueAfter(lines, "Remediation");
        var actual = ValueAfter(lines, "Actual") ?? ValueAfter(lines, "Finding");
        sb.AppendLine("## Expected vs actual").AppendLine();
        sb.AppendLine($"- Expected: {expected ?? "_to be confirmed_"}");
        sb.AppendLine($"- Actual: {actual ?? "_to be confirmed_"}").AppendLine();

        sb.AppendLine("## Acceptance criteria").AppendLine();
        sb.AppendLine($"- [ ] {(expected is null ? "The expected behaviour is agreed and holds" : expected)}");
        sb.AppendLine("- [ ] The steps above no longer reproduce the problem");
        sb.AppendLine("- [ ] A regression test covers the fix").AppendLine();

        sb.AppendLine("## Link").AppendLine();
        sb.AppendLine(string.IsNullOrWhiteSpace(item.Url) ? "_none_" : item.Url);
        return sb.ToString();
    }

    private static bool StartsWithAny(string line, params string[] prefixes) =>
        prefixes.Any(p => line.StartsWith(p + ":", StringComparison.OrdinalIgnoreCase));

    // The text after the first "<keyword>...:" line, e.g. "Expected result: saved" gives "saved".
    private static string? ValueAfter(IEnumerable<string> lines, string keyword)
    {
        var line = lines.FirstOrDefault(l => l.StartsWith(keyword, StringComparison.OrdinalIgnoreCase) && l.Contains(':'));
        var value = line?[(line.IndexOf(':') + 1)..].Trim();
        return string.IsNullOrEmpty(value) ? null : value;
    }
}
