using AiManagerPipeline.Core.Settings;

namespace AiManagerPipeline.Tests;

public sealed class SmokeTests
{
    [Fact]
    public void Settings_round_trip_through_the_json_store()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "settings.json");
        var store = new JsonSettingsStore(path);
        var settings = store.Load();
        settings.JiraEmail = "pm@example.com";
        store.Save(settings);
        Assert.Equal("pm@example.com", new JsonSettingsStore(path).Load().JiraEmail);
    }
}
