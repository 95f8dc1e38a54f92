// Stand-in for the ERP framework's BQL types (no registry serves the framework). These are
// markers only: the stand-in's query engine (Query.cs) reads their generic arguments.
using System;

namespace PX.Data
{
	public interface IBqlTable { }
	public interface IBqlTableSystemDataStorage { }
	public abstract class PXBqlTable { }
	public interface IBqlField { }
	public interface IBqlConstant { object Value { get; } }
	public interface IBqlParameter { }

	public sealed class True : PX.Data.BQL.BqlBool.Constant<True> { public True() : base(true) { } }
	public sealed class False : PX.Data.BQL.BqlBool.Constant<False> { public False() : base(false) { } }

	public sealed class Current<F> : IBqlParameter { }
	public sealed class Required<F> : IBqlParameter { }
	public sealed class Optional<F> : IBqlParameter { }

	public sealed class Where<A> { }
	public sealed class Where<A, C> { }
	public sealed class Where<A, C, N> { }
	public sealed class Where2<W, N> { }
	public sealed class And<A> { }
	public sealed class And<A, C> { }
	public sealed class And<A, C, N> { }
	public sealed class And2<W, N> { }
	public sealed class Or<A> { }
	public sealed class Or<A, C> { }
	public sealed class Or<A, C, N> { }
	public sealed class Or2<W, N> { }
	public sealed class On<A, C> { }
	public sealed class On<A, C, N> { }

	public sealed class Equal<V> { }
	public sealed class NotEqual<V> { }
	public sealed class Greater<V> { }
	public sealed class Less<V> { }
	public sealed class IsNull { }
	public sealed class IsNotNull { }

	public sealed class InnerJoin<T, O> { }
	public sealed class InnerJoin<T, O, N> { }
	public sealed class LeftJoin<T, O> { }
	public sealed class LeftJoin<T, O, N> { }

	public sealed class OrderBy<S> { }
	public sealed class Asc<F> { }
	public sealed class Asc<F, N> { }
	public sealed class Desc<F> { }
	public sealed class Desc<F, N> { }

	public sealed class Aggregate<G> { }
	public sealed class GroupBy<F> { }
	public sealed class GroupBy<F, N> { }
	public sealed class ScalarCount<F> { }

	public sealed class Select<T> { }
	public sealed class Select<T, W> { }
	public sealed class Select2<T, J> { }
	public sealed class Select4<T, A> { }
	public sealed class Select5<T, J, A> { }
	public sealed class Search<F> { }
	public sealed class Search<F, W> { }

	/// <summary>PXFormula: re-default the field when F changes.</summary>
	public sealed class Default<F> { }
}

namespace PX.Data.BQL
{
	public interface IBqlDataType { }
	public interface IBqlString : IBqlDataType { }
	public interface IBqlInt : IBqlDataType { }
	public interface IBqlShort : IBqlDataType { }
	public interface IBqlBool : IBqlDataType { }
	public interface IBqlGuid : IBqlDataType { }
	public interface IBqlDateTime : IBqlDataType { }
	public interface IBqlByteArray : IBqlDataType { }

	public abstract class BqlType<TDataType, TValue>
	{
		/// <summary>
		/// Empty in this stub. The framework's Field and Constant types also carry fluent
		/// comparison members such as IsEqual, so fluent BQL written against these types does not
		/// compile here.
		/// </summary>
		public abstract class Field<TSelf> : PX.Data.IBqlField { }
		public abstract class Constant<TSelf> : PX.Data.IBqlConstant
		{
			protected Constant(TValue value) { Value = value; }
			public object Value { get; }
		}
	}
	public abstract class BqlString : BqlType<IBqlString, string> { }
	public abstract class BqlInt : BqlType<IBqlInt, int> { }
	public abstract class BqlShort : BqlType<IBqlShort, short> { }
	public abstract class BqlBool : BqlType<IBqlBool, bool> { }
	public abstract class BqlGuid : BqlType<IBqlGuid, Guid> { }
	public abstract class BqlDateTime : BqlType<IBqlDateTime, DateTime> { }
	public abstract class BqlByteArray : BqlType<IBqlByteArray, byte[]> { }
}

namespace PX.CS
{
	// The plug-in's graph files name these without importing PX.Data.BQL; they see PX.CS.
	public abstract class BqlInt : PX.Data.BQL.BqlInt { }
	public abstract class BqlString : PX.Data.BQL.BqlString { }
	public abstract class BqlBool : PX.Data.BQL.BqlBool { }
}
