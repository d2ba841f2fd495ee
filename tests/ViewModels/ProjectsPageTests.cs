namespace AiManagerPipeline.Tests;

/// <summary>Missing inputs on the Projects page end in a status message, not an exception.</summary>
public sealed class ProjectsPageTests
{
    [Theory]
    [InlineData(false, "", "create", "Enter a name for the new project.")]
    [InlineData(false, "Some notes.", "import", "Select a project first.")]
    [InlineData(true, "  ", "import", "Paste a transcript first.")]
    [InlineData(false, "", "file", "Select a project first.")]
    [InlineData(false, "", "export", "Select a project first.")]
    [InlineData(true, "", "follow-ups", "Import a transcript first.")]
    [InlineData(true, "", "prd", "Import a transcript first.")]
    [InlineData(true, "", "autonomous", "Import a transcript first.")]
    [InlineData(true, "", "interview", "Import a transcript first.")]
    [InlineData(false, "", "repository", "Select a project first.")]
    [InlineData(true, "", "repository", "Enter a repository URL or local path.")]
    public void A_missing_input_is_answered_with_a_message(bool withProject, string transcript, string command, string expected)
    {
        using var host = new ShellHost();
        var projects = host.Shell.Projects;
        if (withProject)
        {
            projects.NewProjectName = "Empty";
            projects.CreateProjectCommand.Execute(null);
        }

        projects.TranscriptText = transcript;
        var relay = command switch
        {
            "create" => projects.CreateProjectCommand,
            "import" => projects.ImportTranscriptCommand,
            "file" => projects.ImportFileCommand,
            "export" => projects.ExportInterviewCommand,
            "follow-ups" => projects.AddFollowUpsCommand,
            "prd" => projects.GeneratePrdCommand,
            "autonomous" => projects.RunAutonomousCommand,
            "interview" => projects.StartInterviewCommand,
            _ => projects.SaveRepositoryCommand,
        };
        relay.Execute(null);

        Assert.Equal(expected, projects.StatusMessage);
        Assert.Same(projects, host.Shell.CurrentPage);
    }
}
