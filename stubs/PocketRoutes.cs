// Part of the stand-in program for the app's external services (see Program.cs).
// Stands in for Pocket AI as PocketApiClient calls it: the recordings list and one recording with
// its transcript segments under /pocket/api/v1 (the PocketBaseUrl), bearer API keys checked
// against data/pocket.json; and /pocket-stub/send-webhook, which sends a signed
// transcription.completed webhook to a given URL, as Pocket does when a transcript is ready.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace AiManagerPipeline.Stubs;

/// <summary>Pocket AI routes of the stand-in.</summary>
public static class PocketRoutes
{
    private const string ApiPrefix = "/pocket/api/v1";

    private static readonly HttpClient WebhookClient = new();

    public static void MapPocket(this WebApplication app, StubData data)
    {
        app.MapGet(ApiPrefix + "/recordings", (HttpRequest request, int? limit) =>
        {
            if (!IsAuthorized(request, data))
            {
                return Unauthorized();
            }

            var take = limit ?? 20;
            if (take is < 1 or > 100)
            {
                return Results.Json(new JsonObject { ["error"] = "limit must be between 1 and 100." }, statusCode: 400);
            }

            // Newest first, like the app's list; ISO timestamps sort as text.
            var page = Recordings(data)
                .OrderByDescending(r => (string?)r["created_at"], StringComparer.Ordinal)
                .Take(take)
                .Select(r => (JsonNode)Summary(r))
                .ToArray();
            return Results.Json(new JsonObject { ["recordings"] = new JsonArray(page) });
        });

        app.MapGet(ApiPrefix + "/recordings/{id}", (HttpRequest request, string id, string? include) =>
        {
            if (!IsAuthorized(request, data))
            {
                return Unauthorized();
            }

            var recording = Find(data, id);
            if (recording is null)
            {
                return Results.Json(new JsonObject { ["error"] = $"Recording {id} not found." }, statusCode: 404);
            }

            var result = Summary(recording);
            // Segments only when asked for; one Pocket has not transcribed yet has none.
            if ((include ?? string.Empty).Split(',', StringSplitOptions.TrimEntries).Contains("transcript"))
            {
                result["transcript"] = recording["transcript"]?.DeepClone() ?? new JsonArray();
            }

            return Results.Json(result);
        });

        app.MapPost("/pocket-stub/send-webhook", async (HttpRequest request, CancellationToken cancellationToken) =>
        {
            JsonNode? body;
            try
            {
                body = await JsonNode.ParseAsync(request.Body, cancellationToken: cancellationToken);
            }
            catch (JsonException)
            {
                body = null;
            }

            var recordingId = (string?)body?["recordingId"];
            // The stand-in only ever calls this machine.
            if (string.IsNullOrWhiteSpace(recordingId)
                || !Uri.TryCreate((string?)body?["url"], UriKind.Absolute, out var target)
                || !target.IsLoopback)
            {
                return Results.Json(new JsonObject { ["error"] = "Send {\"recordingId\": ..., \"url\": a loopback http URL}." }, statusCode: 400);
            }

            var recording = Find(data, recordingId);
            if (recording is null)
            {
                return Results.Json(new JsonObject { ["error"] = $"Recording {recordingId} not found." }, statusCode: 404);
            }

            var payload = new JsonObject
            {
                ["event"] = "transcription.completed",
                ["timestamp"] = DateTimeOffset.UtcNow.ToString("O"),
                ["recording"] = new JsonObject
                {
                    ["id"] = recordingId,
                    ["title"] = recording["title"]?.DeepClone(),
                    ["duration"] = recording["duration"]?.DeepClone(),
                    ["createdAt"] = recording["created_at"]?.DeepClone(),
                },
            };

            // Signed over the exact bytes sent: sha256=<hex HMAC-SHA256 of the body, keyed with the secret>.
            var bytes = Encoding.UTF8.GetBytes(payload.ToJsonString());
            var secret = Encoding.UTF8.GetBytes((string?)data.Get("pocket")["webhookSecret"] ?? string.Empty);
            using var delivery = new HttpRequestMessage(HttpMethod.Post, target) { Content = new ByteArrayContent(bytes) };
            delivery.Content.Headers.ContentType = new("application/json");
            delivery.Headers.Add("X-Pocket-Signature", "sha256=" + Convert.ToHexStringLower(HMACSHA256.HashData(secret, bytes)));
            try
            {
                using var response = await WebhookClient.SendAsync(delivery, cancellationToken);
                // The receiver's answer is passed back, so a caller sees whether it was accepted.
                return Results.Json(new JsonObject { ["status"] = (int)response.StatusCode });
            }
            catch (HttpRequestException ex)
            {
                return Results.Json(new JsonObject { ["error"] = "Delivery failed: " + ex.Message }, statusCode: 502);
            }
        });
    }

    private static IEnumerable<JsonNode> Recordings(StubData data) =>
        data.Get("pocket")["recordings"]?.AsArray().OfType<JsonNode>() ?? [];

    private static JsonNode? Find(StubData data, string id) =>
        Recordings(data).FirstOrDefault(r => string.Equals((string?)r["id"], id, StringComparison.Ordinal));

    private static JsonObject Summary(JsonNode recording) => new()
    {
        ["id"] = recording["id"]?.DeepClone(),
        ["title"] = recording["title"]?.DeepClone(),
        ["duration"] = recording["duration"]?.DeepClone(),
        ["created_at"] = recording["created_at"]?.DeepClone(),
    };

    private static bool IsAuthorized(HttpRequest request, StubData data)
    {
        var key = StubHttp.BearerToken(request);
        return key.Length > 0 && (data.Get("pocket")["apiKeys"]?.AsArray().Any(k => (string?)k == key) ?? false);
    }

    private static IResult Unauthorized() => Results.Json(new JsonObject { ["error"] = "Invalid or missing API key." }, statusCode: 401);
}
