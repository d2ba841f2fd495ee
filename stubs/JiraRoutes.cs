// Part of the stand-in program for the app's external services (see Program.cs).
// Stands in for Jira Cloud REST v3 as JiraWorkItemSource calls it, under the prefix /jira (so
// Settings → Jira site URL is http://127.0.0.1:<port>/jira):
//   GET /jira/rest/api/3/issue/{key}          one issue, or 404
//   GET /jira/rest/api/3/search/jql?jql=&maxResults=   issues whose summary, description or labels
//       hold every word of the JQL's text ~ "..." clause (other clauses are not evaluated)
// Both need basic auth with an email and API token listed under "accounts" in data/jira.json.
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace AiManagerPipeline.Stubs;

public static class JiraRoutes
{
    public static void MapJira(this WebApplication app, StubData data)
    {
        app.MapGet("/jira/rest/api/3/issue/{key}", (HttpContext context, string key) =>
        {
            if (!IsSignedIn(context, data))
            {
                return Rejected();
            }

            var issue = Issues(data).FirstOrDefault(i => string.Equals((string?)i["key"], key, StringComparison.OrdinalIgnoreCase));
            return issue is null
                ? Results.Json(new { errorMessages = new[] { "Issue does not exist or you do not have permission to see it." } }, statusCode: 404)
                : Results.Json(Render(issue, context));
        });

        app.MapGet("/jira/rest/api/3/search/jql", (HttpContext context, string? jql, int? maxResults) =>
        {
            if (!IsSignedIn(context, data))
            {
                return Rejected();
            }

            // The text clause's phrase, with JQL's \" and \\ escapes undone.
            var match = Regex.Match(jql ?? string.Empty, @"text\s*~\s*""((?:[^""\\]|\\.)*)""", RegexOptions.IgnoreCase);
            var words = match.Success
                ? Regex.Replace(match.Groups[1].Value, @"\\(.)", "$1").Split(' ', StringSplitOptions.RemoveEmptyEntries)
                : [];
            var issues = Issues(data)
                .Where(i => words.All(w => SearchableText(i).Contains(w, StringComparison.OrdinalIgnoreCase)))
                .Take(Math.Clamp(maxResults ?? 50, 1, 100))
                .Select(i => Render(i, context))
                .ToArray();
            return Results.Json(new { issues, isLast = true });
        });
    }

    private static IEnumerable<JsonNode> Issues(StubData data) =>
        (data.Get("jira")["issues"] as JsonArray ?? []).OfType<JsonNode>();

    private static string SearchableText(JsonNode issue) =>
        $"{issue["summary"]} {issue["description"]} {string.Join(' ', (issue["labels"] as JsonArray ?? []).Select(l => (string?)l))}";

    // Basic auth "email:apiToken" must match one of the data's accounts.
    private static bool IsSignedIn(HttpContext context, StubData data)
    {
        var header = context.Request.Headers.Authorization.ToString();
        if (!header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        string pair;
        try
        {
            pair = Encoding.UTF8.GetString(Convert.FromBase64String(header["Basic ".Length..].Trim()));
        }
        catch (FormatException)
        {
            return false;
        }

        return (data.Get("jira")["accounts"] as JsonArray ?? []).Any(a =>
            pair == $"{(string?)a?["email"]}:{(string?)a?["apiToken"]}");
    }

    private static IResult Rejected() =>
        Results.Json(new { errorMessages = new[] { "Client must be authenticated to access this resource." } }, statusCode: 401);

    // The data keeps plain text; API v3 answers with the description as an Atlassian Document
    // Format tree, one paragraph per line.
    private static JsonObject Render(JsonNode issue, HttpContext context)
    {
        var key = (string?)issue["key"];
        var paragraphs = new JsonArray();
        foreach (var line in ((string?)issue["description"] ?? string.Empty).Split('\n', StringSplitOptions.RemoveEmptyEntries))
        {
            paragraphs.Add(new JsonObject
            {
                ["type"] = "paragraph",
                ["content"] = new JsonArray(new JsonObject { ["type"] = "text", ["text"] = line.TrimEnd('\r') }),
            });
        }

        return new JsonObject
        {
            ["id"] = (string?)issue["id"],
            ["key"] = key,
            ["self"] = $"{context.Request.Scheme}://{context.Request.Host}/jira/rest/api/3/issue/{issue["id"]}",
            ["fields"] = new JsonObject
            {
                ["summary"] = (string?)issue["summary"],
                ["description"] = paragraphs.Count == 0
                    ? null
                    : new JsonObject { ["type"] = "doc", ["version"] = 1, ["content"] = paragraphs },
                ["issuetype"] = new JsonObject { ["name"] = (string?)issue["issuetype"] },
                ["status"] = new JsonObject { ["name"] = (string?)issue["status"] },
                ["labels"] = issue["labels"]?.DeepClone() ?? new JsonArray(),
            },
        };
    }
}
