/*
 * Uniform emptiness checks across objects, strings, sequences, nullable structs and dates, with
 * IsEmpty as the negation of HasVal, plus a conditional Where.
 */
using System.Collections;

namespace Rendanix.Core;

/// <summary>
/// 常用扩展方法
/// </summary>
public static class ObjectExtensions
{
    /// <summary>最小有效日期（1753-01-01）</summary>
    private static readonly DateTime MinDate = new(1753, 1, 1);

    /// <summary>对象不为空（字符串非空白、集合有元素）</summary>
    public static bool HasVal(this object obj) => obj switch
    {
        null => false,
        string s => !string.IsNullOrWhiteSpace(s),
        DateTime d => d.HasVal(),
        IEnumerable e => e.GetEnumerator().MoveNext(),
        _ => true
    };

    /// <summary>
    /// Whitespace-only strings count as empty, matching the string arm of the object overload.
    /// </summary>
    public static bool HasVal(this string value) => !string.IsNullOrWhiteSpace(value);

    public static bool HasVal<T>(this IEnumerable<T> source) => source != null && source.Any();

    /// <summary>
    /// The value is boxed to reach the object switch, so a DateTime? gets the date rule rather than
    /// just a null check. The switch tests string and DateTime before IEnumerable, because a string
    /// is also an IEnumerable.
    /// </summary>
    public static bool HasVal<T>(this T? value) where T : struct => value.HasValue && HasVal((object)value.Value);

    /// <summary>
    /// The comparison is strictly greater, so 1753-01-01 itself and default(DateTime) both count as
    /// empty.
    /// </summary>
    public static bool HasVal(this DateTime value) => value > MinDate;

    public static bool IsEmpty(this object obj) => !obj.HasVal();

    public static bool IsEmpty(this string value) => !value.HasVal();

    public static bool IsEmpty<T>(this IEnumerable<T> source) => !source.HasVal();

    public static bool IsEmpty<T>(this T? value) where T : struct => !value.HasVal();

    public static bool IsEmpty(this DateTime value) => !value.HasVal();

    /// <summary>条件成立时筛选</summary>
    public static IEnumerable<T> WhereIF<T>(this IEnumerable<T> source, bool condition, Func<T, bool> predicate) =>
        condition ? source.Where(predicate) : source;
}
