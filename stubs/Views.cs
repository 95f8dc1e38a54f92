// Stand-in for the ERP framework's views, result sets, actions and adapters (no registry serves
// the framework).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PX.Data
{
	public abstract class PXResult
	{
		internal object[] Items;
		public T GetItem<T>() where T : class => Items.OfType<T>().FirstOrDefault();
		internal static PXResult Create(Type[] tables, object[] items)
		{
			// Results of at most five tables can be built here, and a command over more tables
			// fails on the array index. The framework's PXResult types take more tables.
			var t = new[] { typeof(PXResult<>), typeof(PXResult<,>), typeof(PXResult<,,>), typeof(PXResult<,,,>), typeof(PXResult<,,,,>) }[tables.Length - 1];
			var r = (PXResult)Activator.CreateInstance(t.MakeGenericType(tables));
			r.Items = items;
			return r;
		}
	}
	public class PXResult<T0> : PXResult where T0 : class
	{
		public static implicit operator T0(PXResult<T0> r) => (T0)r?.Items[0];
	}
	public class PXResult<T0, T1> : PXResult<T0> where T0 : class where T1 : class
	{
		public static implicit operator T1(PXResult<T0, T1> r) => (T1)r?.Items[1];
	}
	public class PXResult<T0, T1, T2> : PXResult<T0, T1> where T0 : class where T1 : class where T2 : class
	{
		public static implicit operator T2(PXResult<T0, T1, T2> r) => (T2)r?.Items[2];
	}
	public class PXResult<T0, T1, T2, T3> : PXResult<T0, T1, T2> where T0 : class where T1 : class where T2 : class where T3 : class
	{
		public static implicit operator T3(PXResult<T0, T1, T2, T3> r) => (T3)r?.Items[3];
	}
	public class PXResult<T0, T1, T2, T3, T4> : PXResult<T0, T1, T2, T3> where T0 : class where T1 : class where T2 : class where T3 : class where T4 : class
	{
		public static implicit operator T4(PXResult<T0, T1, T2, T3, T4> r) => (T4)r?.Items[4];
	}

	public class PXResultset<T> : List<PXResult<T>> where T : class
	{
		public static implicit operator T(PXResultset<T> r) => r?.Count > 0 ? (T)r[0].Items[0] : null;
		public static T From(IEnumerable<PXResult<T>> r) => (T)r.FirstOrDefault()?.Items[0];
		public IEnumerable<T> FirstTableItems => this.Select(r => (T)r.Items[0]).ToList();
	}

	public static class PXResultExtensions
	{
		public static IEnumerable<T> RowCast<T>(this IEnumerable source) where T : class
		{
			foreach (var o in source) yield return o is PXResult r ? r.GetItem<T>() : (T)o;
		}
	}

	public class PXView
	{
		internal PXSelectBase Owner;
		public WebDialogResult Answer { get; set; }
		public PXCache Cache => Owner.Cache;
		/// <summary>
		/// Does nothing in this stub; in the framework it asks the UI to refresh the view's data.
		/// </summary>
		public void RequestRefresh() { }
		/// <summary>The view's Answer when the UI (or a test) has given one; else the UI must ask.</summary>
		public WebDialogResult Ask(string header, string message, MessageButtons buttons)
			=> Answer != WebDialogResult.None ? Answer : throw new PXDialogRequiredException(Owner.Name, message);
	}

	public abstract class PXSelectBase
	{
		internal PXGraph Graph;
		internal string Name;
		internal Command Cmd;
		internal (object Part, MethodInfo Method) Delegate;
		internal abstract Type ItemType { get; }
		public PXView View { get; } = new PXView();
		public PXCache Cache => Graph.Caches[ItemType];

		internal virtual void Init(PXGraph graph, object part, string name, bool virtualDac)
		{
			Graph = graph; Name = name; View.Owner = this;
			Cmd = Bql.Parse(GetType());
			var dname = char.ToLower(name[0]) + name.Substring(1);
			Delegate = new[] { part }.Concat(graph.Parts).Select(p => (p, p.GetType().GetMethod(dname, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)))
				.FirstOrDefault(d => d.Item2 != null && typeof(IEnumerable).IsAssignableFrom(d.Item2.ReturnType));
			if (virtualDac) Cache.NoPersist = true;
		}

		internal List<PXResult> SelectResults(object[] pars)
		{
			if (Delegate.Method != null)
			{
				var ps = Delegate.Method.GetParameters();
				var args = ps.Select((p, i) => pars != null && i < pars.Length ? pars[i] : null).ToArray();
				IEnumerable items;
				try { items = (IEnumerable)Delegate.Method.Invoke(Delegate.Part, args); }
				catch (TargetInvocationException ex) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); throw; }
				var tuples = items.Cast<object>().Select(o => o is PXResult r ? r.Items : new[] { o }).ToList();
				return Bql.Sort(tuples, Cmd.Order, Cmd.Tables).Select(t => PXResult.Create(Cmd.Tables.Take(t.Length).ToArray(), t)).ToList();
			}
			return Bql.Select(Graph, Cmd, pars).Select(t => PXResult.Create(Cmd.Tables, t)).ToList();
		}
	}

	public abstract class PXSelectBase<T> : PXSelectBase where T : class, IBqlTable, new()
	{
		internal override Type ItemType => typeof(T);
		public virtual T Current { get => (T)Cache.Current; set => Cache.Current = value; }
		public bool AllowInsert { get => Cache.AllowInsert; set => Cache.AllowInsert = value; }
		public bool AllowUpdate { get => Cache.AllowUpdate; set => Cache.AllowUpdate = value; }
		public bool AllowDelete { get => Cache.AllowDelete; set => Cache.AllowDelete = value; }
		public T Insert() => (T)Cache.Insert();
		public T Insert(T row) => (T)Cache.Insert(row);
		public T Update(T row) => (T)Cache.Update(row);
		public T Delete(T row) => (T)Cache.Delete(row);
		public virtual PXResultset<T> Select(params object[] pars) => ToSet(SelectResults(pars));
		public T SelectSingle(params object[] pars) => Select(pars);
		public PXResultset<T> Search<F1>(object v1) where F1 : IBqlField => Find(new[] { typeof(F1) }, v1);
		public PXResultset<T> Search<F1, F2>(object v1, object v2) where F1 : IBqlField where F2 : IBqlField => Find(new[] { typeof(F1), typeof(F2) }, v1, v2);
		PXResultset<T> Find(Type[] fields, params object[] values)
			=> ToSet(Select().Where(r => fields.Select((f, i) => Bql.Compare(Dac.Get(r.Items[0], f), values[i]) == 0).All(b => b)));
		public WebDialogResult Ask(string header, string message, MessageButtons buttons) => View.Ask(header, message, buttons);
		public WebDialogResult Ask(string header, string message, MessageButtons buttons, MessageIcon icon) => View.Ask(header, message, buttons);
		public WebDialogResult AskExt() => View.Ask(null, null, MessageButtons.OK);

		internal static PXResultset<T> ToSet(IEnumerable<PXResult> rows)
		{
			var set = new PXResultset<T>();
			set.AddRange(rows.Cast<PXResult<T>>());
			return set;
		}
	}

	/// <summary>Static selects of a view type: the type's own arguments are the command.</summary>
	public abstract class PXSelectBase<T, TSelf> : PXSelectBase<T> where T : class, IBqlTable, new()
	{
		static Command Command => Bql.Parse(typeof(TSelf));
		static PXResultset<T> Run(PXGraph graph, object[] currents, object[] pars)
		{
			var map = currents?.Where(c => c != null).ToDictionary(c => c.GetType(), c => c);
			return ToSet(Bql.Select(graph, Command, pars, map).Select(t => PXResult.Create(Command.Tables, t)));
		}
		public static PXResultset<T> Select(PXGraph graph, params object[] pars) => Run(graph, null, pars);
		public static PXResultset<T> SelectSingleBound(PXGraph graph, object[] currents, params object[] pars) => ToSet(Run(graph, currents, pars).Take(1));
		public static PXResultset<T> SelectWindowed(PXGraph graph, int start, int count, params object[] pars) => ToSet(Run(graph, null, pars).Skip(start).Take(count));
		/// <summary>
		/// Does nothing in this stub; in the framework it clears the query results cached for this
		/// select in the graph.
		/// </summary>
		public static void Clear(PXGraph graph) { }
	}

	public class PXSelect<T> : PXSelectBase<T, PXSelect<T>> where T : class, IBqlTable, new() { }
	public class PXSelect<T, W> : PXSelectBase<T, PXSelect<T, W>> where T : class, IBqlTable, new() { }
	public class PXSelect<T, W, O> : PXSelectBase<T, PXSelect<T, W, O>> where T : class, IBqlTable, new() { }
	public class PXSelectJoin<T, J> : PXSelectBase<T, PXSelectJoin<T, J>> where T : class, IBqlTable, new() { }
	public class PXSelectJoin<T, J, W> : PXSelectBase<T, PXSelectJoin<T, J, W>> where T : class, IBqlTable, new() { }
	public class PXSelectJoin<T, J, W, O> : PXSelectBase<T, PXSelectJoin<T, J, W, O>> where T : class, IBqlTable, new() { }
	/// <summary>
	/// Declared like PXSelect, so it reads through the graph's caches exactly as PXSelect does. The
	/// framework's PXSelectReadonly leaves unsaved cache changes out of its results.
	/// </summary>
	public class PXSelectReadonly<T, W> : PXSelectBase<T, PXSelectReadonly<T, W>> where T : class, IBqlTable, new() { }
	public class PXSelectOrderBy<T, O> : PXSelectBase<T, PXSelectOrderBy<T, O>> where T : class, IBqlTable, new() { }

	/// <summary>A form's filter: its Current always exists and is never saved.</summary>
	public class PXFilter<T> : PXSelectBase<T> where T : class, IBqlTable, new()
	{
		bool creating;
		internal override void Init(PXGraph graph, object part, string name, bool virtualDac)
		{
			base.Init(graph, part, name, virtualDac);
			Cache.IsFilter = true;
		}
		public override T Current
		{
			get
			{
				if (Cache.Current == null && !creating)
				{
					creating = true;
					try { Cache.Current = Cache.CreateInstance(); Cache.Insert(Cache.Current); }
					finally { creating = false; }
				}
				return (T)Cache.Current;
			}
			set => Cache.Current = value;
		}
		public override PXResultset<T> Select(params object[] pars) => ToSet(new[] { PXResult.Create(new[] { typeof(T) }, new object[] { Current }) });
	}

	public class PXAdapter
	{
		readonly PXCache cache;
		public PXAdapter(PXCache cache) { this.cache = cache; }
		/// <summary>The records the action returns to the UI: the primary view's Current.</summary>
		public IEnumerable Get() => cache?.Current == null ? new object[0] : new[] { cache.Current };
	}

	public abstract class PXAction
	{
		internal PXGraph Graph;
		(object Part, MethodInfo Method) handler;
		bool enabled = true, visible = true;
		internal abstract Type ItemType { get; }
		internal void Init(PXGraph graph, (object, MethodInfo) h) { Graph = graph; handler = h; }
		public void SetEnabled(bool value) => enabled = value;
		public void SetVisible(bool value) => visible = value;
		/// <summary>What the UI reads: the UI presses no disabled or hidden action.</summary>
		public bool GetEnabled() => enabled;
		public bool GetVisible() => visible;
		public IEnumerable Press() => Press(new PXAdapter(Graph.ActionCache(ItemType)));
		public virtual IEnumerable Press(PXAdapter adapter)
		{
			try { return ((IEnumerable)handler.Method.Invoke(handler.Part, new object[] { adapter }))?.Cast<object>().ToList(); }
			catch (TargetInvocationException ex) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); throw; }
		}
	}
	public class PXAction<T> : PXAction where T : class { internal override Type ItemType => typeof(T); }

	public class PXSave<T> : PXAction<T> where T : class
	{
		public override IEnumerable Press(PXAdapter adapter) { Graph.Persist(); return adapter.Get(); }
	}
	public class PXCancel<T> : PXAction<T> where T : class
	{
		/// <summary>Drops the changes and reads the primary record again by its keys.</summary>
		public override IEnumerable Press(PXAdapter adapter)
		{
			var cache = Graph.Caches[typeof(T)];
			var current = cache.Current;
			Graph.Clear();
			cache.Current = current == null ? null : cache.Locate(current)?.Item;
			return adapter.Get();
		}
	}
	public class PXInsert<T> : PXAction<T> where T : class
	{
		public override IEnumerable Press(PXAdapter adapter) { Graph.Clear(); Graph.Caches[typeof(T)].Insert(); return adapter.Get(); }
	}
	public class PXDelete<T> : PXAction<T> where T : class
	{
		public override IEnumerable Press(PXAdapter adapter)
		{
			var cache = Graph.Caches[typeof(T)];
			if (cache.Current != null) { cache.Delete(cache.Current); Graph.Persist(); cache.Current = null; }
			return adapter.Get();
		}
	}
}
