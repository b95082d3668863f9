/*
 * Scores how alike two strings are on a 0 to 1 scale using one of three algorithms. Similarity
 * normalises nulls to empty, optionally lower-cases both strings, and short-circuits equal or
 * empty inputs. It then dispatches to a Levenshtein distance, a longest-common-subsequence length
 * or a Jaro-Winkler score, and converts the first two into ratios.
 */
namespace Rendanix.Core;

/// <summary>
/// 字符串相似度算法
/// </summary>
public enum StringSimilarity
{
    /// <summary>编辑距离</summary>
    Levenshtein,
    /// <summary>Jaro-Winkler</summary>
    JaroWinkler,
    /// <summary>最长公共子序列</summary>
    LongestCommonSubsequence
}

/// <summary>
/// 字符串相似度扩展
/// </summary>
public static class StringSimilarityExtensions
{
    /// <summary>按指定算法计算相似度，0（完全不同）到 1（相同）</summary>
    public static double Similarity(this string source, string target, StringSimilarity algorithm, bool ignoreCase = true)
    {
        source ??= string.Empty;
        target ??= string.Empty;
        if (ignoreCase)
        {
            source = source.ToLowerInvariant();
            target = target.ToLowerInvariant();
        }
        // Equality is checked after lower-casing, so null against null, or "A" against "a" with
        // ignoreCase, scores 1.
        if (source == target) return 1;
        // Returning here also keeps the divisions below away from zero-length denominators.
        if (source.Length == 0 || target.Length == 0) return 0;
        // Levenshtein on "kitten" and "sitting": distance 3 over length 7 gives about 0.571. LCS
        // on "abcd" and "acbd": length 3 gives 2*3/8 = 0.75.
        return algorithm switch
        {
            StringSimilarity.JaroWinkler => JaroWinkler(source, target),
            StringSimilarity.LongestCommonSubsequence => 2.0 * Lcs(source, target) / (source.Length + target.Length),
            _ => 1 - (double)Levenshtein(source, target) / Math.Max(source.Length, target.Length)
        };
    }

    private static int Levenshtein(string s, string t)
    {
        // Only two rows of the edit-distance table are kept. prev starts as 0..t.Length, the cost
        // of building t's prefixes from an empty string.
        var prev = Enumerable.Range(0, t.Length + 1).ToArray();
        var cur = new int[t.Length + 1];
        for (var i = 1; i <= s.Length; i++)
        {
            cur[0] = i;
            for (var j = 1; j <= t.Length; j++)
                cur[j] = Math.Min(Math.Min(cur[j - 1] + 1, prev[j] + 1), prev[j - 1] + (s[i - 1] == t[j - 1] ? 0 : 1));
            (prev, cur) = (cur, prev);
        }
        // After the final swap, prev holds the last computed row, so its last cell is the full
        // distance.
        return prev[t.Length];
    }

    private static int Lcs(string s, string t)
    {
        // Index 0 of both rows is never written and stays 0, giving the empty-prefix base case.
        var prev = new int[t.Length + 1];
        var cur = new int[t.Length + 1];
        for (var i = 1; i <= s.Length; i++)
        {
            for (var j = 1; j <= t.Length; j++)
                cur[j] = s[i - 1] == t[j - 1] ? prev[j - 1] + 1 : Math.Max(prev[j], cur[j - 1]);
            (prev, cur) = (cur, prev);
        }
        return prev[t.Length];
    }

    private static double JaroWinkler(string s, string t)
    {
        // Characters match only within this distance of each other. For lengths 6 and 6 the window
        // is 2.
        var window = Math.Max(0, Math.Max(s.Length, t.Length) / 2 - 1);
        var sMatched = new bool[s.Length];
        var tMatched = new bool[t.Length];
        var matches = 0;
        for (var i = 0; i < s.Length; i++)
        {
            for (var j = Math.Max(0, i - window); j < Math.Min(t.Length, i + window + 1); j++)
            {
                if (tMatched[j] || s[i] != t[j]) continue;
                // Each character of t is claimed by at most one character of s, and the scan stops
                // at the first free match.
                sMatched[i] = tMatched[j] = true;
                matches++;
                break;
            }
        }
        if (matches == 0) return 0;
        var transpositions = 0;
        // Walks the matched characters of both strings in order. Each positional mismatch counts,
        // and the total is halved in the formula.
        for (int i = 0, k = 0; i < s.Length; i++)
        {
            if (!sMatched[i]) continue;
            while (!tMatched[k]) k++;
            if (s[i] != t[k++]) transpositions++;
        }
        double m = matches;
        var jaro = (m / s.Length + m / t.Length + (m - transpositions / 2.0) / m) / 3;
        var prefix = 0;
        while (prefix < Math.Min(4, Math.Min(s.Length, t.Length)) && s[prefix] == t[prefix]) prefix++;
        return jaro + prefix * 0.1 * (1 - jaro);
    }
}
