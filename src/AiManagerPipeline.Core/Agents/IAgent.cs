using System.Collections.Generic;

namespace AiManagerPipeline.Core.Agents;

/// <summary>
/// Roles key the orchestrator's agent map, so one orchestrator holds at most one agent per role.
/// </summary>
public enum AgentRole
{
    Analyzer,
    Interview,
    Architect,
    Prd,
    Critic,
}

// One well-defined responsibility. Agents read the shared project folder (through AgentContext)
// and return a result; they never write to each other directly or coordinate concurrently.
public interface IAgent
{
    AgentRole Role { get; }

    /// <summary>
    /// Every shown agent throws ArgumentNullException on a null context.
    /// </summary>
    AgentResult Run(AgentContext context);
}

// Runs agents by role, never by direct agent-to-agent messaging. This is the seam where a future
// online, concurrent orchestrator can replace RuleBasedAgentOrchestrator without changing any
// caller.
public interface IAgentOrchestrator
{
    IReadOnlyList<AgentResult> Run(AgentContext context, params AgentRole[] roles);

    IReadOnlyList<AgentResult> RunAll(AgentContext context);
}
