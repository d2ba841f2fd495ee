using System;
using System.Globalization;

namespace AiManagerPipeline.Core.Updates
{
    /// <summary>Semantic compare for desktop update checks (strips optional leading v or V).</summary>
    public static class ClientSemanticVersion
    {
        /// <summary>
        /// Compare major.minor.patch versions. Optional leading <c>v</c> or <c>V</c> and any
        /// pre-release/build suffix after <c>-</c> or <c>+</c> are ignored.
        /// Two unparseable versions compare equal; an unparseable one sorts before a parseable one.
        /// </summary>
        public static int Compare(string a, string b)
        {
            bool aOk = TryParse(a, out var pa);
            bool bOk = TryParse(b, out var pb);
            if (!aOk && !bOk)
            {
                // Treating two unparseable versions as equal keeps the comparison consistent for
                // sorting.
                return 0;
            }
            if (!aOk) return -1;
            if (!bOk) return 1;

            for (int i = 0; i < 3; i++)
            {
                // Numeric per component, so 1.10.0 is newer than 1.9.0, unlike a string compare.
                int c = pa[i].CompareTo(pb[i]);
                if (c != 0) return c;
            }
            return 0;
        }

        private static bool TryParse(string version, out int[] parts)
        {
            parts = new int[3];
            if (string.IsNullOrWhiteSpace(version)) return false;
            string v = version.Trim();
            // Only one leading v or V is removed; "vv1" then fails to parse.
            if (v.StartsWith("v", StringComparison.OrdinalIgnoreCase))
                v = v.Substring(1);

            // Suffix is cut before splitting, so "1.2.3-beta" and "1.2.3+abc" both compare equal
            // to 1.2.3.
            int suffix = v.IndexOfAny(new[] { '-', '+' });
            if (suffix >= 0)
                v = v.Substring(0, suffix);

            var tokens = v.Split('.');
            if (tokens.Length == 0) return false;
            // Missing components stay 0 ("2" equals "2.0.0"); tokens beyond the third are never
            // read, so "1.2.3.x" still parses. An empty component, as in "1..3", fails.
            for (int i = 0; i < 3 && i < tokens.Length; i++)
            {
                if (!int.TryParse(tokens[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
                    return false;
                parts[i] = value;
            }
            return true;
        }
    }
}
