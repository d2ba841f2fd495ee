using AiManagerPipeline.Core.Models;

namespace AiManagerPipeline.Core.Transcripts;

/// <summary>
/// Shared keyword -> <see cref="TopicBlock"/> mapping, used by transcript parsing.
/// Keywords are matched as simple substrings (case-insensitively) — no heavy NLP.
/// </summary>
public static class TopicKeywords
{
    /// <summary>Read-only mapping from each <see cref="TopicBlock"/> to the phrases that imply it.</summary>
    public static IReadOnlyDictionary<TopicBlock, IReadOnlyList<string>> Map { get; } =
        new Dictionary<TopicBlock, IReadOnlyList<string>>
        {
            [TopicBlock.ProblemAndVision] = new[]
            {
                "problem", "vision", "goal of", "we want to", "the idea", "purpose",
                "problemstellung", "ziel ist", "idee", "vision"
            },
            [TopicBlock.TargetAudience] = new[]
            {
                "user", "users", "customer", "audience", "persona", "target group",
                "nutzer", "kunde", "zielgruppe", "anwender"
            },
            [TopicBlock.GoalsAndNonGoals] = new[]
            {
                "goal", "objective", "non-goal", "out of scope", "success criteria",
                "ziel", "nicht-ziel", "erfolgskriterium"
            },
            [TopicBlock.FunctionalRequirements] = new[]
            {
                "must be able to", "should be able to", "feature", "the system shall", "requirement",
                "funktion", "anforderung", "soll können", "muss können"
            },
            [TopicBlock.NonFunctionalRequirements] = new[]
            {
                "performance", "scalab", "availab", "reliab", "usab", "secur", "fast", "latency",
                "response time", "performanz", "verfügbar", "sicher"
            },
            [TopicBlock.DataAndPrivacy] = new[]
            {
                "data", "privacy", "gdpr", "personal information", "storage", "database",
                "daten", "datenschutz", "dsgvo", "speicher"
            },
            [TopicBlock.TechAndArchitecture] = new[]
            {
                "architecture", "api", "framework", "database", "stack", "microservice", "backend", "frontend",
                "technologie", "architektur", "schnittstelle"
            },
            [TopicBlock.Risks] = new[]
            {
                "risk", "concern", "challenge", "blocker", "threat", "assumption",
                "risiko", "gefahr", "herausforderung", "annahme"
            },
            [TopicBlock.MvpScope] = new[]
            {
                "mvp", "minimum viable", "first version", "phase 1", "initial release", "erste version", "minimalversion"
            },
            [TopicBlock.Roadmap] = new[]
            {
                "roadmap", "milestone", "later phase", "future", "timeline", "next step", "meilenstein",
                "zeitplan", "später", "zukunft"
            }
        };
}
