/*
 * Stores, for each group set and account class, the report group the class falls into, its order,
 * a subtotal flag and an optional base row code. Rows are children of a group set: the set code is
 * copied from the current group set, and the parent link ties them to that set. The group is
 * picked only from groups of the same set, which the composite foreign key on set code and group
 * ID also expresses. Audit and version columns are filled by the framework on save.
 */
using System;
using PX.Data;
using PX.Data.ReferentialIntegrity.Attributes;
using PX.Objects.GL;

namespace PX.CS.IQFR
{
	[System.SerializableAttribute()]
	[PXCacheName("Report Group Class")]
	public partial class IQReportGroupClass : PXBqlTable, IBqlTable, IBqlTableSystemDataStorage
	{
		#region ReportGroupSetCode
		public abstract class reportGroupSetCode : PX.Data.BQL.BqlString.Field<reportGroupSetCode> { }
		/// <summary>
		/// Takes the code from the current IQReportGroupSet in the cache on insert and updates it
		/// again when that parent is persisted, so child rows follow the parent's saved key.
		/// </summary>
		[PXDBString(10, IsKey = true, IsUnicode = true)]
		[PXDBDefault(typeof(IQReportGroupSet.reportGroupSetCode))]
		[PXUIField(DisplayName = "Group Set")]
		public virtual String ReportGroupSetCode { get; set; }
		#endregion
		#region AccountClassID
		public abstract class accountClassID : PX.Data.BQL.BqlString.Field<accountClassID> { }
		/// <summary>
		/// Second half of the composite key, chosen from account classes and read-only on screen.
		/// PXParent ties each row to the group set with the same code, and the foreign reference
		/// checks that the class exists.
		/// </summary>
		[PXDBString(20, IsKey = true, IsUnicode = true)]
		[PXDefault]
		[PXUIField(DisplayName = "Account Class", Enabled = false)]
		[PXSelector(typeof(AccountClass.accountClassID), DescriptionField = typeof(AccountClass.descr))]
		[PXParent(typeof(Select<IQReportGroupSet, Where<IQReportGroupSet.reportGroupSetCode, Equal<Current<IQReportGroupClass.reportGroupSetCode>>>>))]
		[PX.Data.ReferentialIntegrity.Attributes.PXForeignReference(typeof(FK.AccClass))]
		public virtual String AccountClassID { get; set; }
		#endregion
		#region GroupID
		public abstract class groupID : PX.Data.BQL.BqlInt.Field<groupID> { }
		/// <summary>
		/// Defaults from the current IQReportGroup in the cache. The selector lists only groups of
		/// this row's set and shows their description in place of the number; with DirtyRead it
		/// also offers groups inserted but not yet saved.
		/// </summary>
		[PXDBInt()]
		[PXUIField(DisplayName = "Report Group")]
		[PXDefault(typeof(IQReportGroup.groupID))]
		[PXSelector(typeof(Search<IQReportGroup.groupID, Where<IQReportGroup.reportGroupSetCode, Equal<Current<IQReportGroupClass.reportGroupSetCode>>>>), SubstituteKey = typeof(IQReportGroup.description), DirtyRead = true)]
		[PX.Data.ReferentialIntegrity.Attributes.PXForeignReference(typeof(FK.ReportGroup))]
		public virtual Int32? GroupID { get; set; }
		#endregion
		#region SortOrder
		public abstract class sortOrder : PX.Data.BQL.BqlInt.Field<sortOrder> { }
		/// <summary>
		/// Defaults to 0, so rows given no explicit order tie with each other.
		/// </summary>
		[PXDBInt()]
		[PXDefault(0)]
		[PXUIField(DisplayName = "Order")]
		public virtual Int32? SortOrder { get; set; }
		#endregion
		#region Subtotal
		public abstract class subtotal : PX.Data.BQL.BqlBool.Field<subtotal> { }
		[PXDBBool()]
		[PXDefault(false)]
		[PXUIField(DisplayName = "Subtotal")]
		public virtual Boolean? Subtotal { get; set; }
		#endregion
		#region BaseRowCode
		public abstract class baseRowCode : PX.Data.BQL.BqlString.Field<baseRowCode> { }
		/// <summary>
		/// Any Unicode text up to 191 characters is accepted, and with no default it may be null.
		/// </summary>
		[PXDBString(191, InputMask = "", IsUnicode = true)]
		[PXUIField(DisplayName = "Base Row", Visibility = PXUIVisibility.SelectorVisible)]
		public virtual String BaseRowCode { get; set; }
		#endregion
		#region System Columns
		#region noteID
		public abstract class noteID : PX.Data.BQL.BqlGuid.Field<noteID> { }
		[PXNote]
		public virtual Guid? NoteID { get; set; }
		#endregion
		#region tstamp
		public abstract class Tstamp : PX.Data.BQL.BqlByteArray.Field<Tstamp> { }
		[PXDBTimestamp()]
		public virtual byte[] tstamp { get; set; }
		#endregion
		#region CreatedByID
		public abstract class createdByID : PX.Data.BQL.BqlGuid.Field<createdByID> { }
		[PXDBCreatedByID()]
		public virtual Guid? CreatedByID { get; set; }
		#endregion
		#region CreatedByScreenID
		public abstract class createdByScreenID : PX.Data.BQL.BqlString.Field<createdByScreenID> { }
		[PXDBCreatedByScreenID()]
		public virtual String CreatedByScreenID { get; set; }
		#endregion
		#region CreatedDateTime
		public abstract class createdDateTime : PX.Data.BQL.BqlDateTime.Field<createdDateTime> { }
		[PXDBCreatedDateTime()]
		public virtual DateTime? CreatedDateTime { get; set; }
		#endregion
		#region LastModifiedByID
		public abstract class lastModifiedByID : PX.Data.BQL.BqlGuid.Field<lastModifiedByID> { }
		[PXDBLastModifiedByID()]
		public virtual Guid? LastModifiedByID { get; set; }
		#endregion
		#region LastModifiedByScreenID
		public abstract class lastModifiedByScreenID : PX.Data.BQL.BqlString.Field<lastModifiedByScreenID> { }
		[PXDBLastModifiedByScreenID()]
		public virtual String LastModifiedByScreenID { get; set; }
		#endregion
		#region LastModifiedDateTime
		public abstract class lastModifiedDateTime : PX.Data.BQL.BqlDateTime.Field<lastModifiedDateTime> { }
		[PXDBLastModifiedDateTime()]
		public virtual DateTime? LastModifiedDateTime { get; set; }
		#endregion
		#endregion
		#region PK

		/// <summary>
		/// One row per set and account class, so within a set a class can sit in at most one group.
		/// </summary>
		public class PK : PrimaryKeyOf<IQReportGroupClass>.By<reportGroupSetCode, accountClassID>
		{
			public static IQReportGroupClass Find(PXGraph graph, string reportGroupSetCode, string accountClassID)
					=> FindBy(graph, reportGroupSetCode, accountClassID);
		}
		#endregion
		#region FK
		public static class FK
		{
			/// <summary>
			/// Declares reportGroupSetCode as referring to the row-set code of RMRowSet.
			/// </summary>
			public class ReportGroupSet : PrimaryKeyOf<RMRowSet>.By<RMRowSet.rowSetCode>.ForeignKeyOf<IQReportGroupClass>.By<reportGroupSetCode> { }
			/// <summary>
			/// Reuses IQReportGroup's primary key, matched on set code and group ID together, so
			/// the referenced group must carry this row's set code.
			/// </summary>
			public class ReportGroup : IQReportGroup.PK.ForeignKeyOf<IQReportGroupClass>.By<reportGroupSetCode, groupID> { }
			public class AccClass : PrimaryKeyOf<PX.Objects.GL.AccountClass>.By<PX.Objects.GL.AccountClass.accountClassID>.ForeignKeyOf<IQReportGroupClass>.By<accountClassID> { }
		}
		#endregion
	}
}
