// Part of the stand-in program for the app's external services (see Program.cs).
// Stands in for Wiz as WizWorkItemSource calls it, under the prefix /wiz (Settings → Wiz auth
// endpoint http://127.0.0.1:<port>/wiz/oauth/token, API endpoint http://127.0.0.1:<port>/wiz/graphql):
//   POST /wiz/oauth/token   form grant_type=client_credentials, audience=wiz-api, client_id and
//        client_secret of a service account in data/wiz.json → a bearer token this stand-in issued
//   POST /wiz/graphql       {query, variables} with that token; answers the issuesV2 query only,
//        filtered by variables.filterBy.id (exact) or .search (every word in the rule name,
//        description or resource name) and cut to variables.first
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace AiManagerPipeline.Stubs;

public static class WizRoutes
{
    public static void MapWiz(this WebApplication app, StubData data)
    {
        // Tokens issued by this instance of the stand-in.
        var tokens = new ConcurrentDictionary<string, string>(StringComparer.Ordinal);

        app.MapPost("/wiz/oauth/token", async (HttpContext context) =>
        {
            var form = await StubHttp.ReadFormAsync(context.Request);
            if (form is null || form["grant_type"] != "client_credentials" || form["audience"] != "wiz-api")
            {
                return Results.Json(new { error = "invalid_request" }, statusCode: 400);
            }

            var clientId = form["client_id"].ToString();
            var known = (data.Get("wiz")["serviceAccounts"] as JsonArray ?? []).Any(a =>
                (string?)a?["clientId"] == clientId && (string?)a?["clientSecret"] == form["client_secret"].ToString());
            if (!known)
            {
                return Results.Json(new { error = "access_denied", error_description = "Unauthorized" }, statusCode: 401);
            }

            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
            tokens[token] = clientId;
            return Results.Json(new { access_token = token, token_type = "Bearer", expires_in = 86400 });
        });

        app.MapPost("/wiz/graphql", async (HttpContext context) =>
        {
            if (!tokens.ContainsKey(StubHttp.BearerToken(context.Request)))
            {
                return Results.Json(new { error = "unauthorized" }, statusCode: 401);
            }

            var body = await JsonNode.ParseAsync(context.Request.Body);
            if (((string?)body?["query"])?.Contains("issuesV2", StringComparison.Ordinal) != true)
            {
                return Results.Json(new { errors = new[] { new { message = "This stand-in answers the issuesV2 query only." } } });
            }

            var variables = body!["variables"];
            var id = (string?)variables?["filterBy"]?["id"];
            var words = ((string?)variables?["filterBy"]?["search"] ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var nodes = (data.Get("wiz")["issues"] as JsonArray ?? []).OfType<JsonNode>()
                .Where(i => id is null || (string?)i["id"] == id)
                .Where(i => words.All(w => SearchableText(i).Contains(w, StringComparison.OrdinalIgnoreCase)))
                .Take(Math.Clamp((int?)variables?["first"] ?? 50, 1, 500))
                .Select(i => i.DeepClone())
                .ToArray();
            return Results.Json(new JsonObject
            {
                ["data"] = new JsonObject
                {
                    ["issuesV2"] = new JsonObject
                    {
                        ["nodes"] = new JsonArray(nodes),
                        ["pageInfo"] = new JsonObject { ["hasNextPage"] = false, ["endCursor"] = null },
                    },
                },
            });
        });
    }

    private static string SearchableText(JsonNode issue) =>
        $"{issue["sourceRule"]?["name"]} {issue["sourceRule"]?["description"]} {issue["entitySnapshot"]?["name"]}";
}
