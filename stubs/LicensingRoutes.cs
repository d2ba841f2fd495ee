// Part of the stand-in program for the app's external services (see Program.cs).
// Stands in for the licence and update server. Activation always refuses: no key is valid here.
// The update check answers from data/updates.json.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace AiManagerPipeline.Stubs;

/// <summary>POST /api/licenses/activate (always refused) and GET /api/updates/latest?channel=….</summary>
public static class LicensingRoutes
{
    public static void MapLicensing(this WebApplication app, StubData data)
    {
        app.MapPost("/api/licenses/activate", async (HttpRequest request) =>
        {
            string? key, machineId, deviceName;
            try
            {
                var body = await JsonNode.ParseAsync(request.Body);
                key = (string?)body?["licenseKey"];
                machineId = (string?)body?["machineId"];
                deviceName = (string?)body?["deviceName"];
            }
            catch (Exception ex) when (ex is JsonException or InvalidOperationException or FormatException)
            {
                return Refusal(StatusCodes.Status400BadRequest, "invalid_request", "The body is not an activation request.");
            }

            if (string.IsNullOrWhiteSpace(key) || string.IsNullOrWhiteSpace(machineId))
            {
                return Refusal(StatusCodes.Status400BadRequest, "invalid_request", "A license key and a machine id are required.");
            }

            // The stand-in knows no licences, so every well-formed request is refused with its reason.
            var device = string.IsNullOrWhiteSpace(deviceName) ? machineId : deviceName;
            return Refusal(StatusCodes.Status403Forbidden, "refused", $"This licence server stand-in activates no keys; {key} was not activated on {device}.");
        });

        app.MapGet("/api/updates/latest", (string? channel) =>
        {
            var name = string.IsNullOrWhiteSpace(channel) ? "stable" : channel.Trim();
            var latest = data.Get("updates")["releases"]!.AsArray()
                .Where(r => string.Equals((string?)r?["channel"], name, StringComparison.OrdinalIgnoreCase))
                .MaxBy(r => ParseVersion((string?)r?["version"]));
            return latest is null
                ? Results.Json(new JsonObject { ["message"] = $"No releases on the {name} channel." }, statusCode: StatusCodes.Status404NotFound)
                : Results.Json(latest.DeepClone());
        });
    }

    /// <summary>major.minor.patch with a leading v and any -/+ suffix dropped; unreadable sorts first.</summary>
    private static Version ParseVersion(string? text)
    {
        var v = (text ?? string.Empty).Trim().TrimStart('v', 'V');
        var cut = v.IndexOfAny(['-', '+']);
        return Version.TryParse(cut >= 0 ? v[..cut] : v, out var version) ? version : new Version(0, 0);
    }

    private static IResult Refusal(int status, string code, string message) =>
        Results.Json(new JsonObject { ["valid"] = false, ["status"] = code, ["message"] = message }, statusCode: status);
}
