namespace AiManagerPipeline.Core.Files;

/// <summary>File writes that never leave half a file behind.</summary>
internal static class SafeFileOperations
{
    /// <summary>
    /// Writes the text to a temporary file beside the target first and then moves it over the
    /// target, so a failed write never leaves half a file.
    /// </summary>
    public static void WriteAllTextAtomic(string path, string text)
    {
        var temp = path + ".tmp";
        File.WriteAllText(temp, text);
        File.Move(temp, path, overwrite: true);
    }
}
