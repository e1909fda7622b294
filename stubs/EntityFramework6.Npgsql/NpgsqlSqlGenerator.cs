// Stand-in for the SQL generation of EntityFramework6.Npgsql (not served by the registry): turns the
// command trees that EF6 hands a provider (queries, inserts, updates, deletes) into PostgreSQL text.
// Each relational node becomes a sub-select with its EF variable as alias; a Project, Filter, Sort,
// Skip or Limit over a plain sub-select is folded into it, so ORDER BY stays with LIMIT/OFFSET and
// with the outermost projection. Nested rows are flattened into columns named by their paths.
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Globalization;
using System.Linq;
using System.Text;
using NpgsqlTypes;

namespace Npgsql
{
    internal sealed class NpgsqlSqlGenerator
    {
        readonly List<NpgsqlParameter> parameters = new List<NpgsqlParameter>();
        readonly Dictionary<string, Binding> scope = new Dictionary<string, Binding>();
        bool constantsAsParameters;
        int counter;

        public string Sql { get; private set; }
        public IList<NpgsqlParameter> Parameters => parameters;

        /// <summary>Ordered map from a column's path in the row type (dots between names) to its SQL column name.</summary>
        sealed class Cols
        {
            public readonly List<KeyValuePair<string, string>> List = new List<KeyValuePair<string, string>>();
            readonly Dictionary<string, string> map = new Dictionary<string, string>();
            public void Add(string path, string column) { List.Add(new KeyValuePair<string, string>(path, column)); map[path] = column; }
            public string this[string path] => map.TryGetValue(path, out var c) ? c : throw new NotSupportedException("No column for '" + path + "'.");
        }

        sealed class Binding { public string Alias; public Cols Cols; }

        /// <summary>One SELECT, or a table (Table), or finished text such as a UNION (Raw).</summary>
        sealed class Query
        {
            public string Table, Raw, From, Alias, Where, GroupBy, OrderBy, Limit, Offset;
            public List<string> Select;
            public bool Distinct;
            public Cols In, Out;
            public bool Star => Table == null && Raw == null && Select == null && GroupBy == null && !Distinct;

            public string Text()
            {
                if (Table != null) return "SELECT * FROM " + Table;
                if (Raw != null) return Raw;
                var sb = new StringBuilder("SELECT ");
                if (Distinct) sb.Append("DISTINCT ");
                sb.Append(Select == null ? "*" : string.Join(", ", Select)).Append(" FROM ").Append(From);
                if (Where != null) sb.Append(" WHERE ").Append(Where);
                if (GroupBy != null) sb.Append(" GROUP BY ").Append(GroupBy);
                if (OrderBy != null) sb.Append(" ORDER BY ").Append(OrderBy);
                if (Limit != null) sb.Append(" LIMIT ").Append(Limit);
                if (Offset != null) sb.Append(" OFFSET ").Append(Offset);
                return sb.ToString();
            }
        }

        public NpgsqlSqlGenerator(DbCommandTree tree)
        {
            switch (tree)
            {
                case DbQueryCommandTree q:
                    foreach (var p in q.Parameters)
                        parameters.Add(new NpgsqlParameter(p.Key, DbTypeOf(p.Value)));
                    Sql = TopQuery(q.Query);
                    break;
                case DbInsertCommandTree i:
                    constantsAsParameters = true;
                    Sql = Insert(i);
                    break;
                case DbUpdateCommandTree u:
                    constantsAsParameters = true;
                    Sql = Update(u);
                    break;
                case DbDeleteCommandTree d:
                    constantsAsParameters = true;
                    Sql = "DELETE FROM " + Target(d.Target) + " WHERE " + Expr(d.Predicate);
                    break;
                default:
                    throw new NotSupportedException("The Npgsql stand-in provider does not run " + tree.CommandTreeKind + " trees.");
            }
        }

        // ---- queries -------------------------------------------------------------------------

        string TopQuery(DbExpression e)
        {
            var q = Rel(e);
            if (q.Table != null || q.Raw != null) q = Wrap("top" + (++counter), q);
            if (q.Select == null)
                q.Select = q.In.List.Select(c => Column(q.Alias, c.Value) + " AS " + Quote(c.Value)).ToList();
            return q.Text();
        }

        Query Wrap(string variable, Query inner)
        {
            scope[variable] = new Binding { Alias = variable, Cols = inner.Out };
            return new Query { From = FromItem(inner, variable), Alias = variable, In = inner.Out, Out = inner.Out };
        }

        /// <summary>The query over a binding's input: the input itself when it is a plain select that may take the next clause, else a sub-select.</summary>
        Query Over(DbExpressionBinding b, Func<Query, bool> canFold)
        {
            var q = Rel(b.Expression);
            if (q.Star && canFold(q))
            {
                scope[b.VariableName] = new Binding { Alias = q.Alias, Cols = q.In };
                return q;
            }
            return Wrap(b.VariableName, q);
        }

        static string FromItem(Query q, string alias) => (q.Table ?? "(" + q.Text() + ")") + " AS " + Quote(alias);

        Query Rel(DbExpression e)
        {
            switch (e)
            {
                case DbScanExpression s:
                {
                    var cols = new Cols();
                    foreach (var p in ((StructuralType)s.Target.ElementType).Members.OfType<EdmProperty>()) cols.Add(p.Name, p.Name);
                    return new Query { Table = TableName(s.Target), Out = cols };
                }
                case DbFilterExpression f:
                {
                    var q = Over(f.Input, x => x.Limit == null && x.Offset == null);
                    var w = Expr(f.Predicate);
                    q.Where = q.Where == null ? w : "(" + q.Where + ") AND " + w;
                    return q;
                }
                case DbProjectExpression p:
                {
                    var q = Over(p.Input, x => true);
                    q.Select = new List<string>();
                    q.Out = new Cols();
                    foreach (var leaf in Leaves(p.Projection))
                    {
                        var name = Name(leaf.Key);
                        q.Select.Add(leaf.Value + " AS " + Quote(name));
                        q.Out.Add(leaf.Key, name);
                    }
                    return q;
                }
                case DbSortExpression s:
                {
                    var q = Over(s.Input, x => x.OrderBy == null && x.Limit == null && x.Offset == null);
                    q.OrderBy = Order(s.SortOrder);
                    return q;
                }
                case DbSkipExpression s:
                {
                    var q = Over(s.Input, x => x.OrderBy == null && x.Limit == null && x.Offset == null);
                    q.OrderBy = Order(s.SortOrder);
                    q.Offset = Expr(s.Count);
                    return q;
                }
                case DbLimitExpression l:
                {
                    var q = Rel(l.Argument);
                    // LIMIT applies after WHERE, GROUP BY, DISTINCT, ORDER BY and OFFSET of the same select.
                    if (q.Table != null || q.Raw != null || q.Limit != null) q = Wrap("lim" + (++counter), q);
                    q.Limit = Expr(l.Limit);
                    return q;
                }
                case DbDistinctExpression d:
                {
                    var q = Wrap("dst" + (++counter), Rel(d.Argument));
                    q.Distinct = true;
                    q.Select = q.In.List.Select(c => Column(q.Alias, c.Value)).ToList();
                    return q;
                }
                case DbJoinExpression j:
                {
                    var left = Rel(j.Left.Expression);
                    scope[j.Left.VariableName] = new Binding { Alias = j.Left.VariableName, Cols = left.Out };
                    var right = Rel(j.Right.Expression);
                    scope[j.Right.VariableName] = new Binding { Alias = j.Right.VariableName, Cols = right.Out };
                    var kind = j.ExpressionKind == DbExpressionKind.LeftOuterJoin ? " LEFT OUTER JOIN "
                             : j.ExpressionKind == DbExpressionKind.FullOuterJoin ? " FULL OUTER JOIN " : " INNER JOIN ";
                    var from = FromItem(left, j.Left.VariableName) + kind + FromItem(right, j.Right.VariableName) + " ON " + Expr(j.JoinCondition);
                    return Combined(from, new[] { j.Left.VariableName, j.Right.VariableName }, new[] { left.Out, right.Out });
                }
                case DbCrossJoinExpression c:
                {
                    var items = new List<string>();
                    var outs = new List<Cols>();
                    foreach (var input in c.Inputs)
                    {
                        var q = Rel(input.Expression);
                        scope[input.VariableName] = new Binding { Alias = input.VariableName, Cols = q.Out };
                        items.Add(FromItem(q, input.VariableName));
                        outs.Add(q.Out);
                    }
                    return Combined(string.Join(" CROSS JOIN ", items), c.Inputs.Select(i => i.VariableName).ToArray(), outs.ToArray());
                }
                case DbApplyExpression a:
                {
                    var left = Rel(a.Input.Expression);
                    scope[a.Input.VariableName] = new Binding { Alias = a.Input.VariableName, Cols = left.Out };
                    var right = Rel(a.Apply.Expression);
                    scope[a.Apply.VariableName] = new Binding { Alias = a.Apply.VariableName, Cols = right.Out };
                    var from = FromItem(left, a.Input.VariableName)
                             + (a.ExpressionKind == DbExpressionKind.CrossApply ? " CROSS JOIN LATERAL " : " LEFT JOIN LATERAL ")
                             + FromItem(right, a.Apply.VariableName) + (a.ExpressionKind == DbExpressionKind.CrossApply ? "" : " ON TRUE");
                    return Combined(from, new[] { a.Input.VariableName, a.Apply.VariableName }, new[] { left.Out, right.Out });
                }
                case DbGroupByExpression g:
                {
                    var input = Rel(g.Input.Expression);
                    var binding = new Binding { Alias = g.Input.VariableName, Cols = input.Out };
                    scope[g.Input.VariableName] = binding;
                    scope[g.Input.GroupVariableName] = binding;
                    var row = (RowType)((CollectionType)g.ResultType.EdmType).TypeUsage.EdmType;
                    var q = new Query { From = FromItem(input, g.Input.VariableName), Select = new List<string>(), Out = new Cols() };
                    var groupBy = new List<string>();
                    int i = 0;
                    foreach (var key in g.Keys)
                    {
                        var sql = Expr(key);
                        if (key is DbConstantExpression || key is DbNullExpression) sql = "CAST(" + sql + " AS " + PgType(key.ResultType) + ")";
                        groupBy.Add(sql);
                        Add(q, row.Properties[i++].Name, sql);
                    }
                    foreach (var agg in g.Aggregates) Add(q, row.Properties[i++].Name, Aggregate(agg));
                    if (groupBy.Count > 0) q.GroupBy = string.Join(", ", groupBy);
                    return q;
                }
                case DbUnionAllExpression u: return SetOp(u, " UNION ALL ");
                case DbIntersectExpression x: return SetOp(x, " INTERSECT ");
                case DbExceptExpression x: return SetOp(x, " EXCEPT ");
                case DbNewInstanceExpression n when n.ResultType.EdmType is CollectionType ct:
                {
                    var q = new Query { Out = new Cols() };
                    foreach (var leaf in TypeLeaves(ct.TypeUsage)) q.Out.Add(leaf.Key, Name(leaf.Key));
                    var rows = n.Arguments.Select(a => "SELECT " + string.Join(", ", Leaves(a).Select(l => l.Value + " AS " + Quote(q.Out[l.Key])))).ToList();
                    if (rows.Count == 0)
                        rows.Add("SELECT " + string.Join(", ", TypeLeaves(ct.TypeUsage).Select(l => "CAST(NULL AS " + PgType(l.Value) + ") AS " + Quote(q.Out[l.Key]))) + " WHERE FALSE");
                    q.Raw = string.Join(" UNION ALL ", rows);
                    return q;
                }
                default:
                    throw new NotSupportedException("The Npgsql stand-in provider does not translate " + e.ExpressionKind + " as a set.");
            }
        }

        void Add(Query q, string path, string sql)
        {
            var name = Name(path);
            q.Select.Add(sql + " AS " + Quote(name));
            q.Out.Add(path, name);
        }

        Query Combined(string from, string[] variables, Cols[] inputs)
        {
            var q = new Query { From = from, Select = new List<string>(), Out = new Cols() };
            for (int i = 0; i < variables.Length; i++)
                foreach (var c in inputs[i].List)
                    Add(q, c.Key.Length == 0 ? variables[i] : variables[i] + "." + c.Key, Column(variables[i], c.Value));
            return q;
        }

        Query SetOp(DbBinaryExpression e, string op)
        {
            var q = new Query { Out = new Cols() };
            var leaves = TypeLeaves(((CollectionType)e.ResultType.EdmType).TypeUsage);
            foreach (var leaf in leaves) q.Out.Add(leaf.Key, Name(leaf.Key));
            // The sides line up by position, as in SQL: the right one may name its columns otherwise
            // (two collections included side by side come as a union of differently named rows).
            string Side(DbExpression side)
            {
                var s = Rel(side);
                var own = TypeLeaves(((CollectionType)side.ResultType.EdmType).TypeUsage);
                var alias = "set" + (++counter);
                return "SELECT " + string.Join(", ", leaves.Select((l, i) => Column(alias, s.Out[own[i].Key]) + " AS " + Quote(q.Out[l.Key]))) + " FROM " + FromItem(s, alias);
            }
            q.Raw = Side(e.Left) + op + Side(e.Right);
            return q;
        }

        string Order(IEnumerable<DbSortClause> keys)
        {
            // NULLs sort first ascending, as on SQL Server.
            return string.Join(", ", keys.Select(k => Expr(k.Expression) + (k.Ascending ? " ASC NULLS FIRST" : " DESC NULLS LAST")));
        }

        string Aggregate(DbAggregate agg)
        {
            if (!(agg is DbFunctionAggregate f)) throw new NotSupportedException("Group aggregates are not translated.");
            string fn;
            switch (f.Function.Name)
            {
                case "Count": case "BigCount": fn = "COUNT"; break;
                case "Sum": fn = "SUM"; break;
                case "Avg": fn = "AVG"; break;
                case "Min": fn = "MIN"; break;
                case "Max": fn = "MAX"; break;
                case "StDev": fn = "STDDEV_SAMP"; break;
                case "StDevP": fn = "STDDEV_POP"; break;
                case "Var": fn = "VAR_SAMP"; break;
                case "VarP": fn = "VAR_POP"; break;
                default: fn = f.Function.Name; break;
            }
            var sql = fn + "(" + (f.Distinct ? "DISTINCT " : "") + string.Join(", ", f.Arguments.Select(Expr)) + ")";
            // PostgreSQL widens COUNT and SUM; EF reads the type of the model.
            return fn == "MIN" || fn == "MAX" ? sql : "CAST(" + sql + " AS " + PgType(f.ResultType) + ")";
        }

        // ---- rows and columns ----------------------------------------------------------------

        string Name(string path)
        {
            if (path.Length == 0) return "value";
            // PostgreSQL keeps 63 bytes of a name; a longer path gets a short unique name.
            return Encoding.UTF8.GetByteCount(path) <= 63 ? path : "c" + (++counter) + "_" + path.Substring(path.Length - 20);
        }

        static string Column(string alias, string column) => Quote(alias) + "." + Quote(column);

        internal static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        internal static string TableName(EntitySetBase set)
        {
            if (set.DefiningQuery != null) return "(" + set.DefiningQuery + ")";
            return (string.IsNullOrEmpty(set.Schema) ? "" : Quote(set.Schema) + ".") + Quote(set.Table ?? set.Name);
        }

        static List<KeyValuePair<string, TypeUsage>> TypeLeaves(TypeUsage type)
        {
            var result = new List<KeyValuePair<string, TypeUsage>>();
            if (type.EdmType is StructuralType st)
            {
                foreach (var p in st.Members.OfType<EdmProperty>())
                    foreach (var leaf in TypeLeaves(p.TypeUsage))
                        result.Add(new KeyValuePair<string, TypeUsage>(Join(p.Name, leaf.Key), leaf.Value));
            }
            else result.Add(new KeyValuePair<string, TypeUsage>("", type));
            return result;
        }

        static string Join(string a, string b) => a.Length == 0 ? b : b.Length == 0 ? a : a + "." + b;

        /// <summary>The SQL of each primitive part of a value, by its path inside the value's type.</summary>
        List<KeyValuePair<string, string>> Leaves(DbExpression e)
        {
            var result = new List<KeyValuePair<string, string>>();
            if (e.ResultType.EdmType is PrimitiveType)
            {
                result.Add(new KeyValuePair<string, string>("", Expr(e)));
                return result;
            }
            switch (e)
            {
                case DbNewInstanceExpression n:
                    var members = ((StructuralType)n.ResultType.EdmType).Members.OfType<EdmProperty>().ToList();
                    for (int i = 0; i < members.Count; i++)
                        foreach (var leaf in Leaves(n.Arguments[i]))
                            result.Add(new KeyValuePair<string, string>(Join(members[i].Name, leaf.Key), leaf.Value));
                    return result;
                case DbNullExpression _:
                    foreach (var leaf in TypeLeaves(e.ResultType))
                        result.Add(new KeyValuePair<string, string>(leaf.Key, "CAST(NULL AS " + PgType(leaf.Value) + ")"));
                    return result;
                case DbCaseExpression c:
                    var thens = c.Then.Select(Leaves).ToList();
                    var otherwise = Leaves(c.Else);
                    for (int k = 0; k < otherwise.Count; k++)
                    {
                        var sb = new StringBuilder("CASE");
                        for (int w = 0; w < c.When.Count; w++) sb.Append(" WHEN ").Append(Expr(c.When[w])).Append(" THEN ").Append(thens[w][k].Value);
                        sb.Append(" ELSE ").Append(otherwise[k].Value).Append(" END");
                        result.Add(new KeyValuePair<string, string>(otherwise[k].Key, sb.ToString()));
                    }
                    return result;
                default:
                    var binding = Resolve(e, out var path);
                    foreach (var leaf in TypeLeaves(e.ResultType))
                        result.Add(new KeyValuePair<string, string>(leaf.Key, Column(binding.Alias, binding.Cols[Join(path, leaf.Key)])));
                    return result;
            }
        }

        Binding Resolve(DbExpression e, out string path)
        {
            switch (e)
            {
                case DbVariableReferenceExpression v:
                    path = "";
                    if (!scope.TryGetValue(v.VariableName, out var b)) throw new NotSupportedException("Unknown variable " + v.VariableName + ".");
                    return b;
                case DbPropertyExpression p:
                    var inner = Resolve(p.Instance, out var prefix);
                    path = Join(prefix, p.Property.Name);
                    return inner;
                default:
                    throw new NotSupportedException("The Npgsql stand-in provider does not translate a " + e.ExpressionKind + " as a row.");
            }
        }

        // ---- scalar expressions --------------------------------------------------------------

        string Expr(DbExpression e)
        {
            switch (e)
            {
                case DbConstantExpression c:
                    return constantsAsParameters ? Parameter(c.Value, c.ResultType) : Literal(c.Value);
                case DbNullExpression _:
                    return "CAST(NULL AS " + PgType(e.ResultType) + ")";
                case DbParameterReferenceExpression p:
                    return "@" + p.ParameterName;
                case DbVariableReferenceExpression _:
                case DbPropertyExpression _:
                    var b = Resolve(e, out var path);
                    return Column(b.Alias, b.Cols[path]);
                case DbComparisonExpression c:
                    string op;
                    switch (c.ExpressionKind)
                    {
                        case DbExpressionKind.Equals: op = " = "; break;
                        case DbExpressionKind.NotEquals: op = " <> "; break;
                        case DbExpressionKind.LessThan: op = " < "; break;
                        case DbExpressionKind.LessThanOrEquals: op = " <= "; break;
                        case DbExpressionKind.GreaterThan: op = " > "; break;
                        default: op = " >= "; break;
                    }
                    return "(" + Expr(c.Left) + op + Expr(c.Right) + ")";
                case DbAndExpression a:
                    return "(" + Expr(a.Left) + " AND " + Expr(a.Right) + ")";
                case DbOrExpression o:
                    return "(" + Expr(o.Left) + " OR " + Expr(o.Right) + ")";
                case DbNotExpression n when n.Argument is DbIsEmptyExpression x:
                    return "(EXISTS (" + Rel(x.Argument).Text() + "))";
                case DbNotExpression n:
                    return "(NOT " + Expr(n.Argument) + ")";
                case DbIsNullExpression n:
                    return "(" + string.Join(" AND ", Leaves(n.Argument).Select(l => l.Value + " IS NULL")) + ")";
                case DbArithmeticExpression a:
                    if (a.ExpressionKind == DbExpressionKind.UnaryMinus) return "(-" + Expr(a.Arguments[0]) + ")";
                    var sign = a.ExpressionKind == DbExpressionKind.Plus ? " + " : a.ExpressionKind == DbExpressionKind.Minus ? " - "
                             : a.ExpressionKind == DbExpressionKind.Multiply ? " * " : a.ExpressionKind == DbExpressionKind.Divide ? " / " : " % ";
                    return "(" + Expr(a.Arguments[0]) + sign + Expr(a.Arguments[1]) + ")";
                case DbCaseExpression c:
                    var sb = new StringBuilder("CASE");
                    for (int i = 0; i < c.When.Count; i++) sb.Append(" WHEN ").Append(Expr(c.When[i])).Append(" THEN ").Append(Expr(c.Then[i]));
                    return sb.Append(" ELSE ").Append(Expr(c.Else)).Append(" END").ToString();
                case DbCastExpression c:
                    return "CAST(" + Expr(c.Argument) + " AS " + PgType(c.ResultType) + ")";
                case DbLikeExpression l:
                    return "(" + Expr(l.Argument) + " LIKE " + Expr(l.Pattern)
                         + (l.Escape.ExpressionKind == DbExpressionKind.Null ? "" : " ESCAPE " + Expr(l.Escape)) + ")";
                case DbInExpression i:
                    return i.List.Count == 0 ? "FALSE" : "(" + Expr(i.Item) + " IN (" + string.Join(", ", i.List.Select(Expr)) + "))";
                case DbIsEmptyExpression x:
                    return "(NOT EXISTS (" + Rel(x.Argument).Text() + "))";
                case DbElementExpression x:
                {
                    var q = Rel(x.Argument);
                    var alias = "elt" + (++counter);
                    return "(SELECT " + Column(alias, q.Out.List[0].Value) + " FROM " + FromItem(q, alias) + ")";
                }
                case DbFunctionExpression f:
                    return Function(f);
                default:
                    throw new NotSupportedException("The Npgsql stand-in provider does not translate " + e.ExpressionKind + ".");
            }
        }

        string Function(DbFunctionExpression f)
        {
            var a = f.Arguments.Select(Expr).ToList();
            if (f.Function.NamespaceName != "Edm")
                return (f.Function.BuiltInAttribute || string.IsNullOrEmpty(f.Function.Schema) ? "" : Quote(f.Function.Schema) + ".")
                     + (f.Function.StoreFunctionNameAttribute ?? f.Function.Name) + "(" + string.Join(", ", a) + ")";
            string Part(string part) => "CAST(date_part('" + part + "', " + a[0] + ") AS integer)";
            string Add(string unit) => "(" + a[0] + " + (" + a[1] + ") * INTERVAL '1 " + unit + "')";
            string Diff(string unit, int seconds) =>
                "CAST(floor(extract(epoch FROM date_trunc('" + unit + "', " + a[1] + ") - date_trunc('" + unit + "', " + a[0] + ")) / " + seconds + ") AS integer)";
            switch (f.Function.Name)
            {
                case "Concat": return "(" + a[0] + " || " + a[1] + ")";
                case "Contains": return "(strpos(" + a[0] + ", " + a[1] + ") > 0)";
                case "StartsWith": return "(left(" + a[0] + ", char_length(" + a[1] + ")) = " + a[1] + ")";
                case "EndsWith": return "(right(" + a[0] + ", char_length(" + a[1] + ")) = " + a[1] + ")";
                case "IndexOf": return "strpos(" + a[1] + ", " + a[0] + ")";
                case "Length": return "char_length(" + a[0] + ")";
                case "Substring": return "substr(" + a[0] + ", " + a[1] + ", " + a[2] + ")";
                case "Left": case "Right": case "Replace": case "Reverse": case "Abs": case "Floor": case "Ceiling": case "Power":
                case "LTrim": case "RTrim":
                    return f.Function.Name.ToLowerInvariant() + "(" + string.Join(", ", a) + ")";
                case "Trim": return "btrim(" + a[0] + ")";
                case "ToLower": return "lower(" + a[0] + ")";
                case "ToUpper": return "upper(" + a[0] + ")";
                case "Round":
                case "Truncate":
                    var fn = f.Function.Name == "Round" ? "round(" : "trunc(";
                    if (a.Count == 1) return fn + a[0] + ")";
                    return "CAST(" + fn + "CAST(" + a[0] + " AS numeric), " + a[1] + ") AS " + PgType(f.ResultType) + ")";
                case "Year": return Part("year");
                case "Month": return Part("month");
                case "Day": return Part("day");
                case "Hour": return Part("hour");
                case "Minute": return Part("minute");
                case "Second": return "CAST(floor(date_part('second', " + a[0] + ")) AS integer)";
                case "Millisecond": return "(CAST(floor(date_part('milliseconds', " + a[0] + ")) AS integer) % 1000)";
                case "DayOfYear": return Part("doy");
                case "CurrentDateTime": return "LOCALTIMESTAMP";
                case "CurrentUtcDateTime": return "(now() AT TIME ZONE 'UTC')";
                case "CurrentDateTimeOffset": return "now()";
                case "TruncateTime": return "date_trunc('day', " + a[0] + ")";
                case "CreateDateTime": return "make_timestamp(" + string.Join(", ", a) + ")";
                case "AddYears": return Add("year");
                case "AddMonths": return Add("month");
                case "AddDays": return Add("day");
                case "AddHours": return Add("hour");
                case "AddMinutes": return Add("minute");
                case "AddSeconds": return Add("second");
                case "DiffYears": return "CAST(date_part('year', " + a[1] + ") - date_part('year', " + a[0] + ") AS integer)";
                case "DiffMonths":
                    return "CAST((date_part('year', " + a[1] + ") - date_part('year', " + a[0] + ")) * 12 + date_part('month', " + a[1] + ") - date_part('month', " + a[0] + ") AS integer)";
                case "DiffDays": return "(CAST(" + a[1] + " AS date) - CAST(" + a[0] + " AS date))";
                case "DiffHours": return Diff("hour", 3600);
                case "DiffMinutes": return Diff("minute", 60);
                case "DiffSeconds": return Diff("second", 1);
                case "NewGuid": return "gen_random_uuid()";
                case "BitwiseAnd": return "(" + a[0] + " & " + a[1] + ")";
                case "BitwiseOr": return "(" + a[0] + " | " + a[1] + ")";
                case "BitwiseXor": return "(" + a[0] + " # " + a[1] + ")";
                case "BitwiseNot": return "(~" + a[0] + ")";
                default: throw new NotSupportedException("The Npgsql stand-in provider does not translate Edm." + f.Function.Name + ".");
            }
        }

        static string Literal(object v)
        {
            var ic = CultureInfo.InvariantCulture;
            switch (v)
            {
                case null: return "NULL";
                case bool b: return b ? "TRUE" : "FALSE";
                case string s: return "'" + s.Replace("'", "''") + "'";
                case int i: return i.ToString(ic);
                case byte _: case short _: case sbyte _: return "CAST(" + Convert.ToString(v, ic) + " AS smallint)";
                case long l: return "CAST(" + l.ToString(ic) + " AS bigint)";
                case decimal d: return "CAST(" + d.ToString(ic) + " AS numeric)";
                case double d: return "CAST('" + d.ToString("R", ic) + "' AS double precision)";
                case float f: return "CAST('" + f.ToString("R", ic) + "' AS real)";
                case DateTime dt: return "TIMESTAMP '" + dt.ToString("yyyy-MM-dd HH:mm:ss.ffffff", ic) + "'";
                case DateTimeOffset dto: return "TIMESTAMPTZ '" + dto.ToString("yyyy-MM-dd HH:mm:ss.ffffffzzz", ic) + "'";
                case TimeSpan ts: return "CAST('" + ts.ToString("c", ic) + "' AS time)";
                case Guid g: return "CAST('" + g.ToString("D") + "' AS uuid)";
                case byte[] bytes: return "decode('" + BitConverter.ToString(bytes).Replace("-", "") + "', 'hex')";
                default: throw new NotSupportedException("No literal for " + v.GetType() + ".");
            }
        }

        string Parameter(object value, TypeUsage type)
        {
            var name = "p" + parameters.Count;
            parameters.Add(new NpgsqlParameter(name, DbTypeOf(type)) { Value = value ?? DBNull.Value });
            return "@" + name;
        }

        // ---- inserts, updates, deletes -------------------------------------------------------

        string Target(DbExpressionBinding target)
        {
            var set = ((DbScanExpression)target.Expression).Target;
            var cols = new Cols();
            foreach (var p in set.ElementType.Members.OfType<EdmProperty>()) cols.Add(p.Name, p.Name);
            scope[target.VariableName] = new Binding { Alias = target.VariableName, Cols = cols };
            return TableName(set) + " AS " + Quote(target.VariableName);
        }

        string Returning(DbExpression returning)
        {
            return returning == null ? "" : " RETURNING " + string.Join(", ", Leaves(returning).Select(l => l.Value + " AS " + Quote(l.Key)));
        }

        string Insert(DbInsertCommandTree t)
        {
            var sql = "INSERT INTO " + Target(t.Target);
            var sets = t.SetClauses.Cast<DbSetClause>().ToList();
            sql += sets.Count == 0 ? " DEFAULT VALUES"
                 : " (" + string.Join(", ", sets.Select(s => Quote(((DbPropertyExpression)s.Property).Property.Name))) + ") VALUES ("
                   + string.Join(", ", sets.Select(s => Expr(s.Value))) + ")";
            return sql + Returning(t.Returning);
        }

        string Update(DbUpdateCommandTree t)
        {
            var sql = "UPDATE " + Target(t.Target) + " SET ";
            var sets = t.SetClauses.Cast<DbSetClause>().ToList();
            if (sets.Count == 0)
            {
                // Nothing to write (a concurrency check or a relationship change): touch the key so the row still counts.
                var key = Quote(((EntitySetBase)((DbScanExpression)t.Target.Expression).Target).ElementType.KeyMembers[0].Name);
                sql += key + " = " + key;
            }
            else sql += string.Join(", ", sets.Select(s => Quote(((DbPropertyExpression)s.Property).Property.Name) + " = " + Expr(s.Value)));
            return sql + " WHERE " + Expr(t.Predicate) + Returning(t.Returning);
        }

        // ---- types ---------------------------------------------------------------------------

        internal static string PgType(TypeUsage t)
        {
            switch (((PrimitiveType)t.EdmType).PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Boolean: return "boolean";
                case PrimitiveTypeKind.Byte: case PrimitiveTypeKind.SByte: case PrimitiveTypeKind.Int16: return "smallint";
                case PrimitiveTypeKind.Int32: return "integer";
                case PrimitiveTypeKind.Int64: return "bigint";
                case PrimitiveTypeKind.Decimal: return "numeric";
                case PrimitiveTypeKind.Single: return "real";
                case PrimitiveTypeKind.Double: return "double precision";
                case PrimitiveTypeKind.DateTime: return "timestamp";
                case PrimitiveTypeKind.DateTimeOffset: return "timestamptz";
                case PrimitiveTypeKind.Time: return "time";
                case PrimitiveTypeKind.Guid: return "uuid";
                case PrimitiveTypeKind.Binary: return "bytea";
                default: return "text";
            }
        }

        internal static NpgsqlDbType DbTypeOf(TypeUsage t)
        {
            switch (((PrimitiveType)t.EdmType).PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Boolean: return NpgsqlDbType.Boolean;
                case PrimitiveTypeKind.Byte: case PrimitiveTypeKind.SByte: case PrimitiveTypeKind.Int16: return NpgsqlDbType.Smallint;
                case PrimitiveTypeKind.Int32: return NpgsqlDbType.Integer;
                case PrimitiveTypeKind.Int64: return NpgsqlDbType.Bigint;
                case PrimitiveTypeKind.Decimal: return NpgsqlDbType.Numeric;
                case PrimitiveTypeKind.Single: return NpgsqlDbType.Real;
                case PrimitiveTypeKind.Double: return NpgsqlDbType.Double;
                case PrimitiveTypeKind.DateTime: return NpgsqlDbType.Timestamp;
                case PrimitiveTypeKind.DateTimeOffset: return NpgsqlDbType.TimestampTz;
                case PrimitiveTypeKind.Time: return NpgsqlDbType.Time;
                case PrimitiveTypeKind.Guid: return NpgsqlDbType.Uuid;
                case PrimitiveTypeKind.Binary: return NpgsqlDbType.Bytea;
                default: return NpgsqlDbType.Text;
            }
        }
    }
}
