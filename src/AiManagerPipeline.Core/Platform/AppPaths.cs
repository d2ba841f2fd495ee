namespace AiManagerPipeline.Core.Platform;

/// <summary>
/// Per-user locations of the application's own files: settings and the sign-in session live in
/// the user's application-data folder; projects live in the workspace the settings name.
/// </summary>
public static class AppPaths
{
    /// <summary>The application's folder under the user's application data.</summary>
    public static string AppDataDirectory =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AiManagerPipeline");

    /// <summary>The settings file read and written by the JSON settings store.</summary>
    public static string SettingsFile => Path.Combine(AppDataDirectory, "settings.json");

    /// <summary>The encrypted GitHub session, beside the settings file.</summary>
    public static string SessionFile => Path.Combine(AppDataDirectory, "session.bin");

    /// <summary>
    /// The SQLite knowledge-base index of a workspace. The Dashboard, the project workflow and the
    /// LLM token meter all open this one file.
    /// </summary>
    public static string IndexFile(string workspacePath) => Path.Combine(workspacePath, "knowledge-base.db");

    /// <summary>The workspace used until the user picks another one.</summary>
    public static string DefaultWorkspace =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "AiManagerPipeline");
}
