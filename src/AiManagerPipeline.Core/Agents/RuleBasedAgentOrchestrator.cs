/*
 * Keys each injected agent by its Role, then runs the requested roles one after another in the
 * given order and collects every AgentResult; RunAll uses a fixed five-role order.
 */
using System.Collections.Generic;

namespace AiManagerPipeline.Core.Agents;

// The offline, deterministic orchestrator. It runs agents strictly by role — never more, never
// concurrently. An online, concurrent orchestrator can implement the same IAgentOrchestrator
// contract later without any caller changing.
public sealed class RuleBasedAgentOrchestrator : IAgentOrchestrator
{
    /// <summary>
    /// Analyzer runs first and Critic last; RunAll passes this array straight to Run.
    /// </summary>
    private static readonly AgentRole[] DefaultOrder =
    {
        AgentRole.Analyzer,
        AgentRole.Interview,
        AgentRole.Architect,
        AgentRole.Prd,
        AgentRole.Critic,
    };

    private readonly IReadOnlyDictionary<AgentRole, IAgent> _agents;

    public RuleBasedAgentOrchestrator()
        : this(new IAgent[]
        {
            new AnalyzerAgent(),
            new InterviewAgent(),
            new ArchitectAgent(),
            new PrdAgent(),
            new CriticAgent(),
        })
    {
    }

    public RuleBasedAgentOrchestrator(IReadOnlyList<IAgent> agents)
    {
        ArgumentNullException.ThrowIfNull(agents);
        // ToDictionary throws if two agents share a role, so each role maps to at most one agent.
        _agents = agents.ToDictionary(a => a.Role);
    }

    public IReadOnlyList<AgentResult> Run(AgentContext context, params AgentRole[] roles)
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(roles);

        var results = new List<AgentResult>(roles.Length);
        foreach (var role in roles)
        {
            // A role with no registered agent is skipped without any report; naming a role twice
            // runs its agent twice.
            if (_agents.TryGetValue(role, out var agent))
            {
                results.Add(agent.Run(context));
            }
        }

        return results;
    }

    public IReadOnlyList<AgentResult> RunAll(AgentContext context) => Run(context, DefaultOrder);
}
