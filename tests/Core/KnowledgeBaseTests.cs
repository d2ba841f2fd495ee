using AiManagerPipeline.Core.KnowledgeBase;

namespace AiManagerPipeline.Tests;

public sealed class KnowledgeBaseTests
{
    [Fact]
    public void Reindexing_builds_the_index_from_the_project_folders_and_search_filters_by_tag()
    {
        using var ws = new TempWorkspace();
        var mobile = ws.Workflow.CreateProject("Mobile Notes", "mobile-app");
        var web = ws.Workflow.CreateProject("Web Notes", "web-app");
        ws.Workflow.ImportTranscript(mobile, ProjectWorkflowTests.Meeting, "text");
        ws.Workflow.ImportTranscript(web, "Users must be able to export reports as PDF.", "text");
        mobile.Tags.Add("mobile");
        ws.Workflow.Repository.Save(mobile);
        // A new index file holds only what reindexing reads from the folders.
        File.Delete(ws.Workflow.IndexPath);

        using var kb = new KnowledgeBaseService(ws.Workflow.Repository, ws.Workflow.IndexPath);
        var indexed = kb.ReindexAll();

        Assert.Equal(2, indexed);
        Assert.Equal(new[] { ("mobile-notes", 4, 1, "mobile"), ("web-notes", 1, 1, "") },
            kb.Summaries().Select(s => (s.Slug, s.RequirementCount, s.TranscriptCount, string.Join(",", s.Tags))));
        Assert.Equal(new[] { "mobile-notes", "web-notes" }, kb.Search("export").Select(h => h.ProjectSlug));
        var tagged = kb.ProjectsByTag("Mobile");
        var hit = Assert.Single(kb.Search("export"), h => tagged.Contains(h.ProjectSlug));
        Assert.Equal("mobile-notes:PO-FR-2", hit.Id);
    }
}
