/*
 * Checks that SettingsProfileService.Import refuses a file that is no settings profile:
 * well-formed JSON with another format marker throws InvalidDataException, and text that is not
 * JSON throws JsonException.
 */
using System.Text.Json;
using AiManagerPipeline.Core.Settings;

namespace AiManagerPipeline.Tests;

public sealed class SettingsTests
{
    private static string TempFile(string name)
    {
        // Each call gets a fresh GUID-named folder, so parallel tests never share a file.
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return Path.Combine(folder, name);
    }

    [Theory]
    [InlineData("{\"format\":\"something-else\",\"settings\":{}}", typeof(InvalidDataException))]
    [InlineData("this is not json", typeof(JsonException))]
    public void A_file_that_is_not_a_profile_is_rejected(string content, Type expected)
    {
        var path = TempFile("profile.json");
        File.WriteAllText(path, content);

        var error = Record.Exception(() => new SettingsProfileService().Import(path));

        Assert.IsAssignableFrom(expected, error);
    }
}
