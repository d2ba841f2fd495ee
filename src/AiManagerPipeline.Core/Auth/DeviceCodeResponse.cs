namespace AiManagerPipeline.Core.Auth;

/// <summary>Response from the GitHub Device Flow init endpoint.</summary>
public sealed record DeviceCodeResponse(
    string DeviceCode,
    string UserCode,
    string VerificationUri,
    int Interval,
    int ExpiresIn);
