// Part of the stand-in program for the app's external services (see Program.cs).
// Stands in for GitHub Models chat completions. No model runs here: the reply is computed from the
// request and the usage is counted in words of the text, as the real service reports its own count.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace AiManagerPipeline.Stubs;

/// <summary>POST /inference/chat/completions for the models listed in data/models.json.</summary>
public static class GitHubModelsRoutes
{
    public static void MapGitHubModels(this WebApplication app, StubData data)
    {
        app.MapPost("/inference/chat/completions", async (HttpRequest request) =>
        {
            // Any non-empty bearer token is taken: tokens come from sign-in, which grants no scopes here.
            if (StubHttp.BearerToken(request).Length == 0)
            {
                return Error(StatusCodes.Status401Unauthorized, "unauthorized", "A bearer token is required.");
            }

            string? model;
            List<(string Role, string Content)> messages;
            try
            {
                var body = await JsonNode.ParseAsync(request.Body);
                model = (string?)body?["model"];
                messages = (body?["messages"] as JsonArray ?? new JsonArray())
                    .Select(m => ((string?)m?["role"] ?? string.Empty, (string?)m?["content"] ?? string.Empty))
                    .ToList();
            }
            catch (Exception ex) when (ex is JsonException or InvalidOperationException or FormatException)
            {
                return Error(StatusCodes.Status400BadRequest, "bad_request", "The body is not a chat completions request.");
            }

            if (string.IsNullOrWhiteSpace(model) || messages.Count == 0)
            {
                return Error(StatusCodes.Status400BadRequest, "bad_request", "A model and at least one message are required.");
            }

            var known = data.Get("models").AsArray()
                .Select(m => (string?)m?["id"])
                .FirstOrDefault(id => string.Equals(id, model, StringComparison.OrdinalIgnoreCase));
            if (known is null)
            {
                return Error(StatusCodes.Status404NotFound, "unknown_model", $"Unknown model: {model}");
            }

            var lastUser = messages.LastOrDefault(m => string.Equals(m.Role, "user", StringComparison.OrdinalIgnoreCase)).Content ?? string.Empty;
            var reply = $"[{known}] {messages.Count} message(s) received; last user message: {lastUser.Trim()}";
            var promptTokens = messages.Sum(m => Words(m.Content));
            var completionTokens = Words(reply);

            return Results.Json(new JsonObject
            {
                ["id"] = "chatcmpl-" + Guid.NewGuid().ToString("N"),
                ["object"] = "chat.completion",
                ["created"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                ["model"] = known,
                ["choices"] = new JsonArray(new JsonObject
                {
                    ["index"] = 0,
                    ["message"] = new JsonObject { ["role"] = "assistant", ["content"] = reply },
                    ["finish_reason"] = "stop",
                }),
                ["usage"] = new JsonObject
                {
                    ["prompt_tokens"] = promptTokens,
                    ["completion_tokens"] = completionTokens,
                    ["total_tokens"] = promptTokens + completionTokens,
                },
            });
        });
    }

    private static int Words(string text) => text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).Length;

    private static IResult Error(int status, string code, string message) =>
        Results.Json(new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["message"] = message } }, statusCode: status);
}
