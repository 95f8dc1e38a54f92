// Stand-in for the ERP framework's own DACs, graphs and services that the plug-in uses (no
// registry serves the framework): only the members the plug-in names, plus keys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PX.Data;
using PX.Data.ReferentialIntegrity.Attributes;

namespace PX.CS
{
	public interface IRMType { string RMType { get; } }

	public class RMRowSet : PXBqlTable, IBqlTable, IRMType
	{
		[PXDBString(10, IsKey = true, IsUnicode = true, InputMask = ">aaaaaaaaaa")][PXDefault][PXUIField(DisplayName = "Code")]
		public virtual string RowSetCode { get; set; }
		public abstract class rowSetCode : PX.Data.BQL.BqlString.Field<rowSetCode> { }
		[PXDBString(2, IsFixed = true)][PXDefault(typeof(PX.Objects.CS.RMType.RMTypeGL))][PX.Objects.CS.RMType.List][PXUIField(DisplayName = "Type")]
		public virtual string Type { get; set; }
		public abstract class type : PX.Data.BQL.BqlString.Field<type> { }
		[PXDBString(60, IsUnicode = true)][PXUIField(DisplayName = "Description")]
		public virtual string Description { get; set; }
		public abstract class description : PX.Data.BQL.BqlString.Field<description> { }
		[PXDBInt][PXDefault(0)]
		public virtual int? LineCntr { get; set; }
		public abstract class lineCntr : PX.Data.BQL.BqlInt.Field<lineCntr> { }
		public string RMType => Type;
		public class PK : PrimaryKeyOf<RMRowSet>.By<rowSetCode> { public static RMRowSet Find(PXGraph graph, string code) => FindBy(graph, code); }
	}

	public class RMRow : PXBqlTable, IBqlTable
	{
		[PXDBString(10, IsKey = true, IsUnicode = true)][PXDBDefault(typeof(RMRowSet.rowSetCode))]
		[PXParent(typeof(Select<RMRowSet, Where<RMRowSet.rowSetCode, Equal<Current<RMRow.rowSetCode>>>>))]
		public virtual string RowSetCode { get; set; }
		public abstract class rowSetCode : PX.Data.BQL.BqlString.Field<rowSetCode> { }
		[PXDBInt(IsKey = true)][PXLineNbr(typeof(RMRowSet.lineCntr))]
		public virtual int? RowNbr { get; set; }
		public abstract class rowNbr : PX.Data.BQL.BqlInt.Field<rowNbr> { }
		[PXDBString(10, IsUnicode = true)][PXUIField(DisplayName = "Code")]
		public virtual string RowCode { get; set; }
		public abstract class rowCode : PX.Data.BQL.BqlString.Field<rowCode> { }
		[PXDBString(60, IsUnicode = true)][PXUIField(DisplayName = "Description")]
		public virtual string Description { get; set; }
		public abstract class description : PX.Data.BQL.BqlString.Field<description> { }
		[PXDBShort][PXDefault((short)0)][PXUIField(DisplayName = "Type")]
		public virtual short? RowType { get; set; }
		public abstract class rowType : PX.Data.BQL.BqlShort.Field<rowType> { }
		[PXDBString(4000, IsUnicode = true)][PXUIField(DisplayName = "Formula")]
		public virtual string Formula { get; set; }
		public abstract class formula : PX.Data.BQL.BqlString.Field<formula> { }
		[PXDBString(4000, IsUnicode = true)]
		public virtual string Format { get; set; }
		public abstract class format : PX.Data.BQL.BqlString.Field<format> { }
		[PXDBShort]
		public virtual short? LineStyle { get; set; }
		public abstract class lineStyle : PX.Data.BQL.BqlShort.Field<lineStyle> { }
		[PXDBBool]
		public virtual bool? SuppressEmpty { get; set; }
		public abstract class suppressEmpty : PX.Data.BQL.BqlBool.Field<suppressEmpty> { }
		[PXDBBool]
		public virtual bool? HideZero { get; set; }
		public abstract class hideZero : PX.Data.BQL.BqlBool.Field<hideZero> { }
		[PXDBInt]
		public virtual int? Height { get; set; }
		public abstract class height : PX.Data.BQL.BqlInt.Field<height> { }
		[PXDBInt]
		public virtual int? Indent { get; set; }
		public abstract class indent : PX.Data.BQL.BqlInt.Field<indent> { }
		[PXDBString(10, IsUnicode = true)]
		public virtual string LinkedRowCode { get; set; }
		public abstract class linkedRowCode : PX.Data.BQL.BqlString.Field<linkedRowCode> { }
		[PXDBString(10, IsUnicode = true)]
		public virtual string BaseRowCode { get; set; }
		public abstract class baseRowCode : PX.Data.BQL.BqlString.Field<baseRowCode> { }
		[PXDBString(10, IsUnicode = true)]
		public virtual string ColumnGroupID { get; set; }
		public abstract class columnGroupID : PX.Data.BQL.BqlString.Field<columnGroupID> { }
		[PXDBString(10, IsUnicode = true)]
		public virtual string UnitGroupID { get; set; }
		public abstract class unitGroupID : PX.Data.BQL.BqlString.Field<unitGroupID> { }
		[PXDBShort]
		public virtual short? PrintControl { get; set; }
		public abstract class printControl : PX.Data.BQL.BqlShort.Field<printControl> { }
		[PXDBBool]
		public virtual bool? PageBreak { get; set; }
		public abstract class pageBreak : PX.Data.BQL.BqlBool.Field<pageBreak> { }
		[RMDataSourceGL]
		public virtual int? DataSourceID { get; set; }
		public abstract class dataSourceID : PX.Data.BQL.BqlInt.Field<dataSourceID> { }
		[RMStyle]
		public virtual int? StyleID { get; set; }
		public abstract class styleID : PX.Data.BQL.BqlInt.Field<styleID> { }
		public class PK : PrimaryKeyOf<RMRow>.By<rowSetCode, rowNbr> { public static RMRow Find(PXGraph graph, string code, int? nbr) => FindBy(graph, code, nbr); }
	}

	public class RMDataSource : PXBqlTable, IBqlTable
	{
		[PXDBIdentity(IsKey = true)]
		public virtual int? DataSourceID { get; set; }
		public abstract class dataSourceID : PX.Data.BQL.BqlInt.Field<dataSourceID> { }
		[PXDBString(1, IsFixed = true)][PXUIField(DisplayName = "Expand")]
		public virtual string Expand { get; set; }
		public abstract class expand : PX.Data.BQL.BqlString.Field<expand> { }
		[PXDBString(2)][PXUIField(DisplayName = "Row Description")]
		public virtual string RowDescription { get; set; }
		public abstract class rowDescription : PX.Data.BQL.BqlString.Field<rowDescription> { }
		[PXDBShort][PXUIField(DisplayName = "Amount Type")]
		public virtual short? AmountType { get; set; }
		public abstract class amountType : PX.Data.BQL.BqlShort.Field<amountType> { }
	}

	public class RMDataSourceGL : PXCacheExtension<RMDataSource>
	{
		[PXDBString(20)] public virtual string AccountClassID { get; set; }
		public abstract class accountClassID : PX.Data.BQL.BqlString.Field<accountClassID> { }
		[PXDBString(30)] public virtual string StartAccount { get; set; }
		public abstract class startAccount : PX.Data.BQL.BqlString.Field<startAccount> { }
		[PXDBString(30)] public virtual string EndAccount { get; set; }
		public abstract class endAccount : PX.Data.BQL.BqlString.Field<endAccount> { }
		[PXDBString(30)] public virtual string StartSub { get; set; }
		public abstract class startSub : PX.Data.BQL.BqlString.Field<startSub> { }
		[PXDBString(30)] public virtual string EndSub { get; set; }
		public abstract class endSub : PX.Data.BQL.BqlString.Field<endSub> { }
		[PXDBString(255)] public virtual string StartBranch { get; set; }
		public abstract class startBranch : PX.Data.BQL.BqlString.Field<startBranch> { }
		[PXDBString(255)] public virtual string EndBranch { get; set; }
		public abstract class endBranch : PX.Data.BQL.BqlString.Field<endBranch> { }
		[PXDBString(6)] public virtual string StartPeriod { get; set; }
		[PXDBString(6)] public virtual string EndPeriod { get; set; }
		[PXDBShort] public virtual short? StartPeriodOffset { get; set; }
		[PXDBShort] public virtual short? EndPeriodOffset { get; set; }
		[PXDBShort] public virtual short? StartPeriodYearOffset { get; set; }
		[PXDBShort] public virtual short? EndPeriodYearOffset { get; set; }
		[PXDBInt] public virtual int? LedgerID { get; set; }
		public abstract class ledgerID : PX.Data.BQL.BqlInt.Field<ledgerID> { }
		[PXDBInt] public virtual int? OrganizationID { get; set; }
		public abstract class organizationID : PX.Data.BQL.BqlInt.Field<organizationID> { }
		[PXDBBool] public virtual bool? UseMasterCalendar { get; set; }
	}

	public class RMDataSourcePM : PXCacheExtension<RMDataSource>
	{
		[PXDBString(30)] public virtual string StartAccountGroup { get; set; }
		public abstract class startAccountGroup : PX.Data.BQL.BqlString.Field<startAccountGroup> { }
		[PXDBString(30)] public virtual string EndAccountGroup { get; set; }
		public abstract class endAccountGroup : PX.Data.BQL.BqlString.Field<endAccountGroup> { }
		[PXDBString(30)] public virtual string StartProject { get; set; }
		public abstract class startProject : PX.Data.BQL.BqlString.Field<startProject> { }
		[PXDBString(30)] public virtual string EndProject { get; set; }
		public abstract class endProject : PX.Data.BQL.BqlString.Field<endProject> { }
		[PXDBString(30)] public virtual string StartProjectTask { get; set; }
		public abstract class startProjectTask : PX.Data.BQL.BqlString.Field<startProjectTask> { }
		[PXDBString(30)] public virtual string EndProjectTask { get; set; }
		public abstract class endProjectTask : PX.Data.BQL.BqlString.Field<endProjectTask> { }
		[PXDBString(30)] public virtual string StartInventory { get; set; }
		public abstract class startInventory : PX.Data.BQL.BqlString.Field<startInventory> { }
		[PXDBString(30)] public virtual string EndInventory { get; set; }
		public abstract class endInventory : PX.Data.BQL.BqlString.Field<endInventory> { }
	}

	public class RMStyle : PXBqlTable, IBqlTable
	{
		[PXDBIdentity(IsKey = true)] public virtual int? StyleID { get; set; }
		public abstract class styleID : PX.Data.BQL.BqlInt.Field<styleID> { }
		[PXDBString(20)] public virtual string BackColor { get; set; }
		public abstract class backColor : PX.Data.BQL.BqlString.Field<backColor> { }
		[PXDBString(20)] public virtual string Color { get; set; }
		public abstract class color : PX.Data.BQL.BqlString.Field<color> { }
		[PXDBString(50)] public virtual string FontName { get; set; }
		public abstract class fontName : PX.Data.BQL.BqlString.Field<fontName> { }
		[PXDBInt] public virtual int? FontSize { get; set; }
		public abstract class fontSize : PX.Data.BQL.BqlInt.Field<fontSize> { }
		[PXDBShort] public virtual short? FontSizeType { get; set; }
		public abstract class fontSizeType : PX.Data.BQL.BqlShort.Field<fontSizeType> { }
		[PXDBShort] public virtual short? FontStyle { get; set; }
		public abstract class fontStyle : PX.Data.BQL.BqlShort.Field<fontStyle> { }
		[PXDBShort] public virtual short? TextAlign { get; set; }
		public abstract class textAlign : PX.Data.BQL.BqlShort.Field<textAlign> { }
	}

	public class RMColumnSet : PXBqlTable, IBqlTable
	{
		[PXDBString(10, IsKey = true, IsUnicode = true)][PXDefault]
		public virtual string ColumnSetCode { get; set; }
		public abstract class columnSetCode : PX.Data.BQL.BqlString.Field<columnSetCode> { }
		[PXDBString(2, IsFixed = true)][PXDefault(typeof(PX.Objects.CS.RMType.RMTypeGL))]
		public virtual string Type { get; set; }
		public abstract class type : PX.Data.BQL.BqlString.Field<type> { }
		[PXDBString(60, IsUnicode = true)]
		public virtual string Description { get; set; }
		public abstract class description : PX.Data.BQL.BqlString.Field<description> { }
		public class PK : PrimaryKeyOf<RMColumnSet>.By<columnSetCode> { public static RMColumnSet Find(PXGraph graph, string code) => FindBy(graph, code); }
	}

	public class RMReport : PXBqlTable, IBqlTable
	{
		[PXDBString(10, IsKey = true, IsUnicode = true)][PXDefault]
		public virtual string ReportCode { get; set; }
		public abstract class reportCode : PX.Data.BQL.BqlString.Field<reportCode> { }
		[PXDBString(2, IsFixed = true)][PXDefault(typeof(PX.Objects.CS.RMType.RMTypeGL))]
		public virtual string Type { get; set; }
		public abstract class type : PX.Data.BQL.BqlString.Field<type> { }
		[PXDBString(60, IsUnicode = true)]
		public virtual string Description { get; set; }
		public abstract class description : PX.Data.BQL.BqlString.Field<description> { }
		[PXDBString(10, IsUnicode = true)][PXSelector(typeof(Search<RMRowSet.rowSetCode, Where<RMRowSet.type, Equal<Current<RMReport.type>>>>))]
		public virtual string RowSetCode { get; set; }
		public abstract class rowSetCode : PX.Data.BQL.BqlString.Field<rowSetCode> { }
		[PXDBString(10, IsUnicode = true)][PXSelector(typeof(Search<RMColumnSet.columnSetCode, Where<RMColumnSet.type, Equal<Current<RMReport.type>>>>))]
		public virtual string ColumnSetCode { get; set; }
		public abstract class columnSetCode : PX.Data.BQL.BqlString.Field<columnSetCode> { }
		public class PK : PrimaryKeyOf<RMReport>.By<reportCode> { public static RMReport Find(PXGraph graph, string code) => FindBy(graph, code); }
	}

	public class RMUnitSet : PXBqlTable, IBqlTable
	{
		[PXDBString(10, IsKey = true, IsUnicode = true)][PXDefault]
		public virtual string UnitSetCode { get; set; }
		public abstract class unitSetCode : PX.Data.BQL.BqlString.Field<unitSetCode> { }
		[PXDBString(60, IsUnicode = true)]
		public virtual string Description { get; set; }
		public abstract class description : PX.Data.BQL.BqlString.Field<description> { }
	}

	public class RMUnit : PXBqlTable, IBqlTable
	{
		[PXDBString(10, IsKey = true, IsUnicode = true)]
		public virtual string UnitSetCode { get; set; }
		public abstract class unitSetCode : PX.Data.BQL.BqlString.Field<unitSetCode> { }
		[PXDBString(20, IsKey = true, IsUnicode = true)]
		public virtual string UnitCode { get; set; }
		public abstract class unitCode : PX.Data.BQL.BqlString.Field<unitCode> { }
		[PXDBInt]
		public virtual int? DataSourceID { get; set; }
		public abstract class dataSourceID : PX.Data.BQL.BqlInt.Field<dataSourceID> { }
	}

	public class RMRowSetMaint : PXGraph<RMRowSetMaint, RMRowSet>
	{
		public PXSelect<RMRowSet> RowSet;
		public PXSelect<RMRow, Where<RMRow.rowSetCode, Equal<Current<RMRowSet.rowSetCode>>>> Rows;
	}
	public class RMColumnSetMaint : PXGraph<RMColumnSetMaint, RMColumnSet> { public PXSelect<RMColumnSet> ColumnSet; }
	public class RMReportMaint : PXGraph<RMReportMaint, RMReport> { public PXSelect<RMReport> Report; }
	public class RMUnitSetMaint : PXGraph<RMUnitSetMaint, RMUnitSet> { public PXSelect<RMUnitSet> UnitSet; }

	/// <summary>
	/// An int field of an owning DAC that holds a data source: a new owning row gets a new data
	/// source, and the text, expand and visibility handlers of the data source screen part are hooked up.
	/// </summary>
	[PXDBInt]
	[PXDBChildIdentity(typeof(RMDataSource.dataSourceID))]
	[PXUIField(DisplayName = "Data Source")]
	public class RMDataSourceGLAttribute : PXAggregateAttribute, IPXRowInsertedSubscriber, IPXRowSelectedSubscriber
	{
		protected PXCache _RowCache, _RowParentCache;

		public override void CacheAttached(PXCache sender)
		{
			_RowCache = sender;
			var parent = sender.Fields.SelectMany(f => f.Attributes).OfType<PXParentAttribute>().FirstOrDefault();
			_RowParentCache = parent == null ? sender : sender.Graph.Caches[parent.Select.GetGenericArguments()[0]];
			var ds = sender.Graph.Caches[typeof(RMDataSource)];
			ds.AddHandler("FieldSelecting", nameof(RMDataSource.Expand), (c, e) => { if (Shows(e.Row)) DataSourceExpandSelecting(c, (PXFieldSelectingEventArgs)e); });
			ds.AddHandler("RowSelected", null, (c, e) => { if (Shows(e.Row)) DataSourceSelected(c, (PXRowSelectedEventArgs)e); });
			sender.AddHandler("FieldSelecting", _FieldName + "Text", (c, e) => TextFieldSelecting(c, (PXFieldSelectingEventArgs)e));
		}

		bool Shows(object ds)
		{
			int? id = null;
			GetDataSource(ref id);
			return id != null && (ds as RMDataSource)?.DataSourceID == id;
		}

		protected virtual void GetDataSource([PXDBInt] ref int? DataSourceID)
		{
			if (DataSourceID == null && _RowCache.Current != null) DataSourceID = (int?)_RowCache.GetValue(_RowCache.Current, _FieldOrdinal);
		}

		public virtual void RowInserted(PXCache sender, PXRowInsertedEventArgs e)
		{
			if (sender.GetValue(e.Row, _FieldOrdinal) != null) return;
			var ds = (RMDataSource)sender.Graph.Caches[typeof(RMDataSource)].Insert();
			sender.SetValue(e.Row, _FieldName, ds.DataSourceID);
		}
		/// <summary>
		/// These four handlers have empty bodies in this stub. The data source text field, the
		/// Expand field and the data source row are therefore passed through as they come, whereas
		/// the framework's attribute fills in the text and sets what the screen part shows.
		/// </summary>
		public virtual void RowSelected(PXCache sender, PXRowSelectedEventArgs e) { }
		protected virtual void DataSourceExpandSelecting(PXCache sender, PXFieldSelectingEventArgs e) { }
		public virtual void TextFieldSelecting(PXCache sender, PXFieldSelectingEventArgs e) { }
		public virtual void DataSourceSelected(PXCache sender, PXRowSelectedEventArgs e) { }
	}

	/// <summary>An int field that holds a format (RMStyle): a new owning row gets a new format.</summary>
	[PXDBInt]
	[PXDBChildIdentity(typeof(RMStyle.styleID))]
	[PXUIField(DisplayName = "Style")]
	public class RMStyleAttribute : PXAggregateAttribute, IPXRowInsertedSubscriber
	{
		public virtual void RowInserted(PXCache sender, PXRowInsertedEventArgs e)
		{
			if (sender.GetValue(e.Row, _FieldOrdinal) != null) return;
			var style = (RMStyle)sender.Graph.Caches[typeof(RMStyle)].Insert();
			sender.SetValue(e.Row, _FieldName, style.StyleID);
		}
	}
}

namespace PX.Objects.CS
{
	public static class RMType
	{
		public const string GL = "GL";
		public const string PM = "PM";
		public class ListAttribute : PXStringListAttribute { public ListAttribute() : base(new[] { GL, PM }, new[] { "GL", "PM" }) { } }
		public class RMTypeGL : PX.Data.BQL.BqlString.Constant<RMTypeGL> { public RMTypeGL() : base(GL) { } }
		public class RMTypePM : PX.Data.BQL.BqlString.Constant<RMTypePM> { public RMTypePM() : base(PM) { } }
	}
	public static class Messages
	{
		/// <summary>
		/// GetLocal hands back the message unchanged in this stub, whereas the framework returns
		/// the text translated into the current user's language.
		/// </summary>
		public static string GetLocal(string message) => message;
	}
}

namespace PX.Objects.GL
{
	public static class AccountType
	{
		public const string Asset = "A", Liability = "L", Income = "I", Expense = "E";
		public class ListAttribute : PXStringListAttribute
		{
			public ListAttribute() : base(new[] { Asset, Liability, Income, Expense }, new[] { "Asset", "Liability", "Income", "Expense" }) { }
		}
		public class asset : PX.Data.BQL.BqlString.Constant<asset> { public asset() : base(Asset) { } }
		public class liability : PX.Data.BQL.BqlString.Constant<liability> { public liability() : base(Liability) { } }
		public class income : PX.Data.BQL.BqlString.Constant<income> { public income() : base(Income) { } }
		public class expense : PX.Data.BQL.BqlString.Constant<expense> { public expense() : base(Expense) { } }
	}

	public class AccountClass : PXBqlTable, IBqlTable
	{
		[PXDBString(20, IsKey = true, IsUnicode = true)][PXDefault]
		public virtual string AccountClassID { get; set; }
		public abstract class accountClassID : PX.Data.BQL.BqlString.Field<accountClassID> { }
		[PXDBString(60, IsUnicode = true)]
		public virtual string Descr { get; set; }
		public abstract class descr : PX.Data.BQL.BqlString.Field<descr> { }
		[PXDBString(1, IsFixed = true)][AccountType.List]
		public virtual string Type { get; set; }
		public abstract class type : PX.Data.BQL.BqlString.Field<type> { }
	}

	public class Account : PXBqlTable, IBqlTable
	{
		[PXDBInt(IsKey = true)]
		public virtual int? AccountID { get; set; }
		public abstract class accountID : PX.Data.BQL.BqlInt.Field<accountID> { }
		[PXDBString(20, IsUnicode = true)]
		public virtual string AccountClassID { get; set; }
		public abstract class accountClassID : PX.Data.BQL.BqlString.Field<accountClassID> { }
		[PXDBBool][PXDefault(true)]
		public virtual bool? Active { get; set; }
		public abstract class active : PX.Data.BQL.BqlBool.Field<active> { }
	}

	public class Ledger : PXBqlTable, IBqlTable
	{
		[PXDBInt(IsKey = true)]
		public virtual int? LedgerID { get; set; }
		public abstract class ledgerID : PX.Data.BQL.BqlInt.Field<ledgerID> { }
		[PXDBString(10, IsUnicode = true)]
		public virtual string LedgerCD { get; set; }
		public abstract class ledgerCD : PX.Data.BQL.BqlString.Field<ledgerCD> { }
	}
}

namespace PX.Objects.GL.DAC
{
	public class Organization : PXBqlTable, IBqlTable
	{
		[PXDBInt(IsKey = true)]
		public virtual int? OrganizationID { get; set; }
		public abstract class organizationID : PX.Data.BQL.BqlInt.Field<organizationID> { }
		[PXDBString(30, IsUnicode = true)]
		public virtual string OrganizationCD { get; set; }
		public abstract class organizationCD : PX.Data.BQL.BqlString.Field<organizationCD> { }
	}
}

namespace PX.SM
{
	public class SiteMap : PXBqlTable, IBqlTable
	{
		[PXDBString(8, IsKey = true)]
		public virtual string ScreenID { get; set; }
		public abstract class screenID : PX.Data.BQL.BqlString.Field<screenID> { }
		[PXDBString(255)]
		public virtual string Url { get; set; }
		public abstract class url : PX.Data.BQL.BqlString.Field<url> { }
	}

	public class RolesInGraph : PXBqlTable, IBqlTable
	{
		[PXDBString(8, IsKey = true)]
		public virtual string ScreenID { get; set; }
		public abstract class screenID : PX.Data.BQL.BqlString.Field<screenID> { }
		[PXDBString(64, IsKey = true)]
		public virtual string Rolename { get; set; }
		public abstract class rolename : PX.Data.BQL.BqlString.Field<rolename> { }
		[PXDBString(255, IsKey = true)]
		public virtual string ApplicationName { get; set; }
		public abstract class applicationName : PX.Data.BQL.BqlString.Field<applicationName> { }
		[PXDBShort]
		public virtual short? Accessrights { get; set; }
		public abstract class accessrights : PX.Data.BQL.BqlShort.Field<accessrights> { }
	}
}

namespace PX.Data
{
	/// <summary>A node of a tree view's selection; the tree actions are declared on it.</summary>
	public class SelectedNode : PXBqlTable, IBqlTable { }

	/// <summary>
	/// Clear has an empty body in this stub, whereas the framework's PXAccess.Clear drops its
	/// cached access and feature data so it is read again on next use.
	/// </summary>
	public static class PXAccess { public static void Clear() { } }
	/// <summary>
	/// InvalidateCachedPages does nothing in this stub, whereas the framework marks its cached
	/// screen pages stale so they are rebuilt after site map or rights changes.
	/// </summary>
	public static class PXPageCacheUtils { public static void InvalidateCachedPages() { } }
	public static class PXSiteMap
	{
		public static SiteMapProvider Provider { get; } = new SiteMapProvider();
		/// <summary>
		/// Clear has an empty body in this stub, whereas the framework's site map provider discards
		/// its cached site map so the next request loads it afresh.
		/// </summary>
		public class SiteMapProvider { public void Clear() { } }
	}

	/// <summary>The UI's import of rows into a grid.</summary>
	public class PXImportAttribute : Attribute
	{
		public PXImportAttribute(Type primary) { }
		public interface IPXPrepareItems
		{
			bool PrepareImportRow(string viewName, IDictionary keys, IDictionary values);
			bool RowImporting(string viewName, object row);
			bool RowImported(string viewName, object row, object oldRow);
			void PrepareItems(string viewName, IEnumerable items);
		}
		public interface IPXProcess { void ImportDone(ImportMode.Value mode); }
		public static class ImportMode { public enum Value { UpdateExisting, BypassExisting } }

		/// <summary>Imports rows (keys, values) into a view as the UI's import does.</summary>
		public static void Import(PXSelectBase view, IEnumerable<(IDictionary Keys, IDictionary Values)> rows)
		{
			var graph = view.Graph;
			graph.IsImport = true;
			try
			{
				foreach (var (keys, values) in rows)
				{
					if (graph is IPXPrepareItems p && !p.PrepareImportRow(view.Name, keys, values)) continue;
					if (view.Cache.Update(keys, values) == 0)
					{
						var row = view.Cache.CreateInstance();
						foreach (DictionaryEntry v in keys.Cast<DictionaryEntry>().Concat(values.Cast<DictionaryEntry>())) view.Cache.SetValue(row, (string)v.Key, v.Value);
						view.Cache.Insert(row);
					}
				}
				(graph as IPXProcess)?.ImportDone(ImportMode.Value.UpdateExisting);
			}
			finally { graph.IsImport = false; }
		}
	}
}

namespace PX.Data.Access.ActiveDirectory
{
	public interface IActiveDirectoryProvider { void Reset(); }
	/// <summary>No directory here: resetting its cache does nothing.</summary>
	public class ActiveDirectoryProvider : IActiveDirectoryProvider { public void Reset() { } }
}

namespace PX.Common
{
	public static class Tools
	{
		public static string Replace(string text, string oldValue, string newValue, StringComparison comparison) => text.Replace(oldValue, newValue, comparison);
	}
	public static class Extensions
	{
		public static bool IsIn<T>(this T value, params T[] values) => values.Contains(value);
	}
}

namespace System.Web
{
	/// <summary>No web request runs here, so there is no current context.</summary>
	public class HttpContext
	{
		/// <summary>
		/// Current is always null in this stub, so Request is never reached through it. In ASP.NET,
		/// Current gives the context of the request being served and is null only when no request
		/// is running.
		/// </summary>
		public static HttpContext Current => null;
		public HttpRequest Request { get; }
	}
	public class HttpRequest
	{
		public Uri Url { get; }
		public string ApplicationPath { get; }
	}
}

namespace RSAExtensions
{
	/// <summary>
	/// Stand-in for the maker's licence decryptor. It holds no key, so it refuses every code.
	/// </summary>
	public static class RSAPrivateEncryption
	{
		public static string Decrypt(byte[] data) => null;
	}
}
