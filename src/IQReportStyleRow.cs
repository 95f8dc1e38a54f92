/*
 * Defines the stored record for one row of a report style, a child of IQReportStyle keyed by the
 * style code plus a row number that the parent's line counter assigns. Each row carries its
 * section, code, type, value formula and format, plus layout settings such as height, indent, line
 * style, print control, page break and style. The key classes give typed lookups and declare
 * foreign keys to the parent style, RMStyle and RMDataSource. The parent code and row number are
 * filled on insert through the parent link, and the audit fields and timestamp are filled by the
 * framework on save.
 */
using PX.Data;
using PX.Data.BQL;
using PX.Data.ReferentialIntegrity.Attributes;
using PX.Objects.GL;
using System;

namespace PX.CS.IQFR
{
	[Serializable]
	[PXCacheName("Report Style Row")]
	public class IQReportStyleRow : PXBqlTable, IBqlTable, IBqlTableSystemDataStorage, IRMType
	{
		#region Keys

		/// <summary>
		/// Composite primary key. Both the style code and the row number are needed to identify one
		/// row.
		/// </summary>
		public class PK : PrimaryKeyOf<IQReportStyleRow>.By<reportStyleCode, rowNbr>
		{
			/// <summary>
			/// Looks the row up by both key values through the framework's FindBy helper.
			/// </summary>
			public static IQReportStyleRow Find(PXGraph graph, string reportStyleCode, int? rowNbr) => FindBy(graph, reportStyleCode, rowNbr);
		}

		/// <summary>
		/// Foreign key declarations that the PXForeignReference attributes below point to for
		/// referential integrity checks.
		/// </summary>
		public static class FK
		{
			public class ReportStyle : PrimaryKeyOf<IQReportStyle>.By<IQReportStyle.reportStyleCode>.ForeignKeyOf<IQReportStyleRow>.By<reportStyleCode>
			{
			}
			public class Style : PrimaryKeyOf<RMStyle>.By<RMStyle.styleID>.ForeignKeyOf<IQReportStyleRow>.By<styleID>
			{
			}
			public class DataSource : PrimaryKeyOf<RMDataSource>.By<RMDataSource.dataSourceID>.ForeignKeyOf<IQReportStyleRow>.By<dataSourceID>
			{
			}
		}

		#endregion
		#region ReportStyleCode
		/// <summary>
		/// First key part. PXDBDefault copies the code from the current parent IQReportStyle when
		/// the row is inserted and on save.
		/// </summary>
		[PXDBString(10, IsUnicode = true, IsKey = true)]
		[PXDBDefault(typeof(IQReportStyle.reportStyleCode))]
		[PXForeignReference(typeof(FK.ReportStyle))]
		[PXUIField(DisplayName = "Report Style")]
		[PXSelector(typeof(IQReportStyle.reportStyleCode),
					DescriptionField = typeof(IQReportStyle.description), DirtyRead = true)]
		public virtual string ReportStyleCode { get; set; }
		public abstract class reportStyleCode : BqlString.Field<reportStyleCode> { }
		#endregion
		#region RowNbr
		/// <summary>
		/// Second key part. PXLineNbr takes the next value from the parent's lineCntr counter, so
		/// row numbers are unique within one style. PXParent links the row to its style through the
		/// current style code, which PXLineNbr needs to find that counter.
		/// </summary>
		[PXDBInt(IsKey = true)]
		[PXLineNbr(typeof(IQReportStyle.lineCntr))]
		[PXParent(typeof(Select<IQReportStyle,
			Where<IQReportStyle.reportStyleCode, Equal<Current<IQReportStyleRow.reportStyleCode>>>>))]
		[PXUIField(DisplayName = "Row")]
		public virtual int? RowNbr { get; set; }
		public abstract class rowNbr : BqlInt.Field<rowNbr> { }
		#endregion
		#region LevelNbr
		/// <summary>
		/// Defaults from the levelNbr of the current IQReportStyleLevel record in the graph.
		/// </summary>
		[PXDBInt]
		[PXDefault(typeof(IQReportStyleLevel.levelNbr))]
		[PXUIField(DisplayName = "Level")]
		public virtual int? LevelNbr { get; set; }
		public abstract class levelNbr : BqlInt.Field<levelNbr> { }
		#endregion
		#region Section
		/// <summary>
		/// Two fixed characters holding an IQReportSection code. New rows start in the Data
		/// section.
		/// </summary>
		[PXDBString(2, IsFixed = true)]
		[PXDefault(IQReportSection.Data)]
		[IQReportSection.IQListAttribute]
		[PXUIField(DisplayName = "Section")]
		public virtual string Section { get; set; }
		public abstract class section : BqlString.Field<section> { }
		#endregion
		#region RowCode
		/// <summary>
		/// PXDefault with no value makes the code required, so a save fails while it is empty. The
		/// mask allows two characters even though the column holds ten.
		/// </summary>
		[PXDBString(10, IsUnicode = true, InputMask = ">aa")]
		[PXDefault]
		[PXUIField(DisplayName = "Code")]
		public virtual string RowCode { get; set; }
		public abstract class rowCode : BqlString.Field<rowCode> { }
		#endregion
		#region IsActive
		[PXDBBool]
		[PXDefault(true)]
		[PXUIField(DisplayName = "Active")]
		public virtual bool? IsActive { get; set; }
		public abstract class isActive : BqlBool.Field<isActive> { }
		#endregion
		#region Description
		[PXDBLocalizableString(60, IsUnicode = true)]
		[PXUIField(DisplayName = "Description")]
		public virtual string Description { get; set; }
		public abstract class description : BqlString.Field<description> { }
		#endregion
		#region RowType
		/// <summary>
		/// Stored as a short whose values come from IQRowType. New rows default to the GL type.
		/// </summary>
		[PXDBShort]
		[PXDefault((short)IQRowType.GL)]
		[IQRowType.IQListAttribute]
		[PXUIField(DisplayName = "Type")]
		public virtual short? RowType { get; set; }
		public abstract class rowType : BqlShort.Field<rowType> { }
		#endregion
		#region Formula
		/// <summary>
		/// Localizable, so the value can hold a translation for each language.
		/// </summary>
		[PXDBLocalizableString(4000, IsUnicode = true)]
		[PXUIField(DisplayName = "Value")]
		public virtual string Formula { get; set; }
		public abstract class formula : BqlString.Field<formula> { }
		#endregion
		#region Format
		[PXDBString(4000, IsUnicode = true)]
		[PXUIField(DisplayName = "Format")]
		public virtual string Format { get; set; }
		public abstract class format : BqlString.Field<format> { }
		#endregion
		#region SuppressEmpty
		[PXDBBool]
		[PXDefault(false)]
		[PXUIField(DisplayName = "Suppress Empty")]
		public virtual bool? SuppressEmpty { get; set; }
		public abstract class suppressEmpty : BqlBool.Field<suppressEmpty> { }
		#endregion
		#region HideZero
		[PXDBBool]
		[PXDefault(false)]
		[PXUIField(DisplayName = "Hide Zero")]
		public virtual bool? HideZero { get; set; }
		public abstract class hideZero : BqlBool.Field<hideZero> { }
		#endregion
		#region Height
		/// <summary>
		/// Limited to 0 to 500, and new rows start at 16.
		/// </summary>
		[PXDBInt(MinValue = 0, MaxValue = 500)]
		[PXDefault(16)]
		[PXUIField(DisplayName = "Height")]
		public virtual int? Height { get; set; }
		public abstract class height : BqlInt.Field<height> { }
		#endregion
		#region Indent
		/// <summary>
		/// Limited to 0 to 200, and new rows start at 0.
		/// </summary>
		[PXDBInt(MinValue = 0, MaxValue = 200)]
		[PXDefault(0)]
		[PXUIField(DisplayName = "Indent")]
		public virtual int? Indent { get; set; }
		public abstract class indent : BqlInt.Field<indent> { }
		#endregion
		#region LineStyle
		/// <summary>
		/// The list maps stored numbers to border names. Zero, the default, is shown as NotSet.
		/// </summary>
		[PXDBShort]
		[PXDefault((short)0)]
		[PXIntList("0;NotSet,1;None,2;Dotted,3;Dashed,4;Solid,5;Double,6;Groove,7;Ridge,8;Inset,9;Outset")]
		[PXUIField(DisplayName = "Line Style")]
		public virtual short? LineStyle { get; set; }
		public abstract class lineStyle : BqlShort.Field<lineStyle> { }
		#endregion
		#region LinkedRowCode
		/// <summary>
		/// Ten mask positions match the ten-character column. The same pattern holds for the base
		/// row, column group and unit group codes below.
		/// </summary>
		[PXDBString(10, IsUnicode = true, InputMask = ">aaaaaaaaaa")]
		[PXUIField(DisplayName = "Linked Row")]
		public virtual string LinkedRowCode { get; set; }
		public abstract class linkedRowCode : BqlString.Field<linkedRowCode> { }
		#endregion
		#region BaseRowCode
		[PXDBString(10, IsUnicode = true, InputMask = ">aaaaaaaaaa")]
		[PXUIField(DisplayName = "Base Row")]
		public virtual string BaseRowCode { get; set; }
		public abstract class baseRowCode : BqlString.Field<baseRowCode> { }
		#endregion
		#region ColumnGroupID
		[PXDBString(10, IsUnicode = true, InputMask = ">aaaaaaaaaa")]
		[PXUIField(DisplayName = "Column Group")]
		public virtual string ColumnGroupID { get; set; }
		public abstract class columnGroupID : BqlString.Field<columnGroupID> { }
		#endregion
		#region UnitGroupID
		[PXDBString(10, IsUnicode = true, InputMask = ">aaaaaaaaaa")]
		[PXUIField(DisplayName = "Unit Group")]
		public virtual string UnitGroupID { get; set; }
		public abstract class unitGroupID : BqlString.Field<unitGroupID> { }
		#endregion
		#region PrintControl
		/// <summary>
		/// The list maps stored numbers to printing behaviors. Zero, the default, is shown as Line
		/// Break.
		/// </summary>
		[PXDBShort]
		[PXUIField(DisplayName = "Printing Control")]
		[PXDefault((short)0)]
		[PXIntList("0;Line Break,1;Hidden,2;Merge Next,3;Start Box,4;End Box")]
		public virtual short? PrintControl { get; set; }
		public abstract class printControl : BqlShort.Field<printControl> { }
		#endregion
		#region PageBreak
		[PXDBBool]
		[PXDefault(false)]
		[PXUIField(DisplayName = "Page Break")]
		public virtual bool? PageBreak { get; set; }
		public abstract class pageBreak : BqlBool.Field<pageBreak> { }
		#endregion
		#region StyleID
		/// <summary>
		/// RMStyle supplies the column definition and selector for the style ID, and the foreign
		/// reference ties it to RMStyle for integrity checks.
		/// </summary>
		[RMStyle]
		[PXForeignReference(typeof(FK.Style))]
		public virtual int? StyleID { get; set; }
		public abstract class styleID : BqlInt.Field<styleID> { }
		#endregion
		#region DataSourceID
		/// <summary>
		/// IQRMDataSourceGL supplies the column definition for the data source ID, and the foreign
		/// reference ties it to RMDataSource.
		/// </summary>
		[IQRMDataSourceGL]
		[PXForeignReference(typeof(FK.DataSource))]
		public virtual int? DataSourceID { get; set; }
		public abstract class dataSourceID : BqlInt.Field<dataSourceID> { }
		#endregion
		#region RMType
		/// <summary>
		/// Unbound field declared with PXString, so it is never written to the database. It
		/// provides the RMType member that IRMType expects.
		/// </summary>
		[PXString(2, IsFixed = true)]
		[PXUIField(DisplayName = "RMType")]
		public virtual string RMType { get; set; }
		public abstract class rMType : BqlString.Field<rMType> { }
		#endregion

		#region PXSystem
		#region NoteID
		/// <summary>
		/// PXNote keeps the link to notes and attached files for this row.
		/// </summary>
		[PXNote]
		public virtual Guid? NoteID { get; set; }
		public abstract class noteID : BqlGuid.Field<noteID> { }
		#endregion
		#region tstamp
		/// <summary>
		/// Row version used by the framework to detect concurrent updates on save.
		/// </summary>
		[PXDBTimestamp]
		public virtual byte[] tstamp { get; set; }
		public abstract class Tstamp : BqlByteArray.Field<Tstamp> { }
		#endregion
		#region CreatedByID
		/// <summary>
		/// This and the following audit fields are set automatically on insert and on update.
		/// </summary>
		[PXDBCreatedByID]
		public virtual Guid? CreatedByID { get; set; }
		public abstract class createdByID : BqlGuid.Field<createdByID> { }
		#endregion
		#region CreatedByScreenID
		[PXDBCreatedByScreenID]
		public virtual string CreatedByScreenID { get; set; }
		public abstract class createdByScreenID : BqlString.Field<createdByScreenID> { }
		#endregion
		#region CreatedDateTime
		[PXDBCreatedDateTime]
		public virtual DateTime? CreatedDateTime { get; set; }
		public abstract class createdDateTime : BqlDateTime.Field<createdDateTime> { }
		#endregion
		#region LastModifiedByID
		[PXDBLastModifiedByID]
		public virtual Guid? LastModifiedByID { get; set; }
		public abstract class lastModifiedByID : BqlGuid.Field<lastModifiedByID> { }
		#endregion
		#region LastModifiedByScreenID
		[PXDBLastModifiedByScreenID]
		public virtual string LastModifiedByScreenID { get; set; }
		public abstract class lastModifiedByScreenID : BqlString.Field<lastModifiedByScreenID> { }
		#endregion
		#region LastModifiedDateTime
		[PXDBLastModifiedDateTime]
		public virtual DateTime? LastModifiedDateTime { get; set; }
		public abstract class lastModifiedDateTime : BqlDateTime.Field<lastModifiedDateTime> { }
		#endregion
		#endregion
	}
}
