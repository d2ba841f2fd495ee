using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace AiManagerPipeline.Core.Auth;

/// <summary>
/// Cross-platform <see cref="ISecureTokenStore"/> for Linux/macOS (and any non-Windows host).
///
/// Linux has no DPAPI, so this store uses no third-party dependencies:
///   1. On the first save it writes a random secret to <c>&lt;session file&gt;.key</c>; user name,
///      machine name and machine id are readable by others, so they cannot be the secret. A
///      session file saved before the key file existed still loads with the secret derived from
///      the login user, the machine name and the OS machine id (<c>/etc/machine-id</c> →
///      <c>/var/lib/dbus/machine-id</c>).
///   2. It encrypts the session blob with AES-256-GCM (.NET BCL <c>AesGcm</c>) using a key
///      PBKDF2-derived from that secret with a per-file random salt; a blob that is not in this
///      format loads as "no session".
///   3. It chmods both files to 0600 (owner read/write), mirroring how DPAPI scopes the file to
///      the current Windows user.
/// </summary>
public sealed class EncryptedFileTokenStore : ISecureTokenStore
{
    // File layout: MagicHeader || salt(16) || nonce(12) || tag(16) || ciphertext.
    private static readonly byte[] MagicHeader = Encoding.ASCII.GetBytes("AMPT1");
    /// <summary>
    /// Changing any of these sizes or the header shifts the file layout, so previously saved files
    /// stop decrypting.
    /// </summary>
    private const int SaltSize = 16;
    private const int NonceSize = 12;
    private const int TagSize = 16;
    private const int KeySize = 32; // AES-256
    /// <summary>
    /// Each Save and Load runs 100,000 PBKDF2 rounds, so both are slow on purpose.
    /// </summary>
    private const int Iterations = 100_000;

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = false
    };

    private readonly string _filePath;
    private readonly string _keyPath;
    private readonly byte[] _machineUserSecret;

    public EncryptedFileTokenStore(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            throw new ArgumentException("Session file path must be provided.", nameof(filePath));
        }

        _filePath = Path.GetFullPath(filePath);
        _keyPath = _filePath + ".key";
        // Reads session files saved before the key file existed. Computed once; a later rename of
        // the user or machine, or a changed machine id, makes such files load as no session.
        _machineUserSecret = DeriveMachineUserSecret();
    }

    public string FilePath => _filePath;

    public GitHubSession? Load()
    {
        if (!File.Exists(_filePath))
        {
            return null;
        }

        try
        {
            byte[] blob = File.ReadAllBytes(_filePath);
            string? json = Decrypt(blob, File.Exists(_keyPath) ? File.ReadAllBytes(_keyPath) : _machineUserSecret);
            // A blob with a wrong header or too short returns null directly; a bad tag throws
            // CryptographicException and is caught below.
            return json is null ? null : JsonSerializer.Deserialize<GitHubSession>(json, JsonOptions);
        }
        catch (Exception ex) when (ex is CryptographicException or IOException or JsonException or ArgumentException)
        {
            // Corrupt / unreadable — treat as no session rather than crashing the app.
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

        if (!File.Exists(_keyPath))
        {
            File.WriteAllBytes(_keyPath, RandomNumberGenerator.GetBytes(KeySize));
            RestrictToOwner(_keyPath);
        }

        string json = JsonSerializer.Serialize(session, JsonOptions);
        byte[] blob = Encrypt(Encoding.UTF8.GetBytes(json), File.ReadAllBytes(_keyPath));
        File.WriteAllBytes(_filePath, blob);
        // Mode is set after the write, so the file briefly carries the default permissions.
        RestrictToOwner(_filePath);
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

    // --- crypto ------------------------------------------------------------------------

    private static byte[] Encrypt(byte[] plaintext, byte[] secret)
    {
        // Fresh salt and nonce on every save, so one key and nonce pair is never reused across
        // writes.
        byte[] salt = RandomNumberGenerator.GetBytes(SaltSize);
        byte[] nonce = RandomNumberGenerator.GetBytes(NonceSize);
        byte[] key = DeriveKey(secret, salt);

        var ciphertext = new byte[plaintext.Length];
        var tag = new byte[TagSize];
        using var aes = new AesGcm(key, TagSize);
        // With default .NET AesGcm, ciphertext length equals plaintext length.
        aes.Encrypt(nonce, plaintext, ciphertext, tag);

        using var ms = new MemoryStream();
        ms.Write(MagicHeader);
        ms.Write(salt);
        ms.Write(nonce);
        ms.Write(tag);
        ms.Write(ciphertext);
        return ms.ToArray();
    }

    // Returns the plaintext string, or null when the blob is not in our AES format (so Load can
    // surface "no session" rather than crash on a corrupted / foreign file).
    private static string? Decrypt(byte[] blob, byte[] secret)
    {
        // 5 + 16 + 12 + 16 = 49 bytes; a blob of exactly 49 bytes holds an empty ciphertext and
        // decrypts to an empty string.
        int headerLength = MagicHeader.Length + SaltSize + NonceSize + TagSize;
        if (blob.Length < headerLength)
        {
            return null;
        }

        int offset = 0;
        for (int i = 0; i < MagicHeader.Length; i++)
        {
            if (blob[offset] != MagicHeader[i])
            {
                return null;
            }

            offset++;
        }

        byte[] salt = blob.AsSpan(offset, SaltSize).ToArray();
        offset += SaltSize;
        byte[] nonce = blob.AsSpan(offset, NonceSize).ToArray();
        offset += NonceSize;
        byte[] tag = blob.AsSpan(offset, TagSize).ToArray();
        offset += TagSize;
        byte[] ciphertext = blob.AsSpan(offset).ToArray();

        byte[] key = DeriveKey(secret, salt);
        var plaintext = new byte[ciphertext.Length];
        using var aes = new AesGcm(key, TagSize);
        // Throws CryptographicException when the tag does not match, including a file saved under
        // a different user, machine or machine id.
        aes.Decrypt(nonce, ciphertext, tag, plaintext);
        return Encoding.UTF8.GetString(plaintext);
    }

    private static byte[] DeriveKey(byte[] secret, byte[] salt)
        => Rfc2898DeriveBytes.Pbkdf2(secret, salt, Iterations, HashAlgorithmName.SHA256, KeySize);

    private static byte[] DeriveMachineUserSecret()
    {
        string userName = Environment.UserName ?? string.Empty;
        string machineName = Environment.MachineName ?? string.Empty;
        // Empty on non-Linux hosts, so there the secret rests only on user and machine name.
        string machineId = ReadPosixMachineId();

        // Separate components with \x01 so two different component combinations cannot collide.
        return Encoding.UTF8.GetBytes($"AiManagerPipeline\x01{userName}\x01{machineName}\x01{machineId}");
    }

    private static string ReadPosixMachineId()
    {
        try
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                // The first existing file wins; the second path is read only when the first is
                // absent.
                foreach (string candidate in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
                {
                    if (File.Exists(candidate))
                    {
                        // Trimmed so a trailing newline in the file does not alter the derived
                        // secret.
                        return File.ReadAllText(candidate).Trim();
                    }
                }
            }
        }
        catch (IOException)
        {
            // Unreadable — fall back to the user+machine-name secret.
        }

        return string.Empty;
    }

    private static void RestrictToOwner(string path)
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return;
        }

        try
        {
            // Owner read and write only, which is mode 0600.
            File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite);
        }
        catch (Exception ex) when (ex is IOException or PlatformNotSupportedException or UnauthorizedAccessException)
        {
            // No unix mode support on this filesystem — the encryption above still protects the
            // token, so never block the app on a chmod failure.
        }
    }
}
