/*
 * Generates report rows for a row set from a report group set and a report style, and keeps rows
 * generated earlier in step with those definitions. GenerateRows loads the existing rows, the
 * style rows, the groups and the group classes into instance fields, then walks the group tree
 * from group 0 through the recursive overload. AddRow creates or reuses each row, gives it its own
 * data source and style records, and extends running total formulas. Afterwards, leftover
 * generated rows are deleted and formulas, manual-row references and base-row codes are remapped
 * to the new codes. The event handlers switch UI state by license, warn about unassigned account
 * classes and pending row changes, and regenerate on Persist when the driving fields change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml.Serialization;
using System.Xml.Schema;
using PX.Common;
using PX.Data;
using PX.Objects.CS;
using PX.Objects.GL;


namespace PX.CS.IQFR
{
	public class IQRMRowSetMaintExt : PXGraphExtension<RMRowSetMaint>
	{
		public PXAction<RMRowSet> IQUpdateRows;
		/// <summary>
		/// With no argument, Optional falls back to the current row set's override data source ID;
		/// most calls here pass an explicit data source ID instead.
		/// </summary>
		public PXSelect<RMDataSource,
			Where<RMDataSource.dataSourceID, Equal<Optional<IQRMRowSetExt.usrIQDataSourceID>>>> IQDataSource;
		public PXSelect<RMStyle,
			Where<RMStyle.styleID, Equal<Required<RMStyle.styleID>>>> IQStyle;

		/// <summary>
		/// Every collection below is rebuilt at the start of GenerateRows(), so the recursive
		/// overload and AddRow can only be called after it has filled them.
		/// </summary>
		private List<IQReportStyleRow> styleRows;
		private List<AccountClass> acctClasses;
		private List<IQReportGroup> groups;
		private List<IQReportGroupClass> allGroupClasses;
		/// <summary>
		/// One two-digit segment per style level, joined to form the prefix of each generated row
		/// code; the segment at a group's level can briefly hold a section code instead.
		/// </summary>
		private string[] levelCodes;
		/// <summary>
		/// Running formula per group ID, starting as "=0"; each child's total row is appended to
		/// its parent's entry with a sign from GetSign.
		/// </summary>
		private Dictionary<int, string> totalFormulas;
		/// <summary>
		/// Account type per group ID, taken from the group's first class and pushed up to a parent
		/// that has none yet.
		/// </summary>
		private Dictionary<int, string> groupTypes;

		/// <summary>
		/// Rows present before regeneration, keyed by row code; AddRow removes each entry it
		/// reuses, so what is left afterwards is no longer generated.
		/// </summary>
		private Dictionary<string, PXResult<RMRow, RMDataSource>> oldRows;
		/// <summary>
		/// Row code to account class ID for old rows whose data source names a class, used to
		/// follow class rows whose codes change.
		/// </summary>
		private Dictionary<string, string> oldClassRowCodes;
		/// <summary>
		/// Filled with both class ID to new row code entries and new row code to class ID entries;
		/// the lookups in GenerateRows use the class ID key.
		/// </summary>
		private Dictionary<string, string> classRowCodes;

		/// <summary>
		/// Per level: true while every group description at that level, and every class description
		/// one level below its group, is already uppercase.
		/// </summary>
		private Dictionary<int, bool> levelUppercase;
		private Dictionary<int, string> levelTotal;
		private Dictionary<int, string> levelGL;
		/// <summary>
		/// Per level: true when an active style row on that level names its own link, which turns
		/// off the default links from levelTotal and levelGL.
		/// </summary>
		private Dictionary<int, bool> levelLinked;

		/// <summary>
		/// Highest level number among the active style rows, or 0 when there are none.
		/// </summary>
		private int maxLevel = 0;

		/// <summary>
		/// Group description to the row code of that group's total row, matched case-insensitively;
		/// read by MapToRowCode and by "[...]" base-row references.
		/// </summary>
		private Dictionary<string, string> groupRowCodes;
		/// <summary>
		/// Generated row code to a base-row reference written as "{class}" or "[group]", resolved
		/// after all rows exist.
		/// </summary>
		private Dictionary<string, string> baseRowCodes;

		public PXAction<RMRowSet> IQAddDataSource;
		public PXAction<RMRowSet> IQRemoveDataSource;

		/// <summary>
		/// Expand rank used by GetExpandOrder: the value with the greater rank wins a merge, so
		/// Hidden outranks Nothing, which outranks Account and Sub.
		/// </summary>
		public Dictionary<string, int> IQExpandOrder = new Dictionary<string, int>() { { "S", 1 }, { "A", 2 }, { "N", 3 }, { IQExpandType.Hidden, 4 } };

		public static bool IsActive()
		{
			return true;
		}

		/// <summary>
		/// Clipboard copy and paste are turned off for this screen whatever the base method would
		/// return.
		/// </summary>
		[PXOverride]
		public bool CanClipboardCopyPaste(Func<bool> baseMethod)
		{
			return false;
		}

		#region Event Handlers

		/// <summary>
		/// Enables the generation fields and the action by license, shows Add or Remove for the
		/// override data source depending on whether one is set, and warns about account classes
		/// left out of the group set.
		/// </summary>
		protected virtual void _(Events.RowSelected<RMRowSet> e)
		{
			if (e.Row == null) return;

			var isLicensed = IQReportSetupMaint.ProductLicensed(Base);

			IQUpdateRows.SetEnabled(isLicensed);
			PXUIFieldAttribute.SetEnabled<IQRMRowSetExt.usrIQReportClassCode>(e.Cache, e.Row, isLicensed);
			PXUIFieldAttribute.SetEnabled<IQRMRowSetExt.usrIQReportGroupSetCode>(e.Cache, e.Row, isLicensed);
			PXUIFieldAttribute.SetEnabled<IQRMRowSetExt.usrIQReportStyleCode>(e.Cache, e.Row, isLicensed);

			bool isDataSourceSelected = e.Cache.GetValue<IQRMRowSetExt.usrIQDataSourceID>(e.Row) != null;
			IQAddDataSource.SetVisible(!isDataSourceSelected && e.Row != null && isLicensed);
			IQRemoveDataSource.SetVisible(isDataSourceSelected && isLicensed);
			PXUIFieldAttribute.SetVisible<IQRMRowSetExt.usrIQDataSourceID>(e.Cache, e.Row, isDataSourceSelected && isLicensed);

			var ext = e.Row.GetExtension<IQRMRowSetExt>();
			string warn = null;
			if (ext.UsrIQReportGroupSetCode != null)
			{
				// Lists account classes of active accounts whose type the group set's report class
				// allows (any type when the set has no class) and that no group in the set claims,
				// which is what the IsNull test on the left-joined group class finds.
				var accts = PXSelectJoin<IQReportGroupSet,
					LeftJoin<IQReportClass, On<IQReportClass.reportClassCode, Equal<IQReportGroupSet.reportClassCode>>,
					InnerJoin<AccountClass, On<IQReportGroupSet.reportClassCode, IsNull,
						Or2<Where<IQReportClass.allowAsset, Equal<True>, And<AccountClass.type, Equal<AccountType.asset>>>,
						Or2<Where<IQReportClass.allowLiability, Equal<True>, And<AccountClass.type, Equal<AccountType.liability>>>,
						Or2<Where<IQReportClass.allowIncome, Equal<True>, And<AccountClass.type, Equal<AccountType.income>>>,
						Or<Where<IQReportClass.allowExpense, Equal<True>, And<AccountClass.type, Equal<AccountType.expense>>>>>>>>,
					InnerJoin<Account, On<Account.accountClassID, Equal<AccountClass.accountClassID>, And<Account.active, Equal<True>>>,
					LeftJoin<IQReportGroupClass, On<IQReportGroupClass.reportGroupSetCode, Equal<IQReportGroupSet.reportGroupSetCode>, And<IQReportGroupClass.accountClassID, Equal<AccountClass.accountClassID>>>>>>>,
					Where<IQReportGroupSet.reportGroupSetCode, Equal<Required<IQReportGroupSet.reportGroupSetCode>>, And<IQReportGroupClass.groupID, IsNull>>,
					OrderBy<Asc<IQReportGroupClassUI.groupID, Asc<IQReportGroupClassUI.sortOrder, Asc<IQReportGroupClassUI.type, Asc<IQReportGroupClassUI.accountClassID>>>>>>
					.Select(Base, ext.UsrIQReportGroupSetCode)
					.RowCast<AccountClass>()
					.ToList();
				if (accts.Count > 0)
				{
					// The join returns one record per account, so the same class can appear many
					// times; Distinct lists each class ID once.
					warn = IQMessages.MissingGroupClasses + string.Join(", ", accts.Select(r => r.AccountClassID).Distinct());
				}
			}
			PXUIFieldAttribute.SetWarning<IQRMRowSetExt.usrIQReportGroupSetCode>(e.Cache, e.Row, warn);
		}

		[PXButton]
		[PXUIField(DisplayName = "Generate Rows", MapEnableRights = PXCacheRights.Update, MapViewRights = PXCacheRights.Update)]
		public virtual IEnumerable iQUpdateRows(PXAdapter adapter)
		{
			// Rows are regenerated in the cache only; nothing is saved until the user saves.
			GenerateRows();
			Base.Rows.View.RequestRefresh();
			return adapter.Get();
		}

		[PXButton]
		[PXUIField(DisplayName = "Override Data Source", MapEnableRights = PXCacheRights.Insert, MapViewRights = PXCacheRights.Insert, Enabled = true)]
		public virtual IEnumerable iQAddDataSource(PXAdapter adapter)
		{
			// Only when no override exists: a blank data source record is inserted and the row set
			// is pointed at it.
			if (Base.RowSet.Current != null
				&& Base.RowSet.Cache.GetValue<IQRMRowSetExt.usrIQDataSourceID>(Base.RowSet.Current) == null)
			{
				var ds = IQDataSource.Insert();
				Base.RowSet.Cache.SetValue<IQRMRowSetExt.usrIQDataSourceID>(Base.RowSet.Current, ds.DataSourceID);
				Base.RowSet.Update(Base.RowSet.Current);
			}
			return adapter.Get();
		}

		[PXButton]
		[PXUIField(DisplayName = "Reset Data Source", MapEnableRights = PXCacheRights.Insert, MapViewRights = PXCacheRights.Insert, Enabled = true)]
		public virtual IEnumerable iQRemoveDataSource(PXAdapter adapter)
		{
			if (Base.RowSet.Current != null
				&& Base.RowSet.Cache.GetValue<IQRMRowSetExt.usrIQDataSourceID>(Base.RowSet.Current) != null)
			{
				// The record is read before the row set's reference is cleared, and is deleted
				// only after the row set no longer points at it.
				var ds = (RMDataSource)PXSelect<RMDataSource,
					Where<RMDataSource.dataSourceID, Equal<Required<IQReportGroup.dataSourceID>>>>
					.Select(Base, Base.RowSet.Cache.GetValue<IQRMRowSetExt.usrIQDataSourceID>(Base.RowSet.Current));
				Base.RowSet.Cache.SetValue<IQRMRowSetExt.usrIQDataSourceID>(Base.RowSet.Current, null);
				Base.RowSet.Update(Base.RowSet.Current);
				IQDataSource.Delete(ds);
			}
			return adapter.Get();
		}

		[PXOverride]
		public void Persist(Action baseAction)
		{
			// Regenerates before the base save when a group set is chosen and either the group
			// set, style or data source reference differs from the original record, or the
			// override data source record itself has pending changes.
			var original = (RMRowSet)Base.RowSet.Cache.GetOriginal(Base.RowSet.Current);
			if (Base.RowSet.Cache.GetValue<IQRMRowSetExt.usrIQReportGroupSetCode>(Base.RowSet.Current) != null
				&& (!Base.RowSet.Cache.ObjectsEqual<IQRMRowSetExt.usrIQReportGroupSetCode, IQRMRowSetExt.usrIQReportStyleCode, IQRMRowSetExt.usrIQDataSourceID>(original, Base.RowSet.Current)
					|| IQDataSource.Cache.GetStatus(IQDataSource.SelectSingle(Base.RowSet.Cache.GetValue<IQRMRowSetExt.usrIQDataSourceID>(Base.RowSet.Current))) != PXEntryStatus.Notchanged))
			{
				GenerateRows();
			}
			baseAction();
		}

		/// <summary>
		/// When an inserted row set carries an override data source that another row set already
		/// uses, as after copying a row set, it gets its own copy so edits to one do not change the
		/// other.
		/// </summary>
		protected virtual void _(Events.RowInserted<RMRowSet> e)
		{
			if (e.Row == null) return;
			var ext = e.Row.GetExtension<IQRMRowSetExt>();
			if (ext?.UsrIQDataSourceID != null)
			{
				RMRowSet otherRow = PXSelect<RMRowSet,
					Where<IQRMRowSetExt.usrIQDataSourceID, Equal<Required<IQRMRowSetExt.usrIQDataSourceID>>,
						And<RMRowSet.rowSetCode, NotEqual<Required<RMRowSet.rowSetCode>>>>>
					.Select(Base, ext.UsrIQDataSourceID, e.Row.RowSetCode);
				if (otherRow != null)
				{
					var ds = CopyDataSource(ext.UsrIQDataSourceID);
					e.Cache.SetValue<IQRMRowSetExt.usrIQDataSourceID>(e.Row, ds.DataSourceID);
				}
			}
		}

		/// <summary>
		/// For generated (non-manual) rows of a row set driven by a group set, warns when the row,
		/// its data source or its style has unsaved changes, since AddRow writes generated values
		/// over differing fields.
		/// </summary>
		protected virtual void _(Events.RowSelected<RMRow> e)
		{
			if (e.Row == null)
			{
				return;
			}
			if (Base.RowSet.Cache.GetValue<IQRMRowSetExt.usrIQReportGroupSetCode>(Base.RowSet.Current) != null
				&& (bool?)e.Cache.GetValue<IQRMRowExt.usrIQManual>(e.Row) != true)
			{
				if (e.Cache.GetStatus(e.Row) != PXEntryStatus.Notchanged
					|| IQDataSource.Cache.GetStatus((RMDataSource)IQDataSource.Select(e.Row.DataSourceID)) != PXEntryStatus.Notchanged
					|| IQStyle.Cache.GetStatus((RMStyle)IQStyle.Select(e.Row.StyleID)) != PXEntryStatus.Notchanged)
				{
					PXUIFieldAttribute.SetWarning<RMRow.rowCode>(e.Cache, e.Row, IQMessages.RowSetGenerateWarningSelect);
				}
				else
				{
					PXUIFieldAttribute.SetWarning<RMRow.rowCode>(e.Cache, e.Row, null);
				}
			}
			else
			{
				PXUIFieldAttribute.SetWarning<RMRow.rowCode>(e.Cache, e.Row, null);
			}
		}

		/// <summary>
		/// Asks for confirmation only when the user changes the group set to a non-null value;
		/// refusing restores the old value and cancels.
		/// </summary>
		protected virtual void _(Events.FieldVerifying<RMRowSet, IQRMRowSetExt.usrIQReportGroupSetCode> e)
		{
			//When a value other than null is entered on the Report Group Set via UI
			if (e.OldValue != e.NewValue && e.NewValue != null && e.ExternalCall)
			{
				if (Base.RowSet.Ask(IQMessages.RowSetGenerateWarningUpdateHdr, IQMessages.RowSetGenerateWarningUpdate,
						MessageButtons.YesNo) != WebDialogResult.Yes)
				{
					//Cancel the change and revert
					e.NewValue = e.OldValue;
					e.Cancel = true;
				}
			}
		}

		/// <summary>
		/// A report class that differs from the class fixed on the chosen group set is rejected by
		/// raising an error on the field and clearing the new value.
		/// </summary>
		protected virtual void _(Events.FieldVerifying<RMRowSet, IQRMRowSetExt.usrIQReportClassCode> e)
		{
			if (e.Row == null || (string)e.NewValue == null)
				return;
			var newValue = (string)e.NewValue;
			var ext = e.Row.GetExtension<IQRMRowSetExt>();
			if (ext.UsrIQReportGroupSetCode != null)
			{
				var groupSet = IQReportGroupSet.PK.Find(Base, ext.UsrIQReportGroupSetCode);
				if (groupSet != null && groupSet.ReportClassCode != null && groupSet.ReportClassCode != newValue)
				{
					e.Cache.RaiseExceptionHandling<IQRMRowSetExt.usrIQReportClassCode>(e.Row, null,
						new PXSetPropertyException(IQMessages.ReportClassConflict, PXErrorLevel.Error));
					e.NewValue = null;
				}
			}
		}
		/// <summary>
		/// Outside deletes, the group set and the style must be set together or left empty
		/// together, because GenerateRows needs both.
		/// </summary>
		protected virtual void _(Events.RowPersisting<RMRowSet> e)
		{
			if (e.Operation != PXDBOperation.Delete)
				if (e.Row != null)
				{
					var ext = e.Row.GetExtension<IQRMRowSetExt>();
					if (ext.UsrIQReportGroupSetCode == null && ext.UsrIQReportStyleCode != null
						|| ext.UsrIQReportGroupSetCode != null && ext.UsrIQReportStyleCode == null)
					{
						throw new PXException(IQMessages.GroupSetOrStyleMissing, PXErrorLevel.Error);
					}
				}
		}

		/// <summary>
		/// Only for the row set's own override data source, the expand list gains the Hidden
		/// option, with Nothing as the default.
		/// </summary>
		protected virtual void _(Events.FieldSelecting<RMDataSource, RMDataSource.expand> e)
		{
			if (Base.RowSet.Current != null
				&& e.Row != null
				&& e.Row.DataSourceID == (int?)Base.RowSet.Cache.GetValue<IQRMRowSetExt.usrIQDataSourceID>(Base.RowSet.Current))
			{
				e.ReturnState = PXStringState.CreateInstance(e.ReturnState, 1, false, "Expand", false, 0
						, null,
						new string[] { "N", "A", "S", IQExpandType.Hidden },
						new string[] { PX.Objects.CS.Messages.GetLocal("Nothing"), PX.Objects.CS.Messages.GetLocal("Account"), PX.Objects.CS.Messages.GetLocal("Sub"), PXLocalizer.Localize(IQMessages.Hidden, typeof(IQMessages).FullName) }, true, "N", null);
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Rows added to a row set that uses a group set default to manual so regeneration leaves
		/// them alone; AddRow clears the flag on rows it inserts.
		/// </summary>
		protected virtual void _(Events.FieldDefaulting<RMRow, IQRMRowExt.usrIQManual> e)
		{
			if (e.Row?.RowSetCode != null && e.Row?.RowSetCode == Base.RowSet.Current?.RowSetCode)
			{
				var ext = Base.RowSet.Current.GetExtension<IQRMRowSetExt>();
				if (ext?.UsrIQReportGroupSetCode != null)
				{
					e.NewValue = true;
				}
			}
		}

		#endregion

		#region Logic

		public void GenerateRows()
		{
			// Both the style and the group set are required before any state is built.
			var ext = Base.RowSet.Current.GetExtension<IQRMRowSetExt>();
			if (ext.UsrIQReportStyleCode == null)
			{
				throw new PXException(IQMessages.MissingReportStyle);
			}
			if (ext.UsrIQReportGroupSetCode == null)
			{
				throw new PXException(IQMessages.MissingGroupSet);
			}
			// All rows of the current row set with their data sources; the left join leaves the
			// data source part empty where a row has none.
			var rows = PXSelectJoin<RMRow,
					LeftJoin<RMDataSource, On<RMDataSource.dataSourceID, Equal<RMRow.dataSourceID>>>,
					Where<RMRow.rowSetCode, Equal<Current<RMRow.rowSetCode>>>>
				.Select(Base)
				.AsEnumerable()
				.Cast<PXResult<RMRow, RMDataSource>>()
				.ToList();

			oldRows = rows.ToDictionary(r => ((RMRow)r).RowCode, r => r);
			oldClassRowCodes = rows.Where(r => ((RMDataSource)r)?.GetExtension<RMDataSourceGL>().AccountClassID != null)
				.ToDictionary(r => ((RMRow)r).RowCode, r => ((RMDataSource)r)?.GetExtension<RMDataSourceGL>().AccountClassID);
			classRowCodes = new Dictionary<string, string>();

			styleRows = PXSelect<IQReportStyleRow,
					Where<IQReportStyleRow.reportStyleCode, Equal<Current<IQRMRowSetExt.usrIQReportStyleCode>>,
						And<IQReportStyleRow.isActive, Equal<True>>>>
				.Select(Base)
				.FirstTableItems.ToList();

			// maxLevel sets the length of levelCodes and the range of levelUppercase.
			maxLevel = styleRows.Count == 0 ? 0 : styleRows.Max(r => r.LevelNbr.Value);
			groups = PXSelect<IQReportGroup,
					Where<IQReportGroup.reportGroupSetCode, Equal<Current<IQRMRowSetExt.usrIQReportGroupSetCode>>>>
				.Select(Base)
				.FirstTableItems.ToList();
			// Class rows sit one level below their group, so style rows must exist one level
			// deeper than the deepest group; for a deepest group at level 2, maxLevel must be at
			// least 3.
			int maxGroupLevel = groups.Max(g => g.LevelNbr.Value);
			if (maxLevel < maxGroupLevel + 1)
			{
				throw new PXException(IQMessages.MissingLevel, maxGroupLevel + 1);
			}

			allGroupClasses = PXSelect<IQReportGroupClass,
					Where<IQReportGroupClass.reportGroupSetCode, Equal<Current<IQRMRowSetExt.usrIQReportGroupSetCode>>>>
				.Select(Base)
				.FirstTableItems.ToList();
			acctClasses = PXSelectJoin<AccountClass,
					InnerJoin<IQReportGroupClass, On<IQReportGroupClass.accountClassID, Equal<AccountClass.accountClassID>>>,
					Where<IQReportGroupClass.reportGroupSetCode, Equal<Current<IQRMRowSetExt.usrIQReportGroupSetCode>>>>
				.Select(Base)
				.FirstTableItems.ToList();

			// Group classes whose account class was not returned by the join are dropped, so later
			// lookups always find a class.
			allGroupClasses.RemoveAll(c => !acctClasses.Any(a => a.AccountClassID == c.AccountClassID));

			// Example: maxLevel 3 gives { "00", "00", "00" }, which joins to the prefix "000000".
			levelCodes = Enumerable.Repeat("00", maxLevel).ToArray();
			totalFormulas = new Dictionary<int, string>();
			groupTypes = new Dictionary<int, string>();

			// Levels 0 to maxLevel start uppercase; a group description with lowercase clears its
			// own level, and a class description clears the level below its group.
			levelUppercase = Enumerable.Range(0, maxLevel + 1).ToDictionary(f => f, _ => true);
			foreach (var g in groups)
			{
				if (g.Description != g.Description?.ToUpper())
					levelUppercase[g.LevelNbr.Value] = false;
			}
			foreach (var a in allGroupClasses.Join(
				acctClasses, gc => gc.AccountClassID, ac => ac.AccountClassID, (gc, ac) => new { gc, ac })
				.Join(groups, a => a.gc.GroupID, gr => gr.GroupID, (a, gr) => new { a.ac.Descr, gr.LevelNbr }))
			{
				if (a.Descr != a.Descr?.ToUpper())
					levelUppercase[a.LevelNbr.Value + 1] = false;
			}

			// These are per-level defaults: the first active row of type Total (or GL for
			// levelGL) that suppresses empty or zero lines. That row is used as the link target
			// for other rows on the level. The value is null when there is none.
			levelTotal = styleRows.GroupBy(s => s.LevelNbr.Value)
					.Select(s => new { LevelNbr = s.Key, RowCode = s.FirstOrDefault(f => f.RowType == IQRowType.Total && f.IsActive == true && (f.SuppressEmpty == true || f.HideZero == true))?.RowCode })
					.ToDictionary(s => s.LevelNbr, s => s?.RowCode);
			levelGL = styleRows.GroupBy(s => s.LevelNbr.Value)
					.Select(s => new { LevelNbr = s.Key, RowCode = s.FirstOrDefault(f => f.RowType == IQRowType.GL && f.IsActive == true && (f.SuppressEmpty == true || f.HideZero == true))?.RowCode })
					.ToDictionary(s => s.LevelNbr, s => s?.RowCode);
			// When a level has its own links, the default links are not applied on it.
			levelLinked = styleRows.GroupBy(s => s.LevelNbr.Value)
				.Select(s => new { LevelNbr = s.Key, Linked = s.Any(f => f.LinkedRowCode != null && f.IsActive == true) })
				.ToDictionary(s => s.LevelNbr, s => s.Linked);


			groupRowCodes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			baseRowCodes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

			// Group 0 is the root, and top-level groups are generated recursively from it.
			GenerateRows(0, null);

			//All rows not manual orphaned from Report group set
			foreach (var row in oldRows.Values.Where(r => PXCacheEx.GetExtension<IQRMRowExt>((RMRow)r).UsrIQManual != true))
			{
				// Entries reused by AddRow were removed from oldRows, so these are generated rows
				// that no longer match any group or class; manual rows are kept.
				Base.Rows.Delete((RMRow)row);
			}

			//All Subtotal/Total/etc. which contain a formula (in Report Group Set only) containing this Row Code within the same Row Set
			foreach (var g in groups.Where(g => g.Formula != null))
			{
				// Groups that carry a formula have their total row's "[group]" references
				// rewritten to "@code" now that every group row code is known.
				groupRowCodes.TryGetValue(g.Description, out var rowCode);
				var row = Base.Rows.Select().RowCast<RMRow>().FirstOrDefault(r => r.RowCode == rowCode);
				if (row != null)
				{
					row.Formula = MapToRowCode(row.Formula, groupRowCodes);
					Base.Rows.Update(row);
				}
			}

			//All Manual Rows which contain the old Row Code within the same Row Set
			var manualRows = oldRows.Values
				.RowCast<RMRow>()
				.Where(r => r.GetExtension<IQRMRowExt>().UsrIQManual == true && r.Formula != null)
				.Select(r => new RMRow { RowSetCode = r.RowSetCode, RowNbr = r.RowNbr, RowCode = r.RowCode, Formula = r.Formula })
				.ToList();
			// Each "@code" and each manual row's own code are mapped once from the codes that the
			// rows had before this regeneration, so classes that swap codes keep apart.
			var newCodes = new Dictionary<string, string>();
			// Builds old code to new code for each class row whose code changed; the new code is
			// null when the class produced no row this time.
			foreach (var classRowCode in oldClassRowCodes)
			{
				classRowCodes.TryGetValue(classRowCode.Value, out var newCode);
				if (classRowCode.Key != newCode)
				{
					newCodes.Add(classRowCode.Key, newCode);
				}
			}
			foreach (var row in manualRows)
			{
				// Longer codes are tried first so the regex alternation matches "@010201" whole
				// instead of stopping at "@0102".
				var named = newCodes.Where(c => row.Formula.Contains("@" + c.Key)).OrderByDescending(c => c.Key.Length).ToList();
				if (named.Count == 0)
					continue;
				// The stored row is reloaded by key so the update goes through the cache.
				var newRow = RMRow.PK.Find(Base, row.RowSetCode, row.RowNbr);
				newRow.Formula = Regex.Replace(row.Formula, "@(" + string.Join("|", named.Select(c => Regex.Escape(c.Key))) + ")", m => "@" + newCodes[m.Groups[1].Value]);
				// The leading characters of the manual row's code that match the old code of the
				// class it follows most closely are overwritten with the new code. For example,
				// with old code "0102" and new code "0103", row code "0102X" becomes "0103X".
				int Lead(string code)
				{
					int i = 0;
					while (i < row.RowCode.Length && i < code.Length && row.RowCode[i] == code[i])
						i++;
					return i;
				}
				// Picks, among classes that still have a new code, the one whose old code shares
				// the longest leading part with this row's code.
				var (oldCode, newCode) = named.Where(c => c.Value != null).OrderByDescending(c => Lead(c.Key)).FirstOrDefault();
				if (newCode != null)
				{
					// The replaced length is capped at the new code's length so Substring stays in
					// range.
					int n = Math.Min(Lead(oldCode), newCode.Length);
					newRow.RowCode = newCode.Substring(0, n) + row.RowCode.Substring(n);
				}
				Base.Rows.Update(newRow);
			}

			// Clears the base row of any row, manual or generated, whose code did not receive a
			// base-row reference in this run.
			foreach (var row in Base.Rows.Select()
				.RowCast<RMRow>()
				.Where(r => !string.IsNullOrEmpty(r.BaseRowCode) && !baseRowCodes.ContainsKey(r.RowCode)))
			{
				row.BaseRowCode = null;
				Base.Rows.Update(row);
			}
			// Resolves each reference: "{X}" looks up class X in classRowCodes and "[Y]" looks up
			// group Y in groupRowCodes; a missing target throws.
			foreach (var baseRow in baseRowCodes)
			{
				var row = Base.Rows.Select()
								.RowCast<RMRow>()
								.FirstOrDefault(r => r.RowCode == baseRow.Key);
				if (row != null)
				{
					string baseRowCode = null;
					if (baseRow.Value[0] == '{') //Account Class
					{
						classRowCodes.TryGetValue(baseRow.Value.Substring(1, baseRow.Value.Length - 2), out baseRowCode);
						if (baseRowCode == null)
						{
							throw new PXException(IQMessages.BaseRowClassMissing, baseRow.Value);
						}
					}
					else if (baseRow.Value[0] == '[') //Report Group
					{
						groupRowCodes.TryGetValue(baseRow.Value.Substring(1, baseRow.Value.Length - 2), out baseRowCode);
						if (baseRowCode == null)
						{
							throw new PXException(IQMessages.BaseRowGroupMissing, baseRow.Value);
						}
					}
					// Any other first character leaves the base row null; the row is updated only
					// when the value actually changes.
					if (baseRowCode != row.BaseRowCode)
					{
						row.BaseRowCode = baseRowCode;
						Base.Rows.Update(row);
					}
				}
			}

			Base.Rows.View.RequestRefresh();
		}

		public string MapToRowCode(string Formula, Dictionary<string, string> groupRowCodes)
		{
			MatchCollection matches = Regex.Matches(Formula, @"\[.*?\]");
			foreach (Match match in matches)
			{
				string groupName = match.Value.Substring(1, match.Value.Length - 2);
				if (!groupRowCodes.ContainsKey(groupName))
					throw new PXException(IQMessages.FormulaGroupMissing, groupName);
				Formula = Tools.Replace(
					Formula,
					match.Value,
					"@" + groupRowCodes[groupName],
					StringComparison.OrdinalIgnoreCase);
			}
			return Formula;
		}

		/// <summary>
		/// Emits the rows for one group, recurses into its children in sort order, then emits the
		/// group's own closing rows into the parent's running formula.
		/// </summary>
		public void GenerateRows(int GroupID, int? DataSourceID)
		{
			groupTypes.Add(GroupID, null);
			totalFormulas.Add(GroupID, "=0");

			string totalFormula = "=0";

			// Counts the classes emitted here; it becomes the class segment and also offsets the
			// child group segments.
			int level = 0;

			bool hasChildren = groups.Any(g => g.ParentGroupID == GroupID);
			int classCount = allGroupClasses.Count(c => c.GroupID == GroupID);
			var group = groups.FirstOrDefault(g => g.GroupID == GroupID);
			IQRMDataSourceValues dsValues = null;
			if (group != null)
			{
				// Segments at this level and deeper are reset so codes from a previous sibling do
				// not carry over.
				for (int l = group.LevelNbr.Value; l < maxLevel; l++)
				{
					levelCodes[l] = "00";
				}

				// A group without a data source takes its parent's, and this is written onto the
				// loaded group so its own children inherit it too.
				group.DataSourceID = group.DataSourceID ?? DataSourceID;
				var ds = (RMDataSource)IQDataSource.Select(group.DataSourceID);
				var currDataSource = (RMDataSource)IQDataSource.Select(Base.RowSet.Cache.GetValue<IQRMRowSetExt.usrIQDataSourceID>(Base.RowSet.Current));
				// The row set override is the lower layer and the group's data source the higher
				// one; see MergeDataSources for which side wins each field.
				dsValues = MergeDataSourceRecords(currDataSource, ds);
				foreach (var groupClass in allGroupClasses.Where(c => c.GroupID == GroupID)
					.OrderBy(c => c.SortOrder))
				{
					var acctClass = acctClasses.FirstOrDefault(a => a.AccountClassID == groupClass.AccountClassID);

					groupTypes[GroupID] = groupTypes[GroupID] ?? acctClass.Type;

					// The class ordinal fills the group's segment: the first class gets "01", the
					// second "02".
					levelCodes[group.LevelNbr.Value] = (++level).ToString("00");

					// Class rows use the style one level below the group, except when Nothing or
					// Hidden is chosen, when they use the group's own level.
					var classLevel = group.LevelNbr.Value + (dsValues?.Expand?.Trim() == "N" || dsValues?.Expand?.Trim() == IQExpandType.Hidden ? 0 : 1);

					var lnk = levelLinked[classLevel] ? null : levelGL[classLevel];

					foreach (var l in styleRows.Where(l => l.Section == IQReportSection.Data && l.LevelNbr == classLevel && l.IsActive == true).OrderBy(l => l.RowCode))
					{
						// The uppercase flag comes from the level below the group, where class
						// descriptions were checked.
						var newrow = AddRow(l, group, string.Join("", levelCodes), acctClass, ref totalFormula, lnk, dsValues, levelUppercase[group.LevelNbr.Value + 1], groupClass.BaseRowCode);
						if (newrow != null)
						{
							classRowCodes.Add(acctClass.AccountClassID, newrow.RowCode);
						}
					}
					if (dsValues?.Expand?.Trim() != "N" && dsValues?.Expand?.Trim() != IQExpandType.Hidden)
					{
						// Subtotal rows after a class are kept only for a class marked Subtotal
						// that is not the first, and never for the last class of a group with no
						// children. With three classes where the second is marked, level 1 and
						// level 3 skip and level 2 emits.
						bool suppressLast = !(groupClass.Subtotal == true && level != 1) || (level == classCount && !hasChildren);
						lnk = levelLinked[classLevel] ? null : levelTotal[classLevel];
						foreach (var l in styleRows.Where(l => l.LevelNbr == group.LevelNbr + 1 && l.Section != IQReportSection.Data && l.IsActive == true).OrderBy(l => l.RowCode))
						{
							if (suppressLast && l.Section == IQReportSection.Subtotal)
								continue;
							AddRow(l, group, string.Join("", levelCodes), acctClass, ref totalFormula, lnk, dsValues, levelUppercase[group.LevelNbr.Value + 1], groupClass.BaseRowCode);
						}
					}
				}
				totalFormulas[GroupID] = totalFormula;
			}

			foreach (var g in groups.Where(g => g.ParentGroupID == GroupID).OrderBy(g => g.SortOrder))
			{
				// Child segments follow the class segments: with two classes, a child of sort
				// order 1 gets "03" at its parent's level position.
				levelCodes[g.LevelNbr.Value - 1] = (g.SortOrder.Value + level).ToString("00");
				GenerateRows(g.GroupID.Value, group.DataSourceID);
			}

			// Closing rows are written into the parent's formula, so the parent's accumulator is
			// taken here and stored back at the end.
			if (GroupID != 0 && group != null)
			{
				groupTypes[group.ParentGroupID.Value] = groupTypes[group.ParentGroupID.Value] ?? groupTypes[GroupID];
				totalFormula = totalFormulas[group.ParentGroupID.Value];
				// A hidden leaf group below level 1 without a subtotal label gets flat total rows
				// (else branch); every other group gets its level's header, subtotal and total
				// rows.
				if (dsValues?.Expand?.Trim() != IQExpandType.Hidden || hasChildren || group.Subtotal != null || group.LevelNbr == 1)
				{
					// A subtotal row is dropped for the first sibling, for the last sibling below
					// level 1, and for groups with neither a subtotal label nor a formula.
					bool suppressLast = group.SortOrder == 1
						|| (group.LevelNbr != 1 && groups.Where(g => g.ParentGroupID == group.ParentGroupID).Max(g => g.SortOrder) == group.SortOrder)
						|| (string.IsNullOrEmpty(group.Subtotal) && group.Formula == null);
					var lnk = levelLinked[group.LevelNbr.Value] ? null : levelTotal[group.LevelNbr.Value];
					// Empty groups (no children and no classes) also drop every non-subtotal row
					// except Total or Spacing rows in the Total section when the group has no
					// formula.
					bool skipped(IQReportStyleRow l) => suppressLast && l.Section == IQReportSection.Subtotal
						|| !hasChildren && classCount <= 0 && l.Section != IQReportSection.Subtotal
							&& !(l.Section == IQReportSection.Total && (l.RowType == IQRowType.Total || l.RowType == IQRowType.Spacing) && group.Formula == null);
					foreach (var l in styleRows.Where(l => l.LevelNbr == group.LevelNbr && l.Section != IQReportSection.Data && l.IsActive == true).OrderBy(l => l.RowCode))
					{
						// The group's segment holds the section code, so header and total rows of
						// one group get distinct prefixes.
						levelCodes[group.LevelNbr.Value] = l.Section;
						if (skipped(l))
							continue;
						// The row links to the group's own row that the link names, in that row's
						// section. Where the group emits no such row, the row gets no link.
						var link = styleRows.FirstOrDefault(s => s.LevelNbr == group.LevelNbr && s.Section != IQReportSection.Data && s.RowCode == (l.LinkedRowCode ?? lnk) && !skipped(s));
						var levelRow = (IQReportStyleRow)Base.Caches[typeof(IQReportStyleRow)].CreateCopy(l);
						levelRow.LinkedRowCode = link?.RowCode;
						// Same prefix as the row, but with the group's segment replaced by the
						// linked row's section, so the link points at that section's row.
						var linkPrefix = string.Join("", levelCodes.Select((code, i) => i == group.LevelNbr ? link?.Section : code));
						var newrow = AddRow(levelRow, group, string.Join("", levelCodes), null, ref totalFormula, null, dsValues, levelUppercase[group.LevelNbr.Value], group.BaseRowCode, linkPrefix);
						if (l.RowType == IQRowType.Total || group.Formula != null && l.RowType == IQRowType.Subtotal)
						{
							// Records the row that stands for the group: its Total row, or its
							// Subtotal row when the group has a formula.
							groupRowCodes.Add(group.Description, newrow.RowCode);
						}
					}
				}
				else
				{
					levelCodes[group.LevelNbr.Value] = "00";
					// Uses the data style rows of the level above, and each becomes a total row
					// over the group's accumulated formula.
					foreach (var l in styleRows.Where(l => l.Section == IQReportSection.Data && l.LevelNbr == group.LevelNbr - 1 && l.IsActive == true).OrderBy(l => l.RowCode))
					{
						// This works on a copy so that changing RowType from GL to Total does not alter
						// the cached style row, which is reused by later groups.
						var levelRow = (IQReportStyleRow)Base.Caches[typeof(IQReportStyleRow)].CreateCopy(l);
						if (levelRow.RowType == IQRowType.GL)
						{
							levelRow.RowType = IQRowType.Total;
						}
						var newrow = AddRow(levelRow, group, string.Join("", levelCodes), null, ref totalFormula, null, dsValues, levelUppercase[group.LevelNbr.Value + 1], group.BaseRowCode);
						if (levelRow.Section == IQReportSection.Total)
						{
							groupRowCodes.Add(group.Description, newrow.RowCode);
						}
					}
				}

				totalFormulas[group.ParentGroupID.Value] = totalFormula;
			}
		}

		/// <summary>
		/// The higher source overrides the lower, and each record is merged on top of an empty
		/// start so that fields the lower one lacks are filled.
		/// </summary>
		public IQRMDataSourceValues MergeDataSourceRecords(RMDataSource lower, RMDataSource higher)
		{
			var dsvLower = MergeDataSources(null, lower);
			return MergeDataSources(dsvLower, higher);
		}

		/// <summary>
		/// Non-null lower fields win over the higher record's fields. Expand and AmountType go to
		/// whichever side ranks higher, and RowDescription follows the side that won Expand. A null
		/// higher returns lower unchanged, which can be null.
		/// </summary>
		public IQRMDataSourceValues MergeDataSources(IQRMDataSourceValues lower, RMDataSource higher)
		{
			if (higher == null)
				return lower;
			var highercgl = PXCacheEx.GetExtension<RMDataSourceGL>(higher);
			var higherpm = PXCacheEx.GetExtension<RMDataSourcePM>(higher);
			int expand = GetExpandOrder(lower?.Expand, higher.Expand);
			return new IQRMDataSourceValues
			{
				AmountType = GetAmountTypeOrder(lower?.AmountType, higher.AmountType) == 1 ? lower?.AmountType : higher.AmountType,
				Expand = expand == 1 ? lower?.Expand : higher.Expand,
				RowDescription = expand == 1 ? lower?.RowDescription : higher.RowDescription,
				AccountClassID = lower?.AccountClassID ?? highercgl.AccountClassID,
				EndAccount = lower?.EndAccount ?? highercgl.EndAccount,
				EndBranch = lower?.EndBranch ?? highercgl.EndBranch,
				EndPeriod = lower?.EndPeriod ?? highercgl.EndPeriod,
				EndPeriodOffset = lower?.EndPeriodOffset ?? highercgl.EndPeriodOffset,
				EndPeriodYearOffset = lower?.EndPeriodYearOffset ?? highercgl.EndPeriodYearOffset,
				EndSub = lower?.EndSub ?? highercgl.EndSub,
				LedgerID = lower?.LedgerID ?? highercgl.LedgerID,
				OrganizationID = lower?.OrganizationID ?? highercgl.OrganizationID,
				StartAccount = lower?.StartAccount ?? highercgl.StartAccount,
				StartBranch = lower?.StartBranch ?? highercgl.StartBranch,
				StartPeriod = lower?.StartPeriod ?? highercgl.StartPeriod,
				StartPeriodOffset = lower?.StartPeriodOffset ?? highercgl.StartPeriodOffset,
				StartPeriodYearOffset = lower?.StartPeriodYearOffset ?? highercgl.StartPeriodYearOffset,
				StartSub = lower?.StartSub ?? highercgl.StartSub,
				UseMasterCalendar = lower?.UseMasterCalendar ?? highercgl.UseMasterCalendar,
				StartProject = lower?.StartProject ?? higherpm.StartProject,
				EndProject = lower?.EndProject ?? higherpm.EndProject,
				StartProjectTask = lower?.StartProjectTask ?? higherpm.StartProjectTask,
				EndProjectTask = lower?.EndProjectTask ?? higherpm.EndProjectTask,
				StartAccountGroup = lower?.StartAccountGroup ?? higherpm.StartAccountGroup,
				EndAccountGroup = lower?.EndAccountGroup ?? higherpm.EndAccountGroup,
				StartInventory = lower?.StartInventory ?? higherpm.StartInventory,
				EndInventory = lower?.EndInventory ?? higherpm.EndInventory,
			};
		}

		/// <summary>
		/// Returns 1 to keep the lower value and 2 to take the higher one. A null or unknown lower
		/// loses, a null or unknown higher loses, and on equal rank the lower is kept. Example:
		/// lower "S" (rank 1) and higher "N" (rank 3) return 2, so "N" is used.
		/// </summary>
		public int GetExpandOrder(string Lower, string Higher)
		{
			if (Lower == null) return 2;
			if (Higher == null) return 1;
			if (!IQExpandOrder.TryGetValue(Lower, out var order1))
				return 2;
			if (!IQExpandOrder.TryGetValue(Higher, out var order2))
				return 1;
			return order1 < order2 ? 2 : 1;
		}

		/// <summary>
		/// Same result codes as GetExpandOrder: the larger amount type wins, and on a tie the lower
		/// is kept.
		/// </summary>
		public int GetAmountTypeOrder(short? Lower, short? Higher)
		{
			if (Lower == null) return 2;
			if (Higher == null) return 1;
			return Lower < Higher ? 2 : 1;
		}

		/// <summary>
		/// Builds one row from a style row, then inserts it or reuses an old row with the same
		/// code, and attaches its own data source and style records. It also adds GL and total rows
		/// to the caller's running formula through totalFormula.
		/// </summary>
		public RMRow AddRow(IQReportStyleRow levelRow, IQReportGroup group, string prefix, PX.Objects.GL.AccountClass accountClass, ref string totalFormula, string linkedRowCode, IQRMDataSourceValues overrideDS, bool Uppercase, string baseRowcode, string linkPrefix = null)
		{
			// Class rows compare the group's own type with the class type; group rows compare the
			// parent's type with the group's type. GetSign uses the pair.
			var groupType = accountClass != null ? groupTypes[group.GroupID.Value] : groupTypes[group.ParentGroupID.Value];
			var acctType = accountClass != null ? accountClass.Type : groupTypes[group.GroupID.Value];

			var c = GetRMRow(levelRow, group);

			var ds = (RMDataSource)IQDataSource.Select(levelRow.DataSourceID);
			// The style row's own data source is layered on top of the merged group override.
			var dsValues = MergeDataSources(overrideDS, ds);
			// Only GL rows carry an amount type.
			if (c.RowType != IQRowType.GL && dsValues.AmountType != 0)
			{
				dsValues.AmountType = 0;
			}

			c.RowCode = prefix + c.RowCode;
			if (c.RowType == IQRowType.Caption || c.RowType == IQRowType.Total || c.RowType == IQRowType.Subtotal || c.RowType == IQRowType.GL)
			{
				var description = accountClass != null ? accountClass.Descr : group.Description;
				if (c.RowType == IQRowType.Total)
				{
					// Prefixes "Total " (or "TOTAL ") except on header-section rows and on a
					// hidden group's rows with no class and no children.
					if ((accountClass != null || dsValues.Expand != IQExpandType.Hidden || groups.Any(g => g.ParentGroupID == group.GroupID)) && levelRow.Section != IQReportSection.Header)
					{
						description = (Uppercase ? "TOTAL " : "Total ") + description;
					}
				}
				else if (c.RowType == IQRowType.Subtotal)
				{
					// Group rows with a subtotal label use it as is; otherwise formula groups keep
					// the bare description and others read "Subtotal After" plus the description.
					description = accountClass == null && group.Subtotal != null ? group.Subtotal : (group.Formula != null ? "" : (Uppercase ? "SUBTOTAL AFTER " : "Subtotal After ")) + description;
				}
				c.Description = description;
			}
			if (c.RowType == IQRowType.Total || c.RowType == IQRowType.Subtotal || c.RowType == IQRowType.GL)
			{
				// Class rows are recorded for class lookups; both class and group rows register
				// their base-row reference for resolution after generation.
				if (accountClass != null)
				{
					classRowCodes.Add(c.RowCode, accountClass.AccountClassID);
					if (baseRowcode != null)
					{
						baseRowCodes.Add(c.RowCode, baseRowcode);
					}
				}
				else
				{
					if (baseRowcode != null)
					{
						baseRowCodes.Add(c.RowCode, baseRowcode);
					}
				}
			}
			// Spacing style rows are emitted as Caption rows, but only after the formula and total
			// handling above have checked for it.
			if (c.RowType == IQRowType.Spacing)
			{
				c.RowType = IQRowType.Caption;
			}

			if (c.LinkedRowCode != null && c.RowType != IQRowType.GL)
			{
				// An explicit link from the style row gets the link prefix (section swapped) when
				// given; a default link from the caller gets the row's own prefix.
				c.LinkedRowCode = (linkPrefix ?? prefix) + c.LinkedRowCode;
			}
			else if (linkedRowCode != null && c.RowType != IQRowType.GL)
			{
				c.LinkedRowCode = prefix + linkedRowCode;
			}

			if (c.RowType == IQRowType.Total)
			{
				if (accountClass == null)
				{
					// A group total takes the formula collected from its own classes and children,
					// then appends itself to the parent's accumulator; for example "=0" becomes
					// "=0-@0200T".
					c.Formula = totalFormulas[group.GroupID.Value] != "=" ? totalFormulas[group.GroupID.Value] : null;
					totalFormula += GetSign(groupType, acctType) + "@" + c.RowCode;
				}
				else
				{
					// A class total refers only to the last term added; "=0+@0101G-@0102G" gives
					// "=@0102G".
					var end = totalFormula.LastIndexOf("@");
					c.Formula = end != -1 ? "=" + totalFormula.Substring(end) : null;
				}

			}
			if (c.RowType == IQRowType.Subtotal)
			{
				// Without a group formula, a subtotal becomes a Total row over everything
				// accumulated so far; with one, the group formula is used and its "[group]" names
				// are mapped later.
				if (group.Formula == null)
				{
					c.RowType = IQRowType.Total;
					c.Formula = totalFormula != "=" ? totalFormula : null;
				}
				else
					c.Formula = group.Formula;
			}
			if (dsValues.Expand == IQExpandType.Hidden && accountClass != null)
			{
				c.PrintControl = 1;
			}

			RMDataSource rmds = null;
			// A row with the same code is reused. When any layout field differs, the old row takes
			// the new values and is marked generated again.
			if (oldRows.TryGetValue(c.RowCode, out var oldrow))
			{
				var c1 = (RMRow)oldrow;
				if (Base.Rows.Cache.ObjectsEqual<RMRow.columnGroupID, RMRow.description, RMRow.format, RMRow.formula, RMRow.height, RMRow.hideZero, RMRow.indent>(c, c1)
					&& Base.Rows.Cache.ObjectsEqual<RMRow.lineStyle, RMRow.linkedRowCode, RMRow.pageBreak, RMRow.printControl, RMRow.rowType, RMRow.suppressEmpty, RMRow.unitGroupID>(c, c1))
				{
					c = c1;
				}
				else
				{
					c1.ColumnGroupID = c.ColumnGroupID;
					c1.Description = c.Description;
					c1.Format = c.Format;
					c1.Formula = c.Formula;
					c1.Height = c.Height;
					c1.HideZero = c.HideZero;
					c1.Indent = c.Indent;
					c1.LineStyle = c.LineStyle;
					c1.LinkedRowCode = c.LinkedRowCode;
					c1.PageBreak = c.PageBreak;
					c1.PrintControl = c.PrintControl;
					c1.RowType = c.RowType;
					c1.SuppressEmpty = c.SuppressEmpty;
					c1.UnitGroupID = c.UnitGroupID;
					var newext = PXCacheEx.GetExtension<IQRMRowExt>(c1);
					newext.UsrIQManual = false;
					c = Base.Rows.Update(c1);
				}

				// Removing the entry keeps the reused row from being deleted after generation.
				oldRows.Remove(c1.RowCode);

				// The data source from the initial join is used when present, then a direct
				// lookup, then a new record; an existing one is rewritten only when the merged
				// values compare unequal.
				rmds = (RMDataSource)oldrow;
				if (rmds == null || rmds.DataSourceID == null)
				{
					rmds = (RMDataSource)IQDataSource.Select(c1.DataSourceID);
				}
				if (rmds == null)
				{
					rmds = InsertDataSource(dsValues);
					c.DataSourceID = rmds.DataSourceID;
					c = Base.Rows.Update(c);
				}
				else if (MergeDataSources(null, rmds) != dsValues)
				{
					CopyDataSource(rmds, dsValues);
					IQDataSource.Update(rmds);
				}
				// A row with no style gets a copy of the style row's style; otherwise the old
				// style takes the new display attributes while keeping its own ID.
				RMStyle styleOld = IQStyle.Select(c.StyleID);
				RMStyle styleNew = IQStyle.Select(levelRow.StyleID);
				if (styleOld == null)
				{
					styleOld = CopyStyle(levelRow.StyleID);
					c.StyleID = styleOld.StyleID;
					c = Base.Rows.Update(c);
				}
				else if (!IQStyle.Cache.ObjectsEqual<RMStyle.backColor, RMStyle.color, RMStyle.fontName, RMStyle.fontSize, RMStyle.fontSizeType, RMStyle.fontStyle, RMStyle.textAlign>(styleOld, styleNew))
				{
					int? old = styleOld.StyleID;
					IQStyle.Cache.RestoreCopy(styleOld, styleNew);
					styleOld.StyleID = old;
					IQStyle.Update(styleOld);
				}
			}
			else
			{
				// A new row gets its own data source and style records so later edits never reach
				// the style's shared records.
				rmds = InsertDataSource(dsValues);
				c.DataSourceID = rmds.DataSourceID;
				var style = CopyStyle(levelRow.StyleID);
				c.StyleID = style.StyleID;
				c = Base.Rows.Insert(c);
				var newext = PXCacheEx.GetExtension<IQRMRowExt>(c);
				// Insert ran the FieldDefaulting handler that marks rows in a group-set row set as
				// manual, so the flag is cleared afterwards.
				newext.UsrIQManual = false;
				c = Base.Rows.Update(c);
			}

			string accClassID = null;
			// A GL row for a class adds its signed term to the running formula used by the totals
			// that follow.
			if (c.RowType == IQRowType.GL && accountClass?.AccountClassID != null)
			{
				accClassID = accountClass.AccountClassID;
				totalFormula += GetSign(groupType, acctType) + "@" + c.RowCode;
			}
			// Only GL rows that are generated for a class keep an account class in their
			// data source. All other rows have it cleared so the old class mapping cannot persist.
			if ((string)IQDataSource.Cache.GetValue<RMDataSourceGL.accountClassID>(rmds) != accClassID)
			{
				var cgl = rmds.GetExtension<RMDataSourceGL>();
				cgl.AccountClassID = accClassID;
				IQDataSource.Update(rmds);
			}

			return c;
		}

		/// <summary>
		/// Returns an uncached row carrying the style row's layout fields; the caller adds the
		/// prefix and inserts it.
		/// </summary>
		public RMRow GetRMRow(IQReportStyleRow levelRow, IQReportGroup group)
		{
			var c = (RMRow)Base.Rows.Cache.CreateInstance();
			c.RowSetCode = Base.RowSet.Current.RowSetCode;

			c.RowCode = levelRow.RowCode;
			c.Description = levelRow.Description;
			c.RowType = levelRow.RowType;
			c.Formula = levelRow.Formula;
			c.Format = levelRow.Format;
			c.LineStyle = levelRow.LineStyle;
			c.SuppressEmpty = levelRow.SuppressEmpty;
			c.HideZero = levelRow.HideZero;
			c.Height = levelRow.Height;
			c.Indent = levelRow.Indent;
			c.LinkedRowCode = levelRow.LinkedRowCode;
			c.ColumnGroupID = levelRow.ColumnGroupID;
			c.UnitGroupID = levelRow.UnitGroupID;
			c.PrintControl = levelRow.PrintControl;
			c.PageBreak = levelRow.PageBreak;

			return c;
		}

		/// <summary>
		/// Returns a new data source record with the same values, or null when the ID is not found.
		/// </summary>
		public RMDataSource CopyDataSource(int? dataSourceID)
		{
			return CopyDataSourceRecord((RMDataSource)IQDataSource.Select(dataSourceID));
		}
		/// <summary>
		/// With no destination ID, a new copy is inserted; otherwise the destination record's
		/// cached values are overwritten with the source's.
		/// </summary>
		public RMDataSource CopyDataSourceInto(int? srcID, int? dstID)
		{
			if (dstID == null)
			{
				return CopyDataSource(srcID);
			}
			else
			{
				var srcRow = (RMDataSource)IQDataSource.Select(srcID);
				var dstRow = (RMDataSource)IQDataSource.Select(dstID);
				IQDataSource.Cache.RestoreCopy(dstRow, srcRow);
				return dstRow;
			}
		}
		public RMDataSource CopyDataSourceRecord(RMDataSource srcDataSource)
		{
			if (srcDataSource != null)
			{
				// The ID is cleared on a copy so Insert assigns a new one and the source record is
				// untouched.
				srcDataSource = (RMDataSource)IQDataSource.Cache.CreateCopy(srcDataSource);
				srcDataSource.DataSourceID = null;
				return IQDataSource.Insert(srcDataSource);
			}
			return null;
		}

		/// <summary>
		/// Inserts a blank data source and fills it from the merged values; null values give a null
		/// result.
		/// </summary>
		public RMDataSource InsertDataSource(IQRMDataSourceValues dsValues)
		{
			if (dsValues == null)
				return null;
			var rmds = IQDataSource.Insert();
			return CopyDataSource(rmds, dsValues);
		}
		public RMDataSource CopyDataSource(RMDataSource ds, IQRMDataSourceValues dsValues)
		{
			if (dsValues == null)
				return null;
			// Hidden is stored as Nothing because it only matters during generation.
			ds.Expand = MapExpand(dsValues.Expand);
			ds.RowDescription = dsValues.RowDescription;
			ds.AmountType = dsValues.AmountType;
			var cgl = ds.GetExtension<RMDataSourceGL>();
			cgl.AccountClassID = dsValues.AccountClassID;
			cgl.EndAccount = dsValues.EndAccount;
			cgl.EndBranch = dsValues.EndBranch;
			cgl.EndPeriod = dsValues.EndPeriod;
			cgl.EndPeriodOffset = dsValues.EndPeriodOffset;
			cgl.EndPeriodYearOffset = dsValues.EndPeriodYearOffset;
			cgl.EndSub = dsValues.EndSub;
			cgl.LedgerID = dsValues.LedgerID;
			cgl.OrganizationID = dsValues.OrganizationID;
			cgl.StartAccount = dsValues.StartAccount;
			cgl.StartBranch = dsValues.StartBranch;
			cgl.StartPeriod = dsValues.StartPeriod;
			cgl.StartPeriodOffset = dsValues.StartPeriodOffset;
			cgl.StartPeriodYearOffset = dsValues.StartPeriodYearOffset;
			cgl.StartSub = dsValues.StartSub;
			cgl.UseMasterCalendar = dsValues.UseMasterCalendar;
			var cpm = ds.GetExtension<RMDataSourcePM>();
			cpm.StartProject = dsValues.StartProject;
			cpm.EndProject = dsValues.EndProject;
			cpm.StartProjectTask = dsValues.StartProjectTask;
			cpm.EndProjectTask = dsValues.EndProjectTask;
			cpm.StartAccountGroup = dsValues.StartAccountGroup;
			cpm.EndAccountGroup = dsValues.EndAccountGroup;
			cpm.StartInventory = dsValues.StartInventory;
			cpm.EndInventory = dsValues.EndInventory;
			return IQDataSource.Update(ds);
		}

		/// <summary>
		/// Maps Hidden to "N" and returns every other value unchanged, including null.
		/// </summary>
		public static string MapExpand(string value)
		{
			switch (value)
			{
				case IQExpandType.Hidden:
					return "N";
			}
			return value;
		}

		/// <summary>
		/// Returns an inserted copy of the style with a new ID, or null when the style is not
		/// found.
		/// </summary>
		public RMStyle CopyStyle(int? styleID)
		{
			RMStyle rmstyle = IQStyle.Select(styleID);
			if (rmstyle != null)
			{
				rmstyle = (RMStyle)IQStyle.Cache.CreateCopy(rmstyle);
				rmstyle.StyleID = null;
				rmstyle = IQStyle.Insert(rmstyle);
				return rmstyle;
			}
			return null;
		}
		/// <summary>
		/// With no destination ID, a new copy is inserted; otherwise the destination record's
		/// cached values are overwritten with the source's.
		/// </summary>
		public RMStyle CopyStyleInto(int? srcID, int? dstID)
		{
			if (dstID == null)
			{
				return CopyStyle(srcID);
			}
			else
			{
				RMStyle srcRow = IQStyle.Select(srcID);
				RMStyle dstRow = IQStyle.Select(dstID);
				IQStyle.Cache.RestoreCopy(dstRow, srcRow);
				return dstRow;
			}
		}

		/// <summary>
		/// The term is subtracted when the two types sit on opposite sides: "A" or "I" against "L"
		/// or "E". Example: group "A" with account "L" gives "-"; group "A" with account "I" gives
		/// "+".
		/// </summary>
		public string GetSign(string groupType, string acctType)
		{

			if ((groupType == "A" || groupType == "I") && (acctType == "L" || acctType == "E") || (groupType == "L" || groupType == "E") && (acctType == "A" || acctType == "I"))
			{
				return "-";
			}
			else
			{
				return "+";
			}
		}
		#endregion

		/// <summary>
		/// Flat holder for merged data source values, so group, row set and style data sources can
		/// be layered without touching the records.
		/// </summary>
		public class IQRMDataSourceValues
		{
			public string AccountClassID;
			public short? AmountType;
			public string EndAccount;
			public string EndAccountGroup;
			public string EndBranch;
			public string EndInventory;
			public string EndPeriod;
			public short? EndPeriodOffset;
			public short? EndPeriodYearOffset;
			public string EndProject;
			public string EndProjectTask;
			public string EndSub;
			public string Expand;
			public int? LedgerID;
			public int? OrganizationID;
			public string RowDescription;
			public string StartAccount;
			public string StartAccountGroup;
			public string StartBranch;
			public string StartInventory;
			public string StartPeriod;
			public short? StartPeriodOffset;
			public short? StartPeriodYearOffset;
			public string StartProject;
			public string StartProjectTask;
			public string StartSub;
			public bool? UseMasterCalendar;

			/// <summary>
			/// Two nulls are equal and one null is unequal. Otherwise only the listed fields are
			/// compared, with Expand compared after MapExpand so Hidden equals "N"; a difference
			/// only in fields outside the list, such as the account class, leaves the values equal.
			/// </summary>
			public static bool operator ==(IQRMDataSourceValues left, IQRMDataSourceValues right)
			{
				if (left is null && right is null)
					return true;
				if (left is null && !(right is null) || !(left is null) && right is null)
					return false;
				return left.AmountType == right.AmountType
					&& left.EndBranch == right.EndBranch
					&& left.EndPeriod == right.EndPeriod
					&& left.EndPeriodOffset == right.EndPeriodOffset
					&& left.EndPeriodYearOffset == right.EndPeriodYearOffset
					&& left.EndSub == right.EndSub
					&& IQRMRowSetMaintExt.MapExpand(left.Expand) == IQRMRowSetMaintExt.MapExpand(right.Expand)
					&& left.LedgerID == right.LedgerID
					&& left.OrganizationID == right.OrganizationID
					&& left.RowDescription == right.RowDescription
					&& left.StartBranch == right.StartBranch
					&& left.StartPeriod == right.StartPeriod
					&& left.StartPeriodOffset == right.StartPeriodOffset
					&& left.StartPeriodYearOffset == right.StartPeriodYearOffset
					&& left.StartSub == right.StartSub
					&& left.UseMasterCalendar == right.UseMasterCalendar;
			}
			public static bool operator !=(IQRMDataSourceValues left, IQRMDataSourceValues right)
			{
				return !(left == right);
			}
		}
	}
}
