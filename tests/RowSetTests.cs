/*
 * Tests generating report rows for a row set from a report style and a group set. The Style,
 * GroupSet and RowSet helpers build shared fixtures: a three-level style with caption, data, total
 * and subtotal rows, a group set with classes, formulas, base rows and a data source, and an
 * unsaved row set linked to it. The tests check generated codes, formulas, links and data sources,
 * how regeneration treats kept, dropped and manual rows, the rules on choosing a set, style and
 * class, the override data source, and how edits on the style and group set screens reach saved
 * row sets.
 */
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
			// The blank row created with each level becomes the caption A; SuppressEmpty is set on
			// the total rows only.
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
		// Net follows Expenses at the top level and Operating is Expenses' child.
		var operating = GroupSetTests.Add(g, expenses, "Operating");
		GroupSetTests.Tick(g, income, "SALES");
		GroupSetTests.Tick(g, income, "SERVICES");
		GroupSetTests.Tick(g, operating, "COGS");
		GroupSetTests.Tick(g, operating, "WAGES");
		// WAGES asks for a subtotal based on {SALES}, a class in braces, while Operating's base
		// row [Income] names a group in brackets.
		g.GroupClassesUI.Cache.Update(GroupSetTests.Map(("AccountClassID", "WAGES")), GroupSetTests.Map(("Subtotal", true), ("BaseRowCode", "{SALES}")));
		net.Formula = "=[Income]-[Expenses]";
		net.Subtotal = "Net Income";
		g.Folders.Update(net);
		operating.BaseRowCode = "[Income]";
		g.Folders.Update(operating);
		// Expand A and account group AG1 on Operating's data source are later found on the class
		// rows generated under Operating.
		g.Folders.Current = operating;
		g.addDataSource.Press();
		var ds = (RMDataSource)g.DataSource.Select(operating.DataSourceID);
		ds.Expand = "A";
		ds.GetExtension<RMDataSourcePM>().StartAccountGroup = "AG1";
		g.DataSource.Update(ds);
		g.Save.Press();
		return g;
	}

	internal static RMRowSetMaint RowSet()
	{
		var g = PXGraph.CreateInstance<RMRowSetMaint>();
		var rs = g.RowSet.Insert(new RMRowSet { RowSetCode = "RS1", Description = "Rows" });
		// The row set is not saved here; callers save it when they need it stored.
		rs.GetExtension<IQRMRowSetExt>().UsrIQReportGroupSetCode = "GS1";
		g.RowSet.Update(rs);
		return g;
	}

	internal static RMRowSetMaint Open()
	{
		var g = PXGraph.CreateInstance<RMRowSetMaint>();
		g.RowSet.Current = RMRowSet.PK.Find(g, "RS1");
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
		// In the expected codes Income's rows start 01, Expenses' 02 with Operating at 0201, and
		// Net's 03; the class position follows (010100 SALES, 010200 SERVICES) and the last letter
		// is the style row code. Group totals use 98, e.g. 019800T for Income, and Net's subtotal
		// is 039900S.
		Assert.Equal(new[] { "010000A", "010100A", "010100D", "010100T", "010200A", "010200D", "010200T", "019800T", "020098A", "020100A", "020101A",
			"020101D", "020101T", "020102A", "020102D", "020102T", "020198T", "029898T", "039900S" }, rows.Select(r => r.RowCode));
		RMRow Code(string code) => rows.Single(r => r.RowCode == code);
		// Class totals are captioned Total plus the class description, and uppercasing COGS's
		// description above makes its whole caption uppercase.
		Assert.Equal("Total Sales", Code("010100T").Description);
		Assert.Equal("TOTAL COST OF GOODS", Code("020101T").Description);
		// Income's total sums its class data rows after a leading 0, a class total refers to its
		// data row, and Net's =[Income]-[Expenses] becomes the difference of the two group totals.
		Assert.Equal("=0+@010100D+@010200D", Code("019800T").Formula);
		Assert.Equal("=@010100D", Code("010100T").Formula);
		Assert.Equal("=@019800T-@029898T", Code("039900S").Formula);
		Assert.Equal("Net Income", Code("039900S").Description);
		// {SALES} on WAGES resolves to SALES's data row 010100D and [Income] on Operating to
		// Income's total 019800T. Captions link to their totals, and every link names a generated
		// row.
		Assert.Equal("010100D", Code("020102T").BaseRowCode);
		Assert.Equal("019800T", Code("020198T").BaseRowCode);
		Assert.Equal("010100T", Code("010100A").LinkedRowCode);
		Assert.Equal("019800T", Code("010000A").LinkedRowCode);
		Assert.Equal("020198T", Code("020100A").LinkedRowCode);
		Assert.Null(Code("039900S").LinkedRowCode);
		Assert.All(rows.Where(r => r.LinkedRowCode != null), r => Code(r.LinkedRowCode));
		// Only the four class data rows get an account class, and COGS's row carries Operating's
		// Expand A and AG1.
		Assert.Equal(new[] { "010100D", "010200D", "020101D", "020102D" }, rows.Where(r => Source(g, r).GetExtension<RMDataSourceGL>().AccountClassID != null).Select(r => r.RowCode));
		Assert.Equal("SALES", Source(g, Code("010100D")).GetExtension<RMDataSourceGL>().AccountClassID);
		Assert.Equal("A", Source(g, Code("020101D")).Expand);
		Assert.Equal("AG1", Source(g, Code("020101D")).GetExtension<RMDataSourcePM>().StartAccountGroup);
		// Each generated row has its own style ID, none equal to a template's, and none is marked
		// manual; saving stores all 19.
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

	static RMRowSetMaint Open() => RowSetTests.Open();

	[Fact]
	public void RegenerationKeepsUpdatesDeletesAndRemapsManualRows()
	{
		var gs = RowSetTests.GroupSet();
		var g = RowSetTests.RowSet();
		g.Save.Press();
		g = Open();
		var caption = RowSetTests.Rows(g).Single(r => r.RowCode == "010000A");
		// Rows added by hand are marked manual: X uses SERVICES's data row, Y subtracts SERVICES's
		// data row from SALES's, and 000000C is a plain caption.
		var manual = g.Rows.Insert(new RMRow { RowCode = "010200X", Formula = "=@010200D*2" });
		Assert.True(manual.GetExtension<IQRMRowExt>().UsrIQManual);
		g.Rows.Insert(new RMRow { RowCode = "010100Y", Formula = "=@010100D-@010200D" });
		g.Rows.Insert(new RMRow { RowCode = "000000C", Description = "Caption" });
		g.Save.Press();

		// Moving SERVICES above SALES and unticking WAGES, then saving the set, regenerates the
		// saved row set.
		gs.ReportGroupSet.Cache.RaiseRowSelected(gs.ReportGroupSet.Current);
		gs.Folders.Current = gs.Folders.Select(0).FirstTableItems.First();
		gs.GroupClassesUI.Current = gs.GroupClassesUI.Select().FirstTableItems.Single(c => c.AccountClassID == "SERVICES");
		gs.ClassUp.Press();
		var expenses = gs.Folders.Select(0).FirstTableItems.Single(f => f.Description == "Expenses");
		GroupSetTests.Tick(gs, gs.Folders.Select(expenses.GroupID).FirstTableItems.Single(), "WAGES", false);
		gs.Save.Press();

		g = Open();
		var rows = RowSetTests.Rows(g);
		// The two class rows swap codes and WAGES's rows are dropped. Manual rows follow their
		// classes: 010200X becomes 010100X with =@010100D*2 and Y's references swap, while 000000C
		// stays. The caption keeps its style ID, so it was updated in place.
		Assert.Equal("Services", rows.Single(r => r.RowCode == "010100D").Description);
		Assert.Equal("Sales", rows.Single(r => r.RowCode == "010200D").Description);
		Assert.DoesNotContain(rows, r => r.RowCode.StartsWith("020102"));
		var remapped = rows.Where(r => r.GetExtension<IQRMRowExt>().UsrIQManual == true).ToList();
		Assert.Equal(new[] { "000000C", "010100X", "010200Y" }, remapped.Select(r => r.RowCode));
		Assert.Equal(new[] { null, "=@010100D*2", "=@010200D-@010100D" }, remapped.Select(r => r.Formula));
		Assert.Equal(caption.StyleID, rows.Single(r => r.RowCode == "010000A").StyleID);
	}

	[Fact]
	public void UnknownFormulaGroupsAndBaseRowsAreRefused()
	{
		var gs = RowSetTests.GroupSet();
		var g = RowSetTests.RowSet();
		var ext = g.GetExtension<IQRMRowSetMaintExt>();
		var expenses = gs.Folders.Select(0).FirstTableItems.Single(f => f.Description == "Expenses");
		// Renaming Expenses leaves Net's formula pointing at a missing group, so generation throws
		// with that name; the name is then restored.
		gs.Folders.Cache.Update(GroupSetTests.Map(("ReportGroupSetCode", "GS1"), ("GroupID", expenses.GroupID)), GroupSetTests.Map(("Description", "Costs")));
		gs.Save.Press();
		Assert.Equal("No such Report Group defined in the Group Set for Formula: Expenses", Assert.Throws<PXException>(() => ext.GenerateRows()).Message);
		gs.Folders.Cache.Update(GroupSetTests.Map(("ReportGroupSetCode", "GS1"), ("GroupID", expenses.GroupID)), GroupSetTests.Map(("Description", "Expenses")));
		var operating = gs.Folders.Select(expenses.GroupID).FirstTableItems.Single();
		// An unknown group as base row and then an unknown class as base row are each refused with
		// their own message.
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
		// The row set's own data source offers H, Hide Class, for Expand. Saved with H, the four
		// class rows get PrintControl 1, no generated source keeps H and the class rows use N.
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

public class RowSetRuleTests
{
	public RowSetRuleTests() { PXDatabase.Clear(); Data.Accounts(); RowSetTests.Style(); }

	static Dictionary<string, object> Key => GroupSetTests.Map(("RowSetCode", "RS1"));
	static IQRMRowSetExt Ext(RMRowSetMaint g) => g.RowSet.Current.GetExtension<IQRMRowSetExt>();

	[Fact]
	public void ChoosingAGroupSetAsksAndFillsStyleAndClass()
	{
		RowSetTests.GroupSet();
		var gs = GroupSetTests.NewSet("GS2", "ST1", "PL");
		gs.Save.Press();
		var g = PXGraph.CreateInstance<RMRowSetMaint>();
		g.RowSet.Insert(new RMRowSet { RowSetCode = "RS1" });
		// Choosing a group set raises a dialog: No leaves the field empty, Yes takes the set and
		// fills style and class from it.
		Assert.Throws<PXDialogRequiredException>(() => g.RowSet.Cache.Update(Key, GroupSetTests.Map(("UsrIQReportGroupSetCode", "GS2"))));
		g.RowSet.View.Answer = WebDialogResult.No;
		g.RowSet.Cache.Update(Key, GroupSetTests.Map(("UsrIQReportGroupSetCode", "GS2")));
		Assert.Null(Ext(g).UsrIQReportGroupSetCode);
		g.RowSet.View.Answer = WebDialogResult.Yes;
		g.RowSet.Cache.Update(Key, GroupSetTests.Map(("UsrIQReportGroupSetCode", "GS2")));
		Assert.Equal("GS2", Ext(g).UsrIQReportGroupSetCode);
		Assert.Equal("ST1", Ext(g).UsrIQReportStyleCode);
		Assert.Equal("PL", Ext(g).UsrIQReportClassCode);

		var classes = new PXGraph();
		classes.Caches[typeof(IQReportClass)].Insert(new IQReportClass { ReportClassCode = "BS", Description = "Balance" });
		classes.Persist();
		// A report class other than the set's is refused with an error and the field is cleared.
		g.RowSet.Cache.Update(Key, GroupSetTests.Map(("UsrIQReportClassCode", "BS")));
		Assert.Equal("Selected Group Set has a different Report Class!", g.RowSet.Cache.GetStateExt(g.RowSet.Current, "UsrIQReportClassCode").Error);
		Assert.Null(Ext(g).UsrIQReportClassCode);
	}

	[Fact]
	public void SetAndStyleGoTogether()
	{
		var g = PXGraph.CreateInstance<RMRowSetMaint>();
		var rs = g.RowSet.Insert(new RMRowSet { RowSetCode = "RS1" });
		rs.GetExtension<IQRMRowSetExt>().UsrIQReportStyleCode = "ST1";
		g.RowSet.Update(rs);
		// A style without a group set fails the save and RS1 is not stored.
		Assert.Equal("You cannot select a Report Group Set or a Report Style without selecting the other.", Assert.Throws<PXException>(() => g.Save.Press()).Message);
		Assert.Null(RMRowSet.PK.Find(PXGraph.CreateInstance<RMRowSetMaint>(), "RS1"));
	}

	[Fact]
	public void OverrideDataSourceWarningsAndRegenerationOnSave()
	{
		RowSetTests.GroupSet();
		var g = RowSetTests.RowSet();
		var ext = g.GetExtension<IQRMRowSetMaintExt>();
		// The remove action is hidden while no override data source exists, and the set field
		// warns that CASH has active accounts but no group.
		g.RowSet.Cache.RaiseRowSelected(g.RowSet.Current);
		Assert.False(ext.IQRemoveDataSource.GetVisible());
		Assert.Equal("Generated Row Set may be incomplete. Selected Report Group Set has unassigned Account Classes with active Accounts: CASH",
			g.RowSet.Cache.GetStateExt(g.RowSet.Current, "UsrIQReportGroupSetCode").Error);
		ext.IQAddDataSource.Press();
		Assert.NotNull(Ext(g).UsrIQDataSourceID);
		g.Save.Press();

		g = PXGraph.CreateInstance<RMRowSetMaint>();
		ext = g.GetExtension<IQRMRowSetMaintExt>();
		g.RowSet.Current = RMRowSet.PK.Find(g, "RS1");
		var ds = ext.IQDataSource.SelectSingle();
		// Saving with Expand H regenerates the rows and marks the four class rows with
		// PrintControl 1.
		ds.Expand = "H";
		ext.IQDataSource.Update(ds);
		g.Save.Press();
		var rows = RowSetTests.Rows(g);
		Assert.Equal(4, rows.Count(r => r.PrintControl == 1));

		var row = rows.First();
		// An unedited generated row has no error on its code; after an edit it gets a
		// warning-level message.
		g.Rows.Cache.RaiseRowSelected(row);
		Assert.Null(g.Rows.Cache.GetStateExt(row, "RowCode").Error);
		row.Description = "Edited";
		g.Rows.Update(row);
		g.Rows.Cache.RaiseRowSelected(row);
		Assert.Equal(PXErrorLevel.Warning, g.Rows.Cache.GetStateExt(row, "RowCode").ErrorLevel);

		// Removing the override clears the ID, deletes its data source on save and regenerates the
		// rows without PrintControl 1.
		int? id = Ext(g).UsrIQDataSourceID;
		ext.IQRemoveDataSource.Press();
		g.Save.Press();
		Assert.Null(RMRowSet.PK.Find(PXGraph.CreateInstance<RMRowSetMaint>(), "RS1").GetExtension<IQRMRowSetExt>().UsrIQDataSourceID);
		Assert.Empty(PXSelect<RMDataSource, Where<RMDataSource.dataSourceID, Equal<Required<RMDataSource.dataSourceID>>>>.Select(g, id));
		Assert.Equal(0, RowSetTests.Rows(g).Count(r => r.PrintControl == 1));
	}

	[Fact]
	public void StyleAndGroupSetScreensRegenerateAndMoveRowSets()
	{
		var gs = RowSetTests.GroupSet();
		RowSetTests.RowSet().Save.Press();

		var st = PXGraph.CreateInstance<IQReportStyleMaint>();
		st.ReportStyle.Current = IQReportStyle.PK.Find(st, "ST1");
		st.Levels.Current = st.Levels.Select().FirstTableItems.Single(l => l.LevelNbr == 1);
		var total = st.LevelRows.Select().FirstTableItems.Single(r => r.RowCode == "T");
		// A height change on level 1's total row reaches Income's generated total in the saved row
		// set.
		total.Height = 30;
		st.LevelRows.Update(total);
		st.Save.Press();
		Assert.Equal(30, RowSetTests.Rows(RowSetTests.Open()).Single(r => r.RowCode == "019800T").Height);

		// Copying the style with UpdateExisting moves the group set and the row set to ST2;
		// setting the group set back to ST1 carries the row set, and copying the group set with
		// UpdateExisting repoints the row set to GS3.
		st.Parameter.Current.NewStyleCode = "ST2";
		st.Parameter.Current.UpdateExisting = true;
		st.Parameter.View.Answer = WebDialogResult.OK;
		st.CopyReportStyle.Press();
		var g = PXGraph.CreateInstance<RMRowSetMaint>();
		Assert.Equal("ST2", IQReportGroupSet.PK.Find(g, "GS1").ReportStyleCode);
		Assert.Equal("ST2", RMRowSet.PK.Find(g, "RS1").GetExtension<IQRMRowSetExt>().UsrIQReportStyleCode);

		gs = PXGraph.CreateInstance<IQReportGroupSetMaint>();
		gs.ReportGroupSet.Current = IQReportGroupSet.PK.Find(gs, "GS1");
		gs.ReportGroupSet.Current.ReportStyleCode = "ST1";
		gs.ReportGroupSet.Update(gs.ReportGroupSet.Current);
		gs.Save.Press();
		Assert.Equal("ST1", RMRowSet.PK.Find(PXGraph.CreateInstance<RMRowSetMaint>(), "RS1").GetExtension<IQRMRowSetExt>().UsrIQReportStyleCode);

		gs.Parameter.Current.NewCode = "GS3";
		gs.Parameter.Current.UpdateExisting = true;
		gs.Parameter.View.Answer = WebDialogResult.OK;
		gs.CopyReportGroupSet.Press();
		Assert.Equal("GS3", RMRowSet.PK.Find(PXGraph.CreateInstance<RMRowSetMaint>(), "RS1").GetExtension<IQRMRowSetExt>().UsrIQReportGroupSetCode);
	}
}
