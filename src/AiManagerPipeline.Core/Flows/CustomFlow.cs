using System.Collections.Generic;
using System.Text.Json;
using AiManagerPipeline.Core.Projects;

namespace AiManagerPipeline.Core.Flows;

public enum FlowFieldType
{
    Text,
    LongText,
    Number,
    Date,
    Bool,
    Choice,
    List,
}

/// <summary>
/// Draft is the zero value, so an unset status reads as Draft.
/// </summary>
public enum FlowInstanceStatus
{
    Draft,
    Reviewed,
    Exported,
}
