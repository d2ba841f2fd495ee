using System.Data.Common;
using System.Text.Json;
using Microsoft.Data.Sqlite;

namespace AiManagerPipeline.Core.Settings;

/// <summary>
/// Offline is the zero value, so an unset provider kind reads as Offline.
/// </summary>
public enum LlmProviderKind
{
    Offline,
    GitHubModels,
}

public enum ModelSelectionMode
{
    Auto,
    Preferred,
    Manual,
}
