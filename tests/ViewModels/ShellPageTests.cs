/*
 * Runs each page of the shell that ShellHost builds through its commands, as a user would, and
 * checks the files, stored settings and navigation that follow. Tests that call network services
 * start StubServer, point the clients or settings at its base URL and dispose it in a finally
 * block. Commands that run without a task to await are waited on with Poll.Until, and each poll's
 * result is asserted with the page's status message as the failure text. Each ShellHost works in a
 * temporary folder of its own.
 */
using AiManagerPipeline.App.ViewModels;
using AiManagerPipeline.Core.Auth;
using AiManagerPipeline.Core.Integrations;
using AiManagerPipeline.Core.Llm;
using AiManagerPipeline.Core.Models;
using AiManagerPipeline.Core.Projects;
using AiManagerPipeline.Stubs;
using AiManagerPipeline.Tests.TestSupport;

namespace AiManagerPipeline.Tests;

/// <summary>Each page's jobs through its view model as ShellViewModel creates it.</summary>
public sealed class ShellPageTests
{

    [Fact]
    public async Task Login_page_signs_in_through_the_device_flow_and_the_update_banner_shows()
    {
        // StartAsync returns the running app and its base URL; the device-code and token endpoints
        // use that URL directly, and the account client reaches it through StubRedirectHandler.
        var (app, baseUrl) = await StubServer.StartAsync();
        try
        {
            // An empty InMemoryTokenStore holds no session, so the shell starts on the Login page.
            var auth = new AuthenticationService(
                new GitHubDeviceAuthClient("stub-client", null, new Uri(baseUrl + "/login/device/code"), new Uri(baseUrl + "/login/oauth/access_token")),
                new GitHubAccountClient(new StubRedirectHandler(baseUrl)),
                new InMemoryTokenStore());
            // LicenseServerUrl points at the same server, which the update banner checks further
            // down rely on.
            using var host = new ShellHost(auth, configure: s => s.LicenseServerUrl = baseUrl);
            var shell = host.Shell;
            Assert.Same(shell.Login, shell.CurrentPage);
            var profileChanges = new List<string?>();
            shell.Profile.PropertyChanged += (_, e) => profileChanges.Add(e.PropertyName);

            shell.Login.LoginCommand.Execute(null);
            // LoginCommand gives no task to await, so the test polls until a user code has
            // arrived.
            Assert.True(await Poll.Until(() => shell.Login.UserCode.Length > 0), shell.Login.StatusMessage);
            // Approve as the user would on the verification page.
            using var http = new HttpClient();
            // The user code is posted as a form to the verification URI, the step a user takes in
            // the browser; only after that can the login finish.
            using var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["user_code"] = shell.Login.UserCode });
            (await http.PostAsync(shell.Login.VerificationUri, form)).EnsureSuccessStatusCode();

            // Finishing sign-in also moves the shell to the Projects page.
            Assert.True(await Poll.Until(() => shell.IsLoggedIn), shell.Login.StatusMessage);
            Assert.Same(shell.Projects, shell.CurrentPage);
            // The Profile page's session mirror is told to read the new session.
            Assert.Contains(nameof(ProfileViewModel.SessionLogin), profileChanges);
            Assert.Equal("octo-pm", shell.Profile.SessionLogin);
            // The update banner appears on its own timing, so it is polled; dismissing then clears
            // IsUpdateAvailable at once.
            Assert.True(await Poll.Until(() => shell.IsUpdateAvailable), shell.StatusMessage);
            Assert.Contains("1.2.0", shell.UpdateText);
            shell.DismissUpdateCommand.Execute(null);
            Assert.False(shell.IsUpdateAvailable);
        }
        finally
        {
            await app.DisposeAsync();
        }
    }

    [Fact]
    public void Projects_page_imports_a_transcript_and_the_guided_interview_generates_the_prd()
    {
        using var host = new ShellHost();
        var projects = host.Shell.Projects;
        projects.NewProjectName = "Meeting Notes";
        projects.CreateProjectCommand.Execute(null);
        projects.TranscriptText = ProjectWorkflowTests.Meeting;
        projects.ImportTranscriptCommand.Execute(null);
        // Starting the interview needs questions, which the import builds from the transcript.
        Assert.NotEmpty(projects.Questions);

        projects.StartInterviewCommand.Execute(null);
        var chat = host.Shell.Interview;
        Assert.Same(chat, host.Shell.CurrentPage);
        chat.AnswerText = "Product managers in small agile teams working remotely.";
        // One real answer, then skips until no question is left; the cap of 200 ends the loop even
        // if HasCurrentQuestion never clears, and IsComplete must hold either way.
        chat.SendAnswerCommand.Execute(null);
        for (var i = 0; i < 200 && chat.HasCurrentQuestion; i++)
        {
            chat.SkipQuestionCommand.Execute(null);
        }

        Assert.True(chat.IsComplete);
        chat.GeneratePrdCommand.Execute(null);
        Assert.True(File.Exists(projects.SelectedProject!.ArtifactPath(ArtifactKind.Prd)), chat.StatusMessage);
    }

    [Fact]
    public void Projects_grid_takes_a_file_adds_follow_ups_exports_and_runs_autonomously()
    {
        using var host = new ShellHost();
        var projects = host.Shell.Projects;
        projects.NewProjectName = "Grid";
        projects.CreateProjectCommand.Execute(null);
        // The picker answers the open dialog with this path, so ImportFileCommand reads the file
        // written on the next line.
        host.Picker.Path = Path.Combine(host.Root, "meeting.txt");
        File.WriteAllText(host.Picker.Path, ProjectWorkflowTests.Meeting);
        projects.ImportFileCommand.Execute(null);
        // The count is kept so the follow-ups can be seen as growth of the list.
        var asked = projects.Questions.Count;
        Assert.True(asked > 0, projects.StatusMessage);

        // One-word answers are too short, so the state machine asks follow-ups.
        foreach (var row in projects.Questions)
        {
            row.Answer = "Yes.";
        }

        projects.AddFollowUpsCommand.Execute(null);
        Assert.True(projects.Questions.Count > asked, projects.StatusMessage);
        projects.ExportInterviewCommand.Execute(null);
        Assert.True(File.Exists(projects.SelectedProject!.ArtifactPath(ArtifactKind.Interview)), projects.StatusMessage);

        foreach (var row in projects.Questions)
        {
            // Answers are cleared so the autonomous run must fill some itself, which the Contains
            // check then shows.
            row.Answer = string.Empty;
        }

        projects.RunAutonomousCommand.Execute(null);
        Assert.Contains(projects.Questions, q => q.Answer.Length > 0);
        Assert.True(File.Exists(projects.SelectedProject.ArtifactPath(ArtifactKind.Prd)), projects.StatusMessage);
    }

    [Fact]
    public void Dashboard_refreshes_searches_and_filters_by_tag()
    {
        using var host = new ShellHost();
        var projects = host.Shell.Projects;
        // The first tag string carries padding and an empty entry; creating the project keeps just
        // the two trimmed tags, as read back from the repository below.
        foreach (var (name, tags) in new[] { ("Mobile Notes", " mobile, ,notes "), ("Web Notes", "") })
        {
            projects.NewProjectName = name;
            projects.NewProjectTags = tags;
            projects.CreateProjectCommand.Execute(null);
            projects.TranscriptText = ProjectWorkflowTests.Meeting;
            projects.ImportTranscriptCommand.Execute(null);
        }

        Assert.Equal(["mobile", "notes"], new WorkspaceProjectRepository(host.Workspace).GetBySlug("mobile-notes")!.Tags);

        var dashboard = host.Shell.Dashboard;
        dashboard.RefreshCommand.Execute(null);
        Assert.Equal(2, dashboard.ProjectCount);
        dashboard.SearchTerm = "export";
        dashboard.SearchCommand.Execute(null);
        // Both projects hold the same transcript, so the term hits each; Distinct folds several
        // hits in one project into one slug.
        Assert.Equal(["mobile-notes", "web-notes"], dashboard.SearchResults.Select(h => h.ProjectSlug).Distinct());
        // The filter differs in case from the stored tag, so the match ignores case.
        dashboard.TagFilter = "Mobile";
        dashboard.SearchCommand.Execute(null);
        Assert.All(dashboard.SearchResults, h => Assert.Equal("mobile-notes", h.ProjectSlug));
        Assert.NotEmpty(dashboard.SearchResults);
    }

    [Fact]
    public void Settings_page_saves_and_applies_resets_exports_and_imports()
    {
        using var host = new ShellHost();
        var settings = host.Shell.Settings;
        // Saving writes to the store and also hands the values to the running workflow, seen here
        // in the Pocket endpoint's port.
        settings.MinAnswerWords = 8;
        settings.PocketWebhookPort = 9123;
        settings.SaveCommand.Execute(null);
        Assert.Equal(8, host.Store.Load().MinAnswerWords);
        // The shell handed the saved settings to the workflow the Pocket page reads.
        Assert.Contains(":9123/", host.Shell.Pocket.WebhookEndpoint);

        // A new workspace is read again by the Dashboard and the Projects page.
        var other = Path.Combine(host.Root, "other-workspace");
        new WorkspaceProjectRepository(other).Create("Elsewhere");
        // Saving a new workspace path makes the Dashboard and the Projects page list only that
        // folder's projects.
        settings.WorkspacePath = other;
        settings.SaveCommand.Execute(null);
        Assert.Equal(["elsewhere"], host.Shell.Dashboard.Summaries.Select(s => s.Slug));
        Assert.Equal(["elsewhere"], host.Shell.Projects.Projects.Select(p => p.Slug));

        settings.MinAnswerWords = 3;
        // Reset returns to the last saved value, 8, dropping the unsaved 3.
        settings.ResetCommand.Execute(null);
        Assert.Equal(8, settings.MinAnswerWords);

        // The picker gives this path to both the save and the open dialog, so export then import
        // round-trips: the 3 set in between is replaced by the exported 8.
        host.Picker.Path = Path.Combine(host.Root, "profile.json");
        settings.ExportProfileCommand.Execute(null);
        Assert.True(File.Exists(host.Picker.Path), settings.StatusMessage);
        settings.MinAnswerWords = 3;
        settings.ImportProfileCommand.Execute(null);
        Assert.Equal(8, settings.MinAnswerWords);
    }

    [Fact]
    public void Profile_page_saves_and_signs_out_to_the_login_page()
    {
        using var host = new ShellHost();
        // No authentication service was passed, so the host's stored session has signed the shell
        // in.
        Assert.True(host.Shell.IsLoggedIn);
        var profile = host.Shell.Profile;
        profile.UserDisplayName = "Ada";
        profile.SaveCommand.Execute(null);
        Assert.Equal("Ada", host.Store.Load().UserDisplayName);

        // Signing out drops the session and sends the shell back to the Login page.
        profile.SignOutCommand.Execute(null);
        Assert.False(host.Shell.IsLoggedIn);
        Assert.Same(host.Shell.Login, host.Shell.CurrentPage);
    }

    [Fact]
    public void Profile_and_Settings_keep_each_others_token_and_pocket_key()
    {
        using var host = new ShellHost();
        // Profile saves first and Settings saves afterwards; the store must still hold the three
        // Profile values, so the Settings save keeps fields it did not change.
        host.Shell.Profile.GitHubToken = "ghp_profile";
        host.Shell.Profile.GitHubLogin = "ada";
        host.Shell.Profile.PocketApiKey = "pk_profile";
        host.Shell.Profile.SaveCommand.Execute(null);

        host.Shell.Settings.SaveCommand.Execute(null);

        var stored = host.Store.Load();
        Assert.Equal(("ghp_profile", "ada", "pk_profile"), (stored.GitHubToken, stored.GitHubLogin, stored.PocketApiKey));
    }

    [Fact]
    public void Help_tour_opens_on_first_launch_and_finishing_it_is_saved()
    {
        // With the tutorial not completed, the shell opens on Help with the wizard running.
        using var host = new ShellHost(tutorialCompleted: false);
        var help = host.Shell.Help;
        Assert.Same(help, host.Shell.CurrentPage);
        Assert.True(help.IsWizardActive);

        help.NextStepCommand.Execute(null);
        // After one step, finishing writes TutorialCompleted to the store.
        help.FinishTutorialCommand.Execute(null);
        Assert.True(host.Store.Load().TutorialCompleted);
    }

    [Fact]
    public async Task Integrations_page_fetches_a_jira_bug_and_imports_it_as_a_bug_spec()
    {
        var (app, baseUrl) = await StubServer.StartAsync();
        try
        {
            // The Jira stand-in with an account of stubs/data/jira.json.
            using var host = new ShellHost(configure: s =>
                (s.JiraBaseUrl, s.JiraEmail, s.JiraApiToken) = (baseUrl + "/jira", "pm@example.com", "jira-token-pm"));
            host.Shell.Projects.NewProjectName = "Tickets";
            host.Shell.Projects.CreateProjectCommand.Execute(null);
            var page = host.Shell.Integrations;
            // Refresh runs after the project was created on the Projects page and before a source
            // is chosen.
            page.Refresh();

            page.SelectedSource = page.Sources.Single(s => s.Id == "jira");
            // Fetch needs a source and an identifier, search only a source, and import a fetched
            // result.
            Assert.False(page.FetchCommand.CanExecute(null));
            Assert.True(page.SearchCommand.CanExecute(null));
            page.IdentifierText = "PROJ-2";
            Assert.True(page.FetchCommand.CanExecute(null));
            Assert.False(page.ImportCommand.CanExecute(null));

            // Fetch is asynchronous, so the poll waits until IsBusy clears and a result is
            // selected.
            page.FetchCommand.Execute(null);
            Assert.True(await Poll.Until(() => !page.IsBusy && page.SelectedResult is not null), page.StatusMessage);
            Assert.True(page.ImportCommand.CanExecute(null));
            // The page chose bug-spec mode for the fetched item itself; importing writes a file
            // named from the lowercased key into the selected project's docs folder.
            Assert.Equal(WorkItemImportMode.BugSpec, page.Mode);
            page.ImportCommand.Execute(null);
            Assert.True(File.Exists(Path.Combine(page.SelectedProject!.DocsPath, "bug-spec-proj-2.md")), page.StatusMessage);

            // Clearing the source disables all three commands even though an identifier and a
            // result remain.
            page.SelectedSource = null;
            Assert.False(page.FetchCommand.CanExecute(null));
            Assert.False(page.SearchCommand.CanExecute(null));
            Assert.False(page.ImportCommand.CanExecute(null));
        }
        finally
        {
            await app.DisposeAsync();
        }
    }
}
