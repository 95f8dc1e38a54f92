using System.Collections.Generic;
using System.Linq;
using PX.CS;
using PX.CS.IQFR;
using PX.Data;
using Xunit;
using Xunit.Abstractions;

public class RowSetTests
{
	readonly ITestOutputHelper output;
	public RowSetTests(ITestOutputHelper output) { this.output = output; PXDatabase.Clear(); Data.Accounts(); }

	/// <summary>Style ST1: levels 1-3, each with a caption (00), a GL row (11), a total (98) and a subtotal (99).</summary>
	internal static void Style()
	{
		var g = PXGraph.CreateInstance<IQReportStyleMaint>();
		g.ReportStyle.Insert(new IQReportStyle { ReportStyleCode = "ST1", Description = "Style" });
		for (int i = 1; i <= 3; i++)
		{
			g.Levels.Insert();
			ReportStyleTests.Row(g, g.LevelRows.Select().FirstTableItems.Single(), "A", "00", 1);
			ReportStyleTests.Row(g, g.LevelRows.Insert(), "D", "11", 0);
			var total = ReportStyleTests.Row(g, g.LevelRows.Insert(), "T", "98", 3);
			total.SuppressEmpty = true;
			g.LevelRows.Update(total);
			ReportStyleTests.Row(g, g.LevelRows.Insert(), "S", "99", 33);
		}
		g.Save.Press();
	}

	/// <summary>Group set GS1: Income (SALES, SERVICES), Expenses > Operating (COGS, WAGES), Net = [Income]-[Expenses].</summary>
	internal static IQReportGroupSetMaint GroupSet()
	{
		var g = GroupSetTests.NewSet("GS1", "ST1");
		var root = (IQReportGroup)g.Folders.Select();
		var income = GroupSetTests.Add(g, root, "Income");
		var expenses = GroupSetTests.Add(g, income, "Expenses", next: true);
		var net = GroupSetTests.Add(g, expenses, "Net", next: true);
		var operating = GroupSetTests.Add(g, expenses, "Operating");
		GroupSetTests.Tick(g, income, "SALES");
		GroupSetTests.Tick(g, income, "SERVICES");
		GroupSetTests.Tick(g, operating, "COGS");
		GroupSetTests.Tick(g, operating, "WAGES");
		g.GroupClassesUI.Cache.Update(GroupSetTests.Map(("AccountClassID", "WAGES")), GroupSetTests.Map(("Subtotal", true), ("BaseRowCode", "{SALES}")));
		net.Formula = "=[Income]-[Expenses]";
		net.Subtotal = "Net Income";
		g.Folders.Update(net);
		operating.BaseRowCode = "[Income]";
		g.Folders.Update(operating);
		g.Folders.Current = operating;
		g.addDataSource.Press();
		var ds = (RMDataSource)g.DataSource.Select(operating.DataSourceID);
		ds.Expand = "A";
		g.DataSource.Update(ds);
		g.Save.Press();
		return g;
	}

	internal static RMRowSetMaint RowSet()
	{
		var g = PXGraph.CreateInstance<RMRowSetMaint>();
		var rs = g.RowSet.Insert(new RMRowSet { RowSetCode = "RS1", Description = "Rows" });
		rs.GetExtension<IQRMRowSetExt>().UsrIQReportGroupSetCode = "GS1";
		g.RowSet.Update(rs);
		return g;
	}

	internal static List<RMRow> Rows(RMRowSetMaint g) => g.Rows.Select().FirstTableItems.OrderBy(r => r.RowCode).ToList();
	internal static RMDataSource Source(RMRowSetMaint g, RMRow r) => g.GetExtension<IQRMRowSetMaintExt>().IQDataSource.Select(r.DataSourceID);

	[Fact]
	public void GenerateRowsFromStyleAndGroupSet()
	{
		Style();
		var classes = new PXGraph();
		foreach (var c in PXSelect<PX.Objects.GL.AccountClass>.Select(classes).FirstTableItems.Where(c => c.AccountClassID == "COGS" || c.AccountClassID == "WAGES"))
		{
			c.Descr = c.Descr.ToUpper();
			classes.Caches[typeof(PX.Objects.GL.AccountClass)].Update(c);
		}
		classes.Persist();
		GroupSet();
		var g = RowSet();
		g.GetExtension<IQRMRowSetMaintExt>().IQUpdateRows.Press();
		var rows = Rows(g);
		Assert.Equal(new[] { "010000A", "010100A", "010100D", "010100T", "010200A", "010200D", "010200T", "019800T", "020098A", "020100A", "020101A",
			"020101D", "020101T", "020102A", "020102D", "020102T", "020198T", "029898T", "039900S" }, rows.Select(r => r.RowCode));
		RMRow Code(string code) => rows.Single(r => r.RowCode == code);
		Assert.Equal("Total Sales", Code("010100T").Description);
		Assert.Equal("TOTAL COST OF GOODS", Code("020101T").Description);
		Assert.Equal("=0+@010100D+@010200D", Code("019800T").Formula);
		Assert.Equal("=@010100D", Code("010100T").Formula);
		Assert.Equal("=@019800T-@029898T", Code("039900S").Formula);
		Assert.Equal("Net Income", Code("039900S").Description);
		Assert.Equal("010100D", Code("020102T").BaseRowCode);
		Assert.Equal("019800T", Code("020198T").BaseRowCode);
		Assert.Equal("010100T", Code("010100A").LinkedRowCode);
		Assert.Equal(new[] { "010100D", "010200D", "020101D", "020102D" }, rows.Where(r => Source(g, r).GetExtension<RMDataSourceGL>().AccountClassID != null).Select(r => r.RowCode));
		Assert.Equal("SALES", Source(g, Code("010100D")).GetExtension<RMDataSourceGL>().AccountClassID);
		Assert.Equal("A", Source(g, Code("020101D")).Expand);
		var templates = PXSelect<IQReportStyleRow>.Select(g).FirstTableItems.Select(r => r.StyleID).ToList();
		Assert.Equal(rows.Count, rows.Select(r => r.StyleID).Distinct().Count());
		Assert.Empty(rows.Select(r => r.StyleID).Intersect(templates));
		Assert.All(rows, r => Assert.False(r.GetExtension<IQRMRowExt>().UsrIQManual));
		g.Save.Press();
		Assert.Equal(19, PXSelect<RMRow>.Select(PXGraph.CreateInstance<RMRowSetMaint>()).Count);
	}
}

public class RowSetGenerationRuleTests
{
	public RowSetGenerationRuleTests() { PXDatabase.Clear(); Data.Accounts(); RowSetTests.Style(); }

	static RMRowSetMaint Open()
	{
		var g = PXGraph.CreateInstance<RMRowSetMaint>();
		g.RowSet.Current = RMRowSet.PK.Find(g, "RS1");
		return g;
	}

	[Fact]
	public void RegenerationKeepsUpdatesDeletesAndRemapsManualRows()
	{
		var gs = RowSetTests.GroupSet();
		var g = RowSetTests.RowSet();
		g.Save.Press();
		g = Open();
		var caption = RowSetTests.Rows(g).Single(r => r.RowCode == "010000A");
		var manual = g.Rows.Insert(new RMRow { RowCode = "010200X", Formula = "=@010200D*2" });
		Assert.True(manual.GetExtension<IQRMRowExt>().UsrIQManual);
		g.Save.Press();

		gs.ReportGroupSet.Cache.RaiseRowSelected(gs.ReportGroupSet.Current);
		gs.Folders.Current = gs.Folders.Select(0).FirstTableItems.First();
		gs.GroupClassesUI.Current = gs.GroupClassesUI.Select().FirstTableItems.Single(c => c.AccountClassID == "SERVICES");
		gs.ClassUp.Press();
		var expenses = gs.Folders.Select(0).FirstTableItems.Single(f => f.Description == "Expenses");
		GroupSetTests.Tick(gs, gs.Folders.Select(expenses.GroupID).FirstTableItems.Single(), "WAGES", false);
		gs.Save.Press();

		g = Open();
		var rows = RowSetTests.Rows(g);
		Assert.Equal("Services", rows.Single(r => r.RowCode == "010100D").Description);
		Assert.Equal("Sales", rows.Single(r => r.RowCode == "010200D").Description);
		Assert.DoesNotContain(rows, r => r.RowCode.StartsWith("020102"));
		var remapped = rows.Single(r => r.GetExtension<IQRMRowExt>().UsrIQManual == true);
		Assert.Equal("010100X", remapped.RowCode);
		Assert.Equal("=@010100D*2", remapped.Formula);
		Assert.Equal(caption.StyleID, rows.Single(r => r.RowCode == "010000A").StyleID);
	}

	[Fact]
	public void UnknownFormulaGroupsAndBaseRowsAreRefused()
	{
		var gs = RowSetTests.GroupSet();
		var g = RowSetTests.RowSet();
		var ext = g.GetExtension<IQRMRowSetMaintExt>();
		var expenses = gs.Folders.Select(0).FirstTableItems.Single(f => f.Description == "Expenses");
		gs.Folders.Cache.Update(GroupSetTests.Map(("ReportGroupSetCode", "GS1"), ("GroupID", expenses.GroupID)), GroupSetTests.Map(("Description", "Costs")));
		gs.Save.Press();
		Assert.Equal("No such Report Group defined in the Group Set for Formula: Expenses", Assert.Throws<PXException>(() => ext.GenerateRows()).Message);
		gs.Folders.Cache.Update(GroupSetTests.Map(("ReportGroupSetCode", "GS1"), ("GroupID", expenses.GroupID)), GroupSetTests.Map(("Description", "Expenses")));
		var operating = gs.Folders.Select(expenses.GroupID).FirstTableItems.Single();
		operating.BaseRowCode = "[Nothing]";
		gs.Folders.Update(operating);
		gs.Save.Press();
		Assert.Equal("No such Group Set for Base Row: [Nothing]", Assert.Throws<PXException>(() => RowSetTests.RowSet().GetExtension<IQRMRowSetMaintExt>().GenerateRows()).Message);
		gs.GroupClassesUI.Cache.Update(GroupSetTests.Map(("AccountClassID", "WAGES")), GroupSetTests.Map(("BaseRowCode", "{NOCLASS}")));
		operating.BaseRowCode = null;
		gs.Folders.Update(operating);
		gs.Save.Press();
		Assert.Equal("No such Account Class for Base Row: {NOCLASS}", Assert.Throws<PXException>(() => RowSetTests.RowSet().GetExtension<IQRMRowSetMaintExt>().GenerateRows()).Message);
	}

	[Fact]
	public void HideClassOnTheOverrideDataSource()
	{
		RowSetTests.GroupSet();
		var g = RowSetTests.RowSet();
		var ext = g.GetExtension<IQRMRowSetMaintExt>();
		ext.IQAddDataSource.Press();
		var ds = ext.IQDataSource.SelectSingle();
		g.Caches[typeof(RMDataSource)].RaiseRowSelected(ds);
		var state = (PXStringState)g.Caches[typeof(RMDataSource)].GetStateExt(ds, "Expand");
		Assert.Contains("H", state.AllowedValues);
		Assert.Contains("Hide Class", state.AllowedLabels);
		ds.Expand = "H";
		ext.IQDataSource.Update(ds);
		g.Save.Press();
		var rows = RowSetTests.Rows(Open());
		var classRows = rows.Where(r => RowSetTests.Source(g, r).GetExtension<RMDataSourceGL>().AccountClassID != null).ToList();
		Assert.Equal(4, classRows.Count);
		Assert.All(classRows, r => Assert.Equal((short)1, r.PrintControl));
		Assert.All(rows, r => Assert.NotEqual("H", RowSetTests.Source(g, r).Expand));
		Assert.Equal("N", RowSetTests.Source(g, classRows[0]).Expand);
	}
}
