/*
 * Covers license registration on ProfileViewModel and the update check of UpdateClient, both
 * against StubServer. Registration normalises the typed key and shows the server's refusal, while
 * a malformed key is rejected locally before any request. Update checks offer a version only when
 * the channel's newest is above the current one.
 */
using AiManagerPipeline.App.ViewModels;
using AiManagerPipeline.Core.Auth;
using AiManagerPipeline.Core.Llm;
using AiManagerPipeline.Core.Settings;
using AiManagerPipeline.Core.Updates;
using AiManagerPipeline.Stubs;
using AiManagerPipeline.Tests.TestSupport;

namespace AiManagerPipeline.Tests.Licensing;

public sealed class LicensingTests
{
    [Fact]
    public async Task Register_normalizes_the_key_and_shows_the_servers_refusal()
    {
        var (app, baseUrl) = await StubServer.StartAsync();
        try
        {
            var (page, store) = NewPage(baseUrl);
            // Spaces, dashes and lowercase are mixed, and the key normalises to upper-case groups
            // of five joined by dashes: " amp abcde 12345-fghij67890 " becomes
            // AMP-ABCDE-12345-FGHIJ-67890.
            page.LicenseKey = " amp abcde 12345-fghij67890 ";

            page.RegisterLicenseCommand.Execute(null);
            // The command finishes in the background, so the test polls until the status leaves
            // "Activating".
            await Poll.Until(() => !page.LicenseStatus.StartsWith("Activating", StringComparison.Ordinal));

            Assert.Equal("AMP-ABCDE-12345-FGHIJ-67890", page.LicenseKey);
            Assert.StartsWith("License not activated: ", page.LicenseStatus);
            // A machine id is stored even though the server refused activation.
            Assert.False(string.IsNullOrEmpty(store.Load().MachineId));
        }
        finally
        {
            await app.DisposeAsync();
        }
    }

    [Theory]
    [InlineData("")]
    [InlineData("AMP-ÄBCDE-12345-FGHIJ-67890")]
    public void Register_rejects_a_malformed_key_before_any_call(string key)
    {
        // An unreachable server: the check must stop before it is asked.
        var (page, store) = NewPage("http://127.0.0.1:9");
        page.LicenseKey = key;

        // The status is asserted right after Execute, so the rejection has to happen before the
        // command's first await.
        page.RegisterLicenseCommand.Execute(null);

        Assert.Equal("That does not look like a valid license key.", page.LicenseStatus);
        // No machine id is stored, because the key never got past the local check.
        Assert.Null(store.Load().MachineId);
    }

    /// <summary>
    /// 1.2.0 is the newest stable version; "v1.10.0" with its prefix is still recognised as the
    /// newest; an unknown channel gets the server's 404. Without a server, the check reports no
    /// update and no message.
    /// </summary>
    [Theory]
    [InlineData(true, "beta", "1.2.0", "1.3.0-beta.1", null)]
    [InlineData(true, "stable", "1.2.0", null, "Version 1.2.0 is the newest on the stable channel.")]
    [InlineData(true, "stable", "v1.10.0", null, "Version v1.10.0 is the newest on the stable channel.")]
    [InlineData(true, "nightly", "1.0.0", null, "Update server returned 404.")]
    [InlineData(false, "stable", "1.0.0", null, null)]
    public async Task Update_check_offers_only_a_newer_version_on_the_channel(bool withServer, string channel, string current, string? expected, string? message)
    {
        var (app, baseUrl) = await StubServer.StartAsync();
        try
        {
            // An empty server URL stands for no update server configured.
            using var client = new UpdateClient(withServer ? baseUrl : string.Empty);

            var result = await client.CheckAsync(channel, current);

            Assert.Equal(expected is not null, result.UpdateAvailable);
            Assert.Equal(expected, result.Version);
            Assert.Equal(message, result.Message);
        }
        finally
        {
            await app.DisposeAsync();
        }
    }

    private static (ProfileViewModel Page, JsonSettingsStore Store) NewPage(string serverUrl)
    {
        // The settings file sits in its own GUID folder and is saved first, so store.Load works
        // from the start.
        var store = new JsonSettingsStore(Path.Combine(Path.GetTempPath(), "amp-lic-" + Guid.NewGuid().ToString("N"), "settings.json"));
        var settings = new AppSettings { LicenseServerUrl = serverUrl };
        store.Save(settings);
        // The authentication service keeps its tokens in memory, and the view model's callbacks
        // are no-ops.
        var auth = new AuthenticationService(new GitHubDeviceAuthClient("id"), new GitHubAccountClient(), new InMemoryTokenStore());
        return (new ProfileViewModel(store, settings, _ => { }, auth, () => { }), store);
    }
}
