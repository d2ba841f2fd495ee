namespace AiManagerPipeline.Core.Models;

/// <summary>Helpers for <see cref="TopicBlock"/>.</summary>
public static class TopicBlockExtensions
{
    /// <summary>Human-readable label for a topic block.</summary>
    public static string Title(this TopicBlock block) => block switch
    {
        TopicBlock.ProblemAndVision => "Problem & Vision",
        TopicBlock.TargetAudience => "Target Audience",
        TopicBlock.GoalsAndNonGoals => "Goals / Non-Goals",
        TopicBlock.FunctionalRequirements => "Functional Requirements",
        TopicBlock.NonFunctionalRequirements => "Non-Functional Requirements",
        TopicBlock.DataAndPrivacy => "Data & Privacy",
        TopicBlock.TechAndArchitecture => "Tech & Architecture",
        TopicBlock.Risks => "Risks",
        TopicBlock.MvpScope => "MVP Scope",
        TopicBlock.Roadmap => "Roadmap",
        _ => block.ToString()
    };
}
