namespace AiManagerPipeline.Core.Licensing;

// SKELETON: issue 6 writes the validator.
public static class LicenseKeyValidator
{
    public static string? Normalize(string? key) => throw new NotImplementedException();
}
