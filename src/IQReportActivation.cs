using System;
using PX.Data;

namespace PX.CS.IQFR
{
	/// <summary>
	/// The one activation record: the activation code and the date it is valid to.
	/// </summary>
	[System.SerializableAttribute()]
	[PXCacheName("Report Activation")]
	public partial class IQReportActivation : PXBqlTable, IBqlTable
	{
		#region ActivationID
		[PXDBInt(IsKey = true)]
		[PXDefault(1)]
		public virtual int? ActivationID { get; set; }
		public abstract class activationID : PX.Data.BQL.BqlInt.Field<activationID> { }
		#endregion
		#region ActivationString
		[PXDBString(IsUnicode = true)]
		[PXUIField(DisplayName = "Activation Code", Enabled = false)]
		public virtual string ActivationString { get; set; }
		public abstract class activationString : PX.Data.BQL.BqlString.Field<activationString> { }
		#endregion
		#region ValidToDate
		[PXDBDate]
		[PXUIField(DisplayName = "Valid To", Enabled = false)]
		public virtual DateTime? ValidToDate { get; set; }
		public abstract class validToDate : PX.Data.BQL.BqlDateTime.Field<validToDate> { }
		#endregion
		#region ActivationStatus
		/// <summary>
		/// Unbound; the setup screen fills it when the field is read.
		/// </summary>
		[PXString]
		[PXUIField(DisplayName = "Status", Enabled = false)]
		public virtual string ActivationStatus { get; set; }
		public abstract class activationStatus : PX.Data.BQL.BqlString.Field<activationStatus> { }
		#endregion
	}
}
