// Part of the stand-in program for the app's external services (see Program.cs).
namespace AiManagerPipeline.Stubs;

// SKELETON: routes come with the issue that writes the matching client.
public static class LicensingRoutes
{
    public static void MapLicensing(this WebApplication app, StubData data)
    {
    }
}
