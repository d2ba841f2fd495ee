using AiManagerPipeline.App.Platform;
using AiManagerPipeline.App.ViewModels;
using AiManagerPipeline.Core.Auth;
using AiManagerPipeline.Core.Llm;
using AiManagerPipeline.Core.Settings;

namespace AiManagerPipeline.Tests;

/// <summary>
/// The shell as App.xaml.cs builds it, over a settings file and workspace in a temp folder of its
/// own; without an authentication service a stored session signs it in. Deleted on dispose.
/// </summary>
internal sealed class ShellHost : IDisposable
{
    public ShellHost(AuthenticationService? auth = null, bool tutorialCompleted = true, Action<AppSettings>? configure = null)
    {
        Root = Path.Combine(Path.GetTempPath(), "amp-shell-" + Guid.NewGuid().ToString("N"));
        Store = new JsonSettingsStore(Path.Combine(Root, "settings", "settings.json"));
        var settings = Store.Load();
        settings.WorkspacePath = Workspace;
        settings.TutorialCompleted = tutorialCompleted;
        configure?.Invoke(settings);
        Store.Save(settings);
        if (auth is null)
        {
            var tokens = new InMemoryTokenStore();
            tokens.Save(new GitHubSession("octocat", 1, "repo read:user", "gho_stored", DateTimeOffset.UtcNow));
            auth = new AuthenticationService(new GitHubDeviceAuthClient("test-client"), new GitHubAccountClient(), tokens);
        }

        Auth = auth;
        Shell = new ShellViewModel(Store, Auth, InlineUiDispatcher.Instance, NullClipboardService.Instance, Picker);
    }

    public string Root { get; }

    public string Workspace => Path.Combine(Root, "workspace");

    public JsonSettingsStore Store { get; }

    public AuthenticationService Auth { get; }

    public TestFilePicker Picker { get; } = new();

    public ShellViewModel Shell { get; }

    public void Dispose()
    {
        Auth.Dispose();
        if (Directory.Exists(Root))
        {
            Directory.Delete(Root, recursive: true);
        }
    }
}

/// <summary>A file picker that answers every dialog with the path a test set (null cancels).</summary>
internal sealed class TestFilePicker : IFilePicker
{
    public string? Path { get; set; }

    public Task<string?> PickSaveFileAsync(string title, string suggestedFileName, params FilePickerFilter[] filters) => Task.FromResult(Path);

    public Task<string?> PickOpenFileAsync(string title, params FilePickerFilter[] filters) => Task.FromResult(Path);
}
