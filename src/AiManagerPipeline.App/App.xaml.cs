/*
 * Builds the app's objects at startup. It loads settings, applies the saved theme, and sets up
 * GitHub device sign-in with a token store kept next to the settings file. It then shows the main
 * window, bound to a shell view model that gets the settings store, the auth service and the WPF
 * dispatcher, clipboard and file picker.
 */
using System.IO;
using System.Windows;
using AiManagerPipeline.App.Platform;
using AiManagerPipeline.App.ViewModels;
using AiManagerPipeline.Core.Auth;
using AiManagerPipeline.Core.Llm;
using AiManagerPipeline.Core.Settings;

namespace AiManagerPipeline.App {
    
    public partial class App : Application {
        
        protected override void OnStartup(StartupEventArgs e) {
            base.OnStartup(e);
            
            var settingsStore = new JsonSettingsStore();
            AppSettings settings = settingsStore.Load();
            WpfThemeService.Attach(this, settings.Theme);
            
            var deviceAuthClient = new GitHubDeviceAuthClient(GitHubOAuthConfig.ResolveClientId(settings.GitHubClientId));
            var accountClient = new GitHubAccountClient();
            // The session file goes in the settings file's folder; when that path has no directory
            // part, the default session path is used instead.
            string sessionDirectory = Path.GetDirectoryName(settingsStore.FilePath) ?? DpapiTokenStore.DefaultSessionPath();
            ISecureTokenStore tokenStore = SecureTokenStoreFactory.Create(Path.Combine(sessionDirectory, "session.bin"));
            var authService = new AuthenticationService(deviceAuthClient, accountClient, tokenStore);
            
            var mainWindow = new MainWindow {
                DataContext = new ShellViewModel(
                    settingsStore,
                    authService,
                    new WpfUiDispatcher(),
                    new WpfClipboardService(),
                    new WpfFilePicker())
            };
            mainWindow.Show();
        }
    }
}
