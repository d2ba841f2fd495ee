namespace AiManagerPipeline.Core.Licensing;

/// <summary>
/// Checks the shape of a licence key (AMP-XXXXX-XXXXX-XXXXX-XXXXX) before anything is sent. Only
/// the licence server decides whether a key is valid.
/// </summary>
public static class LicenseKeyValidator
{
    private const string Prefix = "AMP";
    private const int GroupCount = 4;
    private const int GroupLength = 5;

    /// <summary>
    /// The key in canonical form, or null when it does not have the shape. Case, surrounding
    /// blanks and missing dashes or spaces between groups are forgiven, as pasted keys often
    /// lose them.
    /// </summary>
    public static string? Normalize(string? key)
    {
        if (string.IsNullOrWhiteSpace(key))
        {
            return null;
        }

        var compact = key.Trim().ToUpperInvariant().Replace("-", string.Empty).Replace(" ", string.Empty);
        if (compact.Length != Prefix.Length + GroupCount * GroupLength
            || !compact.StartsWith(Prefix, StringComparison.Ordinal)
            || !compact.All(char.IsAsciiLetterOrDigit))
        {
            return null;
        }

        var groups = Enumerable.Range(0, GroupCount).Select(i => compact.Substring(Prefix.Length + i * GroupLength, GroupLength));
        return Prefix + "-" + string.Join("-", groups);
    }
}
