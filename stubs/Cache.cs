// Stand-in for the ERP framework's cache (no registry serves the framework): the items of one
// DAC in a graph, laid over the in-memory store, with the field and row events of the framework.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PX.Data
{
	public enum PXEntryStatus { Notchanged, Updated, Inserted, Deleted, InsertedDeleted, Held }
	public enum PXErrorLevel { Undefined, Warning, Error, RowWarning, RowError }
	public enum PXDBOperation { Select, Update, Insert, Delete }

	public class PXEventArgs
	{
		internal PXCache Cache;
		public object Row { get; internal set; }
		public object OldRow { get; internal set; }
		public object NewValue { get; set; }
		public object OldValue { get; internal set; }
		public object ReturnValue { get; set; }
		public object ReturnState { get; set; }
		public bool Cancel { get; set; }
		public bool ExternalCall { get; internal set; }
		public PXDBOperation Operation { get; internal set; }
	}
	public class PXRowSelectedEventArgs : PXEventArgs { }
	public class PXRowInsertedEventArgs : PXEventArgs { }
	public class PXFieldSelectingEventArgs : PXEventArgs { }
	public class PXFieldDefaultingEventArgs : PXEventArgs { }

	/// <summary>What the UI shows of a field: value, label, enabled, visible, error or warning.</summary>
	public class PXFieldState
	{
		public string FieldName { get; set; }
		public object Value { get; set; }
		public string DisplayName { get; set; }
		public bool Enabled { get; set; } = true;
		public bool Visible { get; set; } = true;
		public bool ReadOnly { get; set; }
		public string Error { get; set; }
		public PXErrorLevel ErrorLevel { get; set; }
	}
	public class PXStringState : PXFieldState
	{
		public string[] AllowedValues { get; set; }
		public string[] AllowedLabels { get; set; }
		/// <summary>
		/// Keeps only the field name, the value and the allowed lists. Length, input mask, required
		/// flag and default are ignored, unlike the framework's state, which carries them to the
		/// UI.
		/// </summary>
		public static PXFieldState CreateInstance(object value, int? length, bool? isUnicode, string fieldName, bool? isKey, int? required,
			string inputMask, string[] allowedValues, string[] allowedLabels, bool? exclusiveValues, string defaultValue, string[] neutralLabels = null)
			=> new PXStringState { FieldName = fieldName, Value = value is PXFieldState s ? s.Value : value, AllowedValues = allowedValues, AllowedLabels = allowedLabels };
	}

	internal class UIState { public bool? Enabled, Visible, ReadOnly; public string Error, DisplayName; public PXErrorLevel ErrorLevel; }

	internal class Entry { public object Item, Last, Original; public PXEntryStatus Status; public string Key => Dac.Key(Item); }

	internal class CacheField
	{
		public DacField F; public List<PXEventSubscriberAttribute> Attributes;
		public string Name => F.Name;
		public object Get(object row) => F.Get(row);
		public void Set(object row, object v) => F.Set(row, v);
	}

	public abstract class PXCache
	{
		internal DacInfo Info;
		internal List<CacheField> Fields;
		internal readonly List<Entry> Entries = new List<Entry>();
		internal readonly Dictionary<string, List<Action<PXCache, PXEventArgs>>> Handlers = new Dictionary<string, List<Action<PXCache, PXEventArgs>>>();
		readonly Dictionary<string, Dictionary<string, UIState>> ui = new Dictionary<string, Dictionary<string, UIState>>();
		internal bool IsFilter, NoPersist;
		object current;

		public PXGraph Graph { get; internal set; }
		public object Current { get => current; set => current = value; }
		public object ActiveRow { get => Current; set => Current = value; }
		public bool IsDirty { get; set; }
		public bool AllowInsert { get; set; } = true;
		public bool AllowUpdate { get; set; } = true;
		public bool AllowDelete { get; set; } = true;
		public Type GetItemType() => Info.Table;
		public IEnumerable<string> FieldNames => Fields.Select(f => f.Name).ToList();
		public IEnumerable<object> Cached => Entries.Select(e => e.Item).ToList();
		public IEnumerable<object> Inserted => ByStatus(PXEntryStatus.Inserted);
		public IEnumerable<object> Updated => ByStatus(PXEntryStatus.Updated);
		public IEnumerable<object> Deleted => ByStatus(PXEntryStatus.Deleted);
		IEnumerable<object> ByStatus(PXEntryStatus s) => Entries.Where(e => e.Status == s).Select(e => e.Item).ToList();

		internal void Attach(PXGraph graph, Type table)
		{
			Graph = graph;
			Info = Dac.Of(table);
			NoPersist = Info.Virtual || Info.Projection != null && !Info.Projection.Persistent;
			Fields = Info.Fields.Select((f, i) => new CacheField { F = f, Attributes = f.Attributes.Select(a => { var c = a.Clone(); c._FieldName = f.Name; c._FieldOrdinal = i; return c; }).ToList() }).ToList();
			foreach (var a in Fields.SelectMany(f => f.Attributes))
			{
				if (a is IPXFieldDefaultingSubscriber d) AddHandler("FieldDefaulting", a.FieldName, (c, e) => d.FieldDefaulting(c, (PXFieldDefaultingEventArgs)e));
				if (a is IPXRowInsertedSubscriber ins) AddHandler("RowInserted", null, (c, e) => ins.RowInserted(c, (PXRowInsertedEventArgs)e));
				if (a is IPXRowSelectedSubscriber sel) AddHandler("RowSelected", null, (c, e) => sel.RowSelected(c, (PXRowSelectedEventArgs)e));
				if (a is PXSelectorAttribute s && s.SubstituteKey != null)
				{
					AddHandler("FieldUpdating", a.FieldName, (c, e) => e.NewValue = c.Substitute(s, e.Row, e.NewValue, true));
					AddHandler("FieldSelecting", a.FieldName, (c, e) => e.ReturnValue = c.Substitute(s, e.Row, e.ReturnValue, false));
				}
			}
			foreach (var a in Fields.SelectMany(f => f.Attributes).ToList()) a.CacheAttached(this);
		}

		internal void AddHandler(string kind, string field, Action<PXCache, PXEventArgs> h)
		{
			var key = field == null ? kind : kind + ":" + field.ToLowerInvariant();
			if (!Handlers.TryGetValue(key, out var l)) Handlers[key] = l = new List<Action<PXCache, PXEventArgs>>();
			l.Add(h);
		}

		internal T Raise<T>(string kind, string field, T args) where T : PXEventArgs
		{
			args.Cache = this;
			var key = field == null ? kind : kind + ":" + field.ToLowerInvariant();
			if (Handlers.TryGetValue(key, out var l))
				foreach (var h in l.ToList()) h(this, args);
			return args;
		}

		internal CacheField Field(string name) => Fields.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
		internal CacheField Field(int ordinal) => Fields[ordinal];
		static bool IsDeleted(Entry e) => e.Status == PXEntryStatus.Deleted || e.Status == PXEntryStatus.InsertedDeleted;

		internal static bool Same(object a, object b)
		{
			if (a == null || b == null) return a == null && b == null;
			if (a is string || b is string) return Equals(a, b);
			return Bql.Compare(a, b) == 0;
		}

		#region Store overlay
		/// <summary>Stored rows overlaid by this cache: cached items replace stored ones, inserted ones are added.</summary>
		internal List<object> ReadAll()
		{
			var source = Info.Projection != null ? Bql.Project(Graph, Info)
				: Info.Virtual || IsFilter ? new List<object>() : PXDatabase.Rows(Info.Table).Select(Dac.Copy).ToList();
			var result = new List<object>();
			var seen = new HashSet<string>();
			var keyed = Entries.Select(x => (Entry: x, x.Key)).ToList();
			foreach (var s in source)
			{
				var k = Dac.Key(s);
				if (!seen.Add(k)) continue;
				var e = keyed.FirstOrDefault(x => x.Key == k).Entry;
				if (e == null) result.Add(Place(s).Item);
				else if (!IsDeleted(e)) result.Add(e.Item);
			}
			result.AddRange(keyed.Where(e => !IsDeleted(e.Entry) && !seen.Contains(e.Key)).Select(e => e.Entry.Item));
			return result;
		}

		Entry Place(object row)
		{
			var e = new Entry { Item = row, Last = Dac.Copy(row), Original = Dac.Copy(row) };
			Entries.Add(e);
			return e;
		}

		internal Entry Locate(object row)
		{
			if (row == null) return null;
			var e = Entries.FirstOrDefault(x => ReferenceEquals(x.Item, row));
			if (e != null) return e;
			var k = Dac.Key(row);
			e = Entries.FirstOrDefault(x => x.Key == k);
			if (e != null || IsFilter) return e;
			var stored = Stored(k);
			return stored == null ? null : Place(Dac.Copy(stored));
		}

		object Stored(string key) => (Info.Projection != null ? Bql.Project(Graph, Info) : PXDatabase.Rows(Info.Table)).FirstOrDefault(r => Dac.Key(r) == key);
		#endregion

		#region Insert, Update, Delete
		public object CreateInstance() => Activator.CreateInstance(Info.Table);
		public object CreateCopy(object row) => Dac.Copy(row);
		public void RestoreCopy(object dst, object src) => Dac.CopyValues(src, dst);

		public object Insert() => Insert(CreateInstance());
		/// <summary>
		/// In this stub, only null fields are defaulted, and values already set on the row are kept
		/// without passing through FieldUpdating and FieldVerifying. The framework's Insert also
		/// runs those field events on the values it is given.
		/// </summary>
		public virtual object Insert(object row)
		{
			row = row ?? CreateInstance();
			foreach (var f in Fields)
			{
				// Identity fields get the next store number at once in this stub. The framework
				// gives an inserted row a temporary negative value until the row is saved.
				if (f.Attributes.OfType<PXDBIdentityAttribute>().Any()) f.Set(row, PXDatabase.NextIdentity());
				else if (f.Get(row) == null)
				{
					var v = DefaultValue(row, f.Name);
					var line = f.Attributes.OfType<PXLineNbrAttribute>().FirstOrDefault();
					if (v == null && line != null) v = NextLineNbr(line.Counter);
					if (v == null && f.Attributes.OfType<PXNoteAttribute>().Any()) v = Guid.NewGuid();
					if (v != null) f.Set(row, v);
				}
			}
			var key = Dac.Key(row);
			var existing = Entries.FirstOrDefault(x => x.Key == key);
			if (existing != null && !IsDeleted(existing) || existing == null && !IsFilter && Stored(key) != null) return null;
			if (Raise("RowInserting", null, new PXEventArgs { Row = row }).Cancel) return null;
			var e = existing ?? new Entry();
			e.Item = row; e.Last = Dac.Copy(row);
			e.Status = existing?.Original != null ? PXEntryStatus.Updated : PXEntryStatus.Inserted;
			if (existing == null) Entries.Add(e);
			Current = row;
			if (!IsFilter) IsDirty = true;
			Raise("RowInserted", null, new PXRowInsertedEventArgs { Row = row });
			return row;
		}

		object NextLineNbr(Type counter)
		{
			var parent = Graph.Caches[Dac.Table(counter)];
			if (parent.Current == null) return null;
			var f = parent.Field(counter.Name);
			int next = (int)(f.Get(parent.Current) ?? 0) + 1;
			f.Set(parent.Current, next);
			GraphHelper.MarkUpdated(parent, parent.Current);
			return next;
		}

		/// <summary>The default of a field: its default attribute, then the FieldDefaulting handlers.</summary>
		internal object DefaultValue(object row, string name)
		{
			var f = Field(name);
			if (f == null) return null;
			object v = null;
			foreach (var d in f.Attributes.OfType<PXDefaultAttribute>())
			{
				if (d.Constant != null) v = d.Constant;
				else if (d.Source != null && typeof(IBqlConstant).IsAssignableFrom(d.Source)) v = ((IBqlConstant)Activator.CreateInstance(d.Source)).Value;
				else if (d.Source != null && typeof(IBqlField).IsAssignableFrom(d.Source))
				{
					var cache = Graph.Caches[Dac.Table(d.Source)];
					v = cache.Current == null ? null : new FieldRef(d.Source).Get(cache.Current);
				}
				else if (d.Source != null)
				{
					var cmd = Bql.Parse(d.Source);
					var first = Bql.Select(Graph, cmd, null, Own(row)).FirstOrDefault();
					v = first == null ? null : cmd.SearchField.Get(first[0]);
				}
			}
			return Raise("FieldDefaulting", name, new PXFieldDefaultingEventArgs { Row = row, NewValue = v }).NewValue;
		}

		internal Dictionary<Type, object> Own(object row) => row == null ? null : new Dictionary<Type, object> { { Info.Table, row } };

		public virtual object Update(object row)
		{
			var e = Locate(row);
			if (e == null) return Insert(row);
			if (IsDeleted(e)) return null;
			return UpdateEntry(e, row, Dac.Copy(e.Last), false);
		}

		/// <summary>The UI's path: the fields it sends are verified with ExternalCall set, and refused values keep their error.</summary>
		public int Update(IDictionary keys, IDictionary values)
		{
			var probe = CreateInstance();
			foreach (DictionaryEntry k in keys) Field((string)k.Key).Set(probe, k.Value);
			var e = Locate(probe);
			if (e == null || IsDeleted(e)) return 0;
			var row = Dac.Copy(e.Item);
			foreach (DictionaryEntry v in values) Field((string)v.Key).Set(row, v.Value);
			return UpdateEntry(e, row, Dac.Copy(e.Item), true) == null ? 0 : 1;
		}

		object UpdateEntry(Entry e, object row, object old, bool external)
		{
			// A change made in place is verified on a copy: until it passes, the item keeps its last state.
			if (ReferenceEquals(row, e.Item)) { row = Dac.Copy(e.Item); Dac.CopyValues(e.Last, e.Item); }
			var changed = new List<CacheField>();
			foreach (var f in Fields.Where(f => !Same(f.Get(row), f.Get(old))))
			{
				// While the field is verified, the row still holds its old value.
				var value = f.Get(row);
				f.Set(row, f.Get(old));
				try
				{
					f.Set(row, Verify(row, f, value, f.Get(old), external));
				}
				catch (PXSetPropertyException ex) when (external)
				{
					RaiseExceptionHandling(f.Name, e.Item, value, ex);
				}
				if (!Same(f.Get(row), f.Get(old))) changed.Add(f);
			}
			if (Raise("RowUpdating", null, new PXEventArgs { Row = e.Item, OldRow = row }).Cancel) return null;
			Dac.CopyValues(row, e.Item);
			if (e.Status == PXEntryStatus.Notchanged || e.Status == PXEntryStatus.Held) e.Status = PXEntryStatus.Updated;
			e.Last = Dac.Copy(e.Item);
			if (!IsFilter) IsDirty = true;
			foreach (var f in changed) FieldChanged(e.Item, f, f.Get(old), external);
			Raise("RowUpdated", null, new PXEventArgs { Row = e.Item, OldRow = old, ExternalCall = external });
			return e.Item;
		}

		object Verify(object row, CacheField f, object value, object old, bool external)
		{
			var up = Raise("FieldUpdating", f.Name, new PXEventArgs { Row = row, NewValue = value, OldValue = old });
			var args = Raise("FieldVerifying", f.Name, new PXEventArgs { Row = row, NewValue = up.NewValue, OldValue = old, ExternalCall = external });
			if (!args.Cancel && external && args.NewValue != null && f.Attributes.OfType<PXSelectorAttribute>().Any()
				&& !SelectorRows(f.Name, row).Any(r => Bql.Normalize(Dac.Get(r, Selector(f).SearchField)) == Bql.Normalize(args.NewValue)))
				throw new PXSetPropertyException("'{0}' cannot be found in the system.", args.NewValue);
			return args.NewValue;
		}

		static (Command Cmd, Type SearchField) Selector(CacheField f)
		{
			var s = f.Attributes.OfType<PXSelectorAttribute>().Last().Search;
			var search = s.IsGenericType ? s : typeof(Search<>).MakeGenericType(s);
			return (Bql.Parse(search), search.GetGenericArguments()[0]);
		}

		/// <summary>SubstituteKey: a typed or imported name becomes the key of the record found (none is refused); the state shows the name.</summary>
		object Substitute(PXSelectorAttribute s, object row, object value, bool toKey)
		{
			if (value == null || toKey && !(value is string)) return value;
			var key = Selector(Field(s.FieldName)).SearchField;
			var found = SelectorRows(s.FieldName, row).FirstOrDefault(r => Bql.Normalize(Dac.Get(r, toKey ? s.SubstituteKey : key)) == Bql.Normalize(value));
			if (found == null && toKey) throw new PXSetPropertyException("'{0}' cannot be found in the system.", value);
			return found == null ? value : Dac.Get(found, toKey ? key : s.SubstituteKey);
		}

		internal List<object> SelectorRows(string field, object row)
			=> Bql.Select(Graph, Selector(Field(field)).Cmd, null, Own(row)).Select(t => t[0]).ToList();

		void FieldChanged(object row, CacheField f, object old, bool external)
		{
			Raise("FieldUpdated", f.Name, new PXEventArgs { Row = row, OldValue = old, NewValue = f.Get(row), ExternalCall = external });
			// Only a formula whose first type argument names the changed field is handled here,
			// and it simply re-defaults the dependent field. The framework evaluates any formula,
			// for example arithmetic over several fields.
			foreach (var dep in Fields.Where(d => d.Attributes.OfType<PXFormulaAttribute>().Any(a => string.Equals(a.Formula.GetGenericArguments()[0].Name, f.Name, StringComparison.OrdinalIgnoreCase))))
				SetDefaultExt(row, dep.Name);
		}

		public virtual object Delete(object row)
		{
			var e = Locate(row);
			if (e == null || IsDeleted(e)) return null;
			if (Raise("RowDeleting", null, new PXEventArgs { Row = e.Item }).Cancel) return null;
			e.Status = e.Status == PXEntryStatus.Inserted ? PXEntryStatus.InsertedDeleted : PXEntryStatus.Deleted;
			if (!IsFilter) IsDirty = true;
			Raise("RowDeleted", null, new PXEventArgs { Row = e.Item });
			DeleteChildren(e.Item);
			return e.Item;
		}

		/// <summary>PXParent: children whose parent select finds this row are deleted through their caches.</summary>
		void DeleteChildren(object parent)
		{
			foreach (var (child, where) in Dac.Children(Info.Table))
			{
				var cache = Graph.Caches[child];
				foreach (var row in cache.ReadAll())
					if (Dac.IsChild(Graph, where, child, row, parent)) cache.Delete(row);
			}
		}

		public void Clear()
		{
			Entries.Clear();
			Current = null;
			ui.Clear();
			IsDirty = false;
		}
		#endregion

		#region Values
		public object GetValue(object row, string name) => row == null ? null : Field(name)?.Get(row);
		public object GetValue(object row, int ordinal) => row == null ? null : Field(ordinal).Get(row);
		public object GetValue<F>(object row) where F : IBqlField => GetValue(row, typeof(F).Name);
		public void SetValue(object row, string name, object value) => Field(name).Set(row, value);
		public void SetValue<F>(object row, object value) where F : IBqlField => SetValue(row, typeof(F).Name, value);

		public void SetValueExt<F>(object row, object value) where F : IBqlField => SetValueExt(row, typeof(F).Name, value);
		public void SetValueExt(object row, string name, object value)
		{
			var f = Field(name);
			var old = f.Get(row);
			var v = Verify(row, f, value, old, false);
			f.Set(row, v);
			var e = Entries.FirstOrDefault(x => ReferenceEquals(x.Item, row));
			if (e != null) f.Set(e.Last, v);
			if (!Same(old, v)) FieldChanged(row, f, old, false);
		}
		public void SetDefaultExt<F>(object row) where F : IBqlField => SetDefaultExt(row, typeof(F).Name);
		public void SetDefaultExt(object row, string name) => SetValueExt(row, name, DefaultValue(row, name));

		/// <summary>
		/// Returns the bare value in this stub. The framework's GetValueExt usually returns the
		/// field state that wraps the value, which callers must unwrap.
		/// </summary>
		public object GetValueExt(object row, string name) => Raise("FieldSelecting", name, new PXFieldSelectingEventArgs { Row = row, ReturnValue = GetValue(row, name) }).ReturnValue;
		public object GetValueExt<F>(object row) where F : IBqlField => GetValueExt(row, typeof(F).Name);

		public object GetOriginal(object row) => Locate(row)?.Original;
		public object GetValueOriginal<F>(object row) where F : IBqlField => GetValue(GetOriginal(row), typeof(F).Name);

		public PXEntryStatus GetStatus(object row) => Entries.FirstOrDefault(x => ReferenceEquals(x.Item, row))?.Status
			?? (row == null ? PXEntryStatus.Notchanged : Entries.FirstOrDefault(x => x.Key == Dac.Key(row))?.Status ?? PXEntryStatus.Notchanged);
		public void SetStatus(object row, PXEntryStatus status)
		{
			var e = Locate(row);
			if (e == null) Entries.Add(e = new Entry { Item = row, Last = Dac.Copy(row) });
			e.Status = status;
		}

		public bool ObjectsEqual<F1>(object a, object b) where F1 : IBqlField => Equal(a, b, typeof(F1));
		public bool ObjectsEqual<F1, F2>(object a, object b) => Equal(a, b, typeof(F1), typeof(F2));
		public bool ObjectsEqual<F1, F2, F3>(object a, object b) => Equal(a, b, typeof(F1), typeof(F2), typeof(F3));
		public bool ObjectsEqual<F1, F2, F3, F4, F5, F6, F7>(object a, object b)
			=> Equal(a, b, typeof(F1), typeof(F2), typeof(F3), typeof(F4), typeof(F5), typeof(F6), typeof(F7));
		bool Equal(object a, object b, params Type[] fields) => fields.All(f => Same(GetValue(a, f.Name), GetValue(b, f.Name)));
		#endregion

		#region UI state
		internal UIState UI(object row, string field)
		{
			var rowKey = row == null ? "\0" : Dac.Key(row);
			if (!ui.TryGetValue(rowKey, out var m)) ui[rowKey] = m = new Dictionary<string, UIState>(StringComparer.OrdinalIgnoreCase);
			if (!m.TryGetValue(field, out var s)) m[field] = s = new UIState();
			return s;
		}

		public void RaiseExceptionHandling<F>(object row, object newValue, Exception ex) where F : IBqlField => RaiseExceptionHandling(typeof(F).Name, row, newValue, ex);
		/// <summary>
		/// In this stub this only records the message and level for the row and field. The
		/// framework raises the ExceptionHandling event, whose handlers can cancel or replace the
		/// error.
		/// </summary>
		public void RaiseExceptionHandling(string field, object row, object newValue, Exception ex)
		{
			var s = UI(row, field);
			s.Error = ex?.Message;
			s.ErrorLevel = ex is PXSetPropertyException p ? p.ErrorLevel : ex == null ? PXErrorLevel.Undefined : PXErrorLevel.Error;
		}

		public void RaiseRowSelected(object row) => Raise("RowSelected", null, new PXRowSelectedEventArgs { Row = row });

		/// <summary>The field as the UI shows it for the row.</summary>
		public PXFieldState GetStateExt(object row, string name)
		{
			var args = Raise("FieldSelecting", name, new PXFieldSelectingEventArgs { Row = row, ReturnValue = GetValue(row, name) });
			var f = Field(name);
			var state = args.ReturnState as PXFieldState;
			if (state == null)
			{
				var sl = f?.Attributes.OfType<PXStringListAttribute>().LastOrDefault();
				var il = f?.Attributes.OfType<PXIntListAttribute>().LastOrDefault();
				state = sl != null ? new PXStringState { AllowedValues = sl.Values, AllowedLabels = sl.Labels }
					: il != null ? new PXStringState { AllowedValues = il.Values.Select(v => v.ToString()).ToArray(), AllowedLabels = il.Labels } : new PXFieldState();
			}
			state.FieldName = name;
			state.Value = args.ReturnValue;
			var uf = f?.Attributes.OfType<PXUIFieldAttribute>().FirstOrDefault();
			var all = UI(null, name);
			var own = row == null ? all : UI(row, name);
			state.DisplayName = all.DisplayName ?? uf?.DisplayName ?? name;
			var enabledBy = f?.Attributes.OfType<PXUIEnabledAttribute>().FirstOrDefault();
			int unused = 0;
			state.Enabled = (own.Enabled ?? all.Enabled ?? uf?.Enabled ?? true)
				&& (enabledBy == null || row != null && Bql.ParseChain(enabledBy.Where, ref unused).Eval(new Ctx { Graph = Graph, Currents = Own(row), Rows = new Dictionary<Type, object> { { Info.Table, row } } }));
			state.Visible = own.Visible ?? all.Visible ?? uf?.Visible ?? true;
			state.ReadOnly = own.ReadOnly ?? all.ReadOnly ?? false;
			state.Error = own.Error;
			state.ErrorLevel = own.ErrorLevel;
			return state;
		}
		#endregion
	}

	public class PXCache<T> : PXCache where T : class
	{
		public static E GetExtension<E>(object row) where E : PXCacheExtension => (E)Dac.Ext(row, typeof(E));
	}

	/// <summary>Typed event arguments of the graph's `_` handlers.</summary>
	public abstract class PXEventsBase<TRow>
	{
		internal PXEventArgs Args;
		public PXCache Cache => Args.Cache;
		public TRow Row => (TRow)Args.Row;
		public TRow OldRow => (TRow)Args.OldRow;
		public object NewValue { get => Args.NewValue; set => Args.NewValue = value; }
		public object OldValue => Args.OldValue;
		public object ReturnValue { get => Args.ReturnValue; set => Args.ReturnValue = value; }
		public object ReturnState { get => Args.ReturnState; set => Args.ReturnState = value; }
		public bool Cancel { get => Args.Cancel; set => Args.Cancel = value; }
		public bool ExternalCall => Args.ExternalCall;
		public PXDBOperation Operation => Args.Operation;
	}

	public static class Events
	{
		public class RowSelected<T> : PXEventsBase<T> { }
		public class RowInserting<T> : PXEventsBase<T> { }
		public class RowInserted<T> : PXEventsBase<T> { }
		public class RowUpdated<T> : PXEventsBase<T> { }
		public class RowDeleting<T> : PXEventsBase<T> { }
		public class RowDeleted<T> : PXEventsBase<T> { }
		public class RowPersisting<T> : PXEventsBase<T> { }
		public class FieldDefaulting<T, F> : PXEventsBase<T> { }
		public class FieldSelecting<T, F> : PXEventsBase<T> { }
		public class FieldVerifying<T, F> : PXEventsBase<T> { }
		public class FieldVerifying<F> : PXEventsBase<object> { }
		public class FieldUpdating<F> : PXEventsBase<object> { }
		public class FieldUpdated<T, F> : PXEventsBase<T> { }
	}
}
