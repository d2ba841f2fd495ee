/*
 * Drives the Projects page view model of a ShellHost shell through its commands and checks the
 * StatusMessage each leaves. The theory pairs each command with the input it lacks and expects a
 * message instead of an exception, with the page still current. The fact writes a transcript
 * through ProjectWorkflowService directly, over settings loaded from the host's store, and checks
 * that the page then finds it to generate the PRD.
 */
using AiManagerPipeline.Core;
using AiManagerPipeline.Core.Models;

namespace AiManagerPipeline.Tests;

/// <summary>Missing inputs on the Projects page end in a status message, not an exception.</summary>
public sealed class ProjectsPageTests
{
    /// <summary>
    /// Each row gives whether a project exists, the transcript text and the command; for example
    /// (true, "  ", "import") has a project but only whitespace, so the import is refused with the
    /// paste message.
    /// </summary>
    [Theory]
    [InlineData(false, "", "create", "Enter a name for the new project.")]
    [InlineData(false, "Some notes.", "import", "Select a project first.")]
    [InlineData(true, "  ", "import", "Paste a transcript first.")]
    [InlineData(false, "", "file", "Select a project first.")]
    [InlineData(false, "", "export", "Select a project first.")]
    [InlineData(true, "", "prd", "Import a transcript first.")]
    [InlineData(false, "", "repository", "Select a project first.")]
    [InlineData(true, "", "repository", "Enter a repository URL or local path.")]
    public void A_missing_input_is_answered_with_a_message(bool withProject, string transcript, string command, string expected)
    {
        using var host = new ShellHost();
        var projects = host.Shell.Projects;
        if (withProject)
        {
            // Creating a project is what gives the rows passing true a SelectedProject, so only
            // they get past the select-a-project message.
            projects.NewProjectName = "Empty";
            projects.CreateProjectCommand.Execute(null);
        }

        projects.TranscriptText = transcript;
        // Any other command string, here only "repository", falls to SaveRepositoryCommand.
        var relay = command switch
        {
            "create" => projects.CreateProjectCommand,
            "import" => projects.ImportTranscriptCommand,
            "file" => projects.ImportFileCommand,
            "export" => projects.ExportInterviewCommand,
            "prd" => projects.GeneratePrdCommand,
            _ => projects.SaveRepositoryCommand,
        };
        relay.Execute(null);

        Assert.Equal(expected, projects.StatusMessage);
        // A refused command must not navigate away from the Projects page.
        Assert.Same(projects, host.Shell.CurrentPage);
    }

    [Fact]
    public void A_transcript_imported_by_another_page_generates_the_PRD()
    {
        using var host = new ShellHost();
        var projects = host.Shell.Projects;
        projects.NewProjectName = "Pocket";
        projects.CreateProjectCommand.Execute(null);
        // As the Pocket page, its webhook and the Integrations page import: straight to the workspace.
        new ProjectWorkflowService(host.Store.Load()).ImportTranscript(projects.SelectedProject!, ProjectWorkflowTests.Meeting, "pocket");

        // The page holds no interview questions after an import made around it, yet PRD generation
        // still reads the imported transcript.
        projects.AddFollowUpsCommand.Execute(null);
        Assert.Equal("No interview questions yet.", projects.StatusMessage);
        projects.GeneratePrdCommand.Execute(null);
        Assert.True(File.Exists(projects.SelectedProject!.ArtifactPath(ArtifactKind.Prd)), projects.StatusMessage);
    }
}
