/*
 * Immutable outcome of a license check, carrying validity, status, message and optional plan,
 * expiry and login.
 */
using System;

namespace AiManagerPipeline.Core.Licensing
{
    public sealed record LicenseStatusResult(
        bool Valid, 
        string Status, 
        string Message, 
        string? Plan = null, 
        DateTimeOffset? ExpiresAt = null, 
        string? Login = null)
    {
        /// <summary>
        /// Always yields an invalid result; plan, expiry and login stay null through their
        /// defaults.
        /// </summary>
        public static LicenseStatusResult LocalError(string status, string message) => new(false, status, message);
    }
}
