/*
 * Seven kinds of value a flow field can take, text through list.
 */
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
