/*
 * Drives ProjectWorkflowService end to end over a throwaway workspace from TempWorkspace. A
 * project is created from a template, the Meeting text is imported, the interview is advanced and
 * exported, and the PRD and its artefacts are generated. Each step writes files under the project
 * root and rows in the SQLite index, and the tests read both back, once through a second service
 * on the same settings standing for a restart. Further tests run ProcessRunner directly, link
 * local git repositories, check slug generation and extract requirements from the Meeting text
 * without a workspace.
 */
using AiManagerPipeline.Core;
using AiManagerPipeline.Core.Git;
using AiManagerPipeline.Core.Interview;
using AiManagerPipeline.Core.Llm;
using AiManagerPipeline.Core.Models;
using AiManagerPipeline.Core.Requirements;
using AiManagerPipeline.Core.Storage;
using AiManagerPipeline.Core.Transcripts;

namespace AiManagerPipeline.Tests;

public sealed class ProjectWorkflowTests
{
    /// <summary>
    /// Blank lines split this into four paragraphs: a problem statement, two functional modal
    /// sentences, two sentences with quality cues, and a question. Several tests, and the
    /// extraction test's expected paragraph numbers 2 and 3, depend on this layout.
    /// </summary>
    internal const string Meeting = """
        Product managers lose decisions made in meetings.

        The app must be able to import voice transcripts. Users should export the PRD as Markdown.

        The search response time must stay under 2 seconds. The system needs to be secure and available 99.9% of the time.

        Which database should we use?
        """;

    [Fact]
    public void A_project_is_created_from_a_template_and_its_transcript_survives_a_restart()
    {
        using var ws = new TempWorkspace();

        var project = ws.Workflow.CreateProject("Voice Notes", "web-app");
        var transcript = ws.Workflow.ImportTranscript(project, Meeting, "text");

        // The slug is the lowercased, hyphenated name, and the template id is kept as given.
        Assert.Equal(("voice-notes", "web-app"), (project.Slug, project.TemplateId));
        Assert.StartsWith("A web application.", project.Description);
        // Each raw import is kept under transcripts as a three-digit sequence number followed by
        // the source kind, so the first text import is 001-text.txt.
        Assert.True(File.Exists(Path.Combine(project.RootPath, "transcripts", "001-text.txt")));
        Assert.Contains("import voice transcripts", File.ReadAllText(project.ArtifactPath(ArtifactKind.Transcript)));
        // Importing alone regenerates the requirements table, so the fourth requirement's row is
        // already present before any PRD is generated.
        Assert.Contains("| PO-NFR-2 |", File.ReadAllText(project.ArtifactPath(ArtifactKind.Requirements)));

        // A new service on the same settings shares no memory with the first, so the project list
        // and transcript have to come back from disk and the index.
        var restarted = new ProjectWorkflowService(ws.Workflow.Settings);
        var reloaded = Assert.Single(restarted.ListProjects());
        Assert.Equal(transcript.CleanedText, restarted.LoadTranscript(reloaded)!.CleanedText);
        // A project with no import yields null rather than an empty transcript.
        Assert.Null(restarted.LoadTranscript(restarted.CreateProject("Empty", "blank")));
    }

    [Fact]
    public void The_interview_advances_with_answers_and_is_exported()
    {
        using var ws = new TempWorkspace();
        var project = ws.Workflow.CreateProject("Interviewed", "mobile-app");
        var transcript = ws.Workflow.ImportTranscript(project, Meeting, "text");

        // An empty asked list and no answers start the interview and return the first batch of
        // questions.
        var first = ws.Workflow.AdvanceInterview(project, transcript, [], new Dictionary<string, InterviewAnswer>());
        var asked = first.NextQuestions.Select(q => q.Question).ToList();
        var answers = new Dictionary<string, InterviewAnswer>
        {
            [asked[0].Id] = new() { QuestionId = asked[0].Id, Text = "Product managers in small agile teams working remotely." },
        };
        // The second call passes back the asked questions with one answer, which moves the state
        // to evaluation with one confidence entry, matching the single answer.
        var second = ws.Workflow.AdvanceInterview(project, transcript, asked, answers);
        // The export goes to the interview artefact path, and each answer is written after a bold
        // "A:" marker.
        var path = ws.Workflow.ExportInterview(project, asked, answers);

        Assert.Equal(InterviewState.AskQuestionBatch, first.State);
        Assert.Equal(InterviewState.EvaluateAnswer, second.State);
        Assert.Single(second.Confidences);
        Assert.Equal(project.ArtifactPath(ArtifactKind.Interview), path);
        Assert.Contains("**A:** Product managers in small agile teams", File.ReadAllText(path));
    }

    [Fact]
    public void Generating_the_prd_writes_every_artefact_and_records_the_interview_in_the_index()
    {
        using var ws = new TempWorkspace();
        var project = ws.Workflow.CreateProject("Prd", "blank");
        var transcript = ws.Workflow.ImportTranscript(project, Meeting, "text");
        // The chat view model asks for its first questions with an empty list, as here.
        var asked = ws.Workflow.AdvanceInterview(project, transcript, [], new Dictionary<string, InterviewAnswer>())
            .NextQuestions.Select(q => q.Question).ToList();
        var answers = new Dictionary<string, InterviewAnswer>
        {
            [asked[0].Id] = new() { QuestionId = asked[0].Id, Text = "Product managers in small agile teams working remotely." },
        };

        var result = ws.Workflow.GeneratePrd(project, transcript, asked, answers);

        // Names are sorted so the comparison does not depend on the order in which the artefacts
        // were written; there are eight of them.
        var names = result.WrittenArtifacts.Select(Path.GetFileName).Order().ToList();
        Assert.Equal(new[] { "architecture.md", "context.md", "interview.md", "open-questions.md", "prd.md", "requirements.md", "risks.md", "transcript.md" }, names);
        Assert.All(result.WrittenArtifacts, p => Assert.True(File.Exists(p)));
        Assert.Contains("PO-FR-1", File.ReadAllText(project.ArtifactPath(ArtifactKind.Prd)));
        // Every topic neither the transcript nor the one answer covers is a critic finding.
        Assert.Equal(asked.Select(q => q.TopicBlock).Distinct().Count() - 1, result.AgentResults.Sum(a => a.Findings.Count));
        // The index is opened at the workflow's own path after generation. It expects one
        // interview, one context snapshot and four requirements, the four modal sentences of
        // Meeting.
        using var index = new SqliteProjectIndex(ws.Workflow.IndexPath);
        Assert.Equal((1, 1, 4), (index.CountFor("interviews", project.Slug), index.CountFor("context_snapshots", project.Slug),
            index.CountFor("requirements", project.Slug)));
    }

    [Fact]
    public void Linking_a_local_git_repository_writes_its_file_structure()
    {
        using var ws = new TempWorkspace();
        var project = ws.Workflow.CreateProject("Linked", "blank");
        var repo = ws.Folder("repo");
        Directory.CreateDirectory(Path.Combine(repo, "src"));
        File.WriteAllText(Path.Combine(repo, "README.md"), "# App");
        File.WriteAllText(Path.Combine(repo, "src", "App.cs"), "class App {}");
        // The branch is named main at creation so it matches the branch passed to LinkRepository
        // below.
        Git(repo, "init -q -b main");
        Git(repo, "add .");
        // The identity is passed with -c so the commit succeeds on a machine with no global git
        // identity.
        Git(repo, "-c user.name=Test -c user.email=test@example.com commit -q -m first");

        // LinkRepository takes the remote URL, the local path and the branch, tries a pull, and
        // writes the repository context from the local files.
        var result = ws.Workflow.LinkRepository(project, "https://github.com/acme/app", repo, "main");

        // A repository made by git init has no origin to pull from.
        Assert.Equal(GitUpdateStatus.Failed, result.Status);
        var context = File.ReadAllText(project.ArtifactPath(ArtifactKind.RepositoryContext));
        // Directories end in a slash and their entries are indented by two spaces. Line endings
        // are normalised so the check also holds where the file uses CRLF.
        Assert.Contains("README.md\nsrc/\n  App.cs\n", context.ReplaceLineEndings("\n"));
        var saved = ws.Workflow.Repository.GetBySlug(project.Slug)!;
        // The link settings are saved even though the pull failed.
        Assert.Equal(("https://github.com/acme/app", repo, "main"), (saved.RepositoryUrl, saved.RepositoryPath, saved.RepositoryBranch));
    }

    [Theory]
    [InlineData("plain")]
    [InlineData("missing")]
    public void A_path_that_is_no_git_repository_fails_the_pull_and_writes_no_context(string kind)
    {
        using var ws = new TempWorkspace();
        var project = ws.Workflow.CreateProject("Unlinked", "blank");
        // "plain" is an existing folder that was never made a repository, and "missing" is a path
        // never created.
        var path = kind == "plain" ? ws.Folder("plain") : Path.Combine(ws.Path, "nowhere");

        var result = ws.Workflow.LinkRepository(project, "https://github.com/acme/app", path, "main");

        Assert.Equal(GitUpdateStatus.Failed, result.Status);
        // Unlike a real repository whose pull failed, a path that is no repository gets no context
        // file at all.
        Assert.False(File.Exists(project.ArtifactPath(ArtifactKind.RepositoryContext)));
        // The path is still recorded on the project.
        Assert.Equal(path, ws.Workflow.Repository.GetBySlug(project.Slug)!.RepositoryPath);
    }

    // Git and gh run through ProcessRunner; a child that writes much to stderr before it closes
    // stdout must not stall it.
    [Fact]
    public async Task A_process_that_fills_stderr_first_is_read_to_the_end()
    {
        // Stderr receives 200000 bytes, far more than a pipe buffer usually holds, before anything
        // reaches stdout. Task.Run lets the timeout below bound a runner that blocks on one stream
        // while the other fills.
        var run = Task.Run(() => new ProcessRunner().Run("sh", "-c \"head -c 200000 /dev/zero >&2; echo done\""));

        var result = await run.WaitAsync(TimeSpan.FromSeconds(20));

        // Echo's trailing newline is not expected, so StandardOutput comes back trimmed, while
        // StandardError is counted byte for byte.
        Assert.Equal(("done", 200000), (result.StandardOutput, result.StandardError.Length));
    }

    [Fact]
    public async Task Cancelling_a_process_that_does_not_exit_ends_it()
    {
        // The token fires after 200 ms, long before sleep's 60 seconds end.
        using var cancel = new CancellationTokenSource(TimeSpan.FromMilliseconds(200));

        var run = Task.Run(() => new ProcessRunner().Run("sleep", "60", cancel.Token));

        // ThrowsAnyAsync also accepts derived types such as TaskCanceledException. If the runner
        // ignored the token, the 20-second bound would throw TimeoutException and fail the
        // assertion.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => run.WaitAsync(TimeSpan.FromSeconds(20)));
    }

    /// <summary>
    /// Cyrillic letters are kept and lowercased while punctuation is dropped. A name with no usable
    /// characters falls back to "project".
    /// </summary>
    [Theory]
    [InlineData("Проект Альфа!", "проект-альфа")]
    [InlineData("***", "project")]
    public void Slugs_are_filesystem_safe_and_unique_within_the_workspace(string name, string slug)
    {
        using var ws = new TempWorkspace();

        // Three projects share one name, so the second and third slugs get -2 and -3.
        var slugs = Enumerable.Range(0, 3).Select(_ => ws.Workflow.CreateProject(name, "blank").Slug).ToList();

        Assert.Equal(new[] { slug, slug + "-2", slug + "-3" }, slugs);
        Assert.All(slugs, s => Assert.True(Directory.Exists(Path.Combine(ws.Path, "Projects", s, "docs"))));
        // The stored name is the trimmed input, not the slug.
        Assert.Equal(name.Trim(), ws.Workflow.Repository.GetBySlug(slug + "-2")!.Name);
        // A name of only whitespace is rejected outright.
        Assert.Throws<ArgumentException>(() => ws.Workflow.CreateProject(" ", "blank"));
    }

    [Fact]
    public void Modal_sentences_are_requirements_and_quality_cues_make_them_non_functional()
    {
        // The parser and extractor run directly, with no workspace or files.
        var requirements = new RequirementExtractor().Extract(new TranscriptParser().Parse(Meeting));

        // Functional and non-functional ids are numbered separately. The quality cues in paragraph
        // 3 (response time, secure, available) make those sentences non-functional. Paragraph 1
        // has no modal and paragraph 4 is a question, so neither yields a requirement.
        Assert.Equal(
            new[]
            {
                "PO-FR-1 Functional Transcript paragraph 2 The app must be able to import voice transcripts.",
                "PO-FR-2 Functional Transcript paragraph 2 Users should export the PRD as Markdown.",
                "PO-NFR-1 NonFunctional Transcript paragraph 3 The search response time must stay under 2 seconds.",
                "PO-NFR-2 NonFunctional Transcript paragraph 3 The system needs to be secure and available 99.9% of the time.",
            },
            requirements.Select(r => $"{r.Id} {r.Kind} {r.Source} {r.Text}"));
    }

    [Fact]
    public void A_second_import_adds_to_the_first()
    {
        using var ws = new TempWorkspace();
        var project = ws.Workflow.CreateProject("Twice", "blank");
        ws.Workflow.ImportTranscript(project, Meeting, "text");

        // The second import uses source kind "pocket", which appears in its stored file name.
        var combined = ws.Workflow.ImportTranscript(project, "Admins must be able to delete projects.", "pocket");

        Assert.Equal(new[] { "001-text.txt", "002-pocket.txt" },
            Directory.GetFiles(Path.Combine(project.RootPath, "transcripts")).Select(Path.GetFileName).Order());
        // Five paragraphs are the four from Meeting plus the one new sentence, so the returned
        // transcript is the combined one.
        Assert.Equal(5, combined.Paragraphs.Count);
        // Numbering continues after the two existing functional requirements, so the new one is
        // PO-FR-3.
        Assert.Contains("| PO-FR-3 | Admins must be able to delete projects.",
            File.ReadAllText(project.ArtifactPath(ArtifactKind.Requirements)));
        // The transcript reloaded from disk equals the combined one just returned.
        Assert.Equal(combined.CleanedText, ws.Workflow.LoadTranscript(project)!.CleanedText);
    }

    // The runner takes no working folder, so git is told it with -C.
    private static void Git(string folder, string arguments) =>
        Assert.Equal(0, new ProcessRunner().Run("git", $"-C \"{folder}\" {arguments}").ExitCode);
}
