/*
 * Maintains a report group set: a tree of report groups (the Folders view) under a root group with
 * GroupID 0 and ParentGroupID -1, and the assignment of account classes to those groups, stored as
 * IQReportGroupClass rows and edited through the IQReportGroupClassUI grid. The grid delegate
 * fills each class row from its stored assignment, and FieldUpdated handlers on the grid write
 * edits back to GroupClasses. Tree actions add, delete, move and reorder groups, while row events
 * keep sibling and class sort orders numbered 1..n and group levels consistent. The copy action
 * duplicates the set with its groups, class assignments and data sources. Every save starts a long
 * operation that updates or regenerates the row sets that use this group set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PX.Data;
using PX.Objects.GL;
using PX.Objects.CS;
using VELRATO;

namespace PX.CS.IQFR
{
    /// <summary>
    /// Graph whose primary record is IQReportGroupSet; the two import interfaces let an import into
    /// GroupClassesUI go through PrepareImportRow and ImportDone instead of inserting rows
    /// directly.
    /// </summary>
    public class IQReportGroupSetMaint : PXGraph<IQReportGroupSetMaint, IQReportGroupSet>, PXImportAttribute.IPXProcess, PXImportAttribute.IPXPrepareItems
    {
        /// <summary>
        /// The parentGroupID field of IQReportGroup is relabelled "Move to" in this graph, because
        /// the group detail presents it as the target of a move.
        /// </summary>
        public IQReportGroupSetMaint()
        {
            PXUIFieldAttribute.SetDisplayName<IQReportGroup.parentGroupID>(Caches[typeof(IQReportGroup)], "Move to");
        }

        /// <summary>
        /// Always returns false, so the form offers no clipboard copy and paste of the whole
        /// document.
        /// </summary>
        public override bool CanClipboardCopyPaste()
        {
            return false;
        }

        #region Import
        /// <summary>
        /// Each imported row applies its GroupID (and SortOrder, if given) to the grid row that
        /// already exists for the same AccountClassID. Returning false makes the importer skip
        /// inserting the row itself. GroupID is set first because its FieldUpdated handler creates,
        /// moves or deletes the IQReportGroupClass record and copies back a defaulted sort order.
        /// SortOrder is set second so an imported value overrides that default and starts a resort.
        /// </summary>
        public virtual bool PrepareImportRow(string viewName, IDictionary keys, IDictionary values)
        {
            if (keys.Contains("AccountClassID") && values.Contains("GroupID"))
            {
                IQReportGroupClassUI classRow = (IQReportGroupClassUI)GroupClassesUI.Search<IQReportGroupClassUI.accountClassID>(keys["AccountClassID"]);
                // Search only finds classes that the grid filter admits, so rows for account types
                // the report class excludes, or for unknown class IDs, change nothing.
                if (classRow != null)
                {
                    GroupClassesUI.Cache.SetValueExt<IQReportGroupClassUI.groupID>(classRow, values["GroupID"]);
                    if (values.Contains("SortOrder"))
                    {
                        GroupClassesUI.Cache.SetValueExt<IQReportGroupClassUI.sortOrder>(classRow, values["SortOrder"]);
                    }
                }
            }
            return false;
        }

        public virtual bool RowImporting(string viewName, object row)
        {
            return false;
        }

        public virtual bool RowImported(string viewName, object row, object oldRow)
        {
            return false;
        }

        public virtual void PrepareItems(string viewName, IEnumerable items)
        {
        }

        /// <summary>
        /// Refreshes the grid so that assignments applied row by row during the import are shown.
        /// </summary>
        public void ImportDone(PXImportAttribute.ImportMode.Value mode)
        {
            GroupClassesUI.View.RequestRefresh();
        }
        #endregion

        #region Delegates and Selects
        /// <summary>
        /// Primary view; its Current supplies the set code used by almost every
        /// Current&lt;IQReportGroupSet...&gt; parameter below.
        /// </summary>
        public PXSelect<IQReportGroupSet> ReportGroupSet;

        /// <summary>
        /// Unbound single-field filter for the Move Group dialog; GroupID holds the parent group
        /// chosen as the move target.
        /// </summary>
        [Serializable]
        [PXHidden]
        public class IQSelectedParentNode : PXBqlTable, IBqlTable
        {
            #region GroupID
            [PXIntAttribute()]
            [PXUIFieldAttribute(DisplayName = "Move to")]
            public virtual int? GroupID
            {
                get;
                set;
            }
            public abstract class groupID : BqlInt.Field<groupID> { }
            #endregion

        }

        /// <summary>
        /// Tree of groups in the current set. The folders() delegate below returns one level at a
        /// time, keyed by the parent GroupID that the tree passes in.
        /// </summary>
        public PXSelect<IQReportGroup,
             Where<IQReportGroup.reportGroupSetCode, Equal<Current<IQReportGroupSet.reportGroupSetCode>>>,
             OrderBy<Asc<IQReportGroup.sortOrder>>> Folders;

        /// <summary>
        /// Detail of the group selected in the tree; it reads the Current of the IQReportGroup
        /// cache, and its delegate also switches editing and actions on or off for the root.
        /// </summary>
        public PXSelect<IQReportGroup, Where<IQReportGroup.reportGroupSetCode, Equal<Current<IQReportGroup.reportGroupSetCode>>,
                 And<IQReportGroup.groupID, Equal<Current<IQReportGroup.groupID>>>>> CurrentReportGroup;
        public PXSelectReadonly<Account, Where<Account.accountClassID, Equal<Current<IQReportGroupClassUI.accountClassID>>>> ClassAccounts;
        /// <summary>
        /// Tree shown in the Move Group dialog; the parentFolders() delegate leaves out the group
        /// being moved.
        /// </summary>
        public PXSelect<IQReportGroup,
               Where<IQReportGroup.reportGroupSetCode, Equal<Current<IQReportGroupSet.reportGroupSetCode>>>,
             OrderBy<Asc<IQReportGroup.sortOrder>>> ParentFolders;

        public PXFilter<IQSelectedParentNode> SelectedParentFolders;

        /// <summary>
        /// Account class lookup by an explicit ID passed as the Required parameter.
        /// </summary>
        public PXSelect<AccountClass, Where<AccountClass.accountClassID, Equal<Required<AccountClass.accountClassID>>>> AccountClasses;
        /// <summary>
        /// Stored class-to-group assignments of the current set; every grid edit of GroupID,
        /// SortOrder, Subtotal or BaseRowCode ends up as an insert, update or delete here.
        /// </summary>
        public PXSelect<IQReportGroupClass, Where<IQReportGroupClass.reportGroupSetCode, Equal<Current<IQReportGroupSet.reportGroupSetCode>>>> GroupClasses;
        /// <summary>
        /// Report class of the set. Its allow flags are read through
        /// Current&lt;IQReportClass...&gt; in the grid filter, which is why RowSelected and the
        /// reportClassCode handler keep its Current loaded.
        /// </summary>
        public PXSelect<IQReportClass, Where<IQReportClass.reportClassCode, Equal<Current<IQReportGroupSet.reportClassCode>>>> CurrentReportClass;

        /// <summary>
        /// Account classes shown for assignment. With no report class on the set every class
        /// appears; otherwise only classes whose type is asset, liability, income or expense with
        /// the matching allow flag set. The ordering uses GroupSortOrder, which only the
        /// groupClassesUI delegate fills, so rows are grouped by their group's position in the
        /// tree.
        /// </summary>
        [PXFilterable()]
        [PXImport(typeof(IQReportGroupSet))]
        public PXSelect<IQReportGroupClassUI,
                    Where<Current<IQReportGroupSet.reportClassCode>, IsNull,
                    Or2<Where<Current<IQReportClass.allowAsset>, Equal<True>, And<IQReportGroupClassUI.type, Equal<AccountType.asset>>>,
                    Or2<Where<Current<IQReportClass.allowLiability>, Equal<True>, And<IQReportGroupClassUI.type, Equal<AccountType.liability>>>,
                    Or2<Where<Current<IQReportClass.allowIncome>, Equal<True>, And<IQReportGroupClassUI.type, Equal<AccountType.income>>>,
                    Or<Where<Current<IQReportClass.allowExpense>, Equal<True>, And<IQReportGroupClassUI.type, Equal<AccountType.expense>>>>>>>>,
               OrderBy<Asc<IQReportGroupClassUI.groupSortOrder,
                      Asc<IQReportGroupClassUI.sortOrder,
                      Asc<IQReportGroupClassUI.type,
                      Asc<IQReportGroupClassUI.accountClassID>>>>>> GroupClassesUI;

        /// <summary>
        /// With no argument the Optional parameter takes the data source ID of the current
        /// IQReportGroup; the copy action passes an explicit ID instead.
        /// </summary>
        public PXSelect<RMDataSource, Where<RMDataSource.dataSourceID, Equal<Optional<IQReportGroup.dataSourceID>>>> DataSource;
        /// <summary>
        /// Dialog filter for the copy action, holding the new code and the UpdateExisting flag.
        /// </summary>
        public PXFilter<IQParamFilter> Parameter;

        #endregion
        #region Actions


        /// <summary>
        /// Moves the selected account class one place down within its group by swapping sort orders
        /// with the next class.
        /// </summary>
        public PXAction<IQReportGroupSet> ClassDown;
        [PXUIField(DisplayName = "Move Down", MapEnableRights = PXCacheRights.Update, MapViewRights = PXCacheRights.Update, Enabled = true)]
        [PXButton]
        public virtual IEnumerable classDown(PXAdapter adapter)
        {
            // Classes with no stored assignment, or an assignment without a group, have nothing to
            // reorder, so the action does nothing for them.
            IQReportGroupClass gClass = GetGroupClass(GroupClassesUI.Current.AccountClassID);
            if (gClass != null && gClass.GroupID != null)
            {
                // Takes the class in the same set and group with the smallest sort order above the
                // current one. Example: orders 1, 2, 3 with 2 selected picks 3; after the swap the
                // selected class has 3 and the other has 2.
                IQReportGroupClass lowerclass = (IQReportGroupClass)PXSelect<IQReportGroupClass,
                    Where<IQReportGroupClass.reportGroupSetCode, Equal<Current<IQReportGroupSet.reportGroupSetCode>>,
                    And<IQReportGroupClass.groupID, Equal<Required<IQReportGroupClass.groupID>>,
                    And<IQReportGroupClass.sortOrder, Greater<Required<IQReportGroupClass.sortOrder>>>>>,
                    OrderBy<Asc<IQReportGroupClass.sortOrder>>>.SelectSingleBound(this, null, gClass.GroupID, gClass.SortOrder);
                if (lowerclass != null)
                {
                    int tmpsortorder = gClass.SortOrder.Value;
                    gClass.SortOrder = lowerclass.SortOrder;
                    lowerclass.SortOrder = tmpsortorder;
                    // Both rows go through GroupClasses.Update so the swapped values are marked
                    // for saving.
                    GroupClasses.Update(lowerclass);
                    GroupClasses.Update(gClass);
                    // Clears the cached results of this join query for the graph, so later reads
                    // of the class order do not return the order from before the swap.
                    PXSelectJoin<IQReportGroupClass,
                        LeftJoin<AccountClass, On<AccountClass.accountClassID, Equal<IQReportGroupClass.accountClassID>>>,
                        Where<IQReportGroupClass.reportGroupSetCode, Equal<Current<IQReportGroupSet.reportGroupSetCode>>>,
                        OrderBy<Asc<IQReportGroupClass.groupID,
                               Asc<IQReportGroupClass.sortOrder,
                               Asc<AccountClass.type,
                               Asc<AccountClass.accountClassID>>>>>>.Clear(this);
                    // The grid rows carry copies of SortOrder, so the view is refreshed to rerun
                    // its delegate.
                    GroupClassesUI.View.RequestRefresh();
                }
            }
            return adapter.Get();
        }

        /// <summary>
        /// Mirror of ClassDown: swaps sort orders with the class directly above in the same group.
        /// </summary>
        public PXAction<IQReportGroupSet> ClassUp;

        [PXUIField(DisplayName = "Move Up", MapEnableRights = PXCacheRights.Update, MapViewRights = PXCacheRights.Update, Enabled = true)]
        [PXButton]
        public virtual IEnumerable classUp(PXAdapter adapter)
        {
            IQReportGroupClass gClass = GetGroupClass(GroupClassesUI.Current.AccountClassID);
            if (gClass != null && gClass.GroupID != null)
            {
                // Descending order with Less picks the nearest smaller sort order. Example: orders
                // 1, 2, 3 with 3 selected picks 2, giving the selected class 2 and the other 3.
                IQReportGroupClass upperclass = (IQReportGroupClass)PXSelect<IQReportGroupClass,
                    Where<IQReportGroupClass.reportGroupSetCode, Equal<Current<IQReportGroupSet.reportGroupSetCode>>,
                    And<IQReportGroupClass.groupID, Equal<Required<IQReportGroupClass.groupID>>,
                    And<IQReportGroupClass.sortOrder, Less<Required<IQReportGroupClass.sortOrder>>>>>,
                    OrderBy<Desc<IQReportGroupClass.sortOrder>>>.SelectSingleBound(this, null, gClass.GroupID, gClass.SortOrder);
                if (upperclass != null)
                {
                    int tmpsortorder = gClass.SortOrder.Value;
                    gClass.SortOrder = upperclass.SortOrder;
                    upperclass.SortOrder = tmpsortorder;
                    GroupClasses.Update(upperclass);
                    GroupClasses.Update(gClass);
                    PXSelectJoin<IQReportGroupClass,
                        LeftJoin<AccountClass, On<AccountClass.accountClassID, Equal<IQReportGroupClass.accountClassID>>>,
                        Where<IQReportGroupClass.reportGroupSetCode, Equal<Current<IQReportGroupSet.reportGroupSetCode>>>,
                        OrderBy<Asc<IQReportGroupClass.groupID,
                               Asc<IQReportGroupClass.sortOrder,
                               Asc<AccountClass.type,
                               Asc<AccountClass.accountClassID>>>>>>.Clear(this);
                    GroupClassesUI.View.RequestRefresh();
                }
            }
            return adapter.Get();
        }

        /// <summary>
        /// Removes the group assignment of every account class currently shown in the grid.
        /// </summary>
        public PXAction<IQReportGroupSet> ResetGroups;

        [PXUIField(DisplayName = "Reset", MapEnableRights = PXCacheRights.Update, MapViewRights = PXCacheRights.Update, Enabled = true)]
        [PXButton]
        public virtual IEnumerable resetGroups(PXAdapter adapter)
        {
            string rptGroupSetCode = this.ReportGroupSet.Current.ReportGroupSetCode;
            // Only rows that pass the grid's report class filter are visited, so assignments of
            // classes hidden by that filter stay in place.
            foreach (PXResult<IQReportGroupClassUI> record in GroupClassesUI.Select())
            {
                IQReportGroupClassUI chartRecord = (IQReportGroupClassUI)record;
                // Each deletion raises the RowDeleted handler for IQReportGroupClass, which
                // renumbers the remaining classes of that group.
                GroupClasses.Delete((IQReportGroupClass)GroupClasses.Search<IQReportGroupClass.reportGroupSetCode, IQReportGroupClass.accountClassID>(rptGroupSetCode, chartRecord.AccountClassID));
            }
            // Clears the grid's cache, because its rows still hold the GroupID and SortOrder
            // copied from the deleted assignments.
            GroupClassesUI.Cache.Clear();
            GroupClassesUI.View.RequestRefresh();
            return adapter.Get();
        }

        /// <summary>
        /// Copies the current set, with its groups, class assignments and group data sources, to a
        /// new code taken from the Parameter dialog.
        /// </summary>
        public PXAction<IQReportGroupSet> CopyReportGroupSet;
        [PXUIField(DisplayName = "Copy Group Set", MapEnableRights = PXCacheRights.Insert, MapViewRights = PXCacheRights.Insert)]
        [PXButton(ConfirmationMessage = "Any unsaved changes will be discarded.", ConfirmationType = PXConfirmationType.IfDirty)]

        public virtual IEnumerable copyReportGroupSet(PXAdapter adapter)
        {
            // AskExt shows the dialog, and the copy goes ahead only after an OK with a non-empty
            // new code. In every other case the adapter's records are passed through unchanged.
            if (this.ReportGroupSet.Current != null && this.Parameter.AskExt() == WebDialogResult.OK
                && !string.IsNullOrEmpty(Parameter.Current.NewCode))
            {
                // These values are read into locals before Cancel.Press discards the graph's
                // unsaved state.
                string OldGroupSetID = this.ReportGroupSet.Current.ReportGroupSetCode;
                string NewGroupSetID = Parameter.Current.NewCode;
                bool UpdateExisting = Parameter.Current.UpdateExisting == true;
                // Cancel makes sure the groups and classes read below come from saved data and not
                // from pending edits.
                this.Cancel.Press(adapter);
                // Both lists are materialized now because their queries use the current set code,
                // and inserting the new set below makes that new set current.
                List<IQReportGroup> groups = PXSelect<IQReportGroup,
                    Where<IQReportGroup.reportGroupSetCode, Equal<Current<IQReportGroupSet.reportGroupSetCode>>>>.Select(this).RowCast<IQReportGroup>().ToList();
                List<IQReportGroupClass> classes = GroupClasses.Select().RowCast<IQReportGroupClass>().ToList();
                // CreateCopy keeps every field of the source set; only the code changes, and
                // NoteID is cleared so the new record gets its own note. The RowInserting handler
                // rejects codes refused by IQCommon.GetEnabledCode.
                IQReportGroupSet newrec = (IQReportGroupSet)ReportGroupSet.Cache.CreateCopy(ReportGroupSet.Current);
                newrec.ReportGroupSetCode = NewGroupSetID;
                newrec.NoteID = null;
                newrec = ReportGroupSet.Insert(newrec);
                foreach (IQReportGroup grp in groups)
                {
                    // Copied groups keep their GroupID and ParentGroupID, so the tree structure
                    // carries over unchanged under the new set code.
                    var newgrp = (IQReportGroup)Folders.Cache.CreateCopy(grp);
                    newgrp.ReportGroupSetCode = newrec.ReportGroupSetCode;
                    newgrp.NoteID = null;
                    // A group that overrides its data source gets its own copy. Clearing
                    // DataSourceID lets the insert assign a new ID. If the source record is not
                    // found, the copied group ends up with no data source.
                    if (newgrp.DataSourceID != null)
                    {
                        var datasrc = (RMDataSource)DataSource.Select(newgrp.DataSourceID);
                        if (datasrc != null)
                        {
                            datasrc = (RMDataSource)DataSource.Cache.CreateCopy(datasrc);
                            datasrc.DataSourceID = null;
                            datasrc = DataSource.Insert(datasrc);
                        }
                        newgrp.DataSourceID = datasrc?.DataSourceID;
                    }
                    Folders.Insert(newgrp);
                }
                // Class assignments are copied with their group and sort order as stored, re-keyed
                // only by set code.
                foreach (IQReportGroupClass cls in classes)
                {
                    var newcls = (IQReportGroupClass)GroupClasses.Cache.CreateCopy(cls);
                    newcls.ReportGroupSetCode = newrec.ReportGroupSetCode;
                    newcls.NoteID = null;
                    GroupClasses.Insert(newcls);
                }
                // Save runs the Persist override, which also starts the long operation that
                // regenerates row sets for the new set.
                Save.Press();
                // When requested, row sets that pointed to the old set are switched to the new
                // one.
                if (UpdateExisting)
                {
                    ReplaceGroupSet(OldGroupSetID, newrec.ReportGroupSetCode);
                }

                // Returning the new record makes the form show the copied set.
                yield return newrec;
            }
            else
            {
                foreach (IQReportGroupSet newrec in adapter.Get())
                {
                    yield return newrec;
                }
            }
        }
        /// <summary>
        /// Both codes must be non-null. WaitCompletion first waits for the long operation already
        /// running for this graph, such as the regeneration started by the save just before, and
        /// only then starts the operation that switches row sets.
        /// </summary>
        public void ReplaceGroupSet(string OldGroupSetID, string NewGroupSetID)
        {
            if(OldGroupSetID != null && NewGroupSetID != null)
            {
                PXLongOperation.WaitCompletion(this.UID);
                PXLongOperation.StartOperation(this, () =>
                {
                    UpdateRowSets(OldGroupSetID, NewGroupSetID);
                });
            }
        }
        /// <summary>
        /// Static so it can run inside a long operation without this graph. Each row set whose
        /// extension field holds the old code gets the new code and is saved one at a time.
        /// graph.Clear runs before each row so no state from the previous row set remains.
        /// </summary>
        public static void UpdateRowSets(string OldGroupSetID, string NewGroupSetID)
        {
            if (OldGroupSetID != null && NewGroupSetID != null)
            {
                var graph = PXGraph.CreateInstance<RMRowSetMaint>();
                graph.SelectTimeStamp();
                foreach (PXResult<RMRowSet> rec in PXSelect<RMRowSet,
                     Where<IQRMRowSetExt.usrIQReportGroupSetCode, Equal<Required<IQRMRowSetExt.usrIQReportGroupSetCode>>>>.Select(graph, OldGroupSetID))
                {
                    var row = (RMRowSet)rec;
                    graph.Clear();
                    graph.RowSet.Current = row;
                    IQRMRowSetExt iqrowset = graph.RowSet.Current.GetExtension<IQRMRowSetExt>();
                    iqrowset.UsrIQReportGroupSetCode = NewGroupSetID;
                    graph.RowSet.Update(graph.RowSet.Current);
                    graph.Persist();
                }
            }
        }
        // Data Source
        public PXAction<IQReportGroupSet> addDataSource;
        /// <summary>
        /// Gives the selected group its own data source; a group that already has one is left
        /// unchanged.
        /// </summary>
        [PXUIField(DisplayName = "Override Data Source", MapEnableRights = PXCacheRights.Insert, MapViewRights = PXCacheRights.Insert, Enabled = true)]
        [PXButton]
        public virtual IEnumerable AddDataSource(PXAdapter adapter)
        {
            if (this.CurrentReportGroup.Current != null && CurrentReportGroup.Current.DataSourceID == null)
            {
                // Insert creates a data source record with default values, and its assigned ID is
                // stored on the group.
                RMDataSource ds = DataSource.Insert();
                CurrentReportGroup.Current.DataSourceID = ds.DataSourceID;
                CurrentReportGroup.Update(CurrentReportGroup.Current);
            }
            return adapter.Get();
        }

        public PXAction<IQReportGroupSet> removeDataSource;
        [PXUIField(DisplayName = "Reset Data Source", MapEnableRights = PXCacheRights.Insert, MapViewRights = PXCacheRights.Insert, Enabled = true)]
        [PXButton]
        public virtual IEnumerable RemoveDataSource(PXAdapter adapter)
        {
            // Detaches the group from its data source and deletes that data source.
            if (CurrentReportGroup.Current != null && CurrentReportGroup.Current.DataSourceID != null)
            {
                // The record is read before the group's reference is cleared, because the ID is
                // needed to find it.
                RMDataSource oldds = (RMDataSource)PXSelect<RMDataSource, Where<RMDataSource.dataSourceID, Equal<Required<IQReportGroup.dataSourceID>>>>.Select(this, CurrentReportGroup.Current.DataSourceID);
                CurrentReportGroup.Current.DataSourceID = null;
                CurrentReportGroup.Update(CurrentReportGroup.Current);
                DataSource.Delete(oldds);
            }
            return adapter.Get();
        }

        /// <summary>
        /// Adds a child one level below the selected group. With nothing selected, the first
        /// Folders row is used, which is the root.
        /// </summary>
        public PXAction<IQReportGroupSet> AddReportGroup;

        [PXUIField(DisplayName = "Add Group", MapEnableRights = PXCacheRights.Insert, MapViewRights = PXCacheRights.Insert, Enabled = true)]
        [PXButton]
        public virtual IEnumerable addReportGroup(PXAdapter adapter)
        {
            IQReportGroup item = Folders.Current;
            if (item == null)
            {
                item = (IQReportGroup)Folders.Select();
            }
            if (item != null)
            {
                // Example: a selected group at level 1 gets a new child at level 2.
                AddGroup((int)item.GroupID, ((int)item.LevelNbr) + 1);
            }

            return adapter.Get();
        }

        /// <summary>
        /// Adds a sibling of the selected group at the same level and under the same parent.
        /// Nothing is added for the root (parent -1) or a group with no parent.
        /// </summary>
        public PXAction<IQReportGroupSet> AddNextGroup;

        [PXUIField(DisplayName = "Add Next Group", MapEnableRights = PXCacheRights.Insert, MapViewRights = PXCacheRights.Insert, Enabled = true)]
        [PXButton]
        public virtual IEnumerable addNextGroup(PXAdapter adapter)
        {
            IQReportGroup item = Folders.Current;
            if (item == null)
            {
                item = (IQReportGroup)Folders.Select();
            }
            if (item != null && item.ParentGroupID != null && item.ParentGroupID != -1)
            {
                AddGroup((int)item.ParentGroupID, (int)item.LevelNbr);
            }
            return adapter.Get();
        }
        /// <summary>
        /// Checks a level only when the set has a report style: that style must contain a row for
        /// the level, or MissingLevel is thrown. Sets without a style pass every level.
        /// </summary>
        public void CheckReportStyleLevelExists(int? LevelNbr)
        {
            if (ReportGroupSet.Current?.ReportStyleCode == null) return;
            var rec = (IQReportStyleRow)PXSelect<IQReportStyleRow, Where<IQReportStyleRow.reportStyleCode, Equal<Current<IQReportGroupSet.reportStyleCode>>,
                And<IQReportStyleRow.levelNbr, Equal<Required<IQReportStyleRow.levelNbr>>>>>.SelectWindowed(this, 0, 1, LevelNbr);
            if (rec == null)
            {
                throw new PXException(IQMessages.MissingLevel, LevelNbr);
            }
        }
        /// <summary>
        /// Creates a group under ParentID at LevelNbr, placed after its existing siblings.
        /// </summary>
        public void AddGroup(int ParentID, int LevelNbr)
        {
            // The style must also define the level below the new group. Example: AddGroup(p, 2)
            // requires style level 3.
            CheckReportStyleLevelExists(LevelNbr + 1);
            IQReportGroup NewNode = (IQReportGroup)Folders.Cache.CreateInstance();
            // "<NEW>" is a placeholder name. The description verifier rejects any name already
            // used in the set and gives a separate message when the match is a placeholder.
            NewNode.Description = "<NEW>";
            NewNode.ParentGroupID = ParentID;
            NewNode.LevelNbr = LevelNbr;
            // Insert can return null when the row is rejected, and then nothing further is set.
            NewNode = Folders.Insert(NewNode);
            if (NewNode != null)
            {
                // The sibling with the highest sort order decides the new position. Example:
                // siblings 1 to 3 give the new group 4; no siblings give 1.
                IQReportGroup LastFolder = (IQReportGroup)PXSelect<IQReportGroup,
                    Where<IQReportGroup.reportGroupSetCode, Equal<Current<IQReportGroupSet.reportGroupSetCode>>,
                    And<IQReportGroup.parentGroupID, Equal<Required<IQReportGroup.parentGroupID>>>>,
                    OrderBy<Desc<IQReportGroup.sortOrder>>>.SelectSingleBound(this, null, ParentID);
                NewNode.SortOrder = (LastFolder?.SortOrder ?? 0) + 1;
                // Making the new row active selects it in the tree.
                Folders.Cache.ActiveRow = NewNode;
                // Clears the cached result of the sibling query above, so the next AddGroup sees
                // this group's sort order.
                PXSelect<IQReportGroup,
                    Where<IQReportGroup.reportGroupSetCode, Equal<Current<IQReportGroupSet.reportGroupSetCode>>,
                    And<IQReportGroup.parentGroupID, Equal<Required<IQReportGroup.parentGroupID>>>>,
                    OrderBy<Desc<IQReportGroup.sortOrder>>>.Clear(this);
            }
        }

        /// <summary>
        /// Deletes the selected group. The RowDeleted handler then removes its descendants and
        /// their class assignments and renumbers its siblings.
        /// </summary>
        public PXAction<IQReportGroupSet> DeleteReportGroup;

        [PXUIField(DisplayName = "Delete Group", MapEnableRights = PXCacheRights.Delete, MapViewRights = PXCacheRights.Delete, Enabled = true)]
        [PXButton]
        public virtual IEnumerable deleteReportGroup(PXAdapter adapter)
        {
            if (this.Folders.Current != null)
            {
                Caches[typeof(IQReportGroup)].Delete(this.Folders.Current);
            }

            return adapter.Get();
        }

        /// <summary>
        /// Moves the selected group down among its siblings by swapping sort orders with the next
        /// one.
        /// </summary>
        public PXAction<SelectedNode> Down;
        [PXUIField(DisplayName = " ", MapEnableRights = PXCacheRights.Update, MapViewRights = PXCacheRights.Update, Enabled = true)]
        [PXButton]
        public virtual IEnumerable down(PXAdapter adapter)
        {
            IQReportGroup current = Folders.Current;
            // current?. keeps the query from failing when nothing is selected; the swap then
            // happens only when both rows exist. Example: siblings 1, 2, 3 with 1 selected swap
            // with 2.
            IQReportGroup lowernode = PXSelect<IQReportGroup,
                  Where<IQReportGroup.reportGroupSetCode, Equal<Current<IQReportGroupSet.reportGroupSetCode>>,
                  And<IQReportGroup.parentGroupID, Equal<Required<IQReportGroup.parentGroupID>>, And<IQReportGroup.sortOrder, Greater<Required<IQReportGroup.sortOrder>>>>>,
                  OrderBy<Asc<IQReportGroup.sortOrder>>>.SelectSingleBound(this, null, current?.ParentGroupID, current?.SortOrder);

            if (lowernode != null && current != null)
            {
                int? temp = current.SortOrder;
                current.SortOrder = lowernode.SortOrder;
                lowernode.SortOrder = temp.Value;
                Caches[typeof(IQReportGroup)].Update(lowernode);
                Caches[typeof(IQReportGroup)].Update(current);
            }

            return adapter.Get();
        }

        /// <summary>
        /// Mirror of Down: swaps sort orders with the sibling directly above.
        /// </summary>
        public PXAction<SelectedNode> Up;

        [PXUIField(DisplayName = " ", MapEnableRights = PXCacheRights.Update, MapViewRights = PXCacheRights.Update, Enabled = true)]
        [PXButton]
        public virtual IEnumerable up(PXAdapter adapter)
        {
            IQReportGroup current = Folders.Current;
            IQReportGroup uppernode = (IQReportGroup)PXSelect<IQReportGroup,
                  Where<IQReportGroup.reportGroupSetCode, Equal<Current<IQReportGroupSet.reportGroupSetCode>>,
                  And<IQReportGroup.parentGroupID, Equal<Required<IQReportGroup.parentGroupID>>, And<IQReportGroup.sortOrder, Less<Required<IQReportGroup.sortOrder>>>>>,
                  OrderBy<Desc<IQReportGroup.sortOrder>>>.SelectSingleBound(this, null, current?.ParentGroupID, current?.SortOrder);

            if (uppernode != null && current != null)
            {
                int? temp = current.SortOrder;
                current.SortOrder = uppernode.SortOrder;
                uppernode.SortOrder = temp.Value;
                Caches[typeof(IQReportGroup)].Update(uppernode);
                Caches[typeof(IQReportGroup)].Update(current);
            }

            return adapter.Get();
        }
        /// <summary>
        /// Moves the selected group under another parent chosen in a dialog; the root (parent -1)
        /// cannot be moved.
        /// </summary>
        public PXAction<SelectedNode> MoveReportGroup;

        [PXUIField(DisplayName = "Move Group", MapEnableRights = PXCacheRights.Update, MapViewRights = PXCacheRights.Update)]
        [PXButton]
        public virtual IEnumerable moveReportGroup(PXAdapter adapter)
        {
            IQReportGroup node = Folders.Current;
            if (node != null && node.ParentGroupID != -1)
            {
                int OldParentID = node.ParentGroupID.Value;
                // Before the dialog is first shown, its target is preset to the group's current
                // parent.
                if (SelectedParentFolders.View.Answer == WebDialogResult.None) SelectedParentFolders.Current.GroupID = node.ParentGroupID;
                if (SelectedParentFolders.AskExt() == WebDialogResult.OK)
                {
                    // The move works on a copy, so that a refusal leaves the cached group as it was.
                    node = (IQReportGroup)Folders.Cache.CreateCopy(node);
                    // This query returns the last child of the chosen target (highest sort order),
                    // not the target itself. The moved group goes after it and takes its level.
                    // Example: a target whose children have orders 1 and 2 at level 2 puts the
                    // group at order 3, level 2.
                    IQReportGroup parentNode = (IQReportGroup)PXSelect<IQReportGroup,
                          Where<IQReportGroup.reportGroupSetCode, Equal<Current<IQReportGroupSet.reportGroupSetCode>>,
                          And<IQReportGroup.parentGroupID, Equal<Required<IQReportGroup.parentGroupID>>>>,
                          OrderBy<Desc<IQReportGroup.sortOrder>>>.SelectSingleBound(this, null, SelectedParentFolders.Current.GroupID);
                    node.ParentGroupID = SelectedParentFolders.Current.GroupID;
                    if (parentNode != null)
                    {
                        node.SortOrder = parentNode.SortOrder.Value + 1;
                        node.LevelNbr = parentNode.LevelNbr;
                    }
                    else
                    {
                        // When the target has no children, the group becomes its first child, one
                        // level below the target.
                        node.SortOrder = 1;
                        IQReportGroup node2 = (IQReportGroup)PXSelect<IQReportGroup,
                          Where<IQReportGroup.reportGroupSetCode, Equal<Current<IQReportGroupSet.reportGroupSetCode>>,
                          And<IQReportGroup.groupID, Equal<Required<IQReportGroup.groupID>>>>>.SelectSingleBound(this, null, SelectedParentFolders.Current.GroupID);
                        node.LevelNbr = node2.LevelNbr.Value + 1;
                    }
                    // The style must define the level below the group's new level; if not, the
                    // exception comes before the cache is changed.
                    CheckReportStyleLevelExists(node.LevelNbr + 1);
                    // After the update, the old parent's children are renumbered to close the gap,
                    // and the levels of the moved group's descendants are recomputed from its new
                    // level.
                    node = Folders.Update(node);
                    ResortChildren(OldParentID);
                    UpdateChildrenLevel(node.GroupID);
                    // Clears the cached results of the child query, so the tree reloads children
                    // in their new order.
                    PXSelect<IQReportGroup,
                        Where<IQReportGroup.reportGroupSetCode, Equal<Current<IQReportGroupSet.reportGroupSetCode>>,
                 And<IQReportGroup.parentGroupID, Equal<Required<IQReportGroup.parentGroupID>>>>,
                        OrderBy<Asc<IQReportGroup.sortOrder>>>.Clear(this);
                    Folders.Cache.ActiveRow = node;
                    Folders.View.RequestRefresh();
                }
            }

            return adapter.Get();
        }



        #endregion
        #region Selects RowSelected
        /// <summary>
        /// Tree delegate: GroupID is the node being expanded, and null means the tree asks for the
        /// root. Returns nothing while no set is loaded.
        /// </summary>
        protected virtual IEnumerable folders([PXIntAttribute]
    int? GroupID)
        {
            if (ReportGroupSet.Current?.ReportGroupSetCode == null) yield break;
            if (GroupID == null)
            {
                // The root is always GroupID 0. When the set has none, one is created in the cache
                // with level 0, sort order 0, parent -1 and the set's description, so it is saved
                // with the set.
                IQReportGroup top = PXSelect<IQReportGroup,
                Where<IQReportGroup.reportGroupSetCode, Equal<Current<IQReportGroupSet.reportGroupSetCode>>,
                And<IQReportGroup.groupID, Equal<Required<IQReportGroup.groupID>>>>,
                OrderBy<Asc<IQReportGroup.sortOrder>>>.Select(this, 0);
                if (top == null)
                {
                    top = (IQReportGroup)this.Folders.Cache.CreateInstance();
                    top.GroupID = 0;
                    top.ReportGroupSetCode = this.ReportGroupSet.Current.ReportGroupSetCode;
                    top.Description = this.ReportGroupSet.Current.Description;
                    top.LevelNbr = 0;
                    top.SortOrder = 0;
                    top.ParentGroupID = -1;
                    this.Folders.Insert(top);
                }

                yield return top;
            }
            else
            {
                // Children come in sort order; rows with an empty description are left out.
                foreach (PXResult<IQReportGroup> result in PXSelect<IQReportGroup,
                    Where<IQReportGroup.reportGroupSetCode, Equal<Current<IQReportGroupSet.reportGroupSetCode>>,
                    And<IQReportGroup.parentGroupID, Equal<Required<IQReportGroup.parentGroupID>>>>,
                    OrderBy<Asc<IQReportGroup.sortOrder>>>.Select(this, GroupID))
                {
                    IQReportGroup row = (IQReportGroup)result;
                    if (!String.IsNullOrEmpty(row.Description))
                        yield return row;
                }
            }
        }

        /// <summary>
        /// Returns the selected group. It also disables editing and the move, reorder, delete and
        /// add-sibling actions while the root (parent -1) is selected. With no selection it returns
        /// nothing.
        /// </summary>
        protected virtual IEnumerable currentReportGroup()
        {
            if (Folders.Current != null)
            {
                PXUIFieldAttribute.SetEnabled<IQReportGroup.description>(Caches[typeof(IQReportGroup)], null, Folders.Current.ParentGroupID != -1);
                PXUIFieldAttribute.SetEnabled<IQReportGroup.parentGroupID>(Caches[typeof(IQReportGroup)], null, Folders.Current.ParentGroupID != -1);
                Caches[typeof(IQReportGroup)].AllowInsert = Folders.Current.ParentGroupID != -1;
                Caches[typeof(IQReportGroup)].AllowDelete = Folders.Current.ParentGroupID != -1;
                Caches[typeof(IQReportGroup)].AllowUpdate = Folders.Current.ParentGroupID != -1;

                MoveReportGroup.SetEnabled(Folders.Current.ParentGroupID != -1);
                Up.SetEnabled(Folders.Current.ParentGroupID != -1);
                Down.SetEnabled(Folders.Current.ParentGroupID != -1);
                DeleteReportGroup.SetEnabled(Folders.Current.ParentGroupID != -1);
                AddNextGroup.SetEnabled(Folders.Current.ParentGroupID != -1);
                // Current<IQReportGroup...> reads the IQReportGroup cache's current row, which is
                // the group selected in Folders.
                foreach (PXResult<IQReportGroup> result in PXSelect<IQReportGroup,
                    Where<IQReportGroup.reportGroupSetCode, Equal<Current<IQReportGroup.reportGroupSetCode>>,
                      And<IQReportGroup.groupID, Equal<Current<IQReportGroup.groupID>>>>>.Select(this))
                {
                    IQReportGroup rg = (IQReportGroup)result;
                    yield return rg;
                }
            }

        }

        /// <summary>
        /// Tree for the move dialog. The root is built as a detached object and not inserted.
        /// </summary>
        protected virtual IEnumerable parentFolders([PXIntAttribute]
    int? GroupID)
        {
            if (GroupID == null)
            {
                yield return new IQReportGroup() { GroupID = 0, ReportGroupSetCode = this.ReportGroupSet.Current.ReportGroupSetCode, Description = this.ReportGroupSet.Current.Description, LevelNbr = 0 };
            }
            else
            {
                foreach (PXResult<IQReportGroup> result in PXSelect<IQReportGroup,
                    Where<IQReportGroup.reportGroupSetCode, Equal<Current<IQReportGroupSet.reportGroupSetCode>>,
                    And<IQReportGroup.parentGroupID, Equal<Required<IQReportGroup.parentGroupID>>>>,
                    OrderBy<Asc<IQReportGroup.sortOrder>>>.Select(this, GroupID))
                {
                    IQReportGroup row = (IQReportGroup)result;
                    // The group being moved is left out, and with it its whole subtree, since
                    // descendants load only under an expanded parent. This keeps a group from
                    // being moved under itself.
                    if (!String.IsNullOrEmpty(row.Description) && row.GroupID != Folders.Current.GroupID)
                        yield return row;
                }
            }
        }

        /// <summary>
        /// Fills each account class row that passes the report class filter from its stored
        /// assignment. Classes without an assignment get null group, sort order, subtotal and base
        /// row code.
        /// </summary>
        public IEnumerable groupClassesUI()
        {
            if (ReportGroupSet.Current?.ReportGroupSetCode == null) yield break;

            foreach (PXResult<IQReportGroupClassUI> record in PXSelect<IQReportGroupClassUI,
                    Where<Current<IQReportGroupSet.reportClassCode>, IsNull,
                    Or2<Where<Current<IQReportClass.allowAsset>, Equal<True>, And<IQReportGroupClassUI.type, Equal<AccountType.asset>>>,
                    Or2<Where<Current<IQReportClass.allowLiability>, Equal<True>, And<IQReportGroupClassUI.type, Equal<AccountType.liability>>>,
                    Or2<Where<Current<IQReportClass.allowIncome>, Equal<True>, And<IQReportGroupClassUI.type, Equal<AccountType.income>>>,
                    Or<Where<Current<IQReportClass.allowExpense>, Equal<True>, And<IQReportGroupClassUI.type, Equal<AccountType.expense>>>>>>>>>
            .Select(this))
            {
                IQReportGroupClassUI row = (IQReportGroupClassUI)record;

                IQReportGroupClass rowClass = GetGroupClass(row.AccountClassID);
                row.GroupID = rowClass?.GroupID;
                row.SortOrder = rowClass?.SortOrder;
                // Selected is true only for classes assigned to the group selected in the tree. An
                // unassigned class with no tree selection compares null to null, so the GroupID !=
                // null check keeps it false.
                row.Selected = rowClass?.GroupID == Folders.Current?.GroupID && rowClass?.GroupID != null;
                row.GroupSortOrder = GetGroupSortOrder(rowClass?.GroupID);
                row.Subtotal = rowClass?.Subtotal;
                row.BaseRowCode = rowClass?.BaseRowCode;
               
                yield return row;
            }
        }
        /// <summary>
        /// Builds a sort key for a group by joining the three-digit sort orders of its ancestors,
        /// from the root down. The root (0) gives "" and null gives null. Example: a group with
        /// sort order 2 whose parent has sort order 1 under the root gives "001002". Zero-padding
        /// keeps string order equal to numeric order for values up to 999.
        /// </summary>
        public string GetGroupSortOrder(int? GroupID)
        {
            if (GroupID == null) return null;
            if (GroupID == 0) return "";
            IQReportGroup row = (IQReportGroup)PXSelect<IQReportGroup,
                      Where<IQReportGroup.reportGroupSetCode, Equal<Current<IQReportGroupSet.reportGroupSetCode>>,
                      And<IQReportGroup.groupID, Equal<Required<IQReportGroup.groupID>>>>>
                    .SelectSingleBound(this, null, GroupID);
            return GetGroupSortOrder(row?.ParentGroupID) + row.SortOrder.Value.ToString("000");
        }

        /// <summary>
        /// An empty name becomes "&lt;No Name&gt;". Any group in the set that already has the same
        /// description then causes an exception, with a separate message when the match is a
        /// placeholder name.
        /// </summary>
        protected virtual void _(Events.FieldVerifying<IQReportGroup.description> e)
        {
            if (String.IsNullOrEmpty((string)e.NewValue))
            {
                e.NewValue = "<No Name>";
            }
            foreach (PXResult<IQReportGroup> result in PXSelect<IQReportGroup,
                Where2<Where<IQReportGroup.reportGroupSetCode, Equal<Current<IQReportGroupSet.reportGroupSetCode>>>, 
                And<IQReportGroup.description, Equal<Required<IQReportGroup.description>>>>>.Select(this, e.NewValue))
            {
                IQReportGroup group = (IQReportGroup)result;
                if (group != null && (group.Description == "<NEW>" || group.Description == "<No Name>"))
                    throw new PXSetPropertyException(IQMessages.DublicateEmptyData);
                if (group != null && group.Description == e.NewValue.ToString())
                    throw new PXSetPropertyException("An attempt was made to add a duplicate entry.");
            }
        }

        /// <summary>
        /// During an import, a row whose new description already exists in the set is given Held
        /// status.
        /// </summary>
        protected virtual void _(Events.FieldUpdating<IQReportGroup.description> e)
        {
            IQReportGroup row = e.Row as IQReportGroup;
            if (row == null) return;
            foreach (PXResult<IQReportGroup> result in PXSelect<IQReportGroup,
                Where<IQReportGroup.reportGroupSetCode, Equal<Current<IQReportGroupSet.reportGroupSetCode>>, 
                And<IQReportGroup.description, Equal<Required<IQReportGroup.description>>>>>.Select(this, e.NewValue))
            {
                IQReportGroup group = (IQReportGroup)result;
                if (group != null && group.Description == e.NewValue.ToString())
                {
                    if (IsImport)
                    {
                        // One of the rows is a Source and the other is a Dup, so we flip the duplicate
                        e.Cache.SetStatus(row, PXEntryStatus.Held);
                    }
                }
            }
        }

        /// <summary>
        /// An empty formula passes. Otherwise the message from VerifyFormula, if any, becomes the
        /// field error.
        /// </summary>
        protected virtual void _(Events.FieldVerifying<IQReportGroup.formula> e)
        {
            if (String.IsNullOrEmpty((string)e?.NewValue)) return;
            string msg = VerifyFormula((string)e?.NewValue);
            if (msg != null)
            {
                throw new PXSetPropertyException(msg);
            }
        }
        /// <summary>
        /// Each bracketed token must name the description of a group in the current set. Returns
        /// null when all tokens match or there are none, otherwise FormulaGroupMissing with the
        /// unknown names. The non-greedy pattern makes "[A]+[B]" yield two tokens, A and B.
        /// </summary>
        public string VerifyFormula(string Formula)
        {
            string badref = null;
            var r = new Regex(@"\[.*?\]");
            MatchCollection col = r.Matches(Formula);
            foreach (Match m in col)
            {
                // Strips the surrounding brackets, so "[Sales]" is looked up as "Sales".
                string groupDesc = m.Value.Substring(1, m.Value.Length - 2);
                if (!PXSelect<IQReportGroup, Where<IQReportGroup.reportGroupSetCode, Equal<Current<IQReportGroupSet.reportGroupSetCode>>>>.Select(this).RowCast<IQReportGroup>().Any(g => g.Description == groupDesc))
                {
                    // The first unknown name starts the list from an empty string, and later ones
                    // are appended after ", ". Example: unknown Cost and Tax give "Cost, Tax".
                    badref = badref == null ? "" : badref + ", ";
                    badref = badref + groupDesc;
                }
            }
            if (badref == null) return null;
            return string.Format(IQMessages.FormulaGroupMissing, badref);
        }
        /// <summary>
        /// Rows without a GroupID are ignored. Otherwise the group's subtree and assignments are
        /// removed and the remaining siblings renumbered.
        /// </summary>
        protected virtual void _(Events.RowDeleted<IQReportGroup> e)
        {
            IQReportGroup row = e.Row;
            if (row == null || row.GroupID == null) return;
            DeleteRecurring(row);
            ResortChildren(row.ParentGroupID);
        }

        /// <summary>
        /// Depth first: every child subtree is deleted before the group, then the group's class
        /// assignments. Each Folders.Delete raises the RowDeleted handler again for that row, and
        /// each GroupClasses.Delete raises the class handler, which renumbers the classes of that
        /// group.
        /// </summary>
        public void DeleteRecurring(IQReportGroup group)
        {
            if (group != null)
            {
                foreach (var row in PXSelect<IQReportGroup,
                     Where<IQReportGroup.reportGroupSetCode, Equal<Current<IQReportGroupSet.reportGroupSetCode>>,
                     And<IQReportGroup.parentGroupID, Equal<Required<IQReportGroup.parentGroupID>>>>>.Select(this, group.GroupID))
                {
                    var childgroup = (IQReportGroup)row;
                    DeleteRecurring(childgroup);
                }

                Folders.Delete(group);
                foreach (var row in PXSelect<IQReportGroupClass,
                     Where<IQReportGroupClass.reportGroupSetCode, Equal<Current<IQReportGroupSet.reportGroupSetCode>>,
                     And<IQReportGroupClass.groupID, Equal<Required<IQReportGroupClass.groupID>>>>>.Select(this, group.GroupID))
                {
                    var gc = (IQReportGroupClass)row;
                    GroupClasses.Delete(gc);
                }
            }
        }

        /// <summary>
        /// Renumbers the children of a group 1..n in their current order. Example: orders 1, 3, 4
        /// become 1, 2, 3.
        /// </summary>
        public void ResortChildren(int? GroupID)
        {
            if (GroupID == null) return;
            int y = 1;
            foreach (PXResult<IQReportGroup> result in PXSelect<IQReportGroup,
                Where<IQReportGroup.reportGroupSetCode, Equal<Current<IQReportGroupSet.reportGroupSetCode>>,
                And<IQReportGroup.parentGroupID, Equal<Required<IQReportGroup.parentGroupID>>>>,
                OrderBy<Asc<IQReportGroup.sortOrder>>>.Select(this, GroupID))
            {
                IQReportGroup f = (IQReportGroup)result;
                f.SortOrder = y++;
                Folders.Update(f);
            }
        }
        /// <summary>
        /// Sets each child's level to the group's level plus one, then recurses. Each child is
        /// updated before recursing, so the lookup at the next depth reads the child's new level.
        /// </summary>
        public void UpdateChildrenLevel(int? GroupID)
        {
            if (GroupID == null) return;
            IQReportGroup curgroup = (IQReportGroup)PXSelect<IQReportGroup,
                Where<IQReportGroup.reportGroupSetCode, Equal<Current<IQReportGroupSet.reportGroupSetCode>>,
                And<IQReportGroup.groupID, Equal<Required<IQReportGroup.parentGroupID>>>>,
                OrderBy<Asc<IQReportGroup.sortOrder>>>.Select(this, GroupID);
            if (curgroup == null) return;
            foreach (PXResult<IQReportGroup> result in PXSelect<IQReportGroup,
                Where<IQReportGroup.reportGroupSetCode, Equal<Current<IQReportGroupSet.reportGroupSetCode>>,
                And<IQReportGroup.parentGroupID, Equal<Required<IQReportGroup.parentGroupID>>>>>.Select(this, GroupID))
            {
                IQReportGroup f = (IQReportGroup)result;
                f.LevelNbr = curgroup.LevelNbr + 1;
                Folders.Update(f);
                UpdateChildrenLevel(f.GroupID);
            }
        }
        protected virtual void _(Events.RowUpdated<IQReportGroup> e)
        {
        }



        public virtual void _(Events.RowDeleting<IQReportGroup> e)
        {
        }


        /// <summary>
        /// When the product is not licensed, inserts, updates and deletes are blocked on the set,
        /// grid and tree views, Insert and Save are disabled, and an error is shown on the set
        /// code.
        /// </summary>
        protected virtual void _(Events.RowSelected<IQReportGroupSet> e)
        {
            if (e.Row == null) return;
            var productLicensed = IQReportSetupMaint.ProductLicensed(this);
            ReportGroupSet.AllowInsert = productLicensed;
            ReportGroupSet.AllowUpdate = productLicensed;

            Insert.SetEnabled(productLicensed);
            Save.SetEnabled(productLicensed);

            GroupClassesUI.AllowInsert = productLicensed;
            GroupClassesUI.AllowUpdate = productLicensed;
            GroupClassesUI.AllowDelete = productLicensed;

            CurrentReportGroup.AllowInsert = productLicensed;
            CurrentReportGroup.AllowUpdate = productLicensed;
            CurrentReportGroup.AllowDelete = productLicensed;

            Folders.AllowInsert = productLicensed;
            Folders.AllowUpdate = productLicensed;
            Folders.AllowDelete = productLicensed;
            PXUIFieldAttribute.SetError<IQReportGroupSet.reportGroupSetCode>(e.Cache, e.Row, productLicensed? null : "EFR is not Licensed!");
            // The report class is loaded here when it is not yet current, because the grid filter
            // reads its allow flags through Current.
            if (e.Row.ReportClassCode != null && CurrentReportClass.Current == null)
            {
                CurrentReportClass.Current = (IQReportClass)CurrentReportClass.Select();
            }
            // Copy needs a saved code and a license; Reset only needs a code.
            CopyReportGroupSet.SetEnabled(e.Row?.ReportGroupSetCode != null && productLicensed);
            ResetGroups.SetEnabled(e.Row?.ReportGroupSetCode != null);

            // With no tree selection these actions stay enabled; with the root selected they are
            // disabled.
            MoveReportGroup.SetEnabled(Folders.Current == null || Folders.Current.ParentGroupID != -1);
            Up.SetEnabled(Folders.Current == null || Folders.Current.ParentGroupID != -1);
            Down.SetEnabled(Folders.Current == null || Folders.Current.ParentGroupID != -1);
            DeleteReportGroup.SetEnabled(Folders.Current == null || Folders.Current.ParentGroupID != -1);
            AddNextGroup.SetEnabled(Folders.Current == null || Folders.Current.ParentGroupID != -1);
            // This compares GroupID, not ParentGroupID, with -1, so Add Group stays enabled on the
            // root (GroupID 0).
            AddReportGroup.SetEnabled(Folders.Current == null || Folders.Current.GroupID != -1);
       }
        /// <summary>
        /// Reloads the report class after its code changes, so the grid filter uses the new class's
        /// allow flags.
        /// </summary>
        protected virtual void _(Events.FieldUpdated<IQReportGroupSet, IQReportGroupSet.reportClassCode> e)
        {
            this.CurrentReportClass.Current = (IQReportClass)this.CurrentReportClass.Select();
        }

        /// <summary>
        /// Override Data Source shows only for a group without a data source; Reset Data Source and
        /// the data source field show only when one is set.
        /// </summary>
        protected virtual void _(Events.RowSelected<IQReportGroup> e)
        {
            addDataSource.SetVisible(e.Row?.DataSourceID == null && e.Row != null);
            removeDataSource.SetVisible(e.Row?.DataSourceID != null);
            PXUIFieldAttribute.SetVisible<IQReportGroup.dataSourceID>(e.Cache, e.Row, e.Row?.DataSourceID != null);
        }

        /// <summary>
        /// Warns on classes without a group unless they hold no accounts. AccountCount null is not
        /// equal to 0, so such rows still get the warning.
        /// </summary>
        protected virtual void _(Events.RowSelected<IQReportGroupClassUI> e)
        {
            if (e.Row != null && ReportGroupSet.Current?.ReportGroupSetCode != null)
            {
                PXUIFieldAttribute.SetWarning<IQReportGroupClassUI.groupID>(
                    e.Cache,
                    e.Row,
                    e.Row.GroupID != null || e.Row.AccountCount == 0 ? null : IQMessages.MissingGroupClass);
            }
        }
        /// <summary>
        /// Reacts only to the user ticking or clearing the box. A class not yet in the selected
        /// group moves into it, unless the root is selected. Otherwise its group and sort order are
        /// cleared, so ticking while the root is selected also removes the assignment.
        /// </summary>
        protected virtual void _(Events.FieldUpdated<IQReportGroupClassUI, IQReportGroupClassUI.selected> e)
        {
            if (e.Row == null || e.ExternalCall == false) return;
                if (e.Row.GroupID != Folders.Current.GroupID
                    && Folders.Current.GroupID != 0)
            {
                e.Row.GroupID = Folders.Current.GroupID;
            }
            else
            {
                e.Row.GroupID = null;
                e.Row.SortOrder = null;
            }
            GroupClassesUI.Update(e.Row);

        }
        /// <summary>
        /// Keeps the account class of an existing grid row from being edited by the user: the old
        /// value is put back, Cancel skips further verification, and the grid is refreshed to show
        /// the original.
        /// </summary>
        protected virtual void _(Events.FieldVerifying<IQReportGroupClassUI, IQReportGroupClassUI.accountClassID> e)
        {
            if (e.Row?.AccountClassID != null && e.ExternalCall == true)
            {
                e.NewValue = e.Row.AccountClassID;
                e.Cancel = true;
                GroupClassesUI.View.RequestRefresh();
            }
        }
        /// <summary>
        /// Mirrors a grid GroupID change into the stored assignment: clearing the group deletes it,
        /// an existing one gets the new group, and otherwise a new assignment is inserted with its
        /// sort order defaulted. The resulting sort order is copied back to the grid row.
        /// </summary>
        protected virtual void _(Events.FieldUpdated<IQReportGroupClassUI, IQReportGroupClassUI.groupID> e)
        {
            if (e.Row == null) return;
            IQReportGroupClass gClass = GetGroupClass(e.Row.AccountClassID);
            if (gClass != null)
            {
                if (e.NewValue == null)
                {
                    GroupClasses.Delete(gClass);
                }
                else
                {
                    gClass.GroupID = e.Row.GroupID;
                    GroupClasses.Update(gClass);
                }
            }
            else
            {
                gClass = GroupClasses.Insert(new IQReportGroupClass
                {
                    ReportGroupSetCode = ReportGroupSet.Current.ReportGroupSetCode,
                    AccountClassID = e.Row.AccountClassID,
                    GroupID = e.Row.GroupID
                });
            }
            e.Row.SortOrder = gClass?.SortOrder;
        }
        /// <summary>
        /// Returns the assignment of an account class in the current set, or null when the class
        /// has none.
        /// </summary>
        public IQReportGroupClass GetGroupClass(string AccountClassID)
        {
            return (IQReportGroupClass)PXSelect<IQReportGroupClass,
                Where<IQReportGroupClass.reportGroupSetCode, Equal<Current<IQReportGroupSet.reportGroupSetCode>>,
                And<IQReportGroupClass.accountClassID, Equal<Required<IQReportGroupClass.accountClassID>>>>>.Select(this, AccountClassID);
        }

        /// <summary>
        /// Stores the new sort order, then resorts the group passing this account class, so the
        /// edited class keeps the slot it was given. Unassigned classes have nothing to store.
        /// </summary>
        protected virtual void _(Events.FieldUpdated<IQReportGroupClassUI, IQReportGroupClassUI.sortOrder> e)
        {
            if (e.Row == null) return;
            IQReportGroupClass gClass = GetGroupClass(e.Row.AccountClassID);
            if (gClass != null)
            {
                gClass.SortOrder = (int?)e.NewValue;
                GroupClasses.Update(gClass);
                ResortClasses(gClass.GroupID, gClass.AccountClassID);
            }
        }
  
        /// <summary>
        /// Subtotal is stored only for classes with an assignment; for others the edit stays on the
        /// grid row.
        /// </summary>
        protected virtual void _(Events.FieldUpdated<IQReportGroupClassUI, IQReportGroupClassUI.subtotal> e)
        {
            if (e.Row == null) return;
            IQReportGroupClass gClass = GetGroupClass(e.Row.AccountClassID);
            if (gClass != null)
            {
                gClass.Subtotal = (bool?)e.NewValue;
                GroupClasses.Update(gClass);
            }
        }
        /// <summary>
        /// Same as Subtotal: the base row code reaches storage only when the class has an
        /// assignment.
        /// </summary>
        protected virtual void _(Events.FieldUpdated<IQReportGroupClassUI, IQReportGroupClassUI.baseRowCode> e)
        {
            if (e.Row == null) return;
            IQReportGroupClass gClass = GetGroupClass(e.Row.AccountClassID);
            if (gClass != null)
            {
                gClass.BaseRowCode = (string)e.NewValue;
                GroupClasses.Update(gClass);
            }
        }
        /// <summary>
        /// Defaults to one past the highest sort order among the other classes of the same set and
        /// group. Excluding the row itself keeps its old value from counting when it is
        /// re-defaulted after a group change. Example: orders 1, 2 give 3; an empty group gives 1.
        /// </summary>
        protected virtual void _(Events.FieldDefaulting<IQReportGroupClass, IQReportGroupClass.sortOrder> e)
        {
            IQReportGroupClass gClass = (IQReportGroupClass)
                PXSelect<IQReportGroupClass,
                        Where<IQReportGroupClass.reportGroupSetCode, Equal<Required<IQReportGroupClass.reportGroupSetCode>>,
                        And<IQReportGroupClass.groupID, Equal<Required<IQReportGroupClass.groupID>>,
                        And<IQReportGroupClass.accountClassID, NotEqual<Required<IQReportGroupClass.accountClassID>>>>>,
                        OrderBy<Desc<IQReportGroupClass.sortOrder>>>.SelectSingleBound(this, null, e.Row.ReportGroupSetCode, e.Row.GroupID, e.Row.AccountClassID);
            e.NewValue = (gClass?.SortOrder ?? 0) + 1;
        }

        /// <summary>
        /// A class that changes group is re-defaulted to the end of its new group. Its old group,
        /// if any, is then renumbered to close the gap left behind.
        /// </summary>
        protected virtual void _(Events.FieldUpdated<IQReportGroupClass, IQReportGroupClass.groupID> e)
        {
            if (e.Row == null) return;
            e.Cache.SetDefaultExt<IQReportGroupClass.sortOrder>(e.Row);
            if (e.OldValue != null && (int?)e.OldValue != (int?)e.NewValue)
            {
                ResortClasses((int?)e.OldValue);
                GroupClassesUI.View.RequestRefresh();
            }
        }

        /// <summary>
        /// Renumbers the remaining classes of the deleted assignment's group.
        /// </summary>
        protected virtual void _(Events.RowDeleted<IQReportGroupClass> e)
        {
            if (e.Row == null) return;
            ResortClasses(e.Row.GroupID);
        }

        /// <summary>
        /// Instance wrapper that uses the current set code and refreshes the grid only when at
        /// least one sort order changed.
        /// </summary>
        public void ResortClasses(int? GroupID, string AccountClassID = null)
        {
            if (ResortClasses(GroupClasses.Cache, this.ReportGroupSet.Current.ReportGroupSetCode, GroupID, AccountClassID))
            {
                this.GroupClassesUI.View.RequestRefresh();
            }
        }
        /// <summary>
        /// Walks the group's classes in sort order, with x as the expected position 1..n, and
        /// writes x to any class whose order differs. On a tie, where a class shares the previous
        /// class's order and is the edited AccountClassID, the edited class keeps that slot and the
        /// previous class moves to x. Example: A1 B2 C3 with C set to 2 yields A1 C2 B3 whichever
        /// tied row comes first. Returns true when anything changed.
        /// </summary>
        public static bool ResortClasses(PXCache Cache, string ReportGroupSetCode, int? GroupID, string AccountClassID = null)
        {
            if (ReportGroupSetCode == null || GroupID == null) return false;
            int x = 0;
            IQReportGroupClass changedRowClass = null;
            bool resorted = false;
            foreach (PXResult<IQReportGroupClass> result in PXSelect<IQReportGroupClass,
                Where<IQReportGroupClass.reportGroupSetCode, Equal<Required<IQReportGroupSet.reportGroupSetCode>>,
                And<IQReportGroupClass.groupID, Equal<Required<IQReportGroupClass.groupID>>>>,
                OrderBy<Asc<IQReportGroupClass.sortOrder>>>.Select(Cache.Graph, ReportGroupSetCode, GroupID))
            {
                IQReportGroupClass f = (IQReportGroupClass)result;
                IQReportGroupClass prevf = f;
                // x is pre-incremented, so the first row is compared with 1.
                if (f.SortOrder != ++x)
                {
                    if (f.SortOrder == changedRowClass?.SortOrder && changedRowClass?.SortOrder != null && f.AccountClassID == AccountClassID)
                    {
                        Cache.SetValue<IQReportGroupClass.sortOrder>(f, changedRowClass.SortOrder);
                        Cache.SetValue<IQReportGroupClass.sortOrder>(changedRowClass, x);
                        // SetValue bypasses events, so MarkUpdated is needed for the changed rows
                        // to be saved.
                        GraphHelper.MarkUpdated(Cache, changedRowClass);
                    }
                    else
                    {
                        Cache.SetValue<IQReportGroupClass.sortOrder>(f, x);
                    }
                    resorted = true;
                    GraphHelper.MarkUpdated(Cache, f);
                }
                // The row just processed, with any value written to it, becomes the previous row
                // for the next comparison.
                changedRowClass = prevf;
            }
            return resorted;
        }

        /// <summary>
        /// The root group (GroupID 0) follows the set's description. Its own description field is
        /// disabled in the detail, so this handler is how it changes.
        /// </summary>
        protected virtual void _(Events.FieldUpdated<IQReportGroupSet, IQReportGroupSet.description> e)
        {
            IQReportGroup group = (IQReportGroup)PXSelect<IQReportGroup,
                Where<IQReportGroup.reportGroupSetCode, Equal<Required<IQReportGroupSet.reportGroupSetCode>>, And<IQReportGroup.groupID, Equal<Required<IQReportGroup.groupID>>>>,
                OrderBy<Asc<IQReportGroup.sortOrder>>>.Select(this, e.Row?.ReportGroupSetCode, 0);
            if (group != null)
            {
                group.Description = e.Row.Description;
                Folders.Update(group);
                Folders.View.RequestRefresh();
            }
        }

        [PXHidden]
        [Serializable]
        public partial class IQParamFilter : PXBqlTable, IBqlTable
        {
            #region NewCode
            /// <summary>
            /// The code takes up to 15 characters; the mask has the same length.
            /// </summary>
            [PXDBString(15, IsUnicode = true, InputMask = ">aaaaaaaaaaaaaaa")]
            [PXUIField(DisplayName = "New Code", Visibility = PXUIVisibility.SelectorVisible)]
            public virtual String NewCode { get; set; }
            public abstract class newCode : BqlString.Field<newCode> { }
            #endregion
            #region UpdateExisting
            /// <summary>
            /// When true, the copy action switches existing row sets from the old set to the new
            /// one.
            /// </summary>
            [PXDBBool()]
            [PXDefault(false)]
            [PXUIField(DisplayName = "Update existing Row Sets to new Group Set")]
            public virtual Boolean? UpdateExisting { get; set; }
            public abstract class updateExisting : BqlBool.Field<updateExisting> { }
            #endregion
        }

        /// <summary>
        /// Shows the replace warning only while the box is ticked.
        /// </summary>
        protected virtual void _(Events.RowSelected<IQParamFilter> e)
        {
            PXUIFieldAttribute.SetWarning<IQParamFilter.updateExisting>(e.Cache, e.Row, e.Row?.UpdateExisting == true ? 
                IQMessages.ReplaceGroupSetWarning : null);
        }

        /// <summary>
        /// Applies to every insert of a set, including the one made by the copy action.
        /// </summary>
        protected virtual void _(Events.RowInserting<IQReportGroupSet> e)
        {
            if (!IQCommon.GetEnabledCode(e.Row.ReportGroupSetCode))
            {
                throw new PXSetPropertyException(IQMessages.ReservedCode);
            }
        }

        /// <summary>
        /// For each row set using this group set: when the style changed and the row set used the
        /// old style, only the style code is switched and saved; every other row set has its rows
        /// regenerated and saved. When both style IDs are null, as Persist passes when the style
        /// did not change, every row set is regenerated.
        /// </summary>
        public static void RegenerateRowSets(string ReportGroupSetCode, string oldStyleID = null, string newStyleID = null)
        {
            if (ReportGroupSetCode == null) return;
            var graph = PXGraph.CreateInstance<RMRowSetMaint>();
            var ext = graph.GetExtension<IQRMRowSetMaintExt>();
            foreach (PXResult<RMRowSet> rec in PXSelect<RMRowSet,
                 Where<IQRMRowSetExt.usrIQReportGroupSetCode, Equal<Required<IQRMRowSetExt.usrIQReportGroupSetCode>>>>.Select(graph, ReportGroupSetCode))
            {
                var row = (RMRowSet)rec;
                // The graph is cleared for each row set, so the extension's GenerateRows works
                // only on the row set made current here.
                graph.Clear();
                graph.RowSet.Current = row;
                IQRMRowSetExt iqrowset = graph.RowSet.Current.GetExtension<IQRMRowSetExt>();
                if (oldStyleID != newStyleID && iqrowset.UsrIQReportStyleCode == oldStyleID)
                {
                    iqrowset.UsrIQReportStyleCode = newStyleID;
                    graph.RowSet.Update(graph.RowSet.Current);
                    graph.Persist();
                }
                else
                {
                    ext.GenerateRows();
                    graph.Persist();
                }
            }
        }
        /// <summary>
        /// The original and current style codes are compared before base.Persist, because after
        /// saving the original value matches the saved one. Both are cleared unless the style
        /// changed from one non-null code to another. After the save, a long operation always runs
        /// RegenerateRowSets with those values.
        /// </summary>
        public override void Persist()
        {
            string newStyleID = null;
            string oldStyleID = null;
            if (this.ReportGroupSet.Current != null)
            {
                newStyleID = ReportGroupSet.Current.ReportStyleCode;
                oldStyleID = (string)ReportGroupSet.Cache.GetValueOriginal<IQReportGroupSet.reportStyleCode>(ReportGroupSet.Current);
                if ((oldStyleID == newStyleID) || oldStyleID == null || newStyleID == null)
                {
                    oldStyleID = null;
                    newStyleID = null;
                }
            }
            base.Persist();
            if (this.ReportGroupSet.Current != null)
            {
                // The code is copied to a local so the long operation uses the value saved here,
                // whatever the graph's Current is later.
                string rgsCode = ReportGroupSet.Current.ReportGroupSetCode;
                PXLongOperation.StartOperation(this, () =>
                {
                    RegenerateRowSets(rgsCode, oldStyleID, newStyleID);
                });
            }
        }

        #endregion
    }
}
