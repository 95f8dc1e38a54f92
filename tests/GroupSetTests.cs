/*
 * Exercises the report group set screen graph: the group tree under a root row that mirrors the
 * set, reordering, moving and deleting groups, naming and formula checks, assigning account
 * classes to groups, and copying a set. Each test class clears the in-memory database and reloads
 * the shared account data in its constructor, so every test starts from the same rows. The static
 * helpers Map, Add, NewSet and Tick are reused by the row set tests to build their group sets.
 */
using System.Collections.Generic;
using System.Linq;
using PX.CS;
using PX.CS.IQFR;
using PX.Data;
using Xunit;

public class GroupSetTests
{
	public GroupSetTests() { PXDatabase.Clear(); Data.Accounts(); }

	/// <summary>
	/// Builds the field-name to value dictionary that Cache.Update(keys, values) takes; a repeated
	/// name makes ToDictionary throw.
	/// </summary>
	internal static Dictionary<string, object> Map(params (string, object)[] items) => items.ToDictionary(i => i.Item1, i => i.Item2);

	/// <summary>
	/// Makes under current and presses an action: AddReportGroup creates a child one level down,
	/// while next: true uses AddNextGroup for a sibling after under. The new group is left current,
	/// so it is read back, named and pushed through Update, and callers keep the returned row.
	/// </summary>
	internal static IQReportGroup Add(IQReportGroupSetMaint g, IQReportGroup under, string name, bool next = false)
	{
		g.Folders.Current = under;
		(next ? g.AddNextGroup : g.AddReportGroup).Press();
		var group = g.Folders.Current;
		group.Description = name;
		return g.Folders.Update(group);
	}

	/// <summary>
	/// The root group takes its description from the set, code plus " set"; RowSelected is raised
	/// on the inserted set, as the screen would, before callers press any action.
	/// </summary>
	internal static IQReportGroupSetMaint NewSet(string code, string style, string reportClass = null)
	{
		var g = PXGraph.CreateInstance<IQReportGroupSetMaint>();
		g.ReportGroupSet.Insert(new IQReportGroupSet { ReportGroupSetCode = code, Description = code + " set", ReportStyleCode = style, ReportClassCode = reportClass });
		g.ReportGroupSet.Cache.RaiseRowSelected(g.ReportGroupSet.Current);
		return g;
	}

	/// <summary>
	/// The group is made current and the UI view selected so that group's class rows are in the
	/// cache before Selected is updated by the class key.
	/// </summary>
	internal static void Tick(IQReportGroupSetMaint g, IQReportGroup group, string accountClass, bool value = true)
	{
		g.Folders.Current = group;
		g.GroupClassesUI.Select();
		g.GroupClassesUI.Cache.Update(Map(("AccountClassID", accountClass)), Map(("Selected", value)));
	}

	/// <summary>
	/// Top-level groups carry parent ID 0, so Children(g, 0) lists them.
	/// </summary>
	static List<IQReportGroup> Children(IQReportGroupSetMaint g, int parent)
		=> g.Folders.Select(parent).FirstTableItems.ToList();

	[Fact]
	public void TreeOfGroups()
	{
		ReportStyleTests.Style("ST1", 3);
		var g = NewSet("GS1", "ST1");
		// The root's parent ID is -1, and its description follows the set's, also after a rename.
		var root = (IQReportGroup)g.Folders.Select();
		Assert.Equal("GS1 set", root.Description);
		Assert.Equal(-1, root.ParentGroupID);
		g.ReportGroupSet.Current.Description = "Renamed";
		g.ReportGroupSet.Update(g.ReportGroupSet.Current);
		Assert.Equal("Renamed", ((IQReportGroup)g.Folders.Select()).Description);

		// Income, Expenses and Other become top-level siblings in that order; Sub is Income's
		// child at level 2.
		var income = Add(g, root, "Income");
		var expenses = Add(g, income, "Expenses", next: true);
		var other = Add(g, expenses, "Other", next: true);
		var sub = Add(g, income, "Sub");
		Assert.Equal(new[] { "Income", "Expenses", "Other" }, Children(g, 0).Select(c => c.Description));
		Assert.Equal(2, sub.LevelNbr);
		// ST1 has three levels, and with Sub current a further child is refused with this message
		// instead of being created.
		Assert.Equal("Level 4 is not defined on the selected Report Style, add the level first on the Report Styles screen.",
			Assert.Throws<PXException>(() => g.AddReportGroup.Press()).Message);

		// Up swaps Other with the sibling before it and Down swaps it back; with no current group
		// both actions leave the order as it was.
		g.Folders.Current = other;
		g.Up.Press();
		Assert.Equal(new[] { "Income", "Other", "Expenses" }, Children(g, 0).Select(c => c.Description));
		g.Down.Press();
		Assert.Equal(new[] { "Income", "Expenses", "Other" }, Children(g, 0).Select(c => c.Description));
		g.Folders.Current = null;
		g.Down.Press();
		g.Up.Press();
		Assert.Equal(new[] { "Income", "Expenses", "Other" }, Children(g, 0).Select(c => c.Description));

		// The move takes the new parent from the dialog row and runs on an OK answer. Expenses is
		// appended after Sub at level 2, and the top-level groups left are renumbered 1, 2 with no
		// gap.
		g.Folders.Current = expenses;
		g.SelectedParentFolders.Current.GroupID = income.GroupID;
		g.SelectedParentFolders.View.Answer = WebDialogResult.OK;
		g.MoveReportGroup.Press();
		Assert.Equal(new[] { "Sub", "Expenses" }, Children(g, income.GroupID.Value).Select(c => c.Description));
		Assert.Equal(2, expenses.LevelNbr);
		Assert.Equal(new int?[] { 1, 2 }, Children(g, 0).Select(c => c.SortOrder));

		// Deleting Income also removes its child Sub and the SALES assignment made on Sub, and
		// Other's sort order drops to 1.
		Tick(g, sub, "SALES");
		g.Folders.Current = income;
		g.DeleteReportGroup.Press();
		Assert.Equal(new[] { "Other" }, Children(g, 0).Select(c => c.Description));
		Assert.Equal(1, Children(g, 0).Single().SortOrder);
		Assert.Null(g.GetGroupClass("SALES"));

		// addDataSource gives Other a data source ID; after a save a new graph finds that record,
		// and removeDataSource clears the ID and deletes the record on save.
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

public class GroupSetRuleTests
{
	public GroupSetRuleTests() { PXDatabase.Clear(); Data.Accounts(); }

	[Fact]
	public void RefusedMoveLeavesTheGroup()
	{
		ReportStyleTests.Style("ST1", 3);
		var g = GroupSetTests.NewSet("GS1", "ST1");
		// Result and Tax are top-level siblings and Duty is Tax's child.
		var result = GroupSetTests.Add(g, (IQReportGroup)g.Folders.Select(), "Result");
		var duty = GroupSetTests.Add(g, GroupSetTests.Add(g, result, "Tax", next: true), "Duty");
		g.Folders.Current = result;
		g.SelectedParentFolders.Current.GroupID = duty.GroupID;
		g.SelectedParentFolders.View.Answer = WebDialogResult.OK;
		// The refused move throws, and Result keeps parent 0, level 1 and sort order 1.
		Assert.Throws<PXException>(() => g.MoveReportGroup.Press());
		var kept = g.Folders.Select(0).FirstTableItems.First();
		Assert.Equal(("Result", 0, 1, 1), (kept.Description, kept.ParentGroupID, kept.LevelNbr, kept.SortOrder));
	}

	/// <summary>
	/// Updates the description by the group's two key fields, so the cache runs its field checks as
	/// a screen edit would.
	/// </summary>
	static void Rename(IQReportGroupSetMaint g, IQReportGroup group, string name)
		=> g.Folders.Cache.Update(GroupSetTests.Map(("ReportGroupSetCode", group.ReportGroupSetCode), ("GroupID", group.GroupID)), GroupSetTests.Map(("Description", name)));

	[Fact]
	public void NamesAndFormulas()
	{
		var g = GroupSetTests.NewSet("GS1", null);
		var root = (IQReportGroup)g.Folders.Select();
		var a = GroupSetTests.Add(g, root, "Income");
		g.Folders.Current = a;
		g.AddNextGroup.Press();
		var b = g.Folders.Current;
		// A duplicate name is refused: b keeps the placeholder <NEW> and the field shows the
		// duplicate error. A blank name on b becomes <No Name>.
		Rename(g, b, "Income");
		Assert.Equal("<NEW>", b.Description);
		Assert.Equal("An attempt was made to add a duplicate entry.", g.Folders.Cache.GetStateExt(b, "Description").Error);
		Rename(g, b, "");
		Assert.Equal("<No Name>", b.Description);
		// c is then given a blank name while b holds <No Name>; this time the blank is not
		// replaced, c keeps <NEW> and gets the enter-description error.
		g.AddNextGroup.Press();
		var c = g.Folders.Current;
		Rename(g, c, "");
		Assert.Equal("<NEW>", c.Description);
		Assert.Equal("Please enter group description first", g.Folders.Cache.GetStateExt(c, "Description").Error);

		// Formulas name groups in brackets. With b renamed Expenses, =[Income]-[Expenses] is
		// accepted; a formula naming Cost and Tax, which no group has, is refused, the old formula
		// stays and the error lists both names.
		Rename(g, b, "Expenses");
		g.Folders.Cache.Update(GroupSetTests.Map(("ReportGroupSetCode", "GS1"), ("GroupID", c.GroupID)), GroupSetTests.Map(("Formula", "=[Income]-[Expenses]")));
		Assert.Equal("=[Income]-[Expenses]", c.Formula);
		g.Folders.Cache.Update(GroupSetTests.Map(("ReportGroupSetCode", "GS1"), ("GroupID", c.GroupID)), GroupSetTests.Map(("Formula", "=[Income]-[Cost]-[Tax]")));
		Assert.Equal("=[Income]-[Expenses]", c.Formula);
		Assert.Equal("No such Report Group defined in the Group Set for Formula: Cost, Tax", g.Folders.Cache.GetStateExt(c, "Formula").Error);
	}
}

public class GroupClassTests
{
	public GroupClassTests() { PXDatabase.Clear(); Data.Accounts(); }

	static IQReportGroupClassUI Ui(IQReportGroupSetMaint g, string cls) => g.GroupClassesUI.Select().FirstTableItems.Single(r => r.AccountClassID == cls);
	static void Set(IQReportGroupSetMaint g, string cls, string field, object value)
		=> g.GroupClassesUI.Cache.Update(GroupSetTests.Map(("AccountClassID", cls)), GroupSetTests.Map((field, value)));
	/// <summary>
	/// Renders one group's class assignments as class ID plus sort order in sort order, e.g.
	/// "SALES1 SERVICES2".
	/// </summary>
	static string Orders(IQReportGroupSetMaint g, int? group) => string.Join(" ", PXSelect<IQReportGroupClass, Where<IQReportGroupClass.groupID, Equal<Required<IQReportGroupClass.groupID>>>,
		OrderBy<Asc<IQReportGroupClass.sortOrder>>>.Select(g, group).FirstTableItems.Select(c => c.AccountClassID + c.SortOrder));

	[Fact]
	public void ClassesAreListedAndAssigned()
	{
		var g = GroupSetTests.NewSet("GS1", null, "PL");
		var root = (IQReportGroup)g.Folders.Select();
		var income = GroupSetTests.Add(g, root, "Income");
		var expenses = GroupSetTests.Add(g, income, "Expenses", next: true);
		// With report class PL these four classes are listed; SERVICES has 0 accounts and SALES 1.
		Assert.Equal(new[] { "COGS", "SALES", "SERVICES", "WAGES" }, g.GroupClassesUI.Select().FirstTableItems.Select(r => r.AccountClassID).OrderBy(c => c));
		Assert.Equal(0, Ui(g, "SERVICES").AccountCount);
		Assert.Equal(1, Ui(g, "SALES").AccountCount);
		// Only SALES, which has an account and no group, gets the warning on GroupID.
		g.GroupClassesUI.Cache.RaiseRowSelected(Ui(g, "SALES"));
		Assert.Equal("Account Class has active Accounts but is not assigned to any Report Group.", g.GroupClassesUI.Cache.GetStateExt(Ui(g, "SALES"), "GroupID").Error);
		g.GroupClassesUI.Cache.RaiseRowSelected(Ui(g, "SERVICES"));
		Assert.Null(g.GroupClassesUI.Cache.GetStateExt(Ui(g, "SERVICES"), "GroupID").Error);

		// Ticks append: three ticks give sort orders 1, 2, 3 in tick order, and SALES, now
		// assigned, loses its warning.
		GroupSetTests.Tick(g, income, "SALES");
		GroupSetTests.Tick(g, income, "SERVICES");
		GroupSetTests.Tick(g, income, "COGS");
		Assert.Equal(income.GroupID, g.GetGroupClass("SALES").GroupID);
		Assert.True(Ui(g, "SALES").Selected);
		Assert.Equal("SALES1 SERVICES2 COGS3", Orders(g, income.GroupID));
		g.GroupClassesUI.Cache.RaiseRowSelected(Ui(g, "SALES"));
		Assert.Null(g.GroupClassesUI.Cache.GetStateExt(Ui(g, "SALES"), "GroupID").Error);

		// Setting COGS to 2 puts it at that position and pushes SERVICES to 3; ClassUp and
		// ClassDown swap the current class with its neighbour.
		Set(g, "COGS", "SortOrder", 2);
		Assert.Equal("SALES1 COGS2 SERVICES3", Orders(g, income.GroupID));
		g.GroupClassesUI.Current = Ui(g, "SERVICES");
		g.ClassUp.Press();
		Assert.Equal("SALES1 SERVICES2 COGS3", Orders(g, income.GroupID));
		g.ClassDown.Press();
		Assert.Equal("SALES1 COGS2 SERVICES3", Orders(g, income.GroupID));

		// Changing GroupID moves COGS to Expenses: Income closes the gap and COGS starts at 1
		// there. Editing the key AccountClassID leaves the COGS row as COGS.
		Set(g, "COGS", "GroupID", expenses.GroupID);
		Assert.Equal("SALES1 SERVICES2", Orders(g, income.GroupID));
		Assert.Equal("COGS1", Orders(g, expenses.GroupID));
		var cogs = Ui(g, "COGS");
		Set(g, "COGS", "AccountClassID", "WAGES");
		Assert.Equal("COGS", cogs.AccountClassID);
		// Unticking SERVICES removes its assignment; ticking SALES on the root does not assign it
		// there and leaves it with no group at all.
		GroupSetTests.Tick(g, income, "SERVICES", false);
		Assert.Null(g.GetGroupClass("SERVICES"));
		GroupSetTests.Tick(g, root, "SALES");
		Assert.Null(g.GetGroupClass("SALES"));

		// The import names the group by description and asks for sort order 1, so WAGES goes
		// before COGS; the GroupID field also displays the description.
		PXImportAttribute.Import(g.GroupClassesUI, new[] {
			((System.Collections.IDictionary)GroupSetTests.Map(("AccountClassID", "WAGES")), (System.Collections.IDictionary)GroupSetTests.Map(("GroupID", "Expenses"), ("SortOrder", 1))) });
		Assert.Equal("WAGES1 COGS2", Orders(g, expenses.GroupID));
		Assert.Equal("Expenses", g.GroupClassesUI.Cache.GetStateExt(Ui(g, "WAGES"), "GroupID").Value);
		g.Save.Press();

		// Assignments survive save and reload; ResetGroups then removes every one of them once
		// saved.
		var g2 = PXGraph.CreateInstance<IQReportGroupSetMaint>();
		g2.ReportGroupSet.Current = IQReportGroupSet.PK.Find(g2, "GS1");
		Assert.Equal("WAGES1 COGS2", Orders(g2, expenses.GroupID));
		g2.ReportGroupSet.Cache.RaiseRowSelected(g2.ReportGroupSet.Current);
		g2.ResetGroups.Press();
		g2.Save.Press();
		Assert.Empty(PXSelect<IQReportGroupClass>.Select(PXGraph.CreateInstance<IQReportGroupSetMaint>()));
	}
}

public class GroupSetCopyTests
{
	public GroupSetCopyTests() { PXDatabase.Clear(); Data.Accounts(); }

	[Fact]
	public void CopyGroupSet()
	{
		var g = GroupSetTests.NewSet("GS1", null);
		var root = (IQReportGroup)g.Folders.Select();
		var income = GroupSetTests.Add(g, root, "Income");
		var sales = GroupSetTests.Add(g, income, "Sales");
		GroupSetTests.Tick(g, sales, "SALES");
		g.Folders.Current = sales;
		g.addDataSource.Press();
		g.Save.Press();

		// The copy takes its new code from the dialog row and runs on an OK answer.
		g.Parameter.Current.NewCode = "GS2";
		g.Parameter.View.Answer = WebDialogResult.OK;
		g.CopyReportGroupSet.Press();

		var g2 = PXGraph.CreateInstance<IQReportGroupSetMaint>();
		var copy = PXSelect<IQReportGroup, Where<IQReportGroup.reportGroupSetCode, Equal<Required<IQReportGroup.reportGroupSetCode>>>>.Select(g2, "GS2").FirstTableItems.ToList();
		var original = PXSelect<IQReportGroup, Where<IQReportGroup.reportGroupSetCode, Equal<Required<IQReportGroup.reportGroupSetCode>>>>.Select(g2, "GS1").FirstTableItems.ToList();
		// GS2 repeats GS1's group IDs, parents and descriptions in order. Sales gets a data source
		// of its own, the SALES assignment points at the copied Sales while GS1 keeps its own, and
		// the description is copied unchanged.
		Assert.Equal(original.Select(o => (o.GroupID, o.ParentGroupID, o.Description)), copy.Select(c => (c.GroupID, c.ParentGroupID, c.Description)));
		var copiedSales = copy.Single(c => c.Description == "Sales");
		Assert.NotNull(copiedSales.DataSourceID);
		Assert.NotEqual(original.Single(c => c.Description == "Sales").DataSourceID, copiedSales.DataSourceID);
		Assert.Equal(copiedSales.GroupID, IQReportGroupClass.PK.Find(g2, "GS2", "SALES").GroupID);
		Assert.NotNull(IQReportGroupClass.PK.Find(g2, "GS1", "SALES"));
		Assert.Equal("GS1 set", IQReportGroupSet.PK.Find(g2, "GS2").Description);
	}
}
