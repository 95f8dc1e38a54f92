/*
 * Gives a one-row-per-account-class view for assigning report groups: each account class is
 * left-joined to its active accounts and grouped by class, so classes with no active accounts
 * still appear, with the count of those accounts alongside. Only the class ID, description, type
 * and count come from the database; the other fields are unbound working values. Because
 * Persistent is false, edits made through this view are not written back. PK.Find looks a row up
 * by class ID.
 */
using System;
using PX.Data;
using PX.Data.ReferentialIntegrity.Attributes;
using PX.Objects.GL;

namespace PX.CS.IQFR
{
	[Serializable]
	[PXProjection(typeof(
		Select5<AccountClass,
		LeftJoin<Account, On<AccountClass.accountClassID, Equal<Account.accountClassID>,
			And<Account.active, Equal<True>>>>,
		Aggregate<
			GroupBy<AccountClass.accountClassID,
			ScalarCount<Account.accountID>
			>
		>>
	), Persistent = false)]
	[PXCacheName("Report Group Class")]
	public partial class IQReportGroupClassUI : PXBqlTable, IBqlTable, IBqlTableSystemDataStorage
	{
		#region AccountClassID
		public abstract class accountClassID : PX.Data.BQL.BqlString.Field<accountClassID> { }

		/// <summary>
		/// Bound to AccountClass.accountClassID; as the group-by column it is unique per row, so it
		/// alone can serve as the key.
		/// </summary>
		[PXDBString(20, IsKey = true, IsUnicode = true, BqlField = typeof(AccountClass.accountClassID))]
		[PXUIField(DisplayName = "Account Class", Enabled = true)]
		public virtual String AccountClassID { get; set; }
		#endregion
		#region AccountClassDescr
		public abstract class accountClassDescr : PX.Data.BQL.BqlString.Field<accountClassDescr> { }

		[PXDBString(60, IsUnicode = true, BqlField = typeof(AccountClass.descr))]
		[PXUIField(DisplayName = "Account Class Description", Enabled = false)]
		public virtual String AccountClassDescr { get; set; }
		#endregion
		#region Type
		public abstract class type : PX.Data.BQL.BqlString.Field<type> { }

		/// <summary>
		/// Single-character account type from the GL AccountType list, unlike the two-character
		/// report type on IQReportClass.
		/// </summary>
		[PXDBString(1, IsFixed = true, BqlField = typeof(AccountClass.type))]
		[Objects.GL.AccountType.List()]
		[PXUIField(DisplayName = "Type", Enabled = false)]
		public virtual String Type { get; set; }
		#endregion
		#region GroupID
		public abstract class groupID : PX.Data.BQL.BqlInt.Field<groupID> { }

		/// <summary>
		/// GroupID, SortOrder, Subtotal, Selected, GroupSortOrder and BaseRowCode are unbound and
		/// come back empty from the query, so graph code has to fill them. The selector filters on the
		/// current IQReportGroupSet, so a group set must be current for it to offer any groups.
		/// </summary>
		[PXInt()]
		[PXUIField(DisplayName = "Report Group")]
		[PXSelector(typeof(Search<IQReportGroup.groupID, Where<IQReportGroup.reportGroupSetCode, Equal<Current<IQReportGroupSet.reportGroupSetCode>>>>), SubstituteKey = typeof(IQReportGroup.description), DirtyRead = true)]
		public virtual Int32? GroupID { get; set; }
		#endregion
		#region SortOrder
		public abstract class sortOrder : PX.Data.BQL.BqlInt.Field<sortOrder> { }

		[PXInt()]
		[PXUIField(DisplayName = "Order")]
		public virtual Int32? SortOrder { get; set; }
		#endregion
		#region Subtotal
		public abstract class subtotal : PX.Data.BQL.BqlBool.Field<subtotal> { }

		[PXBool()]
		[PXUIField(DisplayName = "Subtotal")]
		public virtual Boolean? Subtotal { get; set; }
		#endregion
		#region Selected
		public abstract class selected : PX.Data.BQL.BqlBool.Field<selected> { }

		[PXBool]
		[PXUIField(DisplayName = "Selected")]
		public virtual Boolean? Selected { get; set; }
		#endregion
		#region AccountCount
		public abstract class accountCount : PX.Data.BQL.BqlInt.Field<accountCount> { }

		/// <summary>
		/// Bound to Account.accountID but read through ScalarCount, so it holds the number of
		/// active accounts; for a class with none, the left join supplies only nulls and the count
		/// is 0.
		/// </summary>
		[PXDBInt(BqlField = typeof(Account.accountID))]
		[PXUIField(DisplayName = "Active Accounts", Enabled = false)]
		public virtual Int32? AccountCount { get; set; }
		#endregion
		#region GroupSortOrder
		public abstract class groupSortOrder : PX.Data.BQL.BqlString.Field<groupSortOrder> { }

		[PXString()]
		[PXUIField(DisplayName = "Group Sort Order")]
		public virtual String GroupSortOrder { get; set; }
		#endregion
		#region BaseRowCode
		public abstract class baseRowCode : PX.Data.BQL.BqlString.Field<baseRowCode> { }
		/// <summary>
		/// Same size as the BaseRowCode stored on IQReportGroupClass, but bound to no column.
		/// </summary>
		[PXString(191, InputMask = "", IsUnicode = true)]
		[PXUIField(DisplayName = "Base Row", Visibility = PXUIVisibility.SelectorVisible)]
		public virtual String BaseRowCode { get; set; }
        #endregion
		#region PK

		public class PK : PrimaryKeyOf<IQReportGroupClassUI>.By<accountClassID>
		{
			public static IQReportGroupClassUI Find(PXGraph graph, string accountClassID)
					=> FindBy(graph, accountClassID);
		}
		#endregion
	}
}
