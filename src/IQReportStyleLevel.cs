using PX.Data;

namespace PX.CS.IQFR
{
	/// <summary>
	/// The levels of a style are the levels its rows carry, so a level is a read-only projection of
	/// the style rows grouped by style and level. It is never written: the screen holds a new level
	/// until its first row is saved.
	/// </summary>
	[PXCacheName("Report Style Level")]
	[PXProjection(typeof(Select4<IQReportStyleRow,
		Aggregate<GroupBy<IQReportStyleRow.reportStyleCode, GroupBy<IQReportStyleRow.levelNbr>>>>), Persistent = false)]
	public class IQReportStyleLevel : PXBqlTable, IBqlTable
	{
		#region ReportStyleCode
		[PXDBString(10, IsUnicode = true, IsKey = true, BqlField = typeof(IQReportStyleRow.reportStyleCode))]
		[PXDefault(typeof(IQReportStyle.reportStyleCode))]
		[PXUIField(DisplayName = "Report Style")]
		public virtual string ReportStyleCode { get; set; }
		public abstract class reportStyleCode : PX.Data.BQL.BqlString.Field<reportStyleCode> { }
		#endregion
		#region LevelNbr
		[PXDBInt(IsKey = true, BqlField = typeof(IQReportStyleRow.levelNbr))]
		[PXUIField(DisplayName = "Level", Enabled = false)]
		public virtual int? LevelNbr { get; set; }
		public abstract class levelNbr : PX.Data.BQL.BqlInt.Field<levelNbr> { }
		#endregion
	}
}
