// The start: does the framework's part for each screen of the plug-in. It creates the screen's
// graph as the framework does when a user opens it, shows its primary record as the UI does on
// display (a new blank one where the store holds none) and prints what the user would see.
// Given an activation code, it presses Activate Product with the dialog answered OK.
using System;
using System.Linq;
using PX.CS;
using PX.CS.IQFR;
using PX.Data;

Show("Report Classes", PXGraph.CreateInstance<IQReportClassMaint>());
Show("Report Styles", PXGraph.CreateInstance<IQReportStyleMaint>());
Show("Report Group Sets", PXGraph.CreateInstance<IQReportGroupSetMaint>());
Show("Row Sets", PXGraph.CreateInstance<RMRowSetMaint>());
var setup = PXGraph.CreateInstance<IQReportSetupMaint>();
var activation = Show("Report Setup", setup);
Console.WriteLine($"  Activation status: {setup.Activation.Cache.GetValueExt<IQReportActivation.activationStatus>(activation)}");
Console.WriteLine("  Presets (order, type, code, description, exists, selected):");
foreach (var p in setup.ImportList.Select().FirstTableItems)
	Console.WriteLine($"    {p.SortOrder} {p.TableName,-16} {p.RecordCode,-8} {p.Description,-26} {(p.Exists == true ? "exists" : "new"),-6} {(p.Selected == true ? "[x]" : "[ ]")}");

if (args.Length > 0)
{
	Console.WriteLine($"Activate Product with code {args[0]}:");
	setup.Parameter.Current.ActivationCode = args[0];
	setup.Parameter.View.Answer = WebDialogResult.OK;
	try { setup.ActivateProduct.Press(); Console.WriteLine("  accepted"); }
	catch (Exception e) when (e is PXException || e is FormatException) { Console.WriteLine($"  refused: {e.Message}"); }
	Console.WriteLine($"  Activation status: {setup.Activation.Cache.GetValueExt<IQReportActivation.activationStatus>(setup.Activation.Current)}");
}

static object Show(string title, PXGraph graph)
{
	var cache = graph.PrimaryCache;
	var row = cache.Current = First(graph, cache.GetItemType()) ?? cache.Insert();
	cache.RaiseRowSelected(row);
	Console.WriteLine($"== {title} ({graph.GetType().Name}): {cache.GetItemType().Name}");
	foreach (var name in cache.FieldNames)
	{
		var state = cache.GetStateExt(row, name);
		if (!state.Visible) continue;
		var note = state.Error == null ? "" : $"  [{state.ErrorLevel}: {state.Error}]";
		Console.WriteLine($"  {state.DisplayName,-26} = {state.Value}{(state.Enabled ? "" : " (read-only)")}{note}");
	}
	Console.WriteLine("  Commands: " + string.Join(", ", graph.CommandList.Where(a => a.Action.GetVisible()).Select(a => a.Name + (a.Action.GetEnabled() ? "" : " (disabled)"))));
	return row;
}

static object First(PXGraph graph, Type table)
{
	var select = typeof(PXSelect<>).MakeGenericType(table).GetMethod("Select", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.FlattenHierarchy);
	return ((System.Collections.IEnumerable)select.Invoke(null, new object[] { graph, new object[0] })).RowCast<object>().FirstOrDefault();
}
