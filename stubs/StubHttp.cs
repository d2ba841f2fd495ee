// Part of the stand-in program for the app's external services (see Program.cs).
// Request reading the route files share: the bearer token the app's clients send, and a form body.
namespace AiManagerPipeline.Stubs;

/// <summary>Reads a request's bearer token and form the same way for every route.</summary>
internal static class StubHttp
{
    private const string BearerScheme = "Bearer ";

    // The token of an "Authorization: Bearer <token>" header, trimmed; empty without one.
    public static string BearerToken(HttpRequest request)
    {
        var header = request.Headers.Authorization.ToString();
        return header.StartsWith(BearerScheme, StringComparison.OrdinalIgnoreCase) ? header[BearerScheme.Length..].Trim() : string.Empty;
    }

    // Null when the body is not a form.
    public static async Task<IFormCollection?> ReadFormAsync(HttpRequest request) =>
        request.HasFormContentType ? await request.ReadFormAsync() : null;
}
