using System.Text.Json;
using AiManagerPipeline.Core.Models;
using AiManagerPipeline.Core.Settings;

namespace AiManagerPipeline.Tests;

public sealed class SettingsTests
{
    private static string TempFile(string name)
    {
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return Path.Combine(folder, name);
    }

    [Fact]
    public void Settings_are_saved_loaded_and_moved_as_a_profile()
    {
        var store = new JsonSettingsStore(TempFile("settings.json"));
        var settings = store.Load();
        settings.JiraEmail = "pm@example.com";
        settings.MinAnswerWords = 8;
        settings.EnabledTopics = new HashSet<TopicBlock> { TopicBlock.Risks };
        store.Save(settings);

        var loaded = new JsonSettingsStore(store.FilePath).Load();
        Assert.Equal(("pm@example.com", 8), (loaded.JiraEmail, loaded.MinAnswerWords));
        Assert.Equal(new[] { TopicBlock.Risks }, loaded.EnabledTopics);

        var profile = TempFile("profile.json");
        var profiles = new SettingsProfileService();
        profiles.Export(loaded, profile);
        var imported = profiles.Import(profile);
        Assert.Equal(("pm@example.com", 8), (imported.JiraEmail, imported.MinAnswerWords));
    }

    [Theory]
    [InlineData("{\"format\":\"something-else\",\"settings\":{}}", typeof(InvalidDataException))]
    [InlineData("[1, 2, 3]", typeof(InvalidDataException))]
    [InlineData("this is not json", typeof(JsonException))]
    public void A_file_that_is_not_a_profile_is_rejected(string content, Type expected)
    {
        var path = TempFile("profile.json");
        File.WriteAllText(path, content);

        var error = Record.Exception(() => new SettingsProfileService().Import(path));

        Assert.IsAssignableFrom(expected, error);
    }
}
