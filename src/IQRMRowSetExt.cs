/*
 * Adds report style, report group set and report class codes plus data source fields to the row
 * set record. The style and class default from the row of the selected group set. They are
 * re-defaulted whenever the group set changes. The group set lookup is narrowed by the row set's
 * type and by the chosen class, so the three codes tend to stay consistent. The foreign key
 * classes at the end back the PXForeignReference attributes on the code fields.
 */
using PX.Data;
using PX.Data.ReferentialIntegrity.Attributes;
using PX.Objects.CS;

namespace PX.CS.IQFR
{
    public class IQRMRowSetExt : PXCacheExtension<RMRowSet>
    {
        #region IsActive
        /// <summary>
        /// Returning true keeps the extension enabled in every case, with no feature or setup
        /// check.
        /// </summary>
        public static bool IsActive()
        {
            return true;
        }
        #endregion


        #region UsrIQReportStyleCode
        /// <summary>
        /// Defaults to the style stored on the group set named by the current row. The PXFormula
        /// re-runs that default each time the group set changes, so choosing another group set
        /// replaces a style picked by hand. PersistingCheck Nothing lets the row save with no
        /// style. The lookup lists only styles whose type equals the row set's type.
        /// </summary>
        [PXDBString(10)]
        [PXUIField(DisplayName = "Report Style")]
        [PXDefault(
            typeof(Search<IQReportGroupSet.reportStyleCode,
             Where<IQReportGroupSet.reportGroupSetCode, Equal<Current<IQRMRowSetExt.usrIQReportGroupSetCode>>>>),
            PersistingCheck = PXPersistingCheck.Nothing)]
        [PXFormula(typeof(Default<IQRMRowSetExt.usrIQReportGroupSetCode>))]
        [PXSelector(typeof(Search<
            IQReportStyle.reportStyleCode,
            Where<IQReportStyle.type,
                Equal<Current<RMRowSet.type>>>>),
			DescriptionField = typeof(IQReportStyle.description))]
		[PXForeignReference(typeof(FK.ReportStyle))]
        public virtual string UsrIQReportStyleCode { get; set; }
        public abstract class usrIQReportStyleCode : PX.Data.BQL.BqlType<PX.Data.BQL.IBqlString, string>.Field<usrIQReportStyleCode> { }
        #endregion

        #region UsrIQReportGroupSetCode
        /// <summary>
        /// Lists group sets of the row set's type, keeping one when no class is chosen, when the
        /// group set has no class, or when its class equals the chosen class. Example: with class A
        /// chosen, group sets with class A or no class show, and those with class B are hidden.
        /// </summary>
        [PXDBString(10)]
        [PXUIField(DisplayName = "Report Group Set")]
		[PXSelector(
			typeof(Search<
				IQReportGroupSet.reportGroupSetCode,
				Where<IQReportGroupSet.type,
					Equal<Current<RMRowSet.type>>,
					And<Where<Current<IQRMRowSetExt.usrIQReportClassCode>, IsNull, Or<IQReportGroupSet.reportClassCode, IsNull, Or<Current<IQRMRowSetExt.usrIQReportClassCode>, Equal<IQReportGroupSet.reportClassCode>>>>>>>), 
			DescriptionField = typeof(IQReportGroupSet.description))]
		[PXForeignReference(typeof(FK.ReportGroupSet))]
		public virtual string UsrIQReportGroupSetCode { get; set; }
        public abstract class usrIQReportGroupSetCode : PX.Data.BQL.BqlType<PX.Data.BQL.IBqlString, string>.Field<usrIQReportGroupSetCode> { }
        #endregion

        #region UsrIQReportClassCode
		/// <summary>
		/// Uses the same default-and-refresh pattern as the style: the class follows the selected
		/// group set's class and may stay empty on save. Because the group set lookup reads this
		/// value, clearing it widens that list.
		/// </summary>
		[PXDBString(10)]
		[PXUIField(DisplayName = "Report Class")]
		[PXSelector(typeof(IQReportClass.reportClassCode), DescriptionField = typeof(IQReportClass.description))]
		[PXDefault(
            typeof(Search<IQReportGroupSet.reportClassCode,
             Where<IQReportGroupSet.reportGroupSetCode, Equal<Current<IQRMRowSetExt.usrIQReportGroupSetCode>>>>),
            PersistingCheck = PXPersistingCheck.Nothing)]
		[PXFormula(typeof(Default<IQRMRowSetExt.usrIQReportGroupSetCode>))]
		[PXForeignReference(typeof(FK.ReportClass))]
		public virtual string UsrIQReportClassCode { get; set; }
		public abstract class usrIQReportClassCode : PX.Data.BQL.BqlType<PX.Data.BQL.IBqlString, string>.Field<usrIQReportClassCode> { }
		#endregion


		#region UsrIQDataSourceID
		[IQRMDataSourceGL2]
		public virtual int? UsrIQDataSourceID
		{
			get;
			set;
		}
		public abstract class usrIQDataSourceID : PX.Data.BQL.BqlType<PX.Data.BQL.IBqlInt, int>.Field<usrIQDataSourceID> { }
		#endregion


		#region UsrIQDataSourceIDText
		/// <summary>
		/// PXString without a DB attribute makes this field unbound, so its text lives only in the
		/// cache and is not saved with the row.
		/// </summary>
		[PXString]
		[PXUIField(DisplayName = "Data Source")]
		public virtual string UsrIQDataSourceIDText
		{
			get;
			set;
		}
		public abstract class usrIQDataSourceIDText : PX.Data.BQL.BqlType<PX.Data.BQL.IBqlString, string>.Field<usrIQDataSourceIDText> { }
		#endregion


		#region FK
		/// <summary>
		/// Each key ties one code column on the row set to the primary key of the matching table,
		/// so references can be checked.
		/// </summary>
		public static class FK
		{
			public class ReportStyle : IQReportStyle.PK.ForeignKeyOf<RMRowSet>.By<usrIQReportStyleCode>
			{
			}

			public class ReportGroupSet : IQReportGroupSet.PK.ForeignKeyOf<RMRowSet>.By<usrIQReportGroupSetCode>
			{
			}
			public class ReportClass : IQReportClass.PK.ForeignKeyOf<RMRowSet>.By<usrIQReportClassCode>
			{
			}
		}
		#endregion
	}
}
