/*
 * A requirement is classed as either functional or non-functional.
 */
namespace AiManagerPipeline.Core.Models;

public enum RequirementKind
{
    Functional,
    NonFunctional,
}
