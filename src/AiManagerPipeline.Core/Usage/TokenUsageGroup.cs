namespace AiManagerPipeline.Core.Usage;

// 统计报表用的数据结构，把表转换成可视化的时候用
public sealed record TokenUsageGroup(
    string Key,
    int TotalTokens
);
