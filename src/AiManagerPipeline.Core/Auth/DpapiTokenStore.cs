using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using AiManagerPipeline.Core.Platform;

namespace AiManagerPipeline.Core.Auth;

/// <summary>
/// Windows-only token store that uses <see cref="ProtectedData"/> (DPAPI) to encrypt the
/// session blob with a key tied to the current Windows user, so two Windows accounts on the
/// same machine cannot read each other's tokens.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class DpapiTokenStore : ISecureTokenStore
{
    /// <summary>
    /// Extra entropy means a blob protected by other code for the same Windows user still fails to
    /// unprotect here; changing this string makes every existing session file unreadable.
    /// </summary>
    private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("AiManagerPipeline.GitHubSession.v1");

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = false
    };

    private readonly string _filePath;

    public DpapiTokenStore(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            throw new ArgumentException("Session file path must be provided.", nameof(filePath));
        }

        // Resolved once at construction so a later working-directory change cannot move the file.
        _filePath = Path.GetFullPath(filePath);
    }

    public string FilePath => _filePath;

    /// <summary>
    /// Default location for the session file when the caller does not want to choose.
    /// Delegates to <see cref="AppPaths"/>.
    /// </summary>
    public static string DefaultSessionPath() => AppPaths.SessionFile;

    public GitHubSession? Load()
    {
        if (!File.Exists(_filePath))
        {
            return null;
        }

        try
        {
            byte[] cipher = File.ReadAllBytes(_filePath);
            // CurrentUser scope ties decryption to the Windows account that saved the file.
            byte[] plain = ProtectedData.Unprotect(cipher, Entropy, DataProtectionScope.CurrentUser);
            string json = Encoding.UTF8.GetString(plain);
            // The JSON may decode to null, which Load returns as no session.
            return JsonSerializer.Deserialize<GitHubSession>(json, JsonOptions);
        }
        catch (Exception ex) when (ex is CryptographicException or IOException or JsonException or ArgumentException)
        {
            // Corrupt or rotated by DPAPI — treat as no session rather than crashing the app.
            return null;
        }
    }

    public void Save(GitHubSession session)
    {
        ArgumentNullException.ThrowIfNull(session);

        string? dir = Path.GetDirectoryName(_filePath);
        if (!string.IsNullOrEmpty(dir))
        {
            Directory.CreateDirectory(dir);
        }

        string json = JsonSerializer.Serialize(session, JsonOptions);
        byte[] plain = Encoding.UTF8.GetBytes(json);
        byte[] cipher = ProtectedData.Protect(plain, Entropy, DataProtectionScope.CurrentUser);
        // Overwrites in place; an interrupted write leaves a file that Load treats as no session.
        File.WriteAllBytes(_filePath, cipher);
    }

    public void Clear()
    {
        try
        {
            if (File.Exists(_filePath))
            {
                File.Delete(_filePath);
            }
        }
        catch (IOException)
        {
            // Best-effort cleanup; nothing actionable.
        }
    }
}
