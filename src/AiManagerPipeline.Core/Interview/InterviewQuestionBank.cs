using AiManagerPipeline.Core.Models;

namespace AiManagerPipeline.Core.Interview;

/// <summary>
/// The per-block question bank: deterministic, stable, precise questions about
/// product decisions. Adaptivity only chooses WHICH questions are asked and in
/// what order — not how they are phrased. No AI.
/// </summary>
public static class InterviewQuestionBank
{
    /// <summary>The preset, complete question set of a block (empty if none). Stable ids.</summary>
    public static IReadOnlyList<InterviewQuestion> QuestionsFor(TopicBlock block)
    {
        // Blocks missing from the bank produce no questions rather than an error.
        if (!Bank.TryGetValue(block, out var texts))
        {
            return Array.Empty<InterviewQuestion>();
        }
        // Ids are "<slug>-<1-based index>", e.g. GoalsAndNonGoals gives "goals-and-non-goals-1"
        // and "-2"; reordering or inserting texts shifts the ids of stored answers.
        var slug = Slugify(block.ToString());
        var questions = new List<InterviewQuestion>(texts.Length);
        for (var i = 0; i < texts.Length; i++)
        {
            questions.Add(new InterviewQuestion
            {
                Id = $"{slug}-{i + 1}",
                TopicBlock = block,
                Text = texts[i]
            });
        }
        return questions;
    }

    /// <summary>The stable slug used as a prefix of all question ids of a block.</summary>
    public static string SlugFor(TopicBlock block) => Slugify(block.ToString());

    /// <summary>
    /// Each uppercase letter becomes "-" plus its lower-case form and the leading dash is trimmed,
    /// e.g. MvpScope becomes "mvp-scope".
    /// </summary>
    private static string Slugify(string value) =>
        string.Concat(value.Select(c => char.IsUpper(c) ? "-" + char.ToLowerInvariant(c) : c.ToString())).Trim('-');

    /// <summary>
    /// Array order defines the question ids, so new questions belong at the end of a block.
    /// </summary>
    private static readonly IReadOnlyDictionary<TopicBlock, string[]> Bank =
        new Dictionary<TopicBlock, string[]>
        {
            [TopicBlock.ProblemAndVision] = new[]
            {
                "What problem does this product solve, and what is the long-term vision?"
            },
            [TopicBlock.TargetAudience] = new[]
            {
                "Who are the primary users and what are their key needs?"
            },
            [TopicBlock.GoalsAndNonGoals] = new[]
            {
                "What are the main goals for this project?",
                "What is explicitly out of scope (non-goals)?"
            },
            [TopicBlock.FunctionalRequirements] = new[]
            {
                "What are the core features the system must provide?"
            },
            [TopicBlock.NonFunctionalRequirements] = new[]
            {
                "Are there performance, security, or usability constraints to consider?"
            },
            [TopicBlock.DataAndPrivacy] = new[]
            {
                "What data is processed and are there privacy or compliance requirements?"
            },
            [TopicBlock.TechAndArchitecture] = new[]
            {
                "Are there preferred technologies, platforms, or architectural constraints?"
            },
            [TopicBlock.Risks] = new[]
            {
                "What are the biggest risks or open assumptions?"
            },
            [TopicBlock.MvpScope] = new[]
            {
                "What is the minimum set of features for a first usable version (MVP)?"
            },
            [TopicBlock.Roadmap] = new[]
            {
                "What comes after the MVP — what does the roadmap look like?"
            }
        };
}
