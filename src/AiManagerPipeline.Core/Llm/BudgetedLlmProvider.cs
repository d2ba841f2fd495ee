/*
 * Each completion first estimates the prompt's tokens and asks the budget to judge that estimate.
 * On any verdict other than within-budget, the LimitReached event fires and the configured action
 * decides what happens: return a fixed refusal, route to the downgrade provider, or carry on to
 * the inner provider. Whichever provider actually runs goes through MeteredAsync, which records
 * usage and adds it to the budget's run total. Later Evaluate calls therefore see the spend from
 * earlier calls.
 */
using AiManagerPipeline.Core.Settings;
using AiManagerPipeline.Core.Usage;

namespace AiManagerPipeline.Core.Llm;

/// <summary>
/// Wraps the active provider chain with the user's token budget: every call is
/// estimated + recorded to the token-usage meter, and when a limit is reached the
/// configured <see cref="TokenLimitAction"/> applies (block / downgrade / warn).
/// </summary>
public sealed class BudgetedLlmProvider : ILlmProvider
{
    private readonly ILlmProvider _inner;
    private readonly ILlmProvider _downgrade;
    private readonly UsageBudget _budget;
    private readonly ITokenUsageMeter _meter;
    private readonly TokenLimitAction _onLimit;
    private readonly string _operation;
    private readonly string? _projectSlug;
    private readonly Func<DateTimeOffset> _clock;

    /// <summary>Raised when a call hits the limit, so the host can warn the user (e.g. a UI toast).</summary>
    public event EventHandler<TokenLimitReachedEventArgs>? LimitReached;

    public BudgetedLlmProvider(
        ILlmProvider inner,
        UsageBudget budget,
        ITokenUsageMeter meter,
        TokenLimitAction onLimit,
        string operation,
        string? projectSlug = null,
        ILlmProvider? downgradeProvider = null,
        Func<DateTimeOffset>? clock = null)
    {
        _inner = inner ?? throw new ArgumentNullException(nameof(inner));
        _budget = budget ?? throw new ArgumentNullException(nameof(budget));
        _meter = meter ?? throw new ArgumentNullException(nameof(meter));
        _onLimit = onLimit;
        // A blank or whitespace operation is recorded under "llm".
        _operation = string.IsNullOrWhiteSpace(operation) ? "llm" : operation;
        _projectSlug = projectSlug;
        // Without a supplied downgrade, the echo provider is used; it always reports available, so
        // IsAvailable below is then always true.
        _downgrade = downgradeProvider ?? new EchoLlmProvider();
        // The injectable clock only stamps usage records; it plays no part in budget evaluation.
        _clock = clock ?? (() => DateTimeOffset.UtcNow);
    }

    public string Name => "budgeted(" + _inner.Name + ")";

    public bool IsAvailable => _inner.IsAvailable || _downgrade.IsAvailable;

    public async Task<LlmResult> CompleteAsync(IReadOnlyList<LlmMessage> messages, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(messages);

        var estimated = TokenEstimator.EstimatePrompt(messages);
        // Only the prompt estimate is judged here, so a reply that pushes spend past the limit is
        // not caught until the next call.
        var verdict = _budget.Evaluate(estimated);

        if (verdict != BudgetVerdict.WithinBudget)
        {
            switch (_onLimit)
            {
                case TokenLimitAction.Block:
                    RaiseLimit(verdict, TokenLimitAction.Block);
                    // No provider is called on this path, so nothing is recorded to the meter or
                    // added to run spend.
                    return new LlmResult("[budget] Token limit reached — request blocked to stay within your configured budget.", Name, true, 0, 0, "blocked");

                case TokenLimitAction.Downgrade:
                    RaiseLimit(verdict, TokenLimitAction.Downgrade);
                    return await MeteredAsync(_downgrade, messages, cancellationToken).ConfigureAwait(false);

                case TokenLimitAction.Warn:
                // An undefined enum value falls through to the warn path and still calls the inner
                // provider.
                default:
                    RaiseLimit(verdict, TokenLimitAction.Warn);
                    break; // still call the full provider
            }
        }

        return await MeteredAsync(_inner, messages, cancellationToken).ConfigureAwait(false);
    }

    private async Task<LlmResult> MeteredAsync(ILlmProvider provider, IReadOnlyList<LlmMessage> messages, CancellationToken cancellationToken)
    {
        var result = await provider.CompleteAsync(messages, cancellationToken).ConfigureAwait(false);

        // The API reported exact usage; otherwise fall back to the estimate.
        var promptTokens = result.PromptTokens > 0 ? result.PromptTokens : TokenEstimator.EstimatePrompt(messages);
        // A reported count of zero is treated as unreported; for example, PromptTokens 0 makes the
        // prompt estimate be recorded instead.
        var completionTokens = result.CompletionTokens > 0 ? result.CompletionTokens : TokenEstimator.Estimate(result.Content);
        var model = string.IsNullOrWhiteSpace(result.Model) ? provider.Name : result.Model;

        _meter.Record(new TokenUsageRecord(_clock(), model, promptTokens, completionTokens, _projectSlug, _operation));
        // With 120 prompt and 30 completion tokens, run spend grows by 150.
        _budget.AddRunSpend(promptTokens + completionTokens);

        return result;
    }

    /// <summary>
    /// SpentThisRun is read before the current call is metered, so the event's figure excludes this
    /// call's tokens.
    /// </summary>
    private void RaiseLimit(BudgetVerdict verdict, TokenLimitAction action)
        => LimitReached?.Invoke(this, new TokenLimitReachedEventArgs(verdict, action, _budget.SpentThisRun));
}

/// <summary>Raised when a call crosses the token limit, so the host can warn the user.</summary>
public sealed class TokenLimitReachedEventArgs : EventArgs
{
    public TokenLimitReachedEventArgs(BudgetVerdict verdict, TokenLimitAction actionTaken, int spentThisRun)
    {
        Verdict = verdict;
        ActionTaken = actionTaken;
        SpentThisRun = spentThisRun;
    }

    public BudgetVerdict Verdict { get; }
    public TokenLimitAction ActionTaken { get; }
    public int SpentThisRun { get; }
}
