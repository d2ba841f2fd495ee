/*
 * Records the tokens one model used for a project operation, with its timestamp.
 */
namespace AiManagerPipeline.Core.Usage;

// 基础“账本”记录
public sealed record TokenUsageRecord(
    DateTimeOffset TimestampUtc,
    string Model,// 具体消耗token的模型
    int PromptTokens,//输入token，上下文预估token
    int CompletionTokens, //输出token
    string ProjectSlug,
    string Operation
)
{
    /// <summary>
    /// Computed on each read, e.g. 120 prompt tokens plus 30 completion tokens gives 150.
    /// </summary>
    public int TotalTokens => PromptTokens + CompletionTokens;
}
