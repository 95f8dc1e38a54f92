/*
 * Adds a report-class code column to column sets, picked from IQReportClass codes. A declared
 * foreign key links it to the class. The report extension uses this code to filter which column
 * sets a report can select.
 */
using System;

using PX.Data;
using PX.Data.BQL;

using PX.Objects;
using PX.Objects.GL;
using PX.Objects.CS;
namespace PX.CS.IQFR
{
	public class IQRMColumnSetExt : PXCacheExtension<RMColumnSet>
	{
		public static bool IsActive()
		{
			return true;
		}
		
		#region UsrIQReportClassCode
		[PXDBString(10)]
		[PXUIField(DisplayName = "Report Class")]
		[PXSelector(typeof(Search<IQReportClass.reportClassCode>), DescriptionField = typeof(IQReportClass.description))]
		[PXForeignReference(typeof(FK.ReportClass))]
		public virtual String UsrIQReportClassCode { get; set; }
		public abstract class usrIQReportClassCode : PX.Data.BQL.BqlString.Field<usrIQReportClassCode> { }
		#endregion

		#region FK
		/// <summary>
		/// This key pairs the extension's code with IQReportClass.reportClassCode, and the
		/// PXForeignReference attribute on the field points to it.
		/// </summary>
		public static class FK
		{
			public class ReportClass : PX.Data.ReferentialIntegrity.Attributes.PrimaryKeyOf<IQReportClass>.By<IQReportClass.reportClassCode>.ForeignKeyOf<RMColumnSet>.By<usrIQReportClassCode> { }
		}
		#endregion
	}
}
