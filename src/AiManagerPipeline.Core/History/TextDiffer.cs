using System;
using System.Collections.Generic;
using System.Linq;

namespace AiManagerPipeline.Core.History;

/// <summary>A line-level change between two versions of a note.</summary>
public enum DiffKind
{
    /// <summary>The line is the same in both versions.</summary>
    Unchanged,

    /// <summary>The line was added in the newer version.</summary>
    Added,

    /// <summary>The line was removed from the older version.</summary>
    Removed
}

/// <summary>One line of a diff, tagged with its change kind.</summary>
public sealed record DiffLine(DiffKind Kind, string Text);

/// <summary>
/// Line-level diff between two text versions, over an LCS (longest common subsequence)
/// algorithm: the longest run of lines kept unchanged, everything else reported as
/// added or removed. Compares the raw stored text — whitespace, blank lines, and
/// markdown characters all count as content, same as the source of truth itself.
/// </summary>
public static class TextDiffer
{
    /// <summary>The per-line changes that turn <paramref name="oldText"/> into <paramref name="newText"/>, in order.</summary>
    public static IReadOnlyList<DiffLine> Diff(string oldText, string newText)
    {
        // Null and empty text both give zero lines, so diffing against an empty version reports
        // every line of the other side as added or removed.
        var oldLines = SplitLines(oldText);
        var newLines = SplitLines(newText);
        // lengths[i, j] holds the LCS length of oldLines[i..] and newLines[j..]; the walk below
        // reads it to pick each step.
        var lengths = BuildLcsTable(oldLines, newLines);

        var result = new List<DiffLine>();
        var i = 0;
        var j = 0;
        // Both cursors only move forward, so the output is old and new text interleaved in reading
        // order.
        while (i < oldLines.Length && j < newLines.Length)
        {
            if (oldLines[i] == newLines[j])
            {
                result.Add(new DiffLine(DiffKind.Unchanged, oldLines[i]));
                i++;
                j++;
            }
            else if (lengths[i + 1, j] >= lengths[i, j + 1])
            {
                // Dropping from the older text is at least as good as adding to the
                // newer one — the older line is the one that moved on.
                result.Add(new DiffLine(DiffKind.Removed, oldLines[i]));
                i++;
            }
            else
            {
                result.Add(new DiffLine(DiffKind.Added, newLines[j]));
                j++;
            }
        }

        // Once one side is exhausted, whatever is left on the other side can only be removals or
        // additions.
        while (i < oldLines.Length)
        {
            result.Add(new DiffLine(DiffKind.Removed, oldLines[i]));
            i++;
        }
        while (j < newLines.Length)
        {
            result.Add(new DiffLine(DiffKind.Added, newLines[j]));
            j++;
        }

        return result;
    }

    /// <summary>
    /// The diff as a text listing — one line per change, prefixed <c>+ </c> (added),
    /// <c>- </c> (removed), or two spaces (unchanged) — for surfaces without a diff view.
    /// </summary>
    public static string Render(IReadOnlyList<DiffLine> diff)
    {
        ArgumentNullException.ThrowIfNull(diff);
        return string.Join('\n', diff.Select(d => d.Kind switch
        {
            DiffKind.Added => "+ " + d.Text,
            DiffKind.Removed => "- " + d.Text,
            _ => "  " + d.Text
        }));
    }

    /// <summary>
    /// The table is one row and column larger than the inputs; the extra row and column stay zero
    /// and serve as the empty-suffix base case. Memory is (old+1)*(new+1) ints, e.g. 1,000 by 1,000
    /// lines is about a million cells.
    /// </summary>
    private static int[,] BuildLcsTable(string[] oldLines, string[] newLines)
    {
        var table = new int[oldLines.Length + 1, newLines.Length + 1];
        // Filled from the bottom-right corner backwards, because each cell depends on the cells
        // below and to its right.
        for (var i = oldLines.Length - 1; i >= 0; i--)
        {
            for (var j = newLines.Length - 1; j >= 0; j--)
            {
                table[i, j] = oldLines[i] == newLines[j]
                    ? table[i + 1, j + 1] + 1
                    : Math.Max(table[i + 1, j], table[i, j + 1]);
            }
        }

        return table;
    }

    private static string[] SplitLines(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return Array.Empty<string>();
        }

        // CRLF is folded before lone CR so that "\r\n" becomes one break, not two. A trailing
        // newline yields a final empty line, which then counts as content.
        return text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
    }
}
