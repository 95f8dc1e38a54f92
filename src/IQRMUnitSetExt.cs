/*
 * Adds a report-class code column to unit sets, picked from IQReportClass codes shown with their
 * descriptions. It also declares a foreign key to IQReportClass that PXForeignReference uses for
 * referential-integrity checks.
 */
using System;

using PX.Data;
using PX.Data.BQL;

using PX.Objects;
using PX.Objects.GL;
using PX.Objects.CS;
namespace PX.CS.IQFR
{
	public class IQRMUnitSetExt : PXCacheExtension<RMUnitSet>
	{
		/// <summary>
		/// Returning true keeps the extension enabled at all times.
		/// </summary>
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

		#region FK
		public static class FK
		{
			public class ReportClass : PX.Data.ReferentialIntegrity.Attributes.PrimaryKeyOf<IQReportClass>.By<IQReportClass.reportClassCode>.ForeignKeyOf<RMUnitSet>.By<usrIQReportClassCode> { }
		}
		#endregion
	}
}
