// Stand-in for the SqlSugar ORM: the SQL functions used inside query lambdas, computed in memory.
namespace SqlSugar;

public static class SqlFunc
{
    /// <summary>Concatenation; NULL when any part is NULL, as in SQL.</summary>
    public static string MergeString(params string[] values) => values.Any(v => v == null) ? null : string.Concat(values);

    public static TResult IIF<TResult>(bool isTrue, TResult thenValue, TResult elseValue) => isTrue ? thenValue : elseValue;
}
