using AiManagerPipeline.Core;
using AiManagerPipeline.Core.Settings;

namespace AiManagerPipeline.Tests;

/// <summary>A workspace folder of its own for one test, with the workflow over it; deleted on dispose.</summary>
internal sealed class TempWorkspace : IDisposable
{
    public TempWorkspace()
    {
        Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "amp-ws-" + Guid.NewGuid().ToString("N"));
        Workflow = new ProjectWorkflowService(new AppSettings { WorkspacePath = Path });
    }

    public string Path { get; }

    public ProjectWorkflowService Workflow { get; }

    /// <summary>A new folder inside the workspace's temp area, e.g. for a repository.</summary>
    public string Folder(string name) => Directory.CreateDirectory(System.IO.Path.Combine(Path + "-extra", name)).FullName;

    public void Dispose()
    {
        foreach (var folder in new[] { Path, Path + "-extra" }.Where(Directory.Exists))
        {
            // Git marks its objects read-only, which Windows refuses to delete.
            foreach (var file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
            {
                File.SetAttributes(file, FileAttributes.Normal);
            }

            Directory.Delete(folder, recursive: true);
        }
    }
}
