/*
 * Adds a report-class code to reports and rewrites the row-set and column-set lookups so that a
 * classed report offers only sets of its own class or with no class. Both lookups also require the
 * set's type to equal the current report's type. A report without a class sees every set of that
 * type. The class codes compared are the ones stored by the row-set and column-set extensions.
 */
using System;

using PX.Data;
using PX.Data.BQL;

using PX.Objects;
using PX.Objects.GL;
using PX.Objects.CS;

namespace PX.CS.IQFR
{
	public class IQRMReportExt : PXCacheExtension<RMReport>
	{
		public static bool IsActive()
		{
			return true;
		}
		#region UsrIQReportClassCode
		[PXDBString(10)]
			[PXUIField(DisplayName = "Report Class")]
		[PXSelector(typeof(Search<IQReportClass.reportClassCode>), 
						DescriptionField = typeof(IQReportClass.description))]
		[PXForeignReference(typeof(FK.ReportClass))]
		public virtual String UsrIQReportClassCode { get; set; }
		public abstract class usrIQReportClassCode : PX.Data.BQL.BqlString.Field<usrIQReportClassCode> { }
		#endregion

		#region RowSetCode
		/// <summary>
		/// PXMergeAttributes keeps the base field's other attributes, while PXRemoveBaseAttribute
		/// drops its original selector and leaves this one. Example: a report of class BS lists row
		/// sets classed BS or unclassed, but not ones classed PL.
		/// </summary>
		[PXMergeAttributes]
		[PXSelector(typeof(Search<RMRowSet.rowSetCode,
						Where<RMRowSet.type, Equal<Current<RMReport.type>>,
							And<Where<Current<usrIQReportClassCode>, IsNull, Or<IQRMRowSetExt.usrIQReportClassCode, IsNull, 
							  Or<Current<usrIQReportClassCode>, Equal<IQRMRowSetExt.usrIQReportClassCode>>>>>>>),
			typeof(RMRowSet.rowSetCode), typeof(RMRowSet.type), typeof(RMRowSet.description), 
				typeof(IQRMRowSetExt.usrIQReportClassCode), 
				DescriptionField = typeof(RMRowSet.description))]
		[PXRemoveBaseAttribute(typeof(PXSelectorAttribute))]
		public virtual String RowSetCode { get; set; }
		#endregion

		#region ColumnSetCode
		[PXMergeAttributes]
		[PXSelector(typeof(Search<RMColumnSet.columnSetCode,
					  Where<RMColumnSet.type, Equal<Current<RMReport.type>>,
						And<Where<Current<usrIQReportClassCode>, IsNull, Or<IQRMColumnSetExt.usrIQReportClassCode, IsNull, 
						  Or<Current<usrIQReportClassCode>, Equal<IQRMColumnSetExt.usrIQReportClassCode>>>>>>>),
		typeof(RMColumnSet.columnSetCode), typeof(RMColumnSet.type), typeof(RMColumnSet.description), 
					typeof(IQRMColumnSetExt.usrIQReportClassCode), 
					DescriptionField = typeof(RMColumnSet.description))]
		[PXRemoveBaseAttribute(typeof(PXSelectorAttribute))]
		public virtual String ColumnSetCode { get; set; }
		#endregion

		#region FK
		public static class FK
		{
			public class ReportClass : PX.Data.ReferentialIntegrity.Attributes.PrimaryKeyOf<IQReportClass>.By<IQReportClass.reportClassCode>.ForeignKeyOf<RMReport>.By<usrIQReportClassCode> { }
		}
		#endregion
	}
}
