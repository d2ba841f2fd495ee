using System.Text.Json;
using System.Text.Json.Serialization;
using AiManagerPipeline.Core.Files;
using AiManagerPipeline.Core.Platform;

namespace AiManagerPipeline.Core.Settings;

/// <summary>
/// Keeps <see cref="AppSettings"/> in one JSON file, by default <see cref="AppPaths.SettingsFile"/>.
/// A missing or unreadable file loads as defaults, so a first launch or a damaged file never stops
/// the app.
/// </summary>
public sealed class JsonSettingsStore : ISettingsStore
{
    /// <summary>Enums are written by name, so reordering an enum does not change stored values.</summary>
    internal static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() }
    };

    public JsonSettingsStore()
        : this(AppPaths.SettingsFile)
    {
    }

    public JsonSettingsStore(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            throw new ArgumentException("Settings file path must be provided.", nameof(filePath));
        }

        FilePath = Path.GetFullPath(filePath);
    }

    public string FilePath { get; }

    public AppSettings Load()
    {
        try
        {
            if (File.Exists(FilePath))
            {
                var loaded = JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(FilePath), JsonOptions);
                if (loaded is not null)
                {
                    return loaded.Normalized();
                }
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            // Unreadable or damaged: fall through to defaults.
        }

        return new AppSettings().Normalized();
    }

    public void Save(AppSettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        SafeFileOperations.WriteAllTextAtomic(FilePath, JsonSerializer.Serialize(settings, JsonOptions));
    }
}
