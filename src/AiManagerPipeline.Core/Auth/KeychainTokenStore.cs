/*
 * Keeps a GitHubSession in the macOS keychain by running the security tool through IProcessRunner.
 * The session is stored as Base64-encoded JSON in a generic password under a fixed service name
 * and an account name. Load reverses those steps, and falls back to the wrapped store if the tool
 * cannot start, exits nonzero, prints nothing or returns undecodable data. Save writes to the
 * fallback only when the keychain write fails. Clear always clears both stores.
 */
using System.Text;
using System.Text.Json;
using AiManagerPipeline.Core.Llm;

namespace AiManagerPipeline.Core.Auth;

/// <summary>
/// macOS token vault that writes to the system Keychain via /usr/bin/security.
/// Falls back to the provided <see cref="ISecureTokenStore"/> when the keychain is unreachable.
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("macos")]
public sealed class KeychainTokenStore : ISecureTokenStore
{
    private const string Service = "AiManagerPipeline";
    private const string SecurityTool = "/usr/bin/security";

    private readonly IProcessRunner _runner;
    private readonly ISecureTokenStore _fallback;
    private readonly string _account;

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = false,
    };

    public KeychainTokenStore(ISecureTokenStore fallback, IProcessRunner? runner = null, string? account = null)
    {
        _fallback = fallback ?? throw new ArgumentNullException(nameof(fallback));
        _runner = runner ?? new ProcessRunner();
        // With no account given, the current user name is used.
        _account = !string.IsNullOrWhiteSpace(account) ? account : Environment.UserName ?? "user";
    }

    public GitHubSession? Load()
    {
        // -w prints only the stored password, which is the Base64 payload.
        var result = _runner.Run(SecurityTool, $"find-generic-password -a {Quote(_account)} -s {Service} -w");
        if (!result.Started)
        {
            return _fallback.Load();
        }

        if (result.ExitCode != 0 || string.IsNullOrWhiteSpace(result.StandardOutput))
        {
            return _fallback.Load();
        }

        try
        {
            // Base64 output holds only letters, digits, '+', '/' and '=', so the payload can go on
            // the command line unquoted in Save.
            var bytes = Convert.FromBase64String(result.StandardOutput.Trim());
            var json = Encoding.UTF8.GetString(bytes);
            return JsonSerializer.Deserialize<GitHubSession>(json, JsonOptions);
        }
        catch (Exception exception) when (exception is FormatException or JsonException or ArgumentException)
        {
            return _fallback.Load();
        }
    }

    public void Save(GitHubSession session)
    {
        ArgumentNullException.ThrowIfNull(session);
        var json = JsonSerializer.Serialize(session, JsonOptions);
        var encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

        // -U updates an existing item for this account and service instead of failing on the
        // duplicate.
        var result = _runner.Run(SecurityTool, $"add-generic-password -a {Quote(_account)} -s {Service} -w {encoded} -U");
        if (!result.Started || result.ExitCode != 0)
        {
            _fallback.Save(session);
        }
    }

    public void Clear()
    {
        // The tool's result is ignored, so a missing item still lets the fallback be cleared.
        _runner.Run(SecurityTool, $"delete-generic-password -a {Quote(_account)} -s {Service}");
        _fallback.Clear();
    }

    /// <summary>
    /// Wraps the value in double quotes and escapes any embedded double quote with a backslash.
    /// </summary>
    private static string Quote(string value) => "\"" + value.Replace("\"", "\\\"") + "\"";
}
