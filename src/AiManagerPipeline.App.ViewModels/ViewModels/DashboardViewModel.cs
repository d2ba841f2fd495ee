/*
 * Backs the dashboard page. Refresh rebuilds the knowledge-base index from the project repository,
 * fills the project summaries, derives next-action recommendations from them and loads this
 * month's token usage from the SQLite index at the same path. Search queries that index for
 * requirement hits, optionally narrowed to projects carrying a tag. Each of these opens its own
 * short-lived KnowledgeBaseService, and the constructor runs Refresh once so the collections are
 * filled on creation.
 */
using System.Collections.ObjectModel;
using AiManagerPipeline.App.Mvvm;
using AiManagerPipeline.Core.Autonomy;
using AiManagerPipeline.Core.KnowledgeBase;
using AiManagerPipeline.Core.Projects;
using AiManagerPipeline.Core.Storage;
using Microsoft.Data.Sqlite;

namespace AiManagerPipeline.App.ViewModels;

public sealed class DashboardViewModel : ObservableObject
{
    private readonly IProjectRepository _repository;
    private readonly string _indexPath;
    /// <summary>
    /// Created once and reused by every Refresh, which passes it the freshly loaded summaries.
    /// </summary>
    private readonly ProductBacklogAdvisor _advisor = new();
    private string _searchTerm = string.Empty;
    private string _tagFilter = string.Empty;
    private int _tokensThisMonth;
    private string _statusMessage = "Ready.";

    public DashboardViewModel(IProjectRepository repository, string indexPath)
    {
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        _indexPath = indexPath ?? throw new ArgumentNullException(nameof(indexPath));
        Summaries = new ObservableCollection<ProjectIndexSummary>();
        SearchResults = new ObservableCollection<RequirementHit>();
        Recommendations = new ObservableCollection<ProductRecommendation>();
        TokenUsageByModel = new ObservableCollection<TokenUsageByKey>();
        RefreshCommand = new RelayCommand(Refresh);
        SearchCommand = new RelayCommand(Search);
        // Creating the view model therefore already performs a full reindex synchronously.
        Refresh();
    }

    public ObservableCollection<ProjectIndexSummary> Summaries { get; }
    public ObservableCollection<RequirementHit> SearchResults { get; }
    public ObservableCollection<ProductRecommendation> Recommendations { get; }

    /// <summary>Token usage per model for the current calendar month (UTC).</summary>
    public ObservableCollection<TokenUsageByKey> TokenUsageByModel { get; }

    /// <summary>Total tokens consumed this calendar month (UTC).</summary>
    public int TokensThisMonth
    {
        get => _tokensThisMonth;
        private set => SetProperty(ref _tokensThisMonth, value);
    }

    public string SearchTerm
    {
        get => _searchTerm;
        set => SetProperty(ref _searchTerm, value);
    }

    public string TagFilter
    {
        get => _tagFilter;
        set => SetProperty(ref _tagFilter, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    /// <summary>
    /// Computed from the collection, so it raises no change event by itself; Refresh raises it
    /// explicitly after repopulating Summaries.
    /// </summary>
    public int ProjectCount => Summaries.Count;

    public RelayCommand RefreshCommand { get; }
    public RelayCommand SearchCommand { get; }

    private void Refresh()
    {
        using var kb = new KnowledgeBaseService(_repository, _indexPath);
        // The reindex count is used only for the status text set at the end of Refresh.
        var indexed = kb.ReindexAll();
        Summaries.Clear();
        foreach (var summary in kb.Summaries())
        {
            Summaries.Add(summary);
        }

        Recommendations.Clear();
        // Recommendations are computed from a snapshot list of the summaries just loaded, so they
        // match the current Summaries contents.
        foreach (var recommendation in _advisor.Recommend(Summaries.ToList()))
        {
            Recommendations.Add(recommendation);
        }

        OnPropertyChanged(nameof(ProjectCount));
        // Runs after the index has been rebuilt and cannot abort the refresh, because
        // RefreshTokenUsage swallows SQLite and invalid-operation failures.
        RefreshTokenUsage();
        StatusMessage = $"Indexed {indexed} project(s).";
    }

    private void RefreshTokenUsage()
    {
        try
        {
            using SqliteProjectIndex index = new(_indexPath);
            // The total and the per-model breakdown share this one start instant, so both cover
            // the same period.
            DateTimeOffset monthStart =
                Core.Usage.UsagePeriod.MonthStartUtc(DateTimeOffset.UtcNow);
            TokensThisMonth = index.SumTokensSince(monthStart);
            TokenUsageByModel.Clear();
            foreach (TokenUsageByKey item in
                     index.TokensByModelSince(monthStart))
            {
                TokenUsageByModel.Add(item);
            }
        }
        catch (Exception ex) when (ex is SqliteException or InvalidOperationException)
        {
            // Usage stats are informational; never fail a refresh over them.
        }
    }

    private void Search()
    {
        using var kb = new KnowledgeBaseService(_repository, _indexPath);
        // The term is passed as typed; how an empty term is handled is up to KnowledgeBaseService.
        IEnumerable<RequirementHit> hits = kb.Search(SearchTerm);
        if (!string.IsNullOrWhiteSpace(TagFilter))
        {
            // Slugs from the tag lookup are compared ignoring case, so a hit passes even if its
            // ProjectSlug differs only in letter case; a blank or whitespace TagFilter skips
            // filtering entirely.
            HashSet<string> tagged = new(kb.ProjectsByTag(TagFilter), StringComparer.OrdinalIgnoreCase);
            hits = hits.Where(h => tagged.Contains(h.ProjectSlug));
        }

        SearchResults.Clear();
        // hits is enumerated here, inside the using scope, so any deferred work behind it and the
        // tag filter runs before kb is disposed at method end.
        foreach (var hit in hits)
        {
            SearchResults.Add(hit);
        }

        StatusMessage = SearchResults.Count == 0 ? "No matching requirements." : $"{SearchResults.Count} match(es).";
    }
}
