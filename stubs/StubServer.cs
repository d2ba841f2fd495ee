// Part of the stand-in program for the app's external services (see Program.cs).
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace AiManagerPipeline.Stubs;

/// <summary>Builds the stand-in web app; tests start it in-process on a free loopback port.</summary>
public static class StubServer
{
    // data/ is copied beside the build output, for the program and for tests alike.
    private static string DataDirectory => Path.Combine(AppContext.BaseDirectory, "data");

    public static WebApplication Build(string url)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || !uri.IsLoopback)
        {
            throw new ArgumentException("The stand-in binds to a loopback address only.", nameof(url));
        }

        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls(url);
        builder.Logging.ClearProviders();
        var app = builder.Build();
        var data = new StubData(DataDirectory);
        app.MapGitHub(data);
        app.MapGitHubModels(data);
        app.MapPocket(data);
        app.MapJira(data);
        app.MapWiz(data);
        app.MapLicensing(data);
        return app;
    }

    /// <summary>Starts the stand-in on a free port of 127.0.0.1 and returns it with its base URL.</summary>
    public static async Task<(WebApplication App, string BaseUrl)> StartAsync()
    {
        var app = Build("http://127.0.0.1:0");
        await app.StartAsync().ConfigureAwait(false);
        var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        return (app, address.TrimEnd('/'));
    }
}
