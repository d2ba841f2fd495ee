/*
 * Builds the PRD, risks, open-questions and architecture documents from a project, its
 * requirements, topic coverage, interview questions and answers. Each render method checks its
 * arguments and writes frontmatter with a fixed tag string. It appends its sections to one
 * StringBuilder, then hands it to Finish, which trims trailing whitespace and adds one newline.
 * Narrative sections come from AppendAnswer, which merges the answered questions of one topic
 * block, and requirement lists come from AppendRequirements. The class keeps no state, and the PRD
 * links to its sibling documents by relative file name, so renaming one of those files means
 * changing the links here.
 */
using System.Text;
using AiManagerPipeline.Core.Interview;
using AiManagerPipeline.Core.Models;

namespace AiManagerPipeline.Core.Markdown;

/// <summary>
/// Promotes the interview transcript into the full product documentation set
/// (PRD / Architecture / Risks / Open-Questions) so the pipeline's
/// final output reads like a real product, not just a questionnaire.
/// </summary>
public sealed class PrdDocumentGenerator
{
    /// <summary>Renders <c>prd.md</c> — the consolidated Product Requirements Document.</summary>
    public string RenderPrd(
        Project project,
        Transcript transcript,
        IReadOnlyList<Requirement> requirements,
        IReadOnlyList<TopicCoverage> coverage,
        IReadOnlyList<InterviewQuestion> questions,
        IReadOnlyDictionary<string, InterviewAnswer>? answers = null)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(transcript);
        ArgumentNullException.ThrowIfNull(requirements);
        ArgumentNullException.ThrowIfNull(coverage);
        ArgumentNullException.ThrowIfNull(questions);

        var sb = new StringBuilder();
        // Tags are passed as a ready-made bracketed string rather than a key/value list.
        AppendFrontmatter(sb, "PRD", project, "[prd]");
        sb.AppendLine($"# Product Requirements Document — {project.Name}").AppendLine();

        sb.AppendLine("## 1. Vision & Problem").AppendLine();
        sb.AppendLine(string.IsNullOrWhiteSpace(project.Description) ? "_TBD_" : project.Description.Trim()).AppendLine();

        // Sections keep a fixed numbered order; each answer-based section shows _TBD_ when its
        // topic has no usable answer.
        AppendAnswer(sb, "## 2. Target Audience", questions, answers, TopicBlock.TargetAudience);
        AppendAnswer(sb, "## 3. Goals & Non-Goals", questions, answers, TopicBlock.GoalsAndNonGoals);

        sb.AppendLine("## 4. Functional Requirements").AppendLine();
        // The label only appears in the empty placeholder, e.g. "_No FR captured yet._".
        AppendRequirements(sb, requirements.Where(r => r.Kind == RequirementKind.Functional), "FR");

        sb.AppendLine("## 5. Non-Functional Requirements").AppendLine();
        AppendRequirements(sb, requirements.Where(r => r.Kind == RequirementKind.NonFunctional), "NFR");

        AppendAnswer(sb, "## 6. MVP Scope", questions, answers, TopicBlock.MvpScope);
        AppendAnswer(sb, "## 7. Roadmap", questions, answers, TopicBlock.Roadmap);

        sb.AppendLine("## 8. Coverage Summary").AppendLine();
        // An empty assessment gets a placeholder instead of "0/0"; otherwise 3 covered of 10 gives
        // "3/10 topics covered.".
        var covered = coverage.Count(c => c.IsCovered);
        sb.AppendLine(coverage.Count == 0 ? "_No coverage assessment available._" : $"{covered}/{coverage.Count} topics covered.").AppendLine();

        sb.AppendLine("## 9. References").AppendLine();
        sb.AppendLine("- [`requirements.md`](./requirements.md)");
        sb.AppendLine("- [`interview.md`](./interview.md)");
        sb.AppendLine("- [`architecture.md`](./architecture.md)");
        sb.AppendLine("- [`risks.md`](./risks.md)");
        sb.AppendLine("- [`open-questions.md`](./open-questions.md)");

        return Finish(sb);
    }

    /// <summary>Renders <c>risks.md</c> — under-specified topics and contradictory answers.</summary>
    public string RenderRisks(
        Project project,
        IReadOnlyList<TopicCoverage> coverage,
        IReadOnlyList<AnswerConfidence> confidences)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(coverage);
        ArgumentNullException.ThrowIfNull(confidences);

        var sb = new StringBuilder();
        AppendFrontmatter(sb, "Risks", project, "[risks]");
        sb.AppendLine("# Risks & Assumptions").AppendLine();

        // Risks come from two sources, uncovered topics and answers flagged as contradictory, and
        // each keeps its input order.
        var openTopics = coverage.Where(c => !c.IsCovered).ToList();
        var contradictory = confidences.Where(c => c.HasContradiction).ToList();

        // The single "no risks" line appears only when both lists are empty; otherwise each
        // non-empty section is written.
        if (openTopics.Count == 0 && contradictory.Count == 0)
        {
            sb.AppendLine("_No open risks detected — all topics are covered and answers are consistent._");
            return Finish(sb);
        }

        if (openTopics.Count > 0)
        {
            sb.AppendLine("## Under-specified Areas").AppendLine();
            foreach (var c in openTopics)
            {
                sb.AppendLine($"- **{c.Topic.Title()}** is not sufficiently covered (risk of rework).");
            }

            sb.AppendLine();
        }

        if (contradictory.Count > 0)
        {
            sb.AppendLine("## Contradictions").AppendLine();
            foreach (var c in contradictory)
            {
                // Contradictions name only the question Id, so a reader must look the question up
                // in interview.md.
                sb.AppendLine($"- Answer to **{c.QuestionId}** appears self-contradictory — confirm intent.");
            }

            sb.AppendLine();
        }

        return Finish(sb);
    }

    /// <summary>Renders <c>open-questions.md</c> — unresolved topics, grouped by priority with rationale.</summary>
    public string RenderOpenQuestions(Project project, IReadOnlyList<PrioritizedQuestion> openQuestions)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(openQuestions);

        var sb = new StringBuilder();
        AppendFrontmatter(sb, "Open Questions", project, "[open-questions]");
        sb.AppendLine("# Open Questions").AppendLine();

        if (openQuestions.Count == 0)
        {
            sb.AppendLine("_No open questions — the interview is complete._");
            return Finish(sb);
        }

        // Groups are ordered by the priority's numeric enum value, lowest first, and the heading
        // shows the enum name; inside a group, input order is kept.
        foreach (var group in openQuestions.GroupBy(q => q.Priority).OrderBy(g => (int)g.Key))
        {
            sb.AppendLine($"## {group.Key}").AppendLine();
            foreach (var q in group)
            {
                sb.AppendLine($"- **{q.Question.Id}** ({q.Question.TopicBlock.Title()}): {q.Question.Text}");
                // The reason is written as a nested italic bullet under its question.
                sb.AppendLine($"  - _{q.Reason}_");
            }

            sb.AppendLine();
        }

        return Finish(sb);
    }

    /// <summary>Renders <c>architecture.md</c> — a first-cut technical overview feeding the downstream agents.</summary>
    public string RenderArchitecture(
        Project project,
        Transcript transcript,
        IReadOnlyList<Requirement> requirements,
        IReadOnlyList<InterviewQuestion> questions,
        IReadOnlyDictionary<string, InterviewAnswer>? answers = null)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(transcript);
        ArgumentNullException.ThrowIfNull(requirements);
        ArgumentNullException.ThrowIfNull(questions);

        var sb = new StringBuilder();
        AppendFrontmatter(sb, "Architecture", project, "[architecture]");
        sb.AppendLine($"# Architecture — {project.Name}").AppendLine();

        AppendAnswer(sb, "## Technology & Constraints", questions, answers, TopicBlock.TechAndArchitecture);
        AppendAnswer(sb, "## Data & Privacy", questions, answers, TopicBlock.DataAndPrivacy);

        sb.AppendLine("## Non-Functional Drivers").AppendLine();
        // ToList lets the empty check and the loop share one evaluation of the filter.
        var nfr = requirements.Where(r => r.Kind == RequirementKind.NonFunctional).ToList();
        if (nfr.Count == 0)
        {
            sb.AppendLine("_No non-functional requirements captured yet._").AppendLine();
        }
        else
        {
            foreach (var req in nfr)
            {
                sb.AppendLine($"- **{req.Id}**: {req.Text}");
            }

            sb.AppendLine();
        }

        // The component list is fixed text and does not depend on any input.
        sb.AppendLine("## Proposed Components").AppendLine();
        sb.AppendLine("_First-cut, to be refined by the Architect agent:_").AppendLine();
        sb.AppendLine("- UI layer (WPF/MVVM)");
        sb.AppendLine("- Application services / workflow engine");
        sb.AppendLine("- Domain model (requirements, interview, scoring)");
        sb.AppendLine("- Storage (Markdown files + SQLite index)");

        return Finish(sb);
    }

    /// <summary>
    /// Writes the heading, then merges the trimmed, non-blank answers to that block's questions
    /// into one paragraph in question order; answers "Teachers " and "Students" give "Teachers
    /// Students", and a null dictionary or no matches gives _TBD_.
    /// </summary>
    private static void AppendAnswer(
        StringBuilder sb,
        string heading,
        IReadOnlyList<InterviewQuestion> questions,
        IReadOnlyDictionary<string, InterviewAnswer>? answers,
        TopicBlock block)
    {
        sb.AppendLine(heading).AppendLine();
        var answerTexts = new List<string>();

        if (answers is not null)
        {
            foreach (var q in questions.Where(q => q.TopicBlock == block))
            {
                if (answers.TryGetValue(q.Id, out var answer) && !string.IsNullOrWhiteSpace(answer.Text))
                {
                    answerTexts.Add(answer.Text.Trim());
                }
            }
        }

        sb.AppendLine(answerTexts.Count == 0 ? "_TBD_" : string.Join(" ", answerTexts)).AppendLine();
    }

    /// <summary>
    /// The any flag detects an empty filtered sequence in the same pass that writes the bullets.
    /// </summary>
    private static void AppendRequirements(StringBuilder sb, IEnumerable<Requirement> requirements, string label)
    {
        var any = false;
        foreach (var req in requirements)
        {
            any = true;
            sb.AppendLine($"- **{req.Id}**: {req.Text}");
        }

        if (!any)
        {
            sb.AppendLine($"_No {label} captured yet._");
        }

        sb.AppendLine();
    }

    /// <summary>
    /// Same layout as the frontmatter in MarkdownGenerator, but with one tags line; the date comes
    /// from the UTC clock, so output changes between days.
    /// </summary>
    internal static void AppendFrontmatter(StringBuilder sb, string title, Project project, string tags)
    {
        sb.AppendLine("---");
        sb.AppendLine($"title: {title}");
        sb.AppendLine($"project: {project.Slug}");
        sb.AppendLine($"created: {DateTimeOffset.UtcNow:yyyy-MM-dd}");
        sb.AppendLine($"tags: {tags}");
        sb.AppendLine("---").AppendLine();
    }

    /// <summary>
    /// Every document ends in exactly one newline, with no trailing blank lines.
    /// </summary>
    private static string Finish(StringBuilder sb) => sb.ToString().TrimEnd() + "\n";
}
