// Stand-in for the ERP framework's primary and foreign key declarations (no registry serves the
// framework). FindBy reads through the graph; foreign keys are checked on save (Graph.cs).
using System;
using System.Linq;

namespace PX.Data.ReferentialIntegrity.Attributes
{
	public abstract class KeyReference
	{
		internal abstract Type Parent { get; }
		internal abstract Type[] ParentFields { get; }
		internal abstract Type Child { get; }
		internal abstract Type[] ChildFields { get; }
	}

	public static class PrimaryKeyOf<T> where T : class, IBqlTable, new()
	{
		public class By<F1>
		{
			protected static T FindBy(PXGraph graph, object v1) => Keys.Find<T>(graph, new[] { typeof(F1) }, v1);
			public static class ForeignKeyOf<C>
			{
				public class By<K1> : KeyReference
				{
					internal override Type Parent => typeof(T);
					internal override Type[] ParentFields => new[] { typeof(F1) };
					internal override Type Child => typeof(C);
					internal override Type[] ChildFields => new[] { typeof(K1) };
				}
			}
		}
		/// <summary>
		/// Keys of one or two fields are all this stub declares; the framework's PrimaryKeyOf also
		/// takes keys of more fields.
		/// </summary>
		public class By<F1, F2>
		{
			protected static T FindBy(PXGraph graph, object v1, object v2) => Keys.Find<T>(graph, new[] { typeof(F1), typeof(F2) }, v1, v2);
			public static class ForeignKeyOf<C>
			{
				public class By<K1, K2> : KeyReference
				{
					internal override Type Parent => typeof(T);
					internal override Type[] ParentFields => new[] { typeof(F1), typeof(F2) };
					internal override Type Child => typeof(C);
					internal override Type[] ChildFields => new[] { typeof(K1), typeof(K2) };
				}
			}
		}
	}

	internal static class Keys
	{
		internal static T Find<T>(PXGraph graph, Type[] fields, params object[] values) where T : class
		{
			if (values.Any(v => v == null)) return null;
			return graph.Caches[typeof(T)].ReadAll().Cast<T>()
				.FirstOrDefault(r => fields.Select((f, i) => Bql.Compare(Dac.Get(r, f), values[i]) == 0).All(b => b));
		}
	}
}
