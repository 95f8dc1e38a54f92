// Stand-in for the ERP framework's DAC metadata (no registry serves the framework): a DAC's
// fields are its public properties with a field attribute, cache extensions add theirs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace PX.Data
{
	/// <summary>
	/// Describes DAC tables by reflection for the rest of the stub. Dac.Of lists a type's public
	/// properties that carry a field-type attribute, base-class properties first, then adds the
	/// properties of active cache extensions of that type, or merges them into an existing field
	/// that they mark with PXMergeAttributes, and caches the result per type. Extension instances
	/// are kept per row in a weak table, so repeated GetExtension calls on one row return the same
	/// object. Key values are joined into one normalized string. Parent selects and foreign
	/// references are gathered from the types of loaded assemblies whose names start with neither
	/// System, Microsoft nor xunit, and are then cached.
	/// </summary>
	public abstract class PXCacheExtension { }
	public abstract class PXCacheExtension<T> : PXCacheExtension where T : IBqlTable { }

	public static class PXCacheEx
	{
		public static E GetExtension<E>(this object row) where E : PXCacheExtension => (E)Dac.Ext(row, typeof(E));
	}

	internal class DacField
	{
		public string Name;
		public PropertyInfo Prop;
		public Type Ext;
		public List<PXEventSubscriberAttribute> Attributes = new List<PXEventSubscriberAttribute>();
		public PXFieldTypeAttribute TypeAttr => Attributes.OfType<PXFieldTypeAttribute>().LastOrDefault();
		public bool IsKey => TypeAttr?.IsKey == true;
		public bool IsDB => TypeAttr?.IsDB == true;
		public object Get(object row) => row == null ? null : Prop.GetValue(Ext == null ? row : Dac.Ext(row, Ext));
		public void Set(object row, object value)
		{
			if (value != null && value.GetType() != Nullable.GetUnderlyingType(Prop.PropertyType) && value.GetType() != Prop.PropertyType)
				value = Convert.ChangeType(value, Nullable.GetUnderlyingType(Prop.PropertyType) ?? Prop.PropertyType);
			Prop.SetValue(Ext == null ? row : Dac.Ext(row, Ext), value);
		}
	}

	internal class DacInfo
	{
		public Type Table;
		public List<DacField> Fields = new List<DacField>();
		public DacField[] Keys;
		public PXProjectionAttribute Projection;
		public bool Virtual;
		public DacField Field(string name) => Fields.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
	}

	internal static class Dac
	{
		static readonly Dictionary<Type, DacInfo> infos = new Dictionary<Type, DacInfo>();
		static readonly ConditionalWeakTable<object, Dictionary<Type, object>> exts = new ConditionalWeakTable<object, Dictionary<Type, object>>();
		static List<Type> allTypes;

		internal static IEnumerable<Type> AllTypes()
		{
			if (allTypes != null) return allTypes;
			// The host loads every plug-in at start, so the assemblies that the loaded ones
			// reference are loaded too, before their types are listed once.
			bool Own(string name) => !name.StartsWith("System") && !name.StartsWith("Microsoft") && !name.StartsWith("xunit");
			var assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && Own(a.FullName)).ToList();
			for (int i = 0; i < assemblies.Count; i++)
				foreach (var name in assemblies[i].GetReferencedAssemblies().Where(n => Own(n.Name) && assemblies.All(a => a.GetName().Name != n.Name)))
					try { assemblies.Add(Assembly.Load(name)); } catch (System.IO.IOException) { }
			allTypes = assemblies
					.SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
					.ToList();
			return allTypes;
		}

		static readonly Dictionary<Type, List<(Type Child, Cond Where)>> children = new Dictionary<Type, List<(Type, Cond)>>();
		static List<PX.Data.ReferentialIntegrity.Attributes.KeyReference> foreignKeys;

		/// <summary>PXParent: the tables whose parent select names this table, with that select's condition.</summary>
		internal static List<(Type Child, Cond Where)> Children(Type parent)
		{
			lock (children)
			{
				if (!children.TryGetValue(parent, out var list))
					children[parent] = list = AllTypes().Where(t => typeof(IBqlTable).IsAssignableFrom(t) && !t.IsAbstract && t.GetProperties().Any(p => p.IsDefined(typeof(PXParentAttribute), true)))
						.SelectMany(t => Of(t).Fields.SelectMany(f => f.Attributes.OfType<PXParentAttribute>()).Where(a => a.Select.GetGenericArguments()[0] == parent)
							.Select(a => (t, Bql.Parse(a.Select).Where))).ToList();
				return list;
			}
		}

		/// <summary>Whether the parent select of a child row finds the parent row.</summary>
		internal static bool IsChild(PXGraph graph, Cond where, Type child, object row, object parent)
			=> where.Eval(new Ctx { Graph = graph, Currents = new Dictionary<Type, object> { { child, row } }, Rows = { [parent.GetType()] = parent } });

		/// <summary>Every key that a PXForeignReference declares.</summary>
		internal static List<PX.Data.ReferentialIntegrity.Attributes.KeyReference> ForeignKeys()
			=> foreignKeys ??= AllTypes().Where(t => typeof(IBqlTable).IsAssignableFrom(t) || typeof(PXCacheExtension).IsAssignableFrom(t))
				.SelectMany(t => t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
				.SelectMany(p => p.GetCustomAttributes<PX.Data.ReferentialIntegrity.Attributes.PXForeignReferenceAttribute>())
				.Select(a => (PX.Data.ReferentialIntegrity.Attributes.KeyReference)Activator.CreateInstance(a.Key)).ToList();

		internal static bool Active(Type t)
		{
			var m = t.GetMethod("IsActive", BindingFlags.Public | BindingFlags.Static);
			return m == null || (bool)m.Invoke(null, null);
		}

		/// <summary>The table a BQL field belongs to: its DAC, or the DAC its extension extends.</summary>
		internal static Type Table(Type field)
		{
			var t = field.DeclaringType;
			for (var b = t; b != null; b = b.BaseType)
				if (b.IsGenericType && b.GetGenericTypeDefinition() == typeof(PXCacheExtension<>)) return b.GetGenericArguments()[0];
			return t;
		}

		internal static object Get(object row, Type field) => Of(row.GetType()).Field(field.Name)?.Get(row);

		internal static object Ext(object row, Type ext)
		{
			var map = exts.GetOrCreateValue(row);
			if (!map.TryGetValue(ext, out var e)) map[ext] = e = Activator.CreateInstance(ext);
			return e;
		}

		internal static object Copy(object row)
		{
			if (row == null) return null;
			var copy = Activator.CreateInstance(row.GetType());
			CopyValues(row, copy);
			return copy;
		}

		internal static void CopyValues(object src, object dst)
		{
			foreach (var p in src.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0))
				p.SetValue(dst, p.GetValue(src));
			foreach (var f in Of(src.GetType()).Fields.Where(f => f.Ext != null))
				f.Set(dst, f.Get(src));
		}

		internal static DacInfo Of(Type table)
		{
			lock (infos)
			{
				if (infos.TryGetValue(table, out var info)) return info;
				info = new DacInfo { Table = table, Projection = table.GetCustomAttribute<PXProjectionAttribute>(), Virtual = table.IsDefined(typeof(PXVirtualAttribute)) };
				var props = table.GetProperties(BindingFlags.Public | BindingFlags.Instance)
					.OrderBy(p => Depth(p.DeclaringType)).ThenBy(p => p.MetadataToken);
				foreach (var p in props) AddField(info, p, null);
				foreach (var ext in AllTypes().Where(t => !t.IsAbstract && t.BaseType != null && t.BaseType.IsGenericType
					&& t.BaseType.GetGenericTypeDefinition() == typeof(PXCacheExtension<>) && t.BaseType.GetGenericArguments()[0] == table && Active(t)))
					foreach (var p in ext.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).OrderBy(p => p.MetadataToken))
					{
						var existing = info.Field(p.Name);
						if (existing != null && p.IsDefined(typeof(PXMergeAttributesAttribute)))
						{
							foreach (var r in p.GetCustomAttributes<PXRemoveBaseAttributeAttribute>())
								existing.Attributes.RemoveAll(a => r.Attribute.IsInstanceOfType(a));
							existing.Attributes.AddRange(Flatten(p.GetCustomAttributes<PXEventSubscriberAttribute>()));
						}
						else AddField(info, p, ext);
					}
				info.Keys = info.Fields.Where(f => f.IsKey).ToArray();
				infos[table] = info;
				return info;
			}
		}

		static int Depth(Type t) { int d = 0; for (; t != null; t = t.BaseType) d++; return d; }

		static void AddField(DacInfo info, PropertyInfo p, Type ext)
		{
			var attrs = Flatten(p.GetCustomAttributes<PXEventSubscriberAttribute>(true)).ToList();
			if (!attrs.OfType<PXFieldTypeAttribute>().Any() || info.Field(p.Name) != null) return;
			info.Fields.Add(new DacField { Name = p.Name, Prop = p, Ext = ext, Attributes = attrs });
		}

		static IEnumerable<PXEventSubscriberAttribute> Flatten(IEnumerable<PXEventSubscriberAttribute> attrs)
		{
			foreach (var a in attrs)
			{
				if (a is PXAggregateAttribute agg)
					foreach (var part in agg.Parts()) yield return part;
				yield return a;
			}
		}

		/// <summary>Key values as the database compares them: case and trailing blanks ignored.</summary>
		internal static string Key(object row)
		{
			var info = Of(row.GetType());
			return string.Join("|", info.Keys.Select(k => Bql.Normalize(k.Get(row))));
		}
	}
}
