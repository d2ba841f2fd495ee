namespace AiManagerPipeline.App.Platform;

/// <summary>One entry of a file dialog's type list, e.g. ("JSON profile", "*.json").</summary>
public sealed record FilePickerFilter(string Name, string Pattern);
