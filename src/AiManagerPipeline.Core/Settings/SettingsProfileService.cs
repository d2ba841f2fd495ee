using System.Text.Json;
using System.Text.Json.Nodes;

namespace AiManagerPipeline.Core.Settings;

/// <summary>
/// Exports settings to a portable profile file and reads one back, to move a configuration
/// between machines. A profile is JSON with a <c>format</c> marker and the settings beside it.
/// </summary>
public sealed class SettingsProfileService
{
    private const string FormatMarker = "aimanagerpipeline-settings-profile";

    public void Export(AppSettings settings, string path)
    {
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        var profile = new JsonObject
        {
            ["format"] = FormatMarker,
            ["version"] = 1,
            ["settings"] = JsonSerializer.SerializeToNode(settings.Normalized(), JsonSettingsStore.JsonOptions)
        };
        File.WriteAllText(path, profile.ToJsonString(JsonSettingsStore.JsonOptions));
    }

    /// <summary>
    /// Throws <see cref="JsonException"/> for a file that is not JSON and
    /// <see cref="InvalidDataException"/> for JSON that is not a settings profile.
    /// </summary>
    public AppSettings Import(string path)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        var root = JsonNode.Parse(File.ReadAllText(path)) as JsonObject;
        if (root is null || (string?)root["format"] != FormatMarker || root["settings"] is not JsonObject body)
        {
            throw new InvalidDataException("The file is not a Voice-to-PRD settings profile.");
        }

        var settings = body.Deserialize<AppSettings>(JsonSettingsStore.JsonOptions)
            ?? throw new InvalidDataException("The profile holds no settings.");
        return settings.Normalized();
    }
}
