namespace AiManagerPipeline.Core.Auth;

/// <summary>Result of polling for the device flow access token.</summary>
public sealed record DeviceTokenResult(
    DeviceTokenStatus Status,
    string? AccessToken,
    string? Scope,
    string? Message)
{
    public bool Success => Status == DeviceTokenStatus.Success;
    /// <summary>
    /// SlowDown still counts as pending; every other status stops polling.
    /// </summary>
    public bool ShouldKeepPolling => Status is DeviceTokenStatus.AuthorizationPending or DeviceTokenStatus.SlowDown;
}
