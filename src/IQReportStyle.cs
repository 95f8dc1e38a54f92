/*
 * Describes a report style and acts as the parent of its style rows. It holds the code the rows
 * are keyed under, the report type they read, and the counter that numbers them. The code is upper
 * case, at most ten characters, and must be entered before the style is saved; the type defaults
 * to GL.
 */
using System;
using PX.Data;
using PX.Data.ReferentialIntegrity.Attributes;

namespace PX.CS.IQFR
{
	[System.SerializableAttribute()]
	[PXCacheName("Report Style")]
	public partial class IQReportStyle : PXBqlTable, IBqlTable, IBqlTableSystemDataStorage, IRMType
	{
		#region ReportStyleCode
		[PXDBString(10, IsUnicode = true, IsKey = true, InputMask = ">aaaaaaaaaa")]
		[PXDefault]
		[PXUIField(DisplayName = "Style ID", Visibility = PXUIVisibility.SelectorVisible)]
		[PXSelector(typeof(IQReportStyle.reportStyleCode), DescriptionField = typeof(IQReportStyle.description))]
		public virtual string ReportStyleCode { get; set; }
		public abstract class reportStyleCode : PX.Data.BQL.BqlString.Field<reportStyleCode> { }
		#endregion
		#region Description
		[PXDBString(60, IsUnicode = true)]
		[PXUIField(DisplayName = "Description", Visibility = PXUIVisibility.SelectorVisible)]
		public virtual string Description { get; set; }
		public abstract class description : PX.Data.BQL.BqlString.Field<description> { }
		#endregion
		#region Type
		/// <summary>
		/// Two fixed characters holding one of the RMType list values; a new style starts as GL.
		/// </summary>
		[PXDBString(2, IsFixed = true)]
		[PX.Objects.CS.RMType.List()]
		[PXDefault(typeof(PX.Objects.CS.RMType.RMTypeGL))]
		[PXUIField(DisplayName = "Type", Visibility = PXUIVisibility.SelectorVisible)]
		public virtual String Type { get; set; }
		public abstract class type : PX.Data.BQL.BqlString.Field<type> { }

		/// <summary>
		/// Style rows read the report type of their parent style through IRMType.
		/// </summary>
		public string RMType => Type;
		#endregion
		#region LineCntr
		/// <summary>
		/// Counter of the style's rows; PXLineNbr on IQReportStyleRow.RowNbr takes the next number from it.
		/// </summary>
		[PXDBInt]
		[PXDefault(0)]
		public virtual int? LineCntr { get; set; }
		/// <summary>
		/// The counter starts at 0, so the first row numbered from it gets 1 and the second gets 2.
		/// </summary>
		public abstract class lineCntr : PX.Data.BQL.BqlInt.Field<lineCntr> { }
		#endregion
		#region NoteID
		[PXNote]
		public virtual Guid? NoteID { get; set; }
		public abstract class noteID : PX.Data.BQL.BqlGuid.Field<noteID> { }
		#endregion
		#region PK
		/// <summary>
		/// A style is found by its code alone.
		/// </summary>
		public class PK : PrimaryKeyOf<IQReportStyle>.By<reportStyleCode>
		{
			public static IQReportStyle Find(PXGraph graph, string reportStyleCode) => FindBy(graph, reportStyleCode);
		}
		#endregion
	}
}
