/*
 * Tests the report class screen graph and, separately, rules of the row set generation extension
 * that need no database. A licence error is shown on the class key while updates are disallowed,
 * yet inserted classes still save; a class used by a report or a row set cannot be deleted; a
 * description is required; and the off-balance flag depends on the class type.
 */
using System.Collections.Generic;
using PX.CS;
using PX.CS.IQFR;
using PX.Data;
using Xunit;

public class ReportClassTests
{
	public ReportClassTests() => PXDatabase.Clear();

	[Fact]
	public void ClassesAreAddedEditedAndDeletedBehindTheLicenceLock()
	{
		var g = PXGraph.CreateInstance<IQReportClassMaint>();
		var pl = g.ReportClasses.Insert(new IQReportClass { ReportClassCode = "PL", Description = "Profit", AllowIncome = true, AllowExpense = true });
		g.ReportClasses.Insert(new IQReportClass { ReportClassCode = "BS", Description = "Balance", AllowAsset = true, AllowLiability = true });
		// The licence error sits on the key with AllowUpdate off and Save disabled, yet pressing
		// Save stores both classes, as the next graph finds them.
		g.ReportClasses.Cache.RaiseRowSelected(pl);
		Assert.True(g.ReportClasses.Cache.GetStateExt(pl, "ReportClassCode").Enabled);
		Assert.Equal("EFR is not Licensed!", g.ReportClasses.Cache.GetStateExt(pl, "ReportClassCode").Error);
		Assert.False(g.ReportClasses.AllowUpdate);
		Assert.False(g.Save.GetEnabled());
		g.Save.Press();

		var g2 = PXGraph.CreateInstance<IQReportClassMaint>();
		var stored = IQReportClass.PK.Find(g2, "PL");
		Assert.True(stored.AllowIncome);
		// Type defaults to GL when not given.
		Assert.Equal("GL", stored.Type);
		g2.ReportClasses.Cache.RaiseRowSelected(stored);
		// A stored class's key is locked, while its description can still change and the class can
		// be deleted.
		Assert.False(g2.ReportClasses.Cache.GetStateExt(stored, "ReportClassCode").Enabled);
		g2.ReportClasses.Cache.Update(GroupSetTests.Map(("ReportClassCode", "PL")), GroupSetTests.Map(("Description", "Profit & Loss")));
		g2.ReportClasses.Delete(IQReportClass.PK.Find(g2, "BS"));
		g2.Save.Press();

		var g3 = PXGraph.CreateInstance<IQReportClassMaint>();
		Assert.Equal("Profit & Loss", IQReportClass.PK.Find(g3, "PL").Description);
		Assert.Null(IQReportClass.PK.Find(g3, "BS"));

		var reports = PXGraph.CreateInstance<RMReportMaint>();
		var report = reports.Report.Insert(new RMReport { ReportCode = "R1", Description = "Report" });
		report.GetExtension<IQRMReportExt>().UsrIQReportClassCode = "PL";
		reports.Save.Press();
		// Report R1 now uses PL through its extension field, so saving the deletion throws and PL
		// stays stored.
		g3.ReportClasses.Delete(IQReportClass.PK.Find(g3, "PL"));
		Assert.Throws<PXException>(() => g3.Save.Press());
		Assert.NotNull(IQReportClass.PK.Find(PXGraph.CreateInstance<IQReportClassMaint>(), "PL"));
	}
}

public class GenerationRuleTests
{
	[Fact]
	public void GenerationRulesThatNeedNoGraph()
	{
		var ext = new IQRMRowSetMaintExt();
		// Asset against liability and expense against income give -, the same type gives +, and a
		// null first type gives +.
		Assert.Equal("-", ext.GetSign("A", "L"));
		Assert.Equal("-", ext.GetSign("E", "I"));
		Assert.Equal("+", ext.GetSign("A", "A"));
		Assert.Equal("+", ext.GetSign(null, "E"));
		// A before N gives 2 and H before S gives 1; a null first argument gives 2 and a null
		// second gives 1. MapExpand turns H into N and keeps A.
		Assert.Equal(2, ext.GetExpandOrder("A", "N"));
		Assert.Equal(1, ext.GetExpandOrder("H", "S"));
		Assert.Equal(2, ext.GetExpandOrder(null, "S"));
		Assert.Equal(1, ext.GetExpandOrder("S", null));
		Assert.Equal(2, ext.GetAmountTypeOrder(1, 5));
		Assert.Equal(1, ext.GetAmountTypeOrder(5, null));
		Assert.Equal("N", IQRMRowSetMaintExt.MapExpand("H"));
		Assert.Equal("A", IQRMRowSetMaintExt.MapExpand("A"));
		// Bracketed names are looked up case-insensitively and replaced by @ plus the row code, so
		// =[income]-[Expenses] becomes =@0100-@0200; a name missing from the map throws.
		var codes = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase) { { "Income", "0100" }, { "Expenses", "0200" } };
		Assert.Equal("=@0100-@0200", ext.MapToRowCode("=[income]-[Expenses]", codes));
		Assert.Throws<PXException>(() => ext.MapToRowCode("=[Other]", codes));
		// These values differ only in Expand and AccountClassID yet compare equal; a different
		// StartBranch makes them unequal. Two nulls are equal, a value is not equal to null.
		var a = new IQRMRowSetMaintExt.IQRMDataSourceValues { Expand = "H", AccountClassID = "X", StartBranch = "B" };
		var b = new IQRMRowSetMaintExt.IQRMDataSourceValues { Expand = "N", AccountClassID = "Y", StartBranch = "B" };
		Assert.True(a == b);
		b.StartBranch = "C";
		Assert.True(a != b);
		Assert.True((IQRMRowSetMaintExt.IQRMDataSourceValues)null == null);
		Assert.False(a == null);
	}
}

public class ReportClassRuleTests
{
	public ReportClassRuleTests() => PXDatabase.Clear();

	[Fact]
	public void DescriptionIsRequiredAndOffBalanceFollowsTheType()
	{
		var g = PXGraph.CreateInstance<IQReportClassMaint>();
		var c = g.ReportClasses.Insert(new IQReportClass { ReportClassCode = "PM1" });
		// Saving a class with no description fails and nothing is stored.
		Assert.Throws<PXRowPersistingException>(() => g.Save.Press());
		Assert.Null(IQReportClass.PK.Find(PXGraph.CreateInstance<IQReportClassMaint>(), "PM1"));

		// AllowOffBalance is editable for type PM but not GL, and switching back to GL clears it.
		Assert.False(g.ReportClasses.Cache.GetStateExt(c, "AllowOffBalance").Enabled);
		c.Type = "PM";
		c = g.ReportClasses.Update(c);
		Assert.True(g.ReportClasses.Cache.GetStateExt(c, "AllowOffBalance").Enabled);
		c.AllowOffBalance = true;
		c = g.ReportClasses.Update(c);
		c.Type = "GL";
		c = g.ReportClasses.Update(c);
		Assert.False(c.AllowOffBalance);
	}

	[Fact]
	public void AClassThatARowSetUsesCannotBeDeleted()
	{
		var g = PXGraph.CreateInstance<IQReportClassMaint>();
		g.ReportClasses.Insert(new IQReportClass { ReportClassCode = "PL", Description = "Profit" });
		g.Save.Press();
		var rows = PXGraph.CreateInstance<RMRowSetMaint>();
		rows.RowSet.Insert(new RMRowSet { RowSetCode = "RS1" }).GetExtension<IQRMRowSetExt>().UsrIQReportClassCode = "PL";
		rows.Save.Press();
		g.ReportClasses.Delete(IQReportClass.PK.Find(g, "PL"));
		Assert.Throws<PXException>(() => g.Save.Press());
	}
}
