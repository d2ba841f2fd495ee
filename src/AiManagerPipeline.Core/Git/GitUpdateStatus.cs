/*
 * Git update outcomes: skipped, updated, dirty working tree, or failed.
 */
namespace AiManagerPipeline.Core.Git;

public enum GitUpdateStatus
{
    Skipped,

    Updated,

    DirtyWorkingTree,

    Failed,
}
