/*
 * Describes a report group set, the record that owns the groups of one tree. It is keyed by a code
 * of up to ten characters. It carries a report type that defaults to the GL type, and it may point
 * to a report class and a report style, each picked from the existing records of that table. The
 * type is also exposed as RMType for code that works through IRMType.
 */
using System;
using PX.Data;
using PX.Data.ReferentialIntegrity.Attributes;

namespace PX.CS.IQFR
{
	[System.SerializableAttribute()]
	[PXCacheName("Report Group Set")]
	public partial class IQReportGroupSet : PXBqlTable, IBqlTable, IBqlTableSystemDataStorage, IRMType
	{
		#region ReportGroupSetCode
		/// <summary>
		/// The mask forces upper case and allows at most ten characters. PXDefault without a value
		/// gives no default, so a set cannot be saved until a code is entered.
		/// </summary>
		[PXDBString(10, IsUnicode = true, IsKey = true, InputMask = ">aaaaaaaaaa")]
		[PXDefault]
		[PXUIField(DisplayName = "Group Set ID", Visibility = PXUIVisibility.SelectorVisible)]
		[PXSelector(typeof(IQReportGroupSet.reportGroupSetCode), DescriptionField = typeof(IQReportGroupSet.description))]
		public virtual string ReportGroupSetCode { get; set; }
		public abstract class reportGroupSetCode : PX.Data.BQL.BqlString.Field<reportGroupSetCode> { }
		#endregion
		#region Description
		[PXDBString(60, IsUnicode = true)]
		[PXUIField(DisplayName = "Description", Visibility = PXUIVisibility.SelectorVisible)]
		public virtual string Description { get; set; }
		public abstract class description : PX.Data.BQL.BqlString.Field<description> { }
		#endregion
		#region Type
		[PXDBString(2, IsFixed = true)]
		[PX.Objects.CS.RMType.List()]
		[PXDefault(typeof(PX.Objects.CS.RMType.RMTypeGL))]
		[PXUIField(DisplayName = "Type", Visibility = PXUIVisibility.SelectorVisible)]
		public virtual String Type { get; set; }
		public abstract class type : PX.Data.BQL.BqlString.Field<type> { }

		/// <summary>
		/// Expression-bodied over Type, so IRMType readers always get the same value as Type.
		/// </summary>
		public string RMType => Type;
		#endregion
		#region ReportClassCode
		/// <summary>
		/// Nothing requires a class here. A value entered in the UI must match an existing report
		/// class code.
		/// </summary>
		[PXDBString(10, IsUnicode = true)]
		[PXUIField(DisplayName = "Report Class")]
		[PXSelector(typeof(IQReportClass.reportClassCode), DescriptionField = typeof(IQReportClass.description))]
		public virtual string ReportClassCode { get; set; }
		public abstract class reportClassCode : PX.Data.BQL.BqlString.Field<reportClassCode> { }
		#endregion
		#region ReportStyleCode
		[PXDBString(10, IsUnicode = true)]
		[PXUIField(DisplayName = "Report Style")]
		[PXSelector(typeof(IQReportStyle.reportStyleCode), DescriptionField = typeof(IQReportStyle.description))]
		public virtual string ReportStyleCode { get; set; }
		public abstract class reportStyleCode : PX.Data.BQL.BqlString.Field<reportStyleCode> { }
		#endregion
		#region NoteID
		[PXNote]
		public virtual Guid? NoteID { get; set; }
		public abstract class noteID : PX.Data.BQL.BqlGuid.Field<noteID> { }
		#endregion
		#region PK
		public class PK : PrimaryKeyOf<IQReportGroupSet>.By<reportGroupSetCode>
		{
			public static IQReportGroupSet Find(PXGraph graph, string reportGroupSetCode) => FindBy(graph, reportGroupSetCode);
		}
		#endregion
	}
}
