namespace AiManagerPipeline.Core.Telemetry;

// The standard event names. Kept as constants rather than an enum so arbitrary new events can
// still be tracked without a core-library change.
public static class TelemetryEvents
{
    /// <summary>
    /// nameof makes each value equal its member name, so renaming a constant changes the event
    /// string written.
    /// </summary>
    public const string InterviewStarted = nameof(InterviewStarted);
    public const string QuestionAsked = nameof(QuestionAsked);
    public const string AnswerReceived = nameof(AnswerReceived);
    public const string ContextUpdated = nameof(ContextUpdated);
    public const string PRDGenerated = nameof(PRDGenerated);
}
