/*
 * Keeps a SQLite index of projects, transcripts, interviews, requirements, context snapshots and
 * token usage over one connection that the constructor opens and prepares. Every write goes
 * through Execute with a callback that binds parameters. Every write except token usage is an
 * upsert keyed on the id column, so repeating a call with the same id changes the existing row
 * instead of adding one. Token usage only ever appends rows, and the statistics queries read them
 * back from a given UTC time onward. The read methods build lists, summaries and search hits from
 * the same tables, and Dispose releases the connection.
 */
using Microsoft.Data.Sqlite;
using AiManagerPipeline.Core.Models;

namespace AiManagerPipeline.Core.Storage;

public sealed class SqliteProjectIndex : IDisposable
{
    /// <summary>
    /// The one connection every method uses; it is opened in the constructor and stays open until
    /// Dispose.
    /// </summary>
    private readonly SqliteConnection _connection;

    public SqliteProjectIndex(string databasePath)
    {
        if (string.IsNullOrWhiteSpace(databasePath))
        {
            throw new ArgumentException("Database path must be provided.", nameof(databasePath));
        }

        _connection = new SqliteConnection($"Data Source={databasePath}");
        _connection.Open();
        // Must follow Open because Execute runs on this connection; CREATE ... IF NOT EXISTS lets
        // an existing database file be reopened without losing its rows.
        EnsureSchema();
    }

    /// <summary>
    /// Keyed by project.Slug. created_at is left out of the update list, so a repeated upsert keeps
    /// the first creation time while name, status, tags and updated_at are replaced.
    /// </summary>
    public void UpsertProject(Project project, string status = "active")
    {
        ArgumentNullException.ThrowIfNull(project);
        Execute("""
            INSERT INTO projects (id, name, created_at, updated_at, status, tags)
            VALUES ($id, $name, $created, $updated, $status, $tags)
            ON CONFLICT(id) DO UPDATE SET
                name = excluded.name, updated_at = excluded.updated_at,
                status = excluded.status, tags = excluded.tags;
            """, cmd =>
        {
            cmd.Parameters.AddWithValue("$id", project.Slug);
            cmd.Parameters.AddWithValue("$name", project.Name);
            cmd.Parameters.AddWithValue("$created", project.CreatedUtc.UtcDateTime);
            cmd.Parameters.AddWithValue("$updated", DateTimeOffset.UtcNow.UtcDateTime);
            cmd.Parameters.AddWithValue("$status", status);
            // Tags are stored as one comma-joined string; GetProjectsByTag and GetProjectSummaries
            // split on commas to recover them, so a tag that itself contains a comma comes back as
            // two tags.
            cmd.Parameters.AddWithValue("$tags", string.Join(",", project.Tags));
        });
    }

    /// <summary>
    /// On a repeated id only raw_text and source_type change; project_id and created_at keep their
    /// first values. A null rawText is stored as empty and a null sourceType as "text".
    /// </summary>
    public void AddTranscript(string id, string projectSlug, string rawText, string sourceType)
    {
        Execute("""
            INSERT INTO transcripts (id, project_id, raw_text, source_type, created_at)
            VALUES ($id, $project, $raw, $source, $created)
            ON CONFLICT(id) DO UPDATE SET
                raw_text = excluded.raw_text, source_type = excluded.source_type;
            """, cmd =>
        {
            cmd.Parameters.AddWithValue("$id", id);
            cmd.Parameters.AddWithValue("$project", projectSlug);
            cmd.Parameters.AddWithValue("$raw", rawText ?? string.Empty);
            cmd.Parameters.AddWithValue("$source", sourceType ?? "text");
            cmd.Parameters.AddWithValue("$created", DateTimeOffset.UtcNow.UtcDateTime);
        });
    }

    /// <summary>
    /// On a repeated id only answer and confidence are replaced; question, topic and project_id
    /// stay as first written.
    /// </summary>
    public void AddInterview(
        string id, string projectSlug, string question, string answer,
        double confidence, string topic)
    {
        Execute("""
            INSERT INTO interviews (id, project_id, question, answer, confidence, topic)
            VALUES ($id, $project, $question, $answer, $confidence, $topic)
            ON CONFLICT(id) DO UPDATE SET
                answer = excluded.answer, confidence = excluded.confidence;
            """, cmd =>
        {
            cmd.Parameters.AddWithValue("$id", id);
            cmd.Parameters.AddWithValue("$project", projectSlug);
            cmd.Parameters.AddWithValue("$question", question ?? string.Empty);
            cmd.Parameters.AddWithValue("$answer", answer ?? string.Empty);
            cmd.Parameters.AddWithValue("$confidence", confidence);
            cmd.Parameters.AddWithValue("$topic", topic ?? string.Empty);
        });
    }

    public void AddRequirement(Requirement requirement, string projectSlug, int priority = 0)
    {
        ArgumentNullException.ThrowIfNull(requirement);
        Execute("""
            INSERT INTO requirements (id, project_id, type, content, priority, source)
            VALUES ($id, $project, $type, $content, $priority, $source)
            ON CONFLICT(id) DO UPDATE SET content = excluded.content, priority = excluded.priority;
            """, cmd =>
        {
            // The stored key joins slug and requirement id, e.g. "alpha" and "R1" give "alpha:R1",
            // so the same requirement id in two projects makes two rows. A repeat updates only
            // content and priority.
            cmd.Parameters.AddWithValue("$id", projectSlug + ":" + requirement.Id);
            cmd.Parameters.AddWithValue("$project", projectSlug);
            cmd.Parameters.AddWithValue("$type", requirement.Kind.ToString());
            cmd.Parameters.AddWithValue("$content", requirement.Text);
            cmd.Parameters.AddWithValue("$priority", priority);
            cmd.Parameters.AddWithValue("$source", requirement.Source);
        });
    }

    /// <summary>
    /// A repeated snapshot id replaces only the markdown; project_id and created_at are kept.
    /// </summary>
    public void AddContextSnapshot(string id, string projectSlug, string markdown)
    {
        Execute("""
            INSERT INTO context_snapshots (id, project_id, markdown, created_at)
            VALUES ($id, $project, $markdown, $created)
            ON CONFLICT(id) DO UPDATE SET markdown = excluded.markdown;
            """, cmd =>
        {
            cmd.Parameters.AddWithValue("$id", id);
            cmd.Parameters.AddWithValue("$project", projectSlug);
            cmd.Parameters.AddWithValue("$markdown", markdown ?? string.Empty);
            cmd.Parameters.AddWithValue("$created", DateTimeOffset.UtcNow.UtcDateTime);
        });
    }

    public void AddTokenUsage(
        string model, int promptTokens, int completionTokens,
        string? projectSlug, string operation, DateTimeOffset timestampUtc)
    {
        // No id is bound, so AUTOINCREMENT gives each call a new row; nothing is merged.
        Execute("""
            INSERT INTO token_usage
                (created_at, model, prompt_tokens, completion_tokens, total_tokens, project_id, operation)
            VALUES ($created, $model, $prompt, $completion, $total, $project, $operation);
            """, cmd =>
        {
            cmd.Parameters.AddWithValue("$created", timestampUtc.UtcDateTime);
            cmd.Parameters.AddWithValue("$model", model ?? string.Empty);
            cmd.Parameters.AddWithValue("$prompt", promptTokens);
            cmd.Parameters.AddWithValue("$completion", completionTokens);
            // The total is computed here, e.g. 1200 prompt plus 300 completion gives 1500, and the
            // statistics queries sum this column.
            cmd.Parameters.AddWithValue("$total", promptTokens + completionTokens);
            // The cast to object? lets ?? choose between a string and DBNull, so a missing project
            // is stored as SQL NULL.
            cmd.Parameters.AddWithValue("$project", (object?)projectSlug ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$operation", operation ?? string.Empty);
        });
    }

    // --- statistics ---

    public int SumTokensSince(DateTimeOffset sinceUtc)
    {
        using var cmd = _connection.CreateCommand();
        // COALESCE turns the NULL that SUM gives over no rows into 0, so an empty window returns
        // 0.
        cmd.CommandText = "SELECT COALESCE(SUM(total_tokens), 0) FROM token_usage WHERE created_at >= $since;";
        cmd.Parameters.AddWithValue("$since", sinceUtc.UtcDateTime);
        return Convert.ToInt32(cmd.ExecuteScalar());
    }

    /// <summary>
    /// Sums tokens per model from sinceUtc onward, largest total first; a NULL model is reported
    /// with an empty key.
    /// </summary>
    public IReadOnlyList<TokenUsageByKey> TokensByModelSince(DateTimeOffset sinceUtc)
    {
        var results = new List<TokenUsageByKey>();
        using var cmd = _connection.CreateCommand();
        cmd.CommandText = """
            SELECT model, SUM(total_tokens) AS total FROM token_usage
            WHERE created_at >= $since GROUP BY model ORDER BY total DESC;
            """;
        cmd.Parameters.AddWithValue("$since", sinceUtc.UtcDateTime);
        using var reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            results.Add(new TokenUsageByKey(
                reader.IsDBNull(0) ? string.Empty : reader.GetString(0),
                reader.GetInt32(1)));
        }
        return results;
    }

    /// <summary>
    /// Sums tokens per project from sinceUtc onward. Usage rows written with a null slug fall into
    /// one NULL group, which COALESCE reports under an empty key.
    /// </summary>
    public IReadOnlyList<TokenUsageByKey> TokensByProjectSince(DateTimeOffset sinceUtc)
    {
        var results = new List<TokenUsageByKey>();
        using var cmd = _connection.CreateCommand();
        cmd.CommandText = """
            SELECT COALESCE(project_id, ''), SUM(total_tokens) AS total FROM token_usage
            WHERE created_at >= $since GROUP BY project_id ORDER BY total DESC;
            """;
        cmd.Parameters.AddWithValue("$since", sinceUtc.UtcDateTime);
        using var reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            results.Add(new TokenUsageByKey(reader.GetString(0), reader.GetInt32(1)));
        }
        return results;
    }

    /// <summary>
    /// Table names cannot be bound as parameters, so the name is checked against IsKnownTable
    /// before it is put into the SQL. token_usage is not on that list, so asking for it throws.
    /// </summary>
    public int CountFor(string table, string projectSlug)
    {
        if (!IsKnownTable(table))
        {
            throw new ArgumentException($"Unknown table '{table}'.", nameof(table));
        }

        // projects rows are matched on their own id; every other listed table is matched on its
        // project_id column.
        var fk = string.Equals(table, "projects", StringComparison.Ordinal) ? "id" : "project_id";
        using var cmd = _connection.CreateCommand();
#pragma warning disable CA2100 // table/fk are allow-listed identifiers, never user input
        cmd.CommandText = $"SELECT COUNT(*) FROM {table} WHERE {fk} = $project;";
#pragma warning restore CA2100
        cmd.Parameters.AddWithValue("$project", projectSlug);
        return Convert.ToInt32(cmd.ExecuteScalar());
    }

    public IReadOnlyList<string> GetRequirementContents(string projectSlug)
    {
        var results = new List<string>();
        using var cmd = _connection.CreateCommand();
        // Rows are ordered by id, a text key such as "p:R10", so the order is by string: "p:R10"
        // comes before "p:R2".
        cmd.CommandText = "SELECT content FROM requirements WHERE project_id = $project ORDER BY id;";
        cmd.Parameters.AddWithValue("$project", projectSlug);
        using var reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            results.Add(reader.GetString(0));
        }
        return results;
    }

    /// <summary>
    /// Searches requirement content across all projects for a substring. A null or whitespace term
    /// returns an empty list instead of matching every row.
    /// </summary>
    public IReadOnlyList<RequirementHit> SearchRequirements(string term)
    {
        var results = new List<RequirementHit>();
        if (string.IsNullOrWhiteSpace(term))
        {
            return results;
        }

        using var cmd = _connection.CreateCommand();
        cmd.CommandText = """
            SELECT project_id, id, content FROM requirements
            WHERE content LIKE $term ESCAPE '\' ORDER BY project_id, id;
            """;
        // The term is escaped so that % and _ match literally; "50%_off" becomes "%50\%\_off%",
        // and ESCAPE '\' in the query makes SQLite read those backslashes.
        cmd.Parameters.AddWithValue("$term", "%" + EscapeLike(term) + "%");
        using var reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            results.Add(new RequirementHit(reader.GetString(0), reader.GetString(1), reader.GetString(2)));
        }
        return results;
    }

    /// <summary>
    /// Filtering happens in C#: each stored list is split, trimmed and compared to the trimmed tag
    /// ignoring case. "ml" therefore does not match "html", as a plain LIKE would. The WHERE clause
    /// skips NULL tags, so GetString(1) never sees NULL.
    /// </summary>
    public IReadOnlyList<string> GetProjectsByTag(string tag)
    {
        var results = new List<string>();
        if (string.IsNullOrWhiteSpace(tag))
        {
            return results;
        }

        using var cmd = _connection.CreateCommand();
        cmd.CommandText = """
            SELECT id, tags FROM projects WHERE tags IS NOT NULL AND tags <> '' ORDER BY id;
            """;
        using var reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            var matches = reader.GetString(1)
                .Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Any(t => string.Equals(t.Trim(), tag.Trim(), StringComparison.OrdinalIgnoreCase));
            if (matches)
            {
                results.Add(reader.GetString(0));
            }
        }
        return results;
    }

    /// <summary>
    /// Returns one row per project, ordered by name, with counts of its requirements, interviews
    /// and transcripts taken from correlated subqueries. Projects with no related rows get zeros.
    /// </summary>
    public IReadOnlyList<ProjectIndexSummary> GetProjectSummaries()
    {
        var results = new List<ProjectIndexSummary>();
        using var cmd = _connection.CreateCommand();
        cmd.CommandText = """
            SELECT p.id, p.name, p.status, p.tags,
                   (SELECT COUNT(*) FROM requirements r WHERE r.project_id = p.id),
                   (SELECT COUNT(*) FROM interviews i WHERE i.project_id = p.id),
                   (SELECT COUNT(*) FROM transcripts t WHERE t.project_id = p.id)
            FROM projects p ORDER BY p.name;
            """;
        using var reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            var tags = reader.IsDBNull(3)
                ? Array.Empty<string>()
                : reader.GetString(3).Split(',', StringSplitOptions.RemoveEmptyEntries);
            results.Add(new ProjectIndexSummary
            {
                Slug = reader.GetString(0),
                Name = reader.GetString(1),
                Status = reader.IsDBNull(2) ? "active" : reader.GetString(2),
                Tags = tags.Select(t => t.Trim()).ToList(),
                RequirementCount = reader.GetInt32(4),
                InterviewCount = reader.GetInt32(5),
                TranscriptCount = reader.GetInt32(6),
            });
        }
        return results;
    }

    /// <summary>
    /// Backslashes are doubled first so the backslashes added before % and _ are not doubled again;
    /// "a\b%" becomes "a\\b\%".
    /// </summary>
    private static string EscapeLike(string value) =>
        value.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");

    private static bool IsKnownTable(string table) =>
        table is "projects" or "transcripts" or "interviews" or "requirements" or "context_snapshots";

    /// <summary>
    /// All statements run from one command text. project_id columns carry no foreign keys, so rows
    /// can name slugs that were never upserted. The created_at index serves the date-filtered token
    /// queries.
    /// </summary>
    private void EnsureSchema()
    {
        Execute("""
            CREATE TABLE IF NOT EXISTS projects (
                id TEXT PRIMARY KEY, name TEXT, created_at DATETIME,
                updated_at DATETIME, status TEXT, tags TEXT);
            CREATE TABLE IF NOT EXISTS transcripts (
                id TEXT PRIMARY KEY, project_id TEXT, raw_text TEXT,
                source_type TEXT, created_at DATETIME);
            CREATE TABLE IF NOT EXISTS interviews (
                id TEXT PRIMARY KEY, project_id TEXT, question TEXT, answer TEXT,
                confidence REAL, topic TEXT);
            CREATE TABLE IF NOT EXISTS requirements (
                id TEXT PRIMARY KEY, project_id TEXT, type TEXT, content TEXT,
                priority INTEGER, source TEXT);
            CREATE TABLE IF NOT EXISTS context_snapshots (
                id TEXT PRIMARY KEY, project_id TEXT, markdown TEXT, created_at DATETIME);
            CREATE TABLE IF NOT EXISTS token_usage (
                id INTEGER PRIMARY KEY AUTOINCREMENT, created_at DATETIME, model TEXT,
                prompt_tokens INTEGER, completion_tokens INTEGER, total_tokens INTEGER,
                project_id TEXT, operation TEXT);
            CREATE INDEX IF NOT EXISTS ix_token_usage_created ON token_usage (created_at);
            """, _ => { });
    }

    /// <summary>
    /// Creates a fresh command for each call, and the bind callback adds parameters before
    /// execution. EnsureSchema passes a callback that binds nothing.
    /// </summary>
    private void Execute(string sql, Action<SqliteCommand> bind)
    {
        using var cmd = _connection.CreateCommand();
        cmd.CommandText = sql;
        bind(cmd);
        cmd.ExecuteNonQuery();
    }

    public void Dispose()
    {
        _connection.Dispose();
        // ClearPool drops the pooled connection for this connection string, so the database file
        // is not held open once the index is disposed.
        SqliteConnection.ClearPool(_connection);
    }
}
