using AiManagerPipeline.Core.Models;

namespace AiManagerPipeline.Core.Requirements;

// SKELETON: filled in by issue 3.
public sealed class RequirementExtractor
{
    public IReadOnlyList<Requirement> Extract(Transcript transcript) => throw new NotImplementedException();
}
