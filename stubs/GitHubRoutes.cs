// Part of the stand-in program for the app's external services (see Program.cs).
// Stands in for GitHub sign-in (device flow, as GitHubDeviceAuthClient calls it) and the GitHub REST
// calls of GitHubAccountClient and GitHubIssuesWorkItemSource. Clients with the fixed addresses
// github.com / api.github.com reach it through a handler that rewrites scheme, host and port.
// Device flow:
//   POST /login/device/code         form client_id (any non-empty id), scope → device_code,
//        user_code, verification_uri (this stand-in's /login/device), interval 1, expires_in 900
//   GET  /login/device              a small HTML form asking for the user code
//   POST /login/device              form user_code → approves that code for the first user in
//        data/github.json, as a user confirming in the browser would
//   POST /login/oauth/access_token  form client_id, device_code, grant_type (device grant) →
//        {error: authorization_pending} until approved, then {access_token, token_type, scope}
//        once; expired_token after expiry; incorrect_device_code for unknown codes
// REST (Authorization: Bearer <token issued here or listed under "tokens" in data/github.json>;
// 401 otherwise):
//   GET /user                                  {login, id} of the token's user
//   GET /repos/{owner}/{repo}/issues/{number}  one issue of data/github.json, or 404
//   GET /search/issues?q=&per_page=            issues matching repo:owner/repo and every other
//        word of q in title, body or labels (is:/state: qualifiers: is:issue, is:open, is:closed)
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace AiManagerPipeline.Stubs;

public static class GitHubRoutes
{
    private const string DeviceGrantType = "urn:ietf:params:oauth:grant-type:device_code";

    public static void MapGitHub(this WebApplication app, StubData data)
    {
        // State of this instance of the stand-in: pending device codes and the tokens it issued.
        var devices = new ConcurrentDictionary<string, DeviceCode>(StringComparer.Ordinal);
        var issued = new ConcurrentDictionary<string, string>(StringComparer.Ordinal);

        app.MapPost("/login/device/code", async (HttpContext context) =>
        {
            var form = await StubHttp.ReadFormAsync(context.Request);
            var clientId = form?["client_id"].ToString() ?? string.Empty;
            if (string.IsNullOrWhiteSpace(clientId))
            {
                return Results.Json(new { error = "unauthorized_client" }, statusCode: 400);
            }

            var device = new DeviceCode(
                Convert.ToHexString(RandomNumberGenerator.GetBytes(20)).ToLowerInvariant(),
                $"{RandomNumberGenerator.GetString("BCDFGHJKLMNPQRSTVWXZ", 4)}-{RandomNumberGenerator.GetString("0123456789", 4)}",
                clientId,
                form!["scope"].ToString(),
                DateTimeOffset.UtcNow.AddSeconds(900));
            devices[device.Code] = device;
            return Results.Json(new
            {
                device_code = device.Code,
                user_code = device.UserCode,
                verification_uri = $"{context.Request.Scheme}://{context.Request.Host}/login/device",
                expires_in = 900,
                interval = 1,
            });
        });

        app.MapGet("/login/device", () => Page(
            "<form method=\"post\"><label>Device code <input name=\"user_code\" autofocus></label> <button>Continue</button></form>"));

        app.MapPost("/login/device", async (HttpContext context) =>
        {
            var form = await StubHttp.ReadFormAsync(context.Request);
            var userCode = form?["user_code"].ToString().Trim() ?? string.Empty;
            var device = devices.Values.FirstOrDefault(d =>
                string.Equals(d.UserCode, userCode, StringComparison.OrdinalIgnoreCase) && d.ExpiresAt > DateTimeOffset.UtcNow);
            if (device is null)
            {
                return Page("<p>That code is not valid or has expired.</p>", HttpStatusCode.NotFound);
            }

            device.ApprovedLogin = (string?)(data.Get("github")["users"] as JsonArray)?[0]?["login"];
            return Page($"<p>Device approved for {WebUtility.HtmlEncode(device.ApprovedLogin)}. You can return to the app.</p>");
        });

        app.MapPost("/login/oauth/access_token", async (HttpContext context) =>
        {
            var form = await StubHttp.ReadFormAsync(context.Request);
            if (form is null || form["grant_type"] != DeviceGrantType)
            {
                return Results.Json(new { error = "unsupported_grant_type" });
            }

            if (!devices.TryGetValue(form["device_code"].ToString(), out var device) || device.ClientId != form["client_id"])
            {
                return Results.Json(new { error = "incorrect_device_code" });
            }

            if (device.ExpiresAt <= DateTimeOffset.UtcNow)
            {
                devices.TryRemove(device.Code, out _);
                return Results.Json(new { error = "expired_token" });
            }

            if (device.ApprovedLogin is null)
            {
                return Results.Json(new { error = "authorization_pending" });
            }

            // A device code is exchanged once.
            devices.TryRemove(device.Code, out _);
            var token = "gho_" + Convert.ToHexString(RandomNumberGenerator.GetBytes(18)).ToLowerInvariant();
            issued[token] = device.ApprovedLogin;
            return Results.Json(new { access_token = token, token_type = "bearer", scope = device.Scope });
        });

        app.MapGet("/user", (HttpContext context) =>
        {
            var user = FindUser(TokenLogin(context, data, issued), data);
            return user is null ? BadCredentials() : Results.Json(new { login = (string?)user["login"], id = (long?)user["id"] });
        });

        app.MapGet("/repos/{owner}/{repo}/issues/{number:int}", (HttpContext context, string owner, string repo, int number) =>
        {
            if (TokenLogin(context, data, issued) is null)
            {
                return BadCredentials();
            }

            var issue = Issues(data).FirstOrDefault(i =>
                string.Equals((string?)i["repository"], $"{owner}/{repo}", StringComparison.OrdinalIgnoreCase) && (int?)i["number"] == number);
            return issue is null ? NotFound() : Results.Json(Render(issue, context));
        });

        app.MapGet("/search/issues", (HttpContext context, string? q, int? per_page) =>
        {
            if (TokenLogin(context, data, issued) is null)
            {
                return BadCredentials();
            }

            var terms = (q ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var repository = terms.FirstOrDefault(t => t.StartsWith("repo:", StringComparison.OrdinalIgnoreCase))?["repo:".Length..];
            var state = terms.Contains("is:open", StringComparer.OrdinalIgnoreCase) ? "open"
                : terms.Contains("is:closed", StringComparer.OrdinalIgnoreCase) ? "closed" : null;
            var words = terms.Where(t => !t.Contains(':')).ToArray();
            var items = Issues(data)
                .Where(i => repository is null || string.Equals((string?)i["repository"], repository, StringComparison.OrdinalIgnoreCase))
                .Where(i => state is null || (string?)i["state"] == state)
                .Where(i => words.All(w => SearchableText(i).Contains(w, StringComparison.OrdinalIgnoreCase)))
                .ToList();
            return Results.Json(new
            {
                total_count = items.Count,
                incomplete_results = false,
                items = items.Take(Math.Clamp(per_page ?? 30, 1, 100)).Select(i => Render(i, context)).ToArray(),
            });
        });
    }

    // The login a bearer token was issued for: by the device flow or listed in the data.
    private static string? TokenLogin(HttpContext context, StubData data, ConcurrentDictionary<string, string> issued)
    {
        var token = StubHttp.BearerToken(context.Request);
        if (token.Length == 0)
        {
            return null;
        }

        return issued.TryGetValue(token, out var login)
            ? login
            : (string?)(data.Get("github")["tokens"] as JsonArray ?? []).FirstOrDefault(t => (string?)t?["token"] == token)?["login"];
    }

    private static JsonNode? FindUser(string? login, StubData data) =>
        login is null
            ? null
            : (data.Get("github")["users"] as JsonArray ?? []).FirstOrDefault(u => string.Equals((string?)u?["login"], login, StringComparison.OrdinalIgnoreCase));

    private static IEnumerable<JsonNode> Issues(StubData data) =>
        (data.Get("github")["issues"] as JsonArray ?? []).OfType<JsonNode>();

    private static string SearchableText(JsonNode issue) =>
        $"{issue["title"]} {issue["body"]} {string.Join(' ', (issue["labels"] as JsonArray ?? []).Select(l => (string?)l))}";

    private static JsonObject Render(JsonNode issue, HttpContext context)
    {
        var repository = (string?)issue["repository"];
        var number = (int?)issue["number"];
        return new JsonObject
        {
            ["number"] = number,
            ["title"] = (string?)issue["title"],
            ["body"] = (string?)issue["body"],
            ["state"] = (string?)issue["state"],
            ["html_url"] = $"{context.Request.Scheme}://{context.Request.Host}/{repository}/issues/{number}",
            ["labels"] = new JsonArray((issue["labels"] as JsonArray ?? []).Select(l => (JsonNode)new JsonObject { ["name"] = (string?)l }).ToArray()),
            ["user"] = new JsonObject { ["login"] = (string?)issue["author"] },
        };
    }

    private static IResult BadCredentials() => Results.Json(new { message = "Bad credentials" }, statusCode: 401);

    private static IResult NotFound() => Results.Json(new { message = "Not Found" }, statusCode: 404);

    private static IResult Page(string body, HttpStatusCode status = HttpStatusCode.OK) =>
        Results.Content($"<!doctype html><html><head><title>Device activation (stand-in)</title></head><body><h1>Device activation</h1>{body}</body></html>", "text/html", statusCode: (int)status);

    private sealed class DeviceCode(string code, string userCode, string clientId, string scope, DateTimeOffset expiresAt)
    {
        public string Code { get; } = code;

        public string UserCode { get; } = userCode;

        public string ClientId { get; } = clientId;

        public string Scope { get; } = scope;

        public DateTimeOffset ExpiresAt { get; } = expiresAt;

        // Set when the verification page is posted with the user code.
        public string? ApprovedLogin { get; set; }
    }
}
