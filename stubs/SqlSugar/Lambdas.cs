// Stand-in for the SqlSugar ORM: turns the callers' lambdas into delegates run over in-memory rows.
using System.Linq.Expressions;

namespace SqlSugar;

internal static class Lambdas
{
    /// <summary>Compiles a lambda whose k parameters read the first k items of a joined row.
    /// Member access and instance calls on null give the default value, as NULL does in SQL.</summary>
    public static Func<object[], TR> Bind<TR>(LambdaExpression lambda, Expression body = null)
    {
        var row = Expression.Parameter(typeof(object[]), "row");
        var map = new Dictionary<ParameterExpression, Expression>();
        for (var i = 0; i < lambda.Parameters.Count; i++)
            map[lambda.Parameters[i]] = Expression.Convert(Expression.ArrayIndex(row, Expression.Constant(i)), lambda.Parameters[i].Type);
        var b = new Rewriter(map).Visit(body ?? lambda.Body);
        return Expression.Lambda<Func<object[], TR>>(Expression.Convert(b, typeof(TR)), row).Compile();
    }

    public static Func<object, TR> Bind1<TR>(LambdaExpression lambda, Expression body = null)
    {
        var f = Bind<TR>(lambda, body);
        return o => f(new[] { o });
    }

    public static Expression Strip(Expression e)
    {
        while (e is UnaryExpression { NodeType: ExpressionType.Convert or ExpressionType.ConvertChecked } u) e = u.Operand;
        return e;
    }

    /// <summary>Property names named by `x => x.A`, `x => (object)x.A` or `x => new { x.A, x.B }`.</summary>
    public static string[] Members(LambdaExpression lambda)
    {
        var body = Strip(lambda.Body);
        var parts = body is NewExpression n ? n.Arguments.ToArray() : body is MemberInitExpression mi
            ? mi.Bindings.OfType<MemberAssignment>().Select(a => a.Expression).ToArray() : new[] { body };
        return parts.Select(p => Strip(p) is MemberExpression m ? m.Member.Name
            : throw new SqlSugarException($"Not a column: {p}")).ToArray();
    }

    /// <summary>The key expressions of `x => x.A` or `x => new { x.A, x.B }`.</summary>
    public static Expression[] Keys(LambdaExpression lambda) =>
        Strip(lambda.Body) is NewExpression n && n.Arguments.Count > 0 ? n.Arguments.ToArray() : new[] { lambda.Body };

    private sealed class Rewriter(Dictionary<ParameterExpression, Expression> map) : ExpressionVisitor
    {
        protected override Expression VisitParameter(ParameterExpression node) => map.TryGetValue(node, out var e) ? e : node;

        protected override Expression VisitMember(MemberExpression node)
        {
            var inner = Visit(node.Expression);
            return Guarded(inner) ? Guard(inner, v => node.Update(v), node.Type) : node.Update(inner);
        }

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            var obj = Visit(node.Object);
            var args = Visit(node.Arguments);
            return Guarded(obj) && node.Type != typeof(void) ? Guard(obj, v => node.Update(v, args), node.Type) : node.Update(obj, args);
        }

        private static bool Guarded(Expression e) => e != null && !e.Type.IsValueType && e is not ConstantExpression;

        private static Expression Guard(Expression inner, Func<Expression, Expression> use, Type type)
        {
            var v = Expression.Variable(inner.Type);
            return Expression.Block(type, new[] { v }, Expression.Assign(v, inner),
                Expression.Condition(Expression.ReferenceEqual(v, Expression.Constant(null)), Expression.Default(type), use(v), type));
        }
    }
}
