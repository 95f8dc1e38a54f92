/*
 * Edits a report style made of numbered levels, each holding rows that can point to a data source
 * and a format record. A new level gets the next number, only the last level can be deleted, and
 * deleting a level removes its rows. Copy Style discards pending edits and clones the style with
 * its rows and fresh copies of each row's data source and format. It then saves and can move group
 * sets and row sets onto the new code in a long operation. Saving changes to rows, sources or
 * formats regenerates, in the background, every row set linked to the style.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PX.Common;
using PX.Data;
using PX.Objects.CS;
using PX.Data.BQL;

namespace PX.CS.IQFR
{
  /// <summary>
  /// The primary-graph base supplies the Save, Cancel and Insert actions that this graph presses
  /// and enables.
  /// </summary>
  public class IQReportStyleMaint : PXGraph<IQReportStyleMaint, IQReportStyle>
  {
    public PXSelect<IQReportStyle> ReportStyle;

    /// <summary>
    /// The level filter reads the current level record, so this grid shows only the rows of the
    /// level selected in Levels.
    /// </summary>
    public PXSelect<IQReportStyleRow,
      Where<IQReportStyleRow.reportStyleCode, Equal<Current<IQReportStyle.reportStyleCode>>,
          And<IQReportStyleRow.levelNbr, Equal<Current<IQReportStyleLevel.levelNbr>>>>,
      OrderBy<Asc<IQReportStyleRow.rowCode>>> LevelRows;

    public PXSelect<IQReportStyleLevel,
      Where<IQReportStyleLevel.reportStyleCode, Equal<Current<IQReportStyle.reportStyleCode>>>> Levels;

    /// <summary>
    /// DataSource and Style are looked up by an ID passed to Select, and their caches receive the
    /// copies made while a style is copied.
    /// </summary>
    public PXSelect<RMDataSource, Where<RMDataSource.dataSourceID, Equal<Required<RMDataSource.dataSourceID>>>> DataSource;

    public PXSelect<RMStyle, Where<RMStyle.styleID, Equal<Required<RMStyle.styleID>>>> Style;

    /// <summary>
    /// Dialog record for Copy Style, holding the new code and whether existing group and row sets
    /// should switch to it.
    /// </summary>
    [Serializable]
    [PXHidden]
    public class IQParamFilter : PXBqlTable, IBqlTable
    {
      #region NewStyleCode
      public abstract class newStyleCode : PX.Data.BQL.BqlString.Field<newStyleCode> { }
      /// <summary>
      /// The mask allows up to 15 characters, matching the string length.
      /// </summary>
      [PXDBString(15, IsUnicode = true, InputMask = ">aaaaaaaaaaaaaaa")]
      [PXUIField(DisplayName = "New Code")]
      public virtual String NewStyleCode { get; set; }
      #endregion
      #region UpdateExisting
      public abstract class updateExisting : PX.Data.BQL.BqlBool.Field<updateExisting> { }
      [PXDBBool]
      [PXDefault(false)]
      [PXUIField(DisplayName = "Update existing Group/Row Sets to new Style")]
      public virtual Boolean? UpdateExisting { get; set; }
      #endregion
    }

    public PXFilter<IQParamFilter> Parameter;

    public override bool CanClipboardCopyPaste() { return false; }

		protected virtual void _(Events.FieldDefaulting<IQReportStyleLevel, IQReportStyleLevel.levelNbr> e)
    {
      if (e.Row == null) return;
		  // Max over no levels gives null, null + 1 stays null, and ?? turns that into 1. With
		  // levels 1 and 2 present, the new level gets 3.
		  e.NewValue = (Levels.Select().FirstTableItems.Max(l => l.LevelNbr) + 1) ?? 1;
    }

    protected virtual void _(Events.FieldVerifying<IQReportStyleRow, IQReportStyleRow.rowCode> e)
    {
      if (e.Row == null) return;
      // Only rows of the same style and level are searched, and the edited row is excluded by
      // RowNbr, so re-entering its own code passes.
      if (PXSelect<IQReportStyleRow,
            Where<IQReportStyleRow.reportStyleCode, Equal<Current<IQReportStyle.reportStyleCode>>,
              And<IQReportStyleRow.levelNbr, Equal<Required<IQReportStyleRow.levelNbr>>>>>.Select(this, e.Row.LevelNbr)
            .FirstTableItems.Any(r => r.RowCode == (string)e.NewValue && r.RowNbr != e.Row.RowNbr))
      {
        // The error is attached to the field instead of thrown, and the value is cleared, so the
        // row stays in the cache with no code.
        e.Cache.RaiseExceptionHandling<IQReportStyleRow.rowCode>(e.Row, null, new PXSetPropertyException(IQMessages.RowcodeAlreadyExists, PXErrorLevel.Error, e.NewValue));
        e.NewValue = null;
      }
    }
    protected virtual void _(Events.RowInserted<IQReportStyleLevel> e)
    {
      // A level that has no number yet is skipped.
      if (e.Row?.LevelNbr == null)
        return;

      // Each new level starts with one row inserted through LevelRows.
      LevelRows.Insert();
      // Held keeps the level in the cache without a pending insert, and clearing IsDirty stops the
      // level on its own from marking the screen as changed.
      e.Cache.SetStatus(e.Row, PXEntryStatus.Held);
      e.Cache.IsDirty = false;
    }

    protected virtual void _(Events.RowDeleting<IQReportStyleLevel> e)
    {
      // When the whole style is being deleted, its levels may be removed in any order.
      if (e.Row?.LevelNbr == null || ReportStyle.Cache.GetStatus(ReportStyle.Current) == PXEntryStatus.Deleted) return;
      int? maxLevel = Levels.Select().FirstTableItems.Max(l => l.LevelNbr);
      // With levels 1 to 3, deleting level 2 throws and deleting level 3 passes. A null maximum
      // makes the comparison false.
      if (e.Row.LevelNbr < maxLevel)
      {
        throw new PXException(IQMessages.OnlyLastLevelCanBeDeleted);
      }
    }

    protected virtual void _(Events.RowDeleted<IQReportStyleLevel> e)
    {
      if (e.Row == null) return;
      // Deleting the rows through LevelRows raises each row's own delete events.
      foreach (IQReportStyleRow row in PXSelect<IQReportStyleRow,
        Where<IQReportStyleRow.reportStyleCode, Equal<Current<IQReportStyle.reportStyleCode>>,
          And<IQReportStyleRow.levelNbr, Equal<Required<IQReportStyleRow.levelNbr>>>>>.Select(this, e.Row.LevelNbr))
      {
        LevelRows.Delete(row);
      }
    }

    protected virtual void _(Events.RowSelected<IQReportStyleRow> e)
    {
      if (e.Row == null) return;
      // Only rows in the Data section can take a data source.
      PXUIFieldAttribute.SetEnabled<IQReportStyleRow.dataSourceID>(e.Cache, e.Row, e.Row.Section == IQReportSection.Data);
    }

    protected virtual void _(Events.RowSelected<IQReportStyle> e)
    {
      if (e.Row == null) return;
      bool Licensed = IQReportSetupMaint.ProductLicensed(this);
      ReportStyle.AllowInsert = Licensed;
      ReportStyle.AllowUpdate = Licensed;
      Insert.SetEnabled(Licensed);
      PXUIFieldAttribute.SetError<IQReportStyle.reportStyleCode>(e.Cache, e.Row, Licensed ? null : "EFR is not Licensed!");
      CopyReportStyle.SetEnabled(e.Row?.ReportStyleCode != null && Licensed);
      // A new level can be added only while fewer than four exist.
      Levels.AllowInsert = Levels.Select().Count < 4;
    }

    protected virtual void _(Events.RowInserting<IQReportStyle> e)
    {
      // A code that IQCommon.GetEnabledCode rejects stops the insert with the ReservedCode
      // message.
      if (!VELRATO.IQCommon.GetEnabledCode(e.Row.ReportStyleCode))
      {
        throw new PXSetPropertyException(IQMessages.ReservedCode);
      }
    }

    protected virtual void _(Events.RowSelected<IQParamFilter> e)
    {
      // The warning shows only while UpdateExisting is ticked.
      PXUIFieldAttribute.SetWarning<IQParamFilter.updateExisting>(e.Cache, e.Row, e.Row?.UpdateExisting == true ? IQMessages.ReplaceStyleWarning : null);
    }

    protected virtual void _(Events.RowUpdated<IQReportStyleRow> e)
    {
      if (e.Row == null) return;
      // Any updated or inserted row asks the level grid to reload.
      Levels.View.RequestRefresh();
    }

    protected virtual void _(Events.RowInserted<IQReportStyleRow> e)
    {
      if (e.Row == null) return;
      Levels.View.RequestRefresh();
    }

    #region Copy Report Style
    public PXAction<IQReportStyle> CopyReportStyle;
    [PXUIField(DisplayName = "Copy Style", MapEnableRights = PXCacheRights.Insert, MapViewRights = PXCacheRights.Insert)]
    [PXButton(ConfirmationType = PXConfirmationType.Always, ConfirmationMessage = "Any unsaved changes will be discarded.")]
    protected virtual IEnumerable copyReportStyle(PXAdapter adapter)
    {
      // AskExt opens the dialog. A cancelled dialog or an empty code falls through and returns the
      // adapter's records unchanged.
      if (ReportStyle.Current != null && Parameter.AskExt() == WebDialogResult.OK && !string.IsNullOrEmpty(Parameter.Current.NewStyleCode))
      {
        // The dialog values and the old code are kept in locals before Cancel.Press resets the
        // graph's pending changes.
        string NewStyleCode = Parameter.Current.NewStyleCode;
        string OldStyleCode = ReportStyle.Current.ReportStyleCode;
        bool UpdateExisting = Parameter.Current.UpdateExisting == true;

        // Discarding edits first makes the copy from the stored style, as the confirmation message
        // warns.
        Cancel.Press(adapter);
        IQReportStyle newReportStyle = CopyStyle(ReportStyle.Current, NewStyleCode);
        if (newReportStyle != null)
        {
          // Saving runs Persist, which may start a long operation to regenerate row sets.
          // ReplaceStyle waits for that operation before it starts its own.
          Save.Press();
          if (UpdateExisting)
          {
            ReplaceStyle(OldStyleCode, newReportStyle.ReportStyleCode);
          }
          // Returning the new record makes it the one shown, and yield break skips the adapter's
          // records.
          yield return newReportStyle;
          yield break;
        }
      }

      foreach (IQReportStyle rs in adapter.Get())
        yield return rs;
    }

    public IQReportStyle CopyStyle(IQReportStyle oldStyle, string NewStyleCode)
    {
      // The current style is captured before Insert moves Current to the new record, and its rows
      // are the ones copied.
      IQReportStyle oldReportStyle = ReportStyle.Current;

      IQReportStyle newReportStyle = (IQReportStyle)ReportStyle.Cache.CreateCopy(oldStyle);
      newReportStyle.ReportStyleCode = NewStyleCode;
      // NoteID is cleared so the copy does not share the source's note record.
      newReportStyle.NoteID = null;
      newReportStyle = ReportStyle.Insert(newReportStyle);
      //now copy all Style Rows
      if (newReportStyle != null)
      {
        CopyStyleRows(oldReportStyle, newReportStyle);
      }
      return newReportStyle;
    }

    public void CopyStyleRows(IQReportStyle SrcReportStyle, IQReportStyle DstReportStyle)
    {
      // The counter is reset on the new header and pushed through Update before any row is
      // inserted, so the copy does not carry over the source's count.
      DstReportStyle.LineCntr = 0;
      DstReportStyle = ReportStyle.Update(DstReportStyle);
      // Rows of every level of the source style are read, not only the level now shown.
      foreach (IQReportStyleRow SrcStyleRow in PXSelect<IQReportStyleRow, Where<IQReportStyleRow.reportStyleCode, Equal<Required<IQReportStyle.reportStyleCode>>>>.Select(this, SrcReportStyle.ReportStyleCode))
      {
        // A copy of the fetched source record becomes the new row after its keys and NoteID are
        // cleared, so the copy gets new keys and the cached source row keeps its own.
        IQReportStyleRow DstStyleRow = (IQReportStyleRow)LevelRows.Cache.CreateCopy(SrcStyleRow);
        DstStyleRow.ReportStyleCode = null;
        DstStyleRow.RowNbr = null;
        DstStyleRow.NoteID = null;

        DstStyleRow = LevelRows.Insert(DstStyleRow);
        if (DstStyleRow != null)
        {
          // Each row gets its own copy of the source and format records, so later edits to the
          // copy leave the old style's records as they are. An ID that is not found leaves the
          // field null.
          RMDataSource tmpDataSource = CopyDataSource(SrcStyleRow.DataSourceID);
          DstStyleRow.DataSourceID = tmpDataSource?.DataSourceID;
          RMStyle tmpStyle = CopyStyle(SrcStyleRow.StyleID);
          DstStyleRow.StyleID = tmpStyle?.StyleID;
        }
      }
    }

    public RMDataSource CopyDataSource(int? dataSourceID)
    {
      RMDataSource oldDataSource = (RMDataSource)DataSource.Select(dataSourceID);
      if (oldDataSource != null)
      {
        // Clearing the ID of a copy lets the insert assign a new one; a missing source returns
        // null and leaves the row without a source.
        oldDataSource = (RMDataSource)DataSource.Cache.CreateCopy(oldDataSource);
        oldDataSource.DataSourceID = null;
        oldDataSource = DataSource.Insert(oldDataSource);
        return oldDataSource;
      }
      return null;
    }

    public RMStyle CopyStyle(int? styleID)
    {
      // PXResultset.From yields the first record found, or null when there is none.
      RMStyle oldStyle = PXResultset<RMStyle>.From(Style.Select(styleID));
      if (oldStyle != null)
      {
        oldStyle = (RMStyle)Style.Cache.CreateCopy(oldStyle);
        oldStyle.StyleID = null;
        oldStyle = Style.Insert(oldStyle);
        return oldStyle;
      }
      return null;
    }

    public void ReplaceStyle(string OldStyleID, string NewStyleID)
    {
      if (OldStyleID == null || NewStyleID == null) return;

      // Waiting first lets a regeneration started by the preceding save finish before the two
      // updates begin.
      PXLongOperation.WaitCompletion(this.UID);
      // The updates run in the background and take only the two codes, which the static methods
      // use on graphs they create themselves.
      PXLongOperation.StartOperation(this, delegate ()
      {
        UpdateGroupSets(OldStyleID, NewStyleID);
        UpdateRowSets(OldStyleID, NewStyleID);
      });
    }

    public static void UpdateGroupSets(string OldStyleID, string NewStyleID)
    {
      if (OldStyleID == null || NewStyleID == null) return;

      // One graph is reused, and Clear before each record drops the previous record's cache, so
      // each group set is updated and persisted on its own.
      IQReportGroupSetMaint graph = PXGraph.CreateInstance<IQReportGroupSetMaint>();
      foreach (IQReportGroupSet groupSet in PXSelect<IQReportGroupSet, Where<IQReportGroupSet.reportStyleCode, Equal<Required<IQReportGroupSet.reportStyleCode>>>>.Select(graph, OldStyleID))
      {
        graph.Clear();
        graph.ReportGroupSet.Current = groupSet;
        graph.ReportGroupSet.Current.ReportStyleCode = NewStyleID;
        graph.ReportGroupSet.Update(graph.ReportGroupSet.Current);
        graph.Persist();
      }
    }

    public static void UpdateRowSets(string OldStyleID, string NewStyleID)
    {
      if (OldStyleID == null || NewStyleID == null) return;

      RMRowSetMaint graph = PXGraph.CreateInstance<RMRowSetMaint>();
      // Row sets keep the style code in an extension field, so they are found by that field and
      // the new code is written to the extension before Update.
      foreach (RMRowSet rowSet in PXSelect<RMRowSet, Where<IQRMRowSetExt.usrIQReportStyleCode, Equal<Required<IQRMRowSetExt.usrIQReportStyleCode>>>>.Select(graph, OldStyleID))
      {
        graph.Clear();
        graph.RowSet.Current = rowSet;
        IQRMRowSetExt rs = graph.RowSet.Current.GetExtension<IQRMRowSetExt>();
        rs.UsrIQReportStyleCode = NewStyleID;
        graph.RowSet.Update(graph.RowSet.Current);
        graph.Persist();
      }
    }

    #endregion
    public override void Persist()
    {
      // The change lists are checked before base.Persist, because saving clears them.
      bool updated = (LevelRows.Cache.Updated.Count() > 0
        || LevelRows.Cache.Inserted.Count() > 0
        || LevelRows.Cache.Deleted.Count() > 0
        || DataSource.Cache.Updated.Count() > 0
        || DataSource.Cache.Inserted.Count() > 0
        || DataSource.Cache.Deleted.Count() > 0
        || Style.Cache.Updated.Count() > 0
        || Style.Cache.Inserted.Count() > 0
        || Style.Cache.Deleted.Count() > 0);
      base.Persist();
      if (updated && ReportStyle.Current != null)
      {
        // Row sets are regenerated only when rows, sources or formats changed, not for header-only
        // edits. The code is read now, as the operation may run after Current has changed.
        string reportStyleCode = ReportStyle.Current.ReportStyleCode;
        PXLongOperation.StartOperation(this, delegate ()
        {
          RegenerateRowSets(reportStyleCode);
        });
      }
    }

    public static void RegenerateRowSets(string ReportStyleID)
    {
      if (ReportStyleID == null) return;

      RMRowSetMaint graph = PXGraph.CreateInstance<RMRowSetMaint>();
      // GenerateRows works on the row set set as Current, so Current is assigned for each set
      // before it is called and the result is persisted.
      IQRMRowSetMaintExt extGraph = graph.GetExtension<IQRMRowSetMaintExt>();
      foreach (RMRowSet rowSet in PXSelect<RMRowSet, Where<IQRMRowSetExt.usrIQReportStyleCode, Equal<Required<IQRMRowSetExt.usrIQReportStyleCode>>>>.Select(graph, ReportStyleID))
      {
        graph.Clear();
        graph.RowSet.Current = rowSet;
        extGraph.GenerateRows();
        graph.Persist();
      }
    }
  }
}
