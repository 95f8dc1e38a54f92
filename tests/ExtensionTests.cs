/*
 * Tests screens of the report designer. Three areas are covered: the report-class filter on row,
 * column and unit set lookups, the summary text and field visibility of data sources, and a
 * projection that joins units to their data sources. Each class seeds the store through a plain
 * graph and persists before driving the screen graphs. The constructors that seed also clear the
 * store first, because xUnit builds a new instance for each test.
 */
using System.Linq;
using PX.CS;
using PX.CS.IQFR;
using PX.Data;
using PX.Objects.GL;
using PX.Objects.GL.DAC;
using Xunit;

public class ReportClassLookupTests
{
	public ReportClassLookupTests()
	{
		PXDatabase.Clear();
		var g = new PXGraph();
		foreach (var code in new[] { "PL", "BS" }) g.Caches[typeof(IQReportClass)].Insert(new IQReportClass { ReportClassCode = code, Description = code });
		// Each code gives a row set and a column set of the same code and class. RSPL is of class
		// PL, RSBS is of class BS, and RSALL has no class; all three are GL sets. RSPM is a PM set
		// with no class.
		foreach (var (code, type, cls) in new[] { ("RSPL", "GL", "PL"), ("RSBS", "GL", "BS"), ("RSALL", "GL", null), ("RSPM", "PM", null) })
		{
			var rs = (RMRowSet)g.Caches[typeof(RMRowSet)].Insert(new RMRowSet { RowSetCode = code, Type = type });
			rs.GetExtension<IQRMRowSetExt>().UsrIQReportClassCode = cls;
			var cs = (RMColumnSet)g.Caches[typeof(RMColumnSet)].Insert(new RMColumnSet { ColumnSetCode = code, Type = type });
			cs.GetExtension<IQRMColumnSetExt>().UsrIQReportClassCode = cls;
		}
		g.Persist();
	}

	[Fact]
	public void ReportsOfferSetsOfTheirTypeAndClass()
	{
		var g = PXGraph.CreateInstance<RMReportMaint>();
		var report = g.Report.Insert(new RMReport { ReportCode = "R1" });
		report.GetExtension<IQRMReportExt>().UsrIQReportClassCode = "PL";
		// A PL report is offered GL sets of class PL or of no class, so RSALL and RSPL. RSBS, of
		// class BS, and RSPM, of type PM, are left out.
		Assert.Equal(new[] { "RSALL", "RSPL" }, PXSelectorAttribute.SelectAll<RMReport.rowSetCode>(g.Report.Cache, report).Cast<RMRowSet>().Select(r => r.RowSetCode).OrderBy(c => c));
		Assert.Equal(new[] { "RSALL", "RSPL" }, PXSelectorAttribute.SelectAll<RMReport.columnSetCode>(g.Report.Cache, report).Cast<RMColumnSet>().Select(r => r.ColumnSetCode).OrderBy(c => c));
		var keys = GroupSetTests.Map(("ReportCode", "R1"));
		// The update goes through a key map and a field map, as the UI sends it. RSBS lies outside
		// the selector's choices, so the field stays null and its state carries an error.
		g.Report.Cache.Update(keys, GroupSetTests.Map(("RowSetCode", "RSBS")));
		Assert.Null(report.RowSetCode);
		Assert.NotNull(g.Report.Cache.GetStateExt(report, "RowSetCode").Error);
		// Both codes are among the allowed sets, so both are stored on the report.
		g.Report.Cache.Update(keys, GroupSetTests.Map(("RowSetCode", "RSPL"), ("ColumnSetCode", "RSALL")));
		Assert.Equal(("RSPL", "RSALL"), (report.RowSetCode, report.ColumnSetCode));
		// With the class cleared, all three GL sets are offered: RSPL, RSBS and RSALL. The PM set
		// is still left out, which gives a count of 3.
		report.GetExtension<IQRMReportExt>().UsrIQReportClassCode = null;
		Assert.Equal(3, PXSelectorAttribute.SelectAll<RMReport.rowSetCode>(g.Report.Cache, report).Count);

		var units = PXGraph.CreateInstance<RMUnitSetMaint>();
		var set = units.UnitSet.Insert(new RMUnitSet { UnitSetCode = "U1" });
		// The unit set's class is entered by field name through a UI-style update, not on the
		// extension object.
		units.UnitSet.Cache.Update(GroupSetTests.Map(("UnitSetCode", "U1")), GroupSetTests.Map(("UsrIQReportClassCode", "BS")));
		units.Save.Press();
		// A fresh graph reads from the store only after Save, so this proves that the extension
		// field was persisted.
		Assert.Equal("BS", PXSelect<RMUnitSet>.Select(new PXGraph()).FirstTableItems.Single().GetExtension<IQRMUnitSetExt>().UsrIQReportClassCode);
	}
}

public class DataSourceTextTests
{
	public DataSourceTextTests()
	{
		PXDatabase.Clear();
		var g = new PXGraph();
		// The organization code has a trailing space, and the summary text below shows it without
		// that space ("ORG,").
		g.Caches[typeof(Organization)].Insert(new Organization { OrganizationID = 1, OrganizationCD = "ORG " });
		g.Caches[typeof(Ledger)].Insert(new Ledger { LedgerID = 2, LedgerCD = "ACTUAL" });
		g.Persist();
	}

	[Fact]
	public void SummaryTextExpandListAndFieldsByType()
	{
		var g = ReportStyleTests.Style("ST1", 1);
		var row = g.LevelRows.Select().FirstTableItems.Single();
		var ds = (RMDataSource)g.DataSource.Select(row.DataSourceID);
		var gl = ds.GetExtension<RMDataSourceGL>();
		gl.OrganizationID = 1; gl.LedgerID = 2; gl.StartAccount = "1000"; gl.EndAccount = "2000";
		ds.Expand = "A"; ds.RowDescription = "C";
		g.DataSource.Update(ds);
		// Organization, ledger and start account are joined with ", ". Expand "A" adds "Account"
		// and row description "C" adds "/Code". The end account 2000 does not appear while a start
		// account is set.
		Assert.Equal("ORG, ACTUAL, 1000 Account/Code", g.LevelRows.Cache.GetValueExt(row, "DataSourceIDText"));
		// Fields are changed on the objects without another Update, and the next read still
		// reflects them. So the text is built when it is read, not when it is stored. With no
		// start account, the end account 2000 is shown, and Expand "N" reads "Expand Nothing".
		gl.OrganizationID = null; gl.LedgerID = null; gl.StartAccount = null; ds.Expand = "N";
		Assert.Equal("2000 Expand Nothing", g.LevelRows.Cache.GetValueExt(row, "DataSourceIDText"));
		// With no account left, amount type 5 gives "Ending Balance", Expand "S" gives "Sub" and
		// description "D" gives "Description".
		gl.EndAccount = null; ds.AmountType = 5; ds.Expand = "S"; ds.RowDescription = "D";
		Assert.Equal("Ending Balance Sub/Description", g.LevelRows.Cache.GetValueExt(row, "DataSourceIDText"));

		// The level row is made Current before RowSelected is raised on the data source.
		g.LevelRows.Current = row;
		var dsCache = g.DataSource.Cache;
		Assert.Contains("Hide Class", ((PXStringState)dsCache.GetStateExt(ds, "Expand")).AllowedLabels);
		dsCache.RaiseRowSelected(ds);
		Assert.True(dsCache.GetStateExt(ds, "LedgerID").Visible);
		Assert.False(dsCache.GetStateExt(ds, "StartProject").Visible);
		// Switching the style's type from GL to PM reverses the field visibility: the ledger is
		// hidden and the project range is shown.
		g.ReportStyle.Current.Type = "PM";
		dsCache.RaiseRowSelected(ds);
		Assert.False(dsCache.GetStateExt(ds, "LedgerID").Visible);
		Assert.True(dsCache.GetStateExt(ds, "StartProject").Visible);
	}

	[Fact]
	public void GroupsTakeNoDataSourceUntilOverriddenAndShowTheCurrentOne()
	{
		var gs = GroupSetTests.NewSet("GS1", null);
		var group = GroupSetTests.Add(gs, (IQReportGroup)gs.Folders.Select(), "Income");
		// A new group starts without a data source; it gets one only through the addDataSource
		// action.
		Assert.Null(group.DataSourceID);
		gs.addDataSource.Press();
		var ds = (RMDataSource)gs.DataSource.Select();
		Assert.Equal(group.DataSourceID, ds.DataSourceID);
		Assert.Contains("H", ((PXStringState)gs.DataSource.Cache.GetStateExt(ds, "Expand")).AllowedValues);
		// A data source with no values set gives only the separators, " /".
		Assert.Equal(" /", gs.Folders.Cache.GetValueExt(group, "DataSourceIDText"));
	}
}

public class UnitDataSourceTests
{
	[Fact]
	public void UnitsOfAUnitSetAreReadWithTheirDataSourcesBranchRange()
	{
		PXDatabase.Clear();
		var g = new PXGraph();
		var ds = (RMDataSource)g.Caches[typeof(RMDataSource)].Insert(new RMDataSource());
		ds.GetExtension<RMDataSourceGL>().StartBranch = "B1";
		ds.GetExtension<RMDataSourceGL>().EndBranch = "B9";
		// Unit A of set U has the data source and unit B has none. Unit C has the data source but
		// belongs to set V.
		g.Caches[typeof(RMUnit)].Insert(new RMUnit { UnitSetCode = "U", UnitCode = "A", DataSourceID = ds.DataSourceID });
		g.Caches[typeof(RMUnit)].Insert(new RMUnit { UnitSetCode = "U", UnitCode = "B" });
		g.Caches[typeof(RMUnit)].Insert(new RMUnit { UnitSetCode = "V", UnitCode = "C", DataSourceID = ds.DataSourceID });
		g.Persist();
		// Only A comes back: B has no data source to join, and C fails the filter on set "U". The
		// branch range B1 to B9 is read from the data source's GL extension.
		var unit = PXSelect<IQRMUnitDataSource, Where<IQRMUnitDataSource.unitSetCode, Equal<Required<IQRMUnitDataSource.unitSetCode>>>>.Select(new PXGraph(), "U").FirstTableItems.Single();
		Assert.Equal(("A", "B1", "B9"), (unit.UnitCode, unit.StartBranch, unit.EndBranch));
	}
}
