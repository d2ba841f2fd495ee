namespace AiManagerPipeline.Core.Git;

/// <summary>Outcome of one repository update, with the branch it concerned and why.</summary>
public sealed record GitUpdateResult(GitUpdateStatus Status, string Branch, string Message);
