/*
 * Chooses the token store for the current OS: DpapiTokenStore on Windows, KeychainTokenStore
 * backed by an encrypted file on macOS, and an encrypted file on any other platform.
 */
using System.Runtime.InteropServices;

namespace AiManagerPipeline.Core.Auth;

public static class SecureTokenStoreFactory
{
    public static ISecureTokenStore Create(string sessionFilePath)
    {
        // A blank path throws before any store is built.
        if (string.IsNullOrWhiteSpace(sessionFilePath))
        {
            throw new ArgumentException("Session file path must be provided.", nameof(sessionFilePath));
        }

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return new DpapiTokenStore(sessionFilePath);
        }

        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            return new KeychainTokenStore(new EncryptedFileTokenStore(sessionFilePath));
        }

        return new EncryptedFileTokenStore(sessionFilePath);
    }
}
