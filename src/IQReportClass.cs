/*
 * Defines the database table of report classes, each keyed by an upper-case code of up to ten
 * characters and carrying a fixed report type plus five flags for the kinds of balances the class
 * admits. The framework fills the defaults, keeps AllowOffBalance editable only for the PM type
 * and resets it whenever Type changes. It also maintains the audit and version columns on save.
 * The class implements IRMType by passing its Type through, and PK.Find looks a row up by its
 * code.
 */
using System;
using PX.Data;
using PX.Data.ReferentialIntegrity.Attributes;

namespace PX.CS.IQFR
{
	[System.SerializableAttribute()]
	[PXCacheName("Report Class")]
	public partial class IQReportClass : PXBqlTable, IBqlTable, IBqlTableSystemDataStorage, IRMType
	{
		#region ReportClassCode
		/// <summary>
		/// The mask upper-cases input and admits up to ten letters or digits;
		/// PXReferentialIntegrityCheck below makes the framework refuse to delete a class while a
		/// declared foreign key still points at it.
		/// </summary>
		[PXDBString(10, IsUnicode = true, IsKey = true, InputMask = ">aaaaaaaaaa")]
		[PXDefault]
		[PXUIField(DisplayName = "Class ID", Visibility = PXUIVisibility.SelectorVisible)]
		[PXReferentialIntegrityCheck]
		public virtual string ReportClassCode { get; set; }
		public abstract class reportClassCode : PX.Data.BQL.BqlString.Field<reportClassCode> { }
		#endregion
		#region Description
		[PXDBString(60, IsUnicode = true)]
		[PXDefault]
		[PXUIField(DisplayName = "Description", Visibility = PXUIVisibility.SelectorVisible)]
		public virtual string Description { get; set; }
		public abstract class description : PX.Data.BQL.BqlString.Field<description> { }
		#endregion
		#region Type
		/// <summary>
		/// Stored as a two-character fixed code from the RMType list; it defaults to the GL type
		/// and is disabled on screen, so it keeps that default unless code assigns another value.
		/// </summary>
		[PXDBString(2, IsFixed = true)]
		[PX.Objects.CS.RMType.List()]
		[PXDefault(typeof(PX.Objects.CS.RMType.RMTypeGL))]
		[PXUIField(DisplayName = "Type", Visibility = PXUIVisibility.SelectorVisible, Enabled = false)]
		public virtual String Type{ get; set; }
		public abstract class type : PX.Data.BQL.BqlString.Field<type> {}

		/// <summary>
		/// Satisfies IRMType by returning Type unchanged, so the two always read the same.
		/// </summary>
		public string RMType => Type;
		#endregion
		#region AllowAsset
		[PXDBBool()]
		[PXDefault(false)]
		[PXUIField(DisplayName = "Assets")]
		public virtual Boolean? AllowAsset { get; set; }
		public abstract class allowAsset : PX.Data.BQL.BqlBool.Field<allowAsset> { }
		#endregion
		#region AllowLiability
		[PXDBBool()]
		[PXDefault(false)]
		[PXUIField(DisplayName = "Liabilities")]
		public virtual Boolean? AllowLiability { get; set; }
		public abstract class allowLiability : PX.Data.BQL.BqlBool.Field<allowLiability> { }
		#endregion
		#region AllowIncome
		[PXDBBool()]
		[PXDefault(false)]
		[PXUIField(DisplayName = "Income")]
		public virtual Boolean? AllowIncome { get; set; }
		public abstract class allowIncome : PX.Data.BQL.BqlBool.Field<allowIncome> { }
		#endregion
		#region AllowExpense
		[PXDBBool()]
		[PXDefault(false)]
		[PXUIField(DisplayName = "Expense")]
		public virtual Boolean? AllowExpense { get; set; }
		public abstract class allowExpense : PX.Data.BQL.BqlBool.Field<allowExpense> { }
		#endregion
		#region AllowOffBalance
		[PXDBBool()]
		[PXDefault(false)]
		[PXUIField(DisplayName = "Off-Balance")]
		[PXUIEnabled(typeof(Where<IQReportClass.type, Equal<PX.Objects.CS.RMType.RMTypePM>>))]
		[PXFormula(typeof(Default<IQReportClass.type>))]
		public virtual Boolean? AllowOffBalance { get; set; }
		public abstract class allowOffBalance : PX.Data.BQL.BqlBool.Field<allowOffBalance> { }
		#endregion
		#region System Columns
		#region noteID
		public abstract class noteID : PX.Data.BQL.BqlGuid.Field<noteID> { }
		[PXNote]
		public virtual Guid? NoteID { get; set; }
		#endregion
		#region tstamp
		public abstract class Tstamp : PX.Data.BQL.BqlByteArray.Field<Tstamp> { }
		/// <summary>
		/// The framework writes the row version here on every save and compares it on update to
		/// detect concurrent changes.
		/// </summary>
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
		/// Primary key on ReportClassCode alone; Find returns the matching row, or null when none
		/// exists.
		/// </summary>
		public class PK : PrimaryKeyOf<IQReportClass>.By<reportClassCode>
		{
			public static IQReportClass Find(PXGraph graph, string reportClassCode)
					=> FindBy(graph, reportClassCode);
		}
		#endregion
	}
}
