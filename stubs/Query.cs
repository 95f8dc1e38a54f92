// Stand-in for the ERP framework's database and BQL engine (no registry serves the framework):
// one in-memory store per process, and the BQL marker types of Bql.cs evaluated over it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PX.Data
{
	public static partial class PXDatabase
	{
		internal static readonly Dictionary<Type, List<object>> Tables = new Dictionary<Type, List<object>>();
		static int identity;

		/// <summary>Empties the store, so that a test starts with an empty database.</summary>
		public static void Clear() { lock (Tables) { Tables.Clear(); identity = 0; } }
		public static void SelectTimeStamp() { }

		internal static List<object> Rows(Type t)
		{
			if (!Tables.TryGetValue(t, out var l)) Tables[t] = l = new List<object>();
			return l;
		}
		internal static int NextIdentity() => ++identity;
		internal static Dictionary<Type, List<object>> Snapshot() => Tables.ToDictionary(p => p.Key, p => p.Value.ToList());
		internal static void Restore(Dictionary<Type, List<object>> snapshot)
		{
			Tables.Clear();
			foreach (var p in snapshot) Tables[p.Key] = p.Value;
		}
	}

	internal class FieldRef
	{
		public Type Table; public string Name;
		public FieldRef(Type f) { Table = Dac.Table(f); Name = f.Name; }
		public FieldRef(Type table, string name) { Table = table; Name = name; }
		public object Get(object row) => row == null ? null : Dac.Of(row.GetType()).Field(Name)?.Get(row);
	}

	internal class Ctx
	{
		public PXGraph Graph; public object[] Pars; public Dictionary<Type, object> Currents; public Dictionary<Type, object> Rows = new Dictionary<Type, object>();
	}

	internal abstract class Cond { public abstract bool Eval(Ctx c); }

	internal class Chain : Cond
	{
		public List<(bool Or, Cond Cond)> Terms = new List<(bool, Cond)>();
		// AND binds tighter than OR, as in SQL.
		public override bool Eval(Ctx c)
		{
			bool any = false, group = true;
			foreach (var (or, cond) in Terms)
			{
				if (or) { any |= group; group = true; }
				group = group && cond.Eval(c);
			}
			return any || group;
		}
	}

	internal class Cmp : Cond
	{
		public Func<Ctx, object> A, B; public string Op;
		public override bool Eval(Ctx c)
		{
			var a = A(c);
			if (Op == "IsNull") return a == null;
			if (Op == "IsNotNull") return a != null;
			var b = B(c);
			if (a == null || b == null) return false;
			int r = Bql.Compare(a, b);
			// Any Op other than Equal, NotEqual, Greater, IsNull and IsNotNull reaches the default
			// and is tested as Less. In BQL, GreaterEqual, LessEqual and Like each keep their own
			// meaning.
			switch (Op) { case "Equal": return r == 0; case "NotEqual": return r != 0; case "Greater": return r > 0; default: return r < 0; }
		}
	}

	internal class Command
	{
		public Type Main; public FieldRef SearchField;
		public List<(Type Table, bool Left, Cond On)> Joins = new List<(Type, bool, Cond)>();
		public Cond Where;
		public List<(FieldRef Field, bool Desc)> Order = new List<(FieldRef, bool)>();
		public List<FieldRef> GroupBy; public List<FieldRef> Counts = new List<FieldRef>();
		public int ParamCount;
		public Type[] Tables => new[] { Main }.Concat(Joins.Select(j => j.Table)).ToArray();
	}

	internal static class Bql
	{
		static readonly Dictionary<Type, Command> commands = new Dictionary<Type, Command>();

		internal static string Normalize(object v) => v is string s ? s.TrimEnd().ToUpperInvariant() : v?.ToString() ?? "";

		internal static int Compare(object a, object b)
		{
			if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
			if (a is string sa && b is string sb) return string.Compare(sa.TrimEnd(), sb.TrimEnd(), StringComparison.OrdinalIgnoreCase);
			if (IsNumber(a) && IsNumber(b)) return Convert.ToDecimal(a).CompareTo(Convert.ToDecimal(b));
			if (a is IComparable ca && a.GetType() == b.GetType()) return ca.CompareTo(b);
			return string.Compare(a.ToString(), b.ToString(), StringComparison.OrdinalIgnoreCase);
		}
		static bool IsNumber(object o) => o is int || o is short || o is long || o is decimal || o is double || o is byte;

		static string Def(Type t) => t.IsGenericType ? t.Name.Substring(0, t.Name.IndexOf('`')) : t.Name;

		internal static Command Parse(Type cmd, IEnumerable<Type> parts = null)
		{
			lock (commands)
			{
				if (commands.TryGetValue(cmd, out var c)) return c;
				c = new Command();
				int p = 0;
				foreach (var t in parts ?? cmd.GetGenericArguments())
				{
					if (typeof(IBqlTable).IsAssignableFrom(t) && c.Main == null) c.Main = t;
					else if (typeof(IBqlField).IsAssignableFrom(t)) { c.SearchField = new FieldRef(t); c.Main = c.SearchField.Table; }
					else
						switch (Def(t))
						{
							// Only InnerJoin and LeftJoin are read as joins here. Other BQL join
							// kinds, such as RightJoin or CrossJoin, and any clause not named in
							// this switch are skipped without error, so the query runs as if they
							// were absent.
							case "InnerJoin": case "LeftJoin": ParseJoin(c, t, ref p); break;
							case "Where": case "Where2": c.Where = ParseChain(t, ref p); break;
							case "OrderBy": ParseOrder(c, t.GetGenericArguments()[0]); break;
							case "Aggregate": ParseGroup(c, t.GetGenericArguments()[0]); break;
						}
				}
				c.ParamCount = p;
				commands[cmd] = c;
				return c;
			}
		}

		static void ParseJoin(Command c, Type j, ref int p)
		{
			var a = j.GetGenericArguments();
			c.Joins.Add((a[0], Def(j) == "LeftJoin", ParseChain(a[1], ref p)));
			if (a.Length > 2) ParseJoin(c, a[2], ref p);
		}

		static void ParseOrder(Command c, Type s)
		{
			var a = s.GetGenericArguments();
			c.Order.Add((new FieldRef(a[0]), Def(s) == "Desc"));
			if (a.Length > 1) ParseOrder(c, a[1]);
		}

		static void ParseGroup(Command c, Type g)
		{
			c.GroupBy = c.GroupBy ?? new List<FieldRef>();
			var a = g.GetGenericArguments();
			// Only GroupBy and ScalarCount are told apart here. Any other aggregate, such as BQL's
			// Sum, Max or Min, is grouped on like GroupBy instead of being computed.
			if (Def(g) == "ScalarCount") { c.Counts.Add(new FieldRef(a[0])); return; }
			c.GroupBy.Add(new FieldRef(a[0]));
			if (a.Length > 1) ParseGroup(c, a[1]);
		}

		/// <summary>Where / On / And / Or in all their arities, flattened to one AND/OR chain.</summary>
		internal static Chain ParseChain(Type t, ref int p)
		{
			var chain = new Chain();
			Append(chain, t, false, ref p);
			return chain;
		}

		static void Append(Chain chain, Type t, bool or, ref int p)
		{
			var name = Def(t);
			var a = t.GetGenericArguments();
			if (name == "And" || name == "Or") or = name == "Or";
			if (name == "Where2" || name == "And2" || name == "Or2")
			{
				chain.Terms.Add((name == "Or2", ParseChain(a[0], ref p)));
				Append(chain, a[1], false, ref p);
			}
			else if (a.Length == 1)
				chain.Terms.Add((or, ParseChain(a[0], ref p)));
			else
			{
				var left = Operand(a[0], ref p);
				var cmpName = Def(a[1]);
				Func<Ctx, object> right = null;
				if (a[1].IsGenericType) right = Operand(a[1].GetGenericArguments()[0], ref p);
				chain.Terms.Add((or, new Cmp { A = left, B = right, Op = cmpName }));
				if (a.Length > 2) Append(chain, a[2], false, ref p);
			}
		}

		static Func<Ctx, object> Operand(Type t, ref int p)
		{
			if (typeof(IBqlConstant).IsAssignableFrom(t)) { var v = ((IBqlConstant)Activator.CreateInstance(t)).Value; return c => v; }
			if (typeof(IBqlField).IsAssignableFrom(t))
			{
				var f = new FieldRef(t);
				// A field declared on a base DAC reads the row of a DAC derived from it.
				return c => c.Rows.TryGetValue(f.Table, out var row) || (row = c.Rows.FirstOrDefault(r => f.Table.IsAssignableFrom(r.Key)).Value) != null
					? f.Get(row) : CurrentValue(c, t);
			}
			var name = Def(t);
			var field = t.GetGenericArguments()[0];
			if (name == "Current") return c => CurrentValue(c, field);
			int i = p++;
			if (name == "Required") return c => c.Pars != null && i < c.Pars.Length ? c.Pars[i] : null;
			return c => c.Pars != null && i < c.Pars.Length ? c.Pars[i] : CurrentValue(c, field);
		}

		/// <summary>Current of the field's cache; with none, the field's default.</summary>
		internal static object CurrentValue(Ctx c, Type field)
		{
			var f = new FieldRef(field);
			if (c.Currents != null && c.Currents.TryGetValue(f.Table, out var row)) return f.Get(row);
			var cache = c.Graph.Caches[f.Table];
			return cache.Current != null ? f.Get(cache.Current) : cache.DefaultValue(null, f.Name);
		}

		internal static List<object[]> Select(PXGraph graph, Command cmd, object[] pars, Dictionary<Type, object> currents = null)
		{
			var ctx = new Ctx { Graph = graph, Pars = pars, Currents = currents };
			var tuples = new List<object[]>();
			var tables = cmd.Tables;
			var sources = tables.Select(t => graph.Caches[t].ReadAll()).ToArray();
			void Walk(int level, object[] tuple)
			{
				if (level == tables.Length)
				{
					if (cmd.Where == null || cmd.Where.Eval(ctx)) tuples.Add((object[])tuple.Clone());
					return;
				}
				bool found = false;
				foreach (var row in sources[level])
				{
					ctx.Rows[tables[level]] = row;
					if (level > 0 && !cmd.Joins[level - 1].On.Eval(ctx)) continue;
					found = true;
					tuple[level] = row;
					Walk(level + 1, tuple);
				}
				if (!found && level > 0 && cmd.Joins[level - 1].Left)
				{
					var empty = Activator.CreateInstance(tables[level]);
					ctx.Rows[tables[level]] = empty;
					tuple[level] = empty;
					Walk(level + 1, tuple);
				}
				ctx.Rows.Remove(tables[level]);
			}
			Walk(0, new object[tables.Length]);
			if (cmd.GroupBy != null)
				tuples = tuples.GroupBy(t => string.Join("|", cmd.GroupBy.Select(f => Normalize(f.Get(t[Array.IndexOf(tables, f.Table)])))))
					.Select(g =>
					{
						var first = g.First().Select(Dac.Copy).ToArray();
						foreach (var cnt in cmd.Counts)
						{
							int i = Array.IndexOf(tables, cnt.Table);
							Dac.Of(tables[i]).Field(cnt.Name).Set(first[i], g.Count(t => cnt.Get(t[i]) != null));
						}
						return first;
					}).ToList();
			return Sort(tuples, cmd.Order, tables);
		}

		internal static List<object[]> Sort(List<object[]> tuples, List<(FieldRef Field, bool Desc)> order, Type[] tables)
		{
			if (order.Count == 0) return tuples;
			IOrderedEnumerable<object[]> sorted = null;
			foreach (var (f, desc) in order)
			{
				int i = Array.FindIndex(tables, t => t == f.Table || f.Table.IsAssignableFrom(t));
				Func<object[], object> key = t => i < 0 ? null : f.Get(t[i]);
				var cmp = Comparer<object>.Create(Compare);
				sorted = sorted == null ? (desc ? tuples.OrderByDescending(key, cmp) : tuples.OrderBy(key, cmp))
					: (desc ? sorted.ThenByDescending(key, cmp) : sorted.ThenBy(key, cmp));
			}
			return sorted.ToList();
		}

		/// <summary>Rows of a projection: its select run over the source tables, mapped by BqlField or name.</summary>
		internal static List<object> Project(PXGraph graph, DacInfo info)
		{
			var cmd = Parse(info.Projection.Select);
			var tables = cmd.Tables;
			return Select(graph, cmd, null).Select(t =>
			{
				var row = Activator.CreateInstance(info.Table);
				foreach (var f in info.Fields.Where(f => f.IsDB))
				{
					var src = f.TypeAttr.BqlField;
					var table = src != null ? Dac.Table(src) : tables[0];
					// As in the database, a bound field without a column of that name is an error.
					if (src == null && Dac.Of(table).Field(f.Name) == null) throw new PXException("Invalid column name '{0}'.", f.Name);
					int i = Array.IndexOf(tables, table);
					if (i >= 0) f.Set(row, (src != null ? new FieldRef(src) : new FieldRef(table, f.Name)).Get(t[i]));
				}
				return row;
			}).ToList();
		}
	}
}
