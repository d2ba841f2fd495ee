/*
 * Builds the Markdown text for the transcript, interview, requirements and context documents, and
 * returns each one as a string. Each public render method checks its arguments and writes a
 * frontmatter block through AppendFrontmatter. It then appends its headings and body to one
 * StringBuilder, trims trailing whitespace and ends with a single newline. RenderRequirements
 * hands its tables to AppendRequirementTable, and RenderContext hands its topic section to
 * AppendCoverage. The class holds no state, so calls can come in any order, but the frontmatter
 * date makes output differ between UTC days.
 */
using System.Text;
using AiManagerPipeline.Core.Interview;
using AiManagerPipeline.Core.Models;

namespace AiManagerPipeline.Core.Markdown;

/// <summary>Produces the project Markdown artifacts from a transcript and requirements.</summary>
public sealed class MarkdownGenerator
{
    /// <summary>Renders <c>transcript.md</c> from the cleaned transcript paragraphs.</summary>
    public string RenderTranscript(Project project, Transcript transcript)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(transcript);

        var sb = new StringBuilder();
        // The word count becomes a frontmatter key, and tags are written as a literal bracketed
        // list, not built from Project.Tags.
        AppendFrontmatter(sb, "Transcript", project, new[] { ("words", transcript.WordCount.ToString()), ("tags", "[transcript]") });
        sb.AppendLine("# Transcript").AppendLine();

        // With no paragraph split, the whole cleaned text is one block; otherwise each paragraph
        // gets a trailing blank line so Markdown keeps them apart.
        if (transcript.Paragraphs.Count == 0)
        {
            sb.AppendLine(transcript.CleanedText);
        }
        else
        {
            foreach (var paragraph in transcript.Paragraphs)
            {
                sb.AppendLine(paragraph).AppendLine();
            }
        }

        // TrimEnd drops the blank line left after the last paragraph, and the appended "\n" gives
        // the document exactly one final newline.
        return sb.ToString().TrimEnd() + "\n";
    }

    /// <summary>Renders <c>interview.md</c> listing the adaptive interview questions, grouped by topic.</summary>
    public string RenderInterview(
        Project project,
        IReadOnlyList<InterviewQuestion> questions,
        IReadOnlyDictionary<string, InterviewAnswer>? answers = null)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(questions);

        var sb = new StringBuilder();
        AppendFrontmatter(sb, "Interview", project, new[] { ("tags", "[interview]") });
        sb.AppendLine("# Adaptive Interview").AppendLine();

        if (questions.Count == 0)
        {
            sb.AppendLine("_The transcript already covers all topic blocks; no questions were generated._");
            return sb.ToString().TrimEnd() + "\n";
        }

        // GroupBy orders sections by each topic's first appearance in the list, not by enum value,
        // and keeps input order inside a group; questions for Roadmap, TargetAudience, Roadmap
        // give a Roadmap section with two questions, then TargetAudience.
        foreach (var group in questions.GroupBy(q => q.TopicBlock))
        {
            sb.AppendLine($"## {group.Key.Title()}").AppendLine();
            foreach (var question in group)
            {
                sb.AppendLine($"**Q ({question.Id}):** {question.Text}").AppendLine();
                // A null dictionary, a missing Id key or a whitespace-only answer all render as
                // pending; only non-blank text is shown, trimmed.
                if (answers is not null && answers.TryGetValue(question.Id, out var answer) && !string.IsNullOrWhiteSpace(answer.Text))
                {
                    sb.AppendLine($"**A:** {answer.Text.Trim()}").AppendLine();
                }
                else
                {
                    sb.AppendLine("**A:** _(pending)_").AppendLine();
                }
            }
        }

        return sb.ToString().TrimEnd() + "\n";
    }

    /// <summary>Renders <c>requirements.md</c> listing extracted functional and non-functional requirements.</summary>
    public string RenderRequirements(Project project, IReadOnlyList<Requirement> requirements)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(requirements);

        var sb = new StringBuilder();
        AppendFrontmatter(sb, "Requirements", project, new[] { ("tags", "[requirements]") });
        sb.AppendLine("# Requirements").AppendLine();

        // Both tables are always written, even when empty, so the document layout stays fixed.
        AppendRequirementTable(sb, "Functional Requirements", requirements.Where(r => r.Kind == RequirementKind.Functional));
        AppendRequirementTable(sb, "Non-Functional Requirements", requirements.Where(r => r.Kind == RequirementKind.NonFunctional));

        return sb.ToString().TrimEnd() + "\n";
    }

    /// <summary>Renders <c>context.md</c> linking back to the transcript and requirements for every agent.</summary>
    public string RenderContext(
        Project project,
        Transcript transcript,
        IReadOnlyList<Requirement> requirements,
        IReadOnlyList<TopicCoverage>? coverage = null)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(transcript);
        ArgumentNullException.ThrowIfNull(requirements);

        var sb = new StringBuilder();
        AppendFrontmatter(sb, "Context", project, new[] { ("tags", "[context]") });
        sb.AppendLine("# Project Context").AppendLine();

        sb.AppendLine("## Executive Summary").AppendLine();
        // A blank or whitespace-only description becomes the _TBD_ placeholder; otherwise it is
        // trimmed.
        sb.AppendLine(string.IsNullOrWhiteSpace(project.Description) ? "_TBD_" : project.Description.Trim()).AppendLine();

        AppendCoverage(sb, transcript, coverage);

        sb.AppendLine("## Extracted Requirements").AppendLine();
        if (requirements.Count == 0)
        {
            sb.AppendLine("_None extracted yet._").AppendLine();
        }
        else
        {
            foreach (var req in requirements)
            {
                // Requirements are listed in input order with the enum name of their kind, e.g. "-
                // **PO-FR-1** (Functional): text".
                sb.AppendLine($"- **{req.Id}** ({req.Kind}): {req.Text}");
            }

            sb.AppendLine();
        }

        sb.AppendLine("## Full Transcript").AppendLine();
        sb.AppendLine("See [`transcript.md`](./transcript.md).");

        return sb.ToString().TrimEnd() + "\n";
    }

    /// <summary>
    /// Writes a plain detected-topics list when no coverage assessment is given, otherwise a
    /// coverage table with totals and the open topics.
    /// </summary>
    private static void AppendCoverage(
        StringBuilder sb,
        Transcript transcript,
        IReadOnlyList<TopicCoverage>? coverage)
    {
        // Fall back to the raw transcript topic set when no deterministic assessment is supplied.
        if (coverage is null || coverage.Count == 0)
        {
            sb.AppendLine("## Detected Topics").AppendLine();
            if (transcript.DetectedTopics.Count == 0)
            {
                sb.AppendLine("_None detected in the transcript._").AppendLine();
                return;
            }

            // Sorting by the enum's numeric value gives a stable order, whatever order the set
            // enumerates in.
            foreach (var topic in transcript.DetectedTopics.OrderBy(t => (int)t))
            {
                sb.AppendLine($"- {topic.Title()}");
            }

            sb.AppendLine();
            return;
        }

        var covered = coverage.Count(c => c.IsCovered);
        // Count is at least one here, so the division is defined; Math.Round rounds midpoints to
        // even, so 2 of 3 gives 66.67 → 67 and 1 of 8 gives 12.5 → 12.
        var percentage = (int)Math.Round(100.0 * covered / coverage.Count);

        sb.AppendLine("## Topic Coverage").AppendLine();
        sb.AppendLine($"**Overall coverage:** {covered}/{coverage.Count} topics ({percentage}%).").AppendLine();
        sb.AppendLine("| Topic | Covered | Source | Score |");
        sb.AppendLine("|-------|---------|--------|-------|");
        foreach (var c in coverage)
        {
            var state = c.IsCovered ? "✅" : "❌";
            // Score is printed with two decimals, e.g. 0.5 → 0.50.
            sb.AppendLine($"| {c.Topic.Title()} | {state} | {c.Source} | {c.Score:0.00} |");
        }

        sb.AppendLine();

        // Uncovered topics are listed again under their own heading, in the order the assessment
        // gives them.
        var open = coverage.Where(c => !c.IsCovered).ToList();
        if (open.Count > 0)
        {
            sb.AppendLine("### Open Topics (need more input)").AppendLine();
            foreach (var c in open)
            {
                sb.AppendLine($"- {c.Topic.Title()}");
            }

            sb.AppendLine();
        }
    }

    /// <summary>
    /// Takes a lazy sequence; the any flag detects an empty one without enumerating it twice.
    /// </summary>
    private static void AppendRequirementTable(StringBuilder sb, string heading, IEnumerable<Requirement> requirements)
    {
        sb.AppendLine($"## {heading}").AppendLine();
        sb.AppendLine("| ID | Requirement | Source |");
        sb.AppendLine("|----|-------------|--------|");

        var any = false;
        foreach (var req in requirements)
        {
            any = true;
            sb.AppendLine($"| {req.Id} | {EscapeCell(req.Text)} | {req.Source} |");
        }

        if (!any)
        {
            // A placeholder row keeps the three-column table well formed when there are no rows.
            sb.AppendLine("| _none_ | | |");
        }

        sb.AppendLine();
    }

    private static void AppendFrontmatter(
        StringBuilder sb,
        string title,
        Project project,
        IReadOnlyList<(string Key, string Value)> extra)
    {
        sb.AppendLine("---");
        sb.AppendLine($"title: {title}");
        sb.AppendLine($"project: {project.Slug}");
        // The date comes from the current UTC clock as yyyy-MM-dd, so the same input rendered on
        // different days gives different text.
        sb.AppendLine($"created: {DateTimeOffset.UtcNow:yyyy-MM-dd}");
        // Extra pairs follow the fixed keys in array order, and their values are written unquoted
        // and unescaped.
        foreach (var (key, value) in extra)
        {
            sb.AppendLine($"{key}: {value}");
        }
        sb.AppendLine("---").AppendLine();
    }

    /// <summary>
    /// Pipes are escaped so they do not split cells, and line breaks become spaces to keep the row
    /// on one line; "a|b\nc" becomes "a\|b c".
    /// </summary>
    private static string EscapeCell(string text) => text.Replace("|", "\\|").ReplaceLineEndings(" ").Trim();
}
