/*
 * Possible results of a device-token request, from success through pending, slow-down, expiry,
 * denial or error.
 */
namespace AiManagerPipeline.Core.Auth;

public enum DeviceTokenStatus
{
    Success,
    AuthorizationPending,
    SlowDown,
    ExpiredToken,
    AccessDenied,
    Error,
}
