/*
 * Tests the report setup graph against a cleared database, covering product activation, importing
 * preset records and the rules that tick presets in the import list. Each test class clears
 * PXDatabase in its constructor. PresetTests first seeds account classes, accounts and a site map
 * entry, then imports through a helper that replays the confirm-then-press sequence. Results are
 * read back through new graphs, so the assertions see only what was persisted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PX.CS;
using PX.CS.IQFR;
using PX.Data;
using PX.Objects.GL;
using PX.SM;
using Xunit;
using Xunit.Abstractions;

public class ActivationTests
{
	/// <summary>
	/// xUnit creates a new instance for every test, so this clear runs before each test.
	/// </summary>
	public ActivationTests() => PXDatabase.Clear();

	[Fact]
	public void ActivationIsRefusedAndTheProductStaysUnlicensed()
	{
		var g = PXGraph.CreateInstance<IQReportSetupMaint>();
		var row = g.Activation.Insert();
		Assert.Equal("EFR is not Licensed!", g.Activation.Cache.GetValueExt<IQReportActivation.activationStatus>(row));
		Assert.Equal(PXErrorLevel.Warning, g.Activation.Cache.GetStateExt(row, "ActivationStatus").ErrorLevel);
		// The code is the Base64 of a date one year ahead in yyyyMMdd form followed by
		// "localhost". The test expects it to be refused both through the action and when stored
		// directly.
		var code = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(DateTime.Today.AddYears(1).ToString("yyyyMMdd") + "localhost"));
		g.Parameter.Current.ActivationCode = code;
		// Pre-answering the prompt lets the press reach code validation instead of stopping at the
		// dialog.
		g.Parameter.View.Answer = WebDialogResult.OK;
		Assert.Equal("Activation code is invalid!", Assert.Throws<PXException>(() => g.ActivateProduct.Press()).Message);

		// Writing the code straight onto the row bypasses the action. ProductLicensed must still
		// return false, with or without the code passed in.
		row.ActivationString = code;
		row.ValidToDate = DateTime.Today.AddYears(1);
		g.Activation.Update(row);
		g.Save.Press();
		Assert.False(IQReportSetupMaint.ProductLicensed());
		Assert.False(IQReportSetupMaint.ProductLicensed(code));
	}
}

public class PresetTests
{
	public PresetTests() => PXDatabase.Clear();

	static void HostData()
	{
		var g = new PXGraph();
		// The account class types are I, E and A. The later assertions expect INCOME and COGS
		// under IQPLEB and CASH under IQBSLE.
		foreach (var (id, type) in new[] { ("INCOME", "I"), ("COGS", "E"), ("CASH", "A") })
		{
			g.Caches[typeof(AccountClass)].Insert(new AccountClass { AccountClassID = id, Descr = id, Type = type });
			g.Caches[typeof(Account)].Insert(new Account { AccountID = id.Length, AccountClassID = id });
		}
		// The import grants roles against this screen ID. The test expects five RolesInGraph rows
		// for it.
		g.Caches[typeof(SiteMap)].Insert(new SiteMap { ScreenID = "RM000001", Url = "~/Frames/RmLauncher.aspx?ID=IQPLDT" });
		g.Persist();
	}

	/// <summary>
	/// Querying through a new graph reflects persisted data rather than the caller's caches.
	/// </summary>
	static List<T> All<T>() where T : class, IBqlTable, new() => PXSelect<T>.Select(new PXGraph()).FirstTableItems.ToList();

	/// <summary>Import Data as the UI presses it: the prompt, then the answer pressing the action again.</summary>
	static PXRedirectRequiredException Import(IQReportSetupMaint g)
	{
		// The first press must raise a dialog. After the answer is set, the second press must end
		// in a redirect, which is returned.
		Assert.Throws<PXDialogRequiredException>(() => g.ImportPresets.Press());
		g.Activation.View.Answer = WebDialogResult.OK;
		return Assert.Throws<PXRedirectRequiredException>(() => g.ImportPresets.Press());
	}

	[Fact]
	public void ImportPresetsAndOpenTheGroupSetScreen()
	{
		HostData();
		var g = PXGraph.CreateInstance<IQReportSetupMaint>();
		var list = g.ImportList.Select().FirstTableItems.ToList();
		Assert.Equal(18, list.Count);
		Assert.All(list, p => Assert.True(p.Selected));
		// The sort orders form groups of 3, 1, 3, 5, 1 and 5, for 18 presets in all.
		Assert.Equal(new[] { 1, 1, 1, 2, 3, 3, 3, 4, 4, 4, 4, 4, 5, 6, 6, 6, 6, 6 }, list.Select(p => p.SortOrder.Value));
		var redirect = Import(g);
		Assert.Equal("IQPLEB", ((IQReportGroupSetMaint)redirect.Graph).ReportGroupSet.Current.ReportGroupSetCode);

		Assert.Equal(3, All<IQReportClass>().Count);
		Assert.Equal(12, All<IQReportStyleRow>().Count);
		Assert.Equal(new[] { "COGS", "INCOME" }, All<IQReportGroupClass>().Where(c => c.ReportGroupSetCode == "IQPLEB").Select(c => c.AccountClassID).OrderBy(c => c));
		Assert.Equal(new[] { "CASH" }, All<IQReportGroupClass>().Where(c => c.ReportGroupSetCode == "IQBSLE").Select(c => c.AccountClassID));
		Assert.Equal(5, All<RMRowSet>().Count);
		Assert.All(All<RMRowSet>(), r => Assert.Equal("IQ0001", r.GetExtension<IQRMRowSetExt>().UsrIQReportStyleCode));
		Assert.Equal(5, All<RMRowSet>().Select(r => r.RowSetCode).Intersect(All<RMRow>().Select(r => r.RowSetCode)).Count());
		Assert.Single(All<RMColumnSet>());
		Assert.Equal("IQPL", All<RMReport>().Single(r => r.ReportCode == "IQPLDT").GetExtension<IQRMReportExt>().UsrIQReportClassCode);
		Assert.Equal(5, All<RolesInGraph>().Count(r => r.ScreenID == "RM000001"));
		// The row count is kept so the check after the second import can show that rows were not
		// duplicated.
		int rows = All<RMRow>().Count;

		var again = PXGraph.CreateInstance<IQReportSetupMaint>();
		// Once the presets exist, none is ticked by default and the level stays Detail. Turning on
		// UpdateExisting ticks them all.
		Assert.All(again.ImportList.Select().FirstTableItems, p => Assert.False(p.Selected));
		Assert.Equal(IQReportSetupMaint.IQLevel.Detail, again.ImportFilter.Current.Level);
		again.ImportFilter.Current.UpdateExisting = true;
		again.ImportFilter.Update(again.ImportFilter.Current);
		Assert.All(again.ImportList.Select().FirstTableItems, p => Assert.True(p.Selected));
		Import(again);
		Assert.Equal(rows, All<RMRow>().Count);
		Assert.Equal(12, All<IQReportStyleRow>().Count);
		Assert.Equal(5, All<RolesInGraph>().Count(r => r.ScreenID == "RM000001"));
	}
}

public class PresetRuleTests
{
	public PresetRuleTests() => PXDatabase.Clear();

	/// <summary>
	/// Takes characters 2 to 4 of the table name plus the record code. For example, "RMReport" and
	/// "IQReportClass" both give "Rep", "RMRowSet" gives "Row" and "RMColumnSet" gives "Col".
	/// </summary>
	static string Ticked(IQReportSetupMaint g) => string.Join(" ", g.ImportList.Select().FirstTableItems.Where(p => p.Selected == true).Select(p => p.TableName.Substring(2, 3) + ":" + p.RecordCode));

	[Fact]
	public void TicksFollowTheLevelAndCascade()
	{
		var g = PXGraph.CreateInstance<IQReportSetupMaint>();
		g.ImportFilter.Current.Level = IQReportSetupMaint.IQLevel.Summary;
		g.ImportFilter.Update(g.ImportFilter.Current);
		Assert.Equal("Rep:IQBS Rep:IQCF Rep:IQPL Rep:IQ0001 Rep:IQBSLE Rep:IQCF Rep:IQPLEB Row:IQBSSM Row:IQCFSM Row:IQPLSM Col:IQCOLS Rep:IQBSSM Rep:IQCFSM Rep:IQPLSM", Ticked(g));
		// Toggling twice first ticks every preset, then clears them all.
		g.ToggleSelect.Press();
		Assert.All(g.ImportList.Select().FirstTableItems, p => Assert.True(p.Selected));
		g.ToggleSelect.Press();
		Assert.Equal("", Ticked(g));
		// Ticking one detail report must also tick its report class, style, group set, row set and
		// column set.
		g.ImportList.Cache.Update(GroupSetTests.Map(("TableName", "RMReport"), ("RecordCode", "IQPLDT")), GroupSetTests.Map(("Selected", true)));
		Assert.Equal("Rep:IQPL Rep:IQ0001 Rep:IQPLEB Row:IQPLDT Col:IQCOLS Rep:IQPLDT", Ticked(g));
	}

	[Fact]
	public void DefaultsFollowWhatExists()
	{
		var host = new PXGraph();
		host.Caches[typeof(RMReport)].Insert(new RMReport { ReportCode = "IQPLSM" });
		host.Caches[typeof(IQReportStyle)].Insert(new IQReportStyle { ReportStyleCode = "MINE" });
		var rs = (RMRowSet)host.Caches[typeof(RMRowSet)].Insert(new RMRowSet { RowSetCode = "RS1" });
		rs.GetExtension<IQRMRowSetExt>().UsrIQReportStyleCode = "MINE";
		host.Persist();
		var f = PXGraph.CreateInstance<IQReportSetupMaint>().ImportFilter.Current;
		// The expected defaults are a style already used by a row set and the Summary level,
		// because a summary report already exists.
		Assert.Equal(("MINE", "IQPLEB", "IQBSLE", IQReportSetupMaint.IQLevel.Summary), (f.ReportStyleCode, f.PLGroupSetCode, f.BSGroupSetCode, f.Level));
	}
}
