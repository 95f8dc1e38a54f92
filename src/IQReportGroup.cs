/*
 * Stores one node of a report group set's tree and gives new nodes their numbers. Each group is
 * keyed by its set code and its group ID together. When a group is inserted, it takes the set code
 * from the group set that is current in the graph, and it is linked to that set as its parent
 * record. IQGroupIDAttribute on GroupID supplies an ID when none is given, by reading the groups
 * already selected for the same set. PK.Find looks a group up by both key parts.
 */
using System;
using System.Linq;
using PX.Data;
using PX.Data.ReferentialIntegrity.Attributes;

namespace PX.CS.IQFR
{
	/// <summary>
	/// One node of a group set's tree. The root has GroupID 0, ParentGroupID -1 and LevelNbr 0.
	/// </summary>
	[System.SerializableAttribute()]
	[PXCacheName("Report Group")]
	public partial class IQReportGroup : PXBqlTable, IBqlTable, IBqlTableSystemDataStorage
	{
		#region ReportGroupSetCode
		/// <summary>
		/// The first key part. At insert it is copied from the group set that is current in the
		/// graph. The PXParent select ties the group to that set, so deleting the set deletes its
		/// groups with it.
		/// </summary>
		[PXDBString(10, IsUnicode = true, IsKey = true)]
		[PXDBDefault(typeof(IQReportGroupSet.reportGroupSetCode))]
		[PXParent(typeof(Select<IQReportGroupSet, Where<IQReportGroupSet.reportGroupSetCode, Equal<Current<IQReportGroup.reportGroupSetCode>>>>))]
		[PXUIField(DisplayName = "Group Set")]
		public virtual string ReportGroupSetCode { get; set; }
		public abstract class reportGroupSetCode : PX.Data.BQL.BqlString.Field<reportGroupSetCode> { }
		#endregion
		#region GroupID
		/// <summary>
		/// A group inserted without an ID is numbered after the highest ID of its set; copies keep
		/// theirs, so their parent links still hold.
		/// </summary>
		[PXDBInt(IsKey = true)]
		[IQGroupID]
		[PXUIField(DisplayName = "Group")]
		public virtual int? GroupID { get; set; }
		public abstract class groupID : PX.Data.BQL.BqlInt.Field<groupID> { }
		#endregion
		#region ParentGroupID
		[PXDBInt]
		[PXUIField(DisplayName = "Parent Group")]
		public virtual int? ParentGroupID { get; set; }
		public abstract class parentGroupID : PX.Data.BQL.BqlInt.Field<parentGroupID> { }
		#endregion
		#region LevelNbr
		[PXDBInt]
		[PXUIField(DisplayName = "Level", Enabled = false)]
		public virtual int? LevelNbr { get; set; }
		public abstract class levelNbr : PX.Data.BQL.BqlInt.Field<levelNbr> { }
		#endregion
		#region SortOrder
		[PXDBInt]
		[PXUIField(DisplayName = "Order")]
		public virtual int? SortOrder { get; set; }
		public abstract class sortOrder : PX.Data.BQL.BqlInt.Field<sortOrder> { }
		#endregion
		#region Description
		[PXDBString(60, IsUnicode = true)]
		[PXUIField(DisplayName = "Description")]
		public virtual string Description { get; set; }
		public abstract class description : PX.Data.BQL.BqlString.Field<description> { }
		#endregion
		#region DataSourceID
		/// <summary>
		/// An override data source, made only by the Override Data Source action.
		/// </summary>
		[IQRMDataSourceGL2]
		public virtual int? DataSourceID { get; set; }
		public abstract class dataSourceID : PX.Data.BQL.BqlInt.Field<dataSourceID> { }
		#endregion
		#region Formula
		[PXDBString(4000, IsUnicode = true)]
		[PXUIField(DisplayName = "Formula")]
		public virtual string Formula { get; set; }
		public abstract class formula : PX.Data.BQL.BqlString.Field<formula> { }
		#endregion
		#region Subtotal
		[PXDBString(60, IsUnicode = true)]
		[PXUIField(DisplayName = "Subtotal")]
		public virtual string Subtotal { get; set; }
		public abstract class subtotal : PX.Data.BQL.BqlString.Field<subtotal> { }
		#endregion
		#region BaseRowCode
		[PXDBString(191, IsUnicode = true)]
		[PXUIField(DisplayName = "Base Row")]
		public virtual string BaseRowCode { get; set; }
		public abstract class baseRowCode : PX.Data.BQL.BqlString.Field<baseRowCode> { }
		#endregion
		#region NoteID
		[PXNote]
		public virtual Guid? NoteID { get; set; }
		public abstract class noteID : PX.Data.BQL.BqlGuid.Field<noteID> { }
		#endregion
		#region PK
		/// <summary>
		/// The key is the set code and the group ID together, so the same GroupID may appear in
		/// different sets.
		/// </summary>
		public class PK : PrimaryKeyOf<IQReportGroup>.By<reportGroupSetCode, groupID>
		{
			public static IQReportGroup Find(PXGraph graph, string reportGroupSetCode, int? groupID) => FindBy(graph, reportGroupSetCode, groupID);
		}
		#endregion
	}

	/// <summary>
	/// Gives a group inserted without an ID the next number within its set.
	/// </summary>
	public class IQGroupIDAttribute : PXEventSubscriberAttribute, IPXFieldDefaultingSubscriber
	{
		/// <summary>
		/// Acts only on IQReportGroup rows, and only when GroupID is being defaulted, which happens
		/// while the field is still null. A row that arrives with its ID set keeps that ID.
		/// </summary>
		public virtual void FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
		{
			if (!(e.Row is IQReportGroup row)) return;
			// The + binds before ??, so the result is the highest ID in the set plus one. When the
			// set has no groups yet, Max gives null and the result is 1. Example: a set holding
			// IDs 0, 3 and 5 gives 6; an empty set gives 1.
			e.NewValue = PXSelect<IQReportGroup, Where<IQReportGroup.reportGroupSetCode, Equal<Required<IQReportGroup.reportGroupSetCode>>>>
				.Select(sender.Graph, row.ReportGroupSetCode).FirstTableItems.Max(g => g.GroupID) + 1 ?? 1;
		}
	}
}
