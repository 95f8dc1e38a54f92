/*
 * Tests the report style screen graph: a style is made of numbered levels, each holding rows with
 * a code, section and type, and every stored row gets its own data source and style ID. The Style
 * helper, reused by the group set tests, builds and saves a style. The tests cover the level
 * limit, copying, row code rules, section-dependent editing, level and style deletion and reserved
 * codes.
 */
using System.Collections.Generic;
using System.Linq;
using PX.CS;
using PX.CS.IQFR;
using PX.Data;
using Xunit;

public class ReportStyleTests
{
	public ReportStyleTests() => PXDatabase.Clear();

	/// <summary>
	/// Uses the code as description too and pushes the row through Update so the field checks run;
	/// returns the updated row.
	/// </summary>
	internal static IQReportStyleRow Row(IQReportStyleMaint g, IQReportStyleRow row, string code, string section = "11", short type = 0)
	{
		row.RowCode = code; row.Section = section; row.RowType = type; row.Description = code;
		return g.LevelRows.Update(row);
	}

	/// <summary>A saved GL style with levels 1..levels, each with one row "A1" of section 11.</summary>
	internal static IQReportStyleMaint Style(string code, int levels)
	{
		var g = PXGraph.CreateInstance<IQReportStyleMaint>();
		g.ReportStyle.Insert(new IQReportStyle { ReportStyleCode = code, Description = code });
		// Each Levels.Insert makes the new level current with one blank row, which LevelRows then
		// returns alone and which is filled as A1.
		for (int i = 0; i < levels; i++)
		{
			g.Levels.Insert();
			Row(g, g.LevelRows.Select().FirstTableItems.Single(), "A1");
		}
		g.Save.Press();
		return g;
	}

	[Fact]
	public void StyleWithLevelsRowsAndCopy()
	{
		var g = Style("ST1", 3);
		var stored = PXSelect<IQReportStyleRow>.Select(PXGraph.CreateInstance<IQReportStyleMaint>()).FirstTableItems.ToList();
		Assert.Equal(new int?[] { 1, 2, 3 }, stored.Select(r => r.LevelNbr).OrderBy(l => l));
		// Three rows with three distinct data sources and three distinct style IDs, so no row
		// shares either.
		Assert.Equal(3, stored.Select(r => r.DataSourceID).Distinct().Count());
		Assert.Equal(3, stored.Select(r => r.StyleID).Distinct().Count());

		var g2 = PXGraph.CreateInstance<IQReportStyleMaint>();
		g2.ReportStyle.Current = IQReportStyle.PK.Find(g2, "ST1");
		// With three levels RowSelected allows inserting; the new level gets number 4 and a blank
		// row, and after it RowSelected disallows further inserts.
		g2.ReportStyle.Cache.RaiseRowSelected(g2.ReportStyle.Current);
		Assert.True(g2.Levels.AllowInsert);
		Assert.Equal(4, g2.Levels.Insert().LevelNbr);
		Assert.Null(g2.LevelRows.Select().FirstTableItems.Single().RowCode);
		g2.ReportStyle.Cache.RaiseRowSelected(g2.ReportStyle.Current);
		Assert.False(g2.Levels.AllowInsert);

		// ST2 gets three rows numbered 1 to 3, with data sources and style IDs of their own, none
		// shared with ST1.
		g.Parameter.Current.NewStyleCode = "ST2";
		g.Parameter.View.Answer = WebDialogResult.OK;
		g.CopyReportStyle.Press();
		var g3 = PXGraph.CreateInstance<IQReportStyleMaint>();
		var copy = PXSelect<IQReportStyleRow, Where<IQReportStyleRow.reportStyleCode, Equal<Required<IQReportStyleRow.reportStyleCode>>>>.Select(g3, "ST2").FirstTableItems.ToList();
		var original = PXSelect<IQReportStyleRow, Where<IQReportStyleRow.reportStyleCode, Equal<Required<IQReportStyleRow.reportStyleCode>>>>.Select(g3, "ST1").FirstTableItems.ToList();
		Assert.Equal(3, copy.Count);
		Assert.Equal(3, original.Count);
		Assert.Equal(new int?[] { 1, 2, 3 }, copy.Select(r => r.RowNbr).OrderBy(n => n));
		Assert.Empty(copy.Select(r => r.DataSourceID).Intersect(original.Select(r => r.DataSourceID)));
		Assert.Empty(copy.Select(r => r.StyleID).Intersect(original.Select(r => r.StyleID)));

		// A level of the style shown before stays selected when the user moves to another style.
		g3.ReportStyle.Current = IQReportStyle.PK.Find(g3, "ST2");
		g3.Levels.Current = g3.Levels.Select().FirstTableItems.First();
		g3.ReportStyle.Current = IQReportStyle.PK.Find(g3, "ST1");
		Assert.Equal(new[] { "ST1", "ST1", "ST1" }, g3.Levels.Select().FirstTableItems.Select(l => l.ReportStyleCode));
	}
}

public class ReportStyleRuleTests
{
	public ReportStyleRuleTests() => PXDatabase.Clear();

	[Fact]
	public void RowCodesAreUniqueWithinALevelAndRequired()
	{
		var g = ReportStyleTests.Style("ST1", 2);
		// Style leaves the last level current, so LevelRows shows level 2's row.
		var level2 = g.LevelRows.Select().FirstTableItems.Single();
		Assert.Equal(2, level2.LevelNbr);
		var second = g.LevelRows.Insert();
		// A second A1 on the same level is refused: the code stays null with the duplicate error,
		// and saving fails with the code empty. Level 1 then accepts B1.
		g.LevelRows.Cache.Update(GroupSetTests.Map(("ReportStyleCode", "ST1"), ("RowNbr", second.RowNbr)), GroupSetTests.Map(("RowCode", "A1")));
		Assert.Null(second.RowCode);
		Assert.Equal("RowCode A1 already exists for this level.", g.LevelRows.Cache.GetStateExt(second, "RowCode").Error);
		Assert.Throws<PXRowPersistingException>(() => g.Save.Press());
		g.Levels.Current = g.Levels.Select().FirstTableItems.First(l => l.LevelNbr == 1);
		var other = g.LevelRows.Insert();
		g.LevelRows.Cache.Update(GroupSetTests.Map(("ReportStyleCode", "ST1"), ("RowNbr", other.RowNbr)), GroupSetTests.Map(("RowCode", "B1")));
		Assert.Equal("B1", other.RowCode);
	}

	[Fact]
	public void DataSourceIsEditableInTheDataSectionOnly()
	{
		var g = ReportStyleTests.Style("ST1", 1);
		var row = g.LevelRows.Select().FirstTableItems.Single();
		// DataSourceID is editable on the section 11 row and locked once the row becomes a section
		// 98 row of type 3.
		g.LevelRows.Cache.RaiseRowSelected(row);
		Assert.True(g.LevelRows.Cache.GetStateExt(row, "DataSourceID").Enabled);
		row = ReportStyleTests.Row(g, row, "A1", "98", 3);
		g.LevelRows.Cache.RaiseRowSelected(row);
		Assert.False(g.LevelRows.Cache.GetStateExt(row, "DataSourceID").Enabled);
	}

	[Fact]
	public void OnlyTheLastLevelIsDeletedWithItsRowsAndTheStyleWithEverything()
	{
		var g = ReportStyleTests.Style("ST1", 3);
		var levels = g.Levels.Select().FirstTableItems.OrderBy(l => l.LevelNbr).ToList();
		// Deleting a middle level throws; deleting the last one and saving removes its row, and
		// deleting the style removes all its rows.
		var ex = Assert.Throws<PXException>(() => g.Levels.Delete(levels[1]));
		Assert.Equal("Only the last level can be deleted.", ex.Message);
		g.Levels.Delete(levels[2]);
		g.Save.Press();
		var rows = PXSelect<IQReportStyleRow>.Select(PXGraph.CreateInstance<IQReportStyleMaint>()).FirstTableItems.ToList();
		Assert.Equal(new int?[] { 1, 2 }, rows.Select(r => r.LevelNbr).OrderBy(l => l));

		g.Delete.Press();
		var fresh = PXGraph.CreateInstance<IQReportStyleMaint>();
		Assert.Null(IQReportStyle.PK.Find(fresh, "ST1"));
		Assert.Empty(PXSelect<IQReportStyleRow>.Select(fresh));
	}

	[Fact]
	public void ReservedCodesAreRefused()
	{
		var g = PXGraph.CreateInstance<IQReportStyleMaint>();
		// This code is refused on insert.
		Assert.Throws<PXSetPropertyException>(() => g.ReportStyle.Insert(new IQReportStyle { ReportStyleCode = "VELRATO1" }));
	}

	[Fact]
	public void CopiedDataSourcesAreTheCopysOwn()
	{
		var g = ReportStyleTests.Style("ST1", 1);
		g.Parameter.Current.NewStyleCode = "ST2";
		g.Parameter.View.Answer = WebDialogResult.OK;
		g.CopyReportStyle.Press();
		var g2 = PXGraph.CreateInstance<IQReportStyleMaint>();
		// Changing Expand on the copy's data source leaves the original's unset, so the records
		// are separate.
		IQReportStyleRow copy = PXSelect<IQReportStyleRow, Where<IQReportStyleRow.reportStyleCode, Equal<Required<IQReportStyleRow.reportStyleCode>>>>.Select(g2, "ST2");
		var ds = (RMDataSource)g2.DataSource.Select(copy.DataSourceID);
		ds.Expand = "A";
		g2.DataSource.Update(ds);
		g2.Save.Press();
		IQReportStyleRow original = PXSelect<IQReportStyleRow, Where<IQReportStyleRow.reportStyleCode, Equal<Required<IQReportStyleRow.reportStyleCode>>>>.Select(g2, "ST1");
		Assert.Null(((RMDataSource)PXGraph.CreateInstance<IQReportStyleMaint>().DataSource.Select(original.DataSourceID)).Expand);
	}
}
