// Stand-in for the ERP framework's graphs, views and actions (no registry serves the framework):
// views, actions and event handlers of a graph and its extensions are found by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PX.Data
{
	/// <summary>
	/// Runs graphs in memory. Constructing a PXGraph creates every active extension declared for
	/// its type and fills the public view and action fields of the graph and of each extension.
	/// Each action is bound to the first method whose name is the field name with the case of its
	/// first letter swapped. A cache is made on first lookup and gets the `_` handlers whose
	/// argument names its table. Persist, unless a [PXOverride] replaces it, writes inserted,
	/// updated and deleted entries into PXDatabase and refuses blank required fields and deleted
	/// rows that are still referenced. It restores the database snapshot when anything throws.
	/// </summary>
	public enum PXClearOption { ClearAll, PreserveQueries, PreserveTimeStamp }
	public enum WebDialogResult { None, OK, Cancel, Abort, Retry, Ignore, Yes, No }
	public enum MessageButtons { OK, OKCancel, YesNo, YesNoCancel }
	public enum MessageIcon { None, Error, Question, Warning, Information }

	public class PXException : Exception
	{
		public PXException(string format, params object[] args) : base(args == null || args.Length == 0 ? format : string.Format(format, args)) { }
	}
	public class PXSetPropertyException : PXException
	{
		public PXSetPropertyException(string format, params object[] args) : base(format, args) { ErrorLevel = PXErrorLevel.Error; }
		public PXSetPropertyException(string format, PXErrorLevel level, params object[] args) : base(format, args) { ErrorLevel = level; }
		public PXErrorLevel ErrorLevel { get; }
	}
	public class PXRowPersistingException : PXSetPropertyException
	{
		public PXRowPersistingException(string field, string format, params object[] args) : base(format, args) { FieldName = field; }
		public string FieldName { get; }
	}
	/// <summary>Thrown when a dialog has no answer yet: the UI asks the user and presses again.</summary>
	public class PXDialogRequiredException : PXException
	{
		public PXDialogRequiredException(string view, string message) : base(message ?? view) { ViewName = view; }
		public string ViewName { get; }
	}
	public class PXRedirectRequiredException : PXException
	{
		public PXRedirectRequiredException(PXGraph graph, string message) : base(message) { Graph = graph; }
		public PXGraph Graph { get; }
	}
	public static class PXRedirectHelper
	{
		public static void TryRedirect(PXGraph graph) => throw new PXRedirectRequiredException(graph, "Redirect");
	}
	public static class PXLongOperation
	{
		/// <summary>
		/// Runs the method at once on the calling thread, unlike the framework, which starts it as
		/// a background operation.
		/// </summary>
		public static void StartOperation(PXGraph graph, Action method) => method();
		/// <summary>
		/// Does nothing here, unlike the framework, where it waits until the operation ends.
		/// </summary>
		public static void WaitCompletion(object key) { }
	}
	public static class PXLocalizer
	{
		/// <summary>
		/// Returns the text unchanged, where the framework looks up a translation.
		/// </summary>
		public static string Localize(string text, string prefix = null) => text;
		public static string LocalizeFormat(string format, params object[] args) => string.Format(format, args);
	}

	public static class GraphHelper
	{
		public static void MarkUpdated(PXCache cache, object row)
		{
			var s = cache.GetStatus(row);
			if (s == PXEntryStatus.Notchanged || s == PXEntryStatus.Held) cache.SetStatus(row, PXEntryStatus.Updated);
		}
		public static void Hold(PXCache cache, object row) => cache.SetStatus(row, PXEntryStatus.Held);
	}

	public class PXCacheCollection
	{
		readonly PXGraph graph;
		internal readonly Dictionary<Type, PXCache> Map = new Dictionary<Type, PXCache>();
		internal PXCacheCollection(PXGraph g) { graph = g; }
		public PXCache this[Type t]
		{
			get
			{
				if (Map.TryGetValue(t, out var c)) return c;
				c = (PXCache)Activator.CreateInstance(typeof(PXCache<>).MakeGenericType(t));
				Map[t] = c;
				c.Attach(graph, t);
				graph.Subscribe(c);
				return c;
			}
		}
	}

	public class PXGraph
	{
		internal readonly List<object> Parts = new List<object>();
		internal readonly List<PXSelectBase> Views = new List<PXSelectBase>();
		internal readonly List<PXAction> Actions = new List<PXAction>();

		public PXGraph()
		{
			Caches = new PXCacheCollection(this);
			Parts.Add(this);
			foreach (var ext in Dac.AllTypes().Where(t => !t.IsAbstract && IsExtensionOf(t) && Dac.Active(t)))
			{
				var e = (PXGraphExtension)Activator.CreateInstance(ext);
				e.SetBase(this);
				Parts.Add(e);
			}
			foreach (var part in Parts) Init(part);
			foreach (var p in GetType().GetProperties().Where(p => p.IsDefined(typeof(InjectDependencyAttribute))))
				p.SetValue(this, Activator.CreateInstance(Dac.AllTypes().First(t => !t.IsInterface && !t.IsAbstract && p.PropertyType.IsAssignableFrom(t))));
		}

		bool IsExtensionOf(Type t)
		{
			for (var b = t.BaseType; b != null; b = b.BaseType)
				if (b.IsGenericType && b.GetGenericTypeDefinition() == typeof(PXGraphExtension<>)) return b.GetGenericArguments()[0].IsAssignableFrom(GetType());
			return false;
		}

		void Init(object part)
		{
			foreach (var f in part.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				if (typeof(PXSelectBase).IsAssignableFrom(f.FieldType))
				{
					var v = (PXSelectBase)Activator.CreateInstance(f.FieldType);
					v.Init(this, part, f.Name, f.IsDefined(typeof(PXVirtualDACAttribute)));
					f.SetValue(part, v);
					Views.Add(v);
				}
				else if (typeof(PXAction).IsAssignableFrom(f.FieldType))
				{
					var a = (PXAction)Activator.CreateInstance(f.FieldType);
					var name = (char.IsUpper(f.Name[0]) ? char.ToLower(f.Name[0]) : char.ToUpper(f.Name[0])) + f.Name.Substring(1);
					a.Init(this, Parts.Select(p => (p, p.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))).FirstOrDefault(m => m.Item2 != null));
					f.SetValue(part, a);
					Actions.Add(a);
				}
			}
		}

		/// <summary>Registers the `_` event handlers of the graph and its extensions for a new cache.</summary>
		internal void Subscribe(PXCache cache)
		{
			foreach (var part in Parts)
				foreach (var m in part.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Where(m => m.Name == "_"))
				{
					var pt = m.GetParameters()[0].ParameterType;
					var args = pt.GetGenericArguments();
					var kind = pt.Name.Substring(0, pt.Name.IndexOf('`'));
					var table = kind.StartsWith("Field") && args.Length == 1 ? Dac.Table(args[0]) : args[0];
					if (table != cache.GetItemType()) continue;
					var field = kind.StartsWith("Field") ? args[args.Length - 1].Name : null;
					var target = part;
					cache.AddHandler(kind, field, (c, e) =>
					{
						var w = Activator.CreateInstance(pt);
						pt.GetField("Args", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy).SetValue(w, e);
						try { m.Invoke(target, new[] { w }); }
						catch (TargetInvocationException ex) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); }
					});
				}
		}

		public PXCacheCollection Caches { get; }
		public object UID { get; } = Guid.NewGuid();
		public bool IsImport { get; set; }
		public PXCache PrimaryCache => Views.FirstOrDefault()?.Cache;
		/// <summary>The graph's and its extensions' commands by name, as the toolbar lists them.</summary>
		public IEnumerable<(string Name, PXAction Action)> CommandList => Parts.SelectMany(p => p.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)
			.Where(f => typeof(PXAction).IsAssignableFrom(f.FieldType)).Select(f => (f.Name, (PXAction)f.GetValue(p)))).ToList();
		internal PXCache ActionCache(Type t) => t == null ? PrimaryCache : Caches[t];

		public static T CreateInstance<T>() where T : PXGraph, new() => new T();
		public T GetExtension<T>() where T : PXGraphExtension => Parts.OfType<T>().FirstOrDefault();
		public virtual bool CanClipboardCopyPaste() => CallOverride(nameof(CanClipboardCopyPaste), (Func<bool>)(() => true), out var r) ? (bool)r : true;
		/// <summary>
		/// Empty in this stub, whereas the framework reads the database timestamp here.
		/// </summary>
		public void SelectTimeStamp() { }

		/// <summary>A [PXOverride] method of an extension takes the place of the graph's, with the graph's as its last argument.</summary>
		internal bool CallOverride(string name, Delegate baseMethod, out object result)
		{
			var ext = Parts.Skip(1).Select(p => (p, p.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.Instance)))
				.FirstOrDefault(x => x.Item2 != null && x.Item2.IsDefined(typeof(PXOverrideAttribute)));
			result = null;
			if (ext.Item2 == null) return false;
			try { result = ext.Item2.Invoke(ext.p, new object[] { baseMethod }); }
			catch (TargetInvocationException ex) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); }
			return true;
		}

		public void Clear() => Clear(PXClearOption.ClearAll);
		/// <summary>
		/// The option is ignored here and every cache is cleared, while the framework keeps query
		/// results or the timestamp for PreserveQueries and PreserveTimeStamp.
		/// </summary>
		public virtual void Clear(PXClearOption option)
		{
			foreach (var c in Caches.Map.Values) c.Clear();
		}

		public virtual void Persist()
		{
			if (!CallOverride(nameof(Persist), (Action)PersistCore, out _)) PersistCore();
		}

		/// <summary>Writes every cache's inserted, updated and deleted items; on any failure nothing is written.</summary>
		void PersistCore()
		{
			var snapshot = PXDatabase.Snapshot();
			var done = new List<(PXCache Cache, Entry Entry)>();
			try
			{
				foreach (var cache in Caches.Map.Values.ToList().Where(c => !c.NoPersist && !c.IsFilter))
					foreach (var e in cache.Entries.Where(e => e.Status == PXEntryStatus.Inserted || e.Status == PXEntryStatus.Updated || e.Status == PXEntryStatus.Deleted).ToList())
					{
						var op = e.Status == PXEntryStatus.Inserted ? PXDBOperation.Insert : e.Status == PXEntryStatus.Updated ? PXDBOperation.Update : PXDBOperation.Delete;
						if (cache.Raise("RowPersisting", null, new PXEventArgs { Row = e.Item, Operation = op }).Cancel) continue;
						if (op != PXDBOperation.Delete)
							foreach (var f in cache.Fields.Where(f => f.F.IsDB && f.Attributes.OfType<PXDefaultAttribute>().Any(d => d.PersistingCheck != PXPersistingCheck.Nothing)))
								if (f.Get(e.Item) == null || f.Get(e.Item) is string s && s.Trim().Length == 0)
								{
									var name = f.Attributes.OfType<PXUIFieldAttribute>().FirstOrDefault()?.DisplayName ?? f.Name;
									cache.RaiseExceptionHandling(f.Name, e.Item, null, new PXSetPropertyException("'{0}' cannot be empty.", name));
									throw new PXRowPersistingException(f.Name, "'{0}' cannot be empty.", name);
								}
						var rows = PXDatabase.Rows(cache.GetItemType());
						var key = e.Original != null ? Dac.Key(e.Original) : e.Key;
						rows.RemoveAll(r => Dac.Key(r) == key || Dac.Key(r) == Dac.Key(e.Item));
						if (op != PXDBOperation.Delete) rows.Add(Dac.Copy(e.Item));
						done.Add((cache, e));
					}
				foreach (var (cache, e) in done.Where(d => d.Entry.Status == PXEntryStatus.Deleted)) CheckReferences(cache, e.Item);
			}
			catch
			{
				PXDatabase.Restore(snapshot);
				throw;
			}
			foreach (var (cache, e) in done)
			{
				if (e.Status == PXEntryStatus.Deleted) cache.Entries.Remove(e);
				else { e.Status = PXEntryStatus.Notchanged; e.Last = Dac.Copy(e.Item); e.Original = Dac.Copy(e.Item); }
			}
			foreach (var cache in Caches.Map.Values)
			{
				cache.Entries.RemoveAll(e => e.Status == PXEntryStatus.InsertedDeleted || e.Status == PXEntryStatus.Deleted && !cache.NoPersist && !cache.IsFilter);
				if (!cache.IsFilter) cache.IsDirty = false;
			}
		}

		/// <summary>PXForeignReference: a deleted row that a stored row still refers to is refused.</summary>
		static void CheckReferences(PXCache cache, object row)
		{
			var table = cache.GetItemType();
			foreach (var key in Dac.ForeignKeys().Where(k => k.Parent == table))
			{
				var values = key.ParentFields.Select(f => Dac.Get(row, f)).ToArray();
				var child = key.Child;
				if (PXDatabase.Rows(child).Any(r => key.ChildFields.Select((f, i) => Bql.Compare(Dac.Of(child).Field(f.Name)?.Get(r), values[i]) == 0 && values[i] != null).All(b => b)))
					throw new PXException("{0} '{1}' cannot be deleted because it is referenced by {2}.", table.Name, string.Join(", ", values), child.Name);
			}
		}
	}

	public class PXGraph<TGraph> : PXGraph where TGraph : PXGraph { }

	public class PXGraph<TGraph, TPrimary> : PXGraph<TGraph> where TGraph : PXGraph where TPrimary : class, IBqlTable, new()
	{
		public PXSave<TPrimary> Save;
		public PXCancel<TPrimary> Cancel;
		public PXInsert<TPrimary> Insert;
		public PXDelete<TPrimary> Delete;
	}

	public abstract class PXGraphExtension
	{
		internal abstract void SetBase(PXGraph graph);
	}
	public abstract class PXGraphExtension<TGraph> : PXGraphExtension where TGraph : PXGraph
	{
		public TGraph Base { get; private set; }
		internal override void SetBase(PXGraph graph) => Base = (TGraph)graph;
	}
}
