/*
 * Runs a program with arguments synchronously, returning a ProcessRunResult; cancellable by token.
 */
using System.Threading;

namespace AiManagerPipeline.Core.Llm;

public interface IProcessRunner
{
    ProcessRunResult Run(string fileName, string arguments, CancellationToken cancellationToken = default);
}
