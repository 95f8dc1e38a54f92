using System.Collections.Generic;
using System.Linq;
using PX.CS;
using PX.CS.IQFR;
using PX.Data;
using Xunit;

public class GroupSetTests
{
	public GroupSetTests() { PXDatabase.Clear(); Data.Accounts(); }

	internal static Dictionary<string, object> Map(params (string, object)[] items) => items.ToDictionary(i => i.Item1, i => i.Item2);

	internal static IQReportGroup Add(IQReportGroupSetMaint g, IQReportGroup under, string name, bool next = false)
	{
		g.Folders.Current = under;
		(next ? g.AddNextGroup : g.AddReportGroup).Press();
		var group = g.Folders.Current;
		group.Description = name;
		return g.Folders.Update(group);
	}

	internal static IQReportGroupSetMaint NewSet(string code, string style, string reportClass = null)
	{
		var g = PXGraph.CreateInstance<IQReportGroupSetMaint>();
		g.ReportGroupSet.Insert(new IQReportGroupSet { ReportGroupSetCode = code, Description = code + " set", ReportStyleCode = style, ReportClassCode = reportClass });
		g.ReportGroupSet.Cache.RaiseRowSelected(g.ReportGroupSet.Current);
		return g;
	}

	internal static void Tick(IQReportGroupSetMaint g, IQReportGroup group, string accountClass, bool value = true)
	{
		g.Folders.Current = group;
		g.GroupClassesUI.Select();
		g.GroupClassesUI.Cache.Update(Map(("AccountClassID", accountClass)), Map(("Selected", value)));
	}

	static List<IQReportGroup> Children(IQReportGroupSetMaint g, int parent)
		=> g.Folders.Select(parent).FirstTableItems.ToList();

	[Fact]
	public void TreeOfGroups()
	{
		ReportStyleTests.Style("ST1", 3);
		var g = NewSet("GS1", "ST1");
		var root = (IQReportGroup)g.Folders.Select();
		Assert.Equal("GS1 set", root.Description);
		Assert.Equal(-1, root.ParentGroupID);
		g.ReportGroupSet.Current.Description = "Renamed";
		g.ReportGroupSet.Update(g.ReportGroupSet.Current);
		Assert.Equal("Renamed", ((IQReportGroup)g.Folders.Select()).Description);

		var income = Add(g, root, "Income");
		var expenses = Add(g, income, "Expenses", next: true);
		var other = Add(g, expenses, "Other", next: true);
		var sub = Add(g, income, "Sub");
		Assert.Equal(new[] { "Income", "Expenses", "Other" }, Children(g, 0).Select(c => c.Description));
		Assert.Equal(2, sub.LevelNbr);
		Assert.Equal("Level 4 is not defined on the selected Report Style, add the level first on the Report Styles screen.",
			Assert.Throws<PXException>(() => g.AddReportGroup.Press()).Message);

		g.Folders.Current = other;
		g.Up.Press();
		Assert.Equal(new[] { "Income", "Other", "Expenses" }, Children(g, 0).Select(c => c.Description));
		g.Down.Press();
		Assert.Equal(new[] { "Income", "Expenses", "Other" }, Children(g, 0).Select(c => c.Description));

		g.Folders.Current = expenses;
		g.SelectedParentFolders.Current.GroupID = income.GroupID;
		g.SelectedParentFolders.View.Answer = WebDialogResult.OK;
		g.MoveReportGroup.Press();
		Assert.Equal(new[] { "Sub", "Expenses" }, Children(g, income.GroupID.Value).Select(c => c.Description));
		Assert.Equal(2, expenses.LevelNbr);
		Assert.Equal(new int?[] { 1, 2 }, Children(g, 0).Select(c => c.SortOrder));

		Tick(g, sub, "SALES");
		g.Folders.Current = income;
		g.DeleteReportGroup.Press();
		Assert.Equal(new[] { "Other" }, Children(g, 0).Select(c => c.Description));
		Assert.Equal(1, Children(g, 0).Single().SortOrder);
		Assert.Null(g.GetGroupClass("SALES"));

		g.Folders.Current = other;
		g.addDataSource.Press();
		Assert.NotNull(other.DataSourceID);
		g.Save.Press();
		var g2 = PXGraph.CreateInstance<IQReportGroupSetMaint>();
		g2.ReportGroupSet.Current = IQReportGroupSet.PK.Find(g2, "GS1");
		var stored = Children(g2, 0).Single();
		Assert.NotNull(PXSelect<RMDataSource, Where<RMDataSource.dataSourceID, Equal<Required<RMDataSource.dataSourceID>>>>.Select(g2, stored.DataSourceID).FirstOrDefault());
		g2.Folders.Current = stored;
		g2.removeDataSource.Press();
		g2.Save.Press();
		Assert.Null(stored.DataSourceID);
		Assert.Empty(PXSelect<RMDataSource, Where<RMDataSource.dataSourceID, Equal<Required<RMDataSource.dataSourceID>>>>.Select(PXGraph.CreateInstance<IQReportGroupSetMaint>(), other.DataSourceID));
	}
}
