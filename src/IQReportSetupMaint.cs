/*
 * Licenses a reporting add-on and imports preset reporting records: report classes, report styles,
 * group sets, row sets, column sets and report definitions. importList builds a virtual list of
 * candidates from the assembly's embedded XML resources and from two in-code preset lists, then
 * holds those rows in the cache so later selects reuse them. Filter defaults, filter edits and
 * ticking a row all recompute or cascade the Selected flags, so the prerequisites of a chosen
 * record are ticked with it. The Import action runs ImportPresetData as a long operation, which
 * processes the ticked rows in GetInsertOrder rank and finally saves new role rows. The license
 * check decodes the stored activation string and compares its date and site against the current
 * request.
 */
using PX.Data;
using System;
using System.Collections;
using System.Linq;
using System.Web;
using System.Collections.Generic;
using System.Globalization;
using PX.Objects.CS;
using PX.Common;
using PX.Data.BQL;
using System.Reflection;
using PX.DbServices;
using PX.DbServices.Model.ImportExport;
using System.IO;
using System.Xml;
using PX.Data.ReferentialIntegrity.Attributes;
using PX.SM;
using PX.Objects.GL;
using PX.Data.Access.ActiveDirectory;

namespace PX.CS.IQFR
{
    /// <summary>
    /// Screen graph whose primary record is the activation row, so Save and Cancel act on it. The
    /// import filter and preset list share state through the graph's caches and
    /// ImportFilter.Current.
    /// </summary>
    public class IQReportSetupMaint : PXGraph<IQReportSetupMaint>
    {
        /// <summary>
        /// Save persists every dirty cache of the graph, not only the activation row;
        /// ImportPresetData relies on this to write the buffered Roles inserts.
        /// </summary>
        public PXSave<IQReportActivation> Save;
        public PXCancel<IQReportActivation> Cancel;

        /// <summary>
        /// Holds the license record; only the first row returned is ever read or updated.
        /// </summary>
        public PXSelect<IQReportActivation> Activation;
        /// <summary>
        /// Dialog row shown by AskExt in activateProduct to collect the activation code.
        /// </summary>
        public PXFilter<IQParamFilter> Parameter;
        /// <summary>
        /// Options that drive GetSelected, the default selections and the dropdown defaults;
        /// importList returns nothing until this filter has a current row.
        /// </summary>
        public PXFilter<IQImportFilter> ImportFilter;
        /// <summary>
        /// Buffer for role rows that UpdateReportAccesRights inserts during import; they reach the
        /// database only when ImportPresetData presses Save at its end.
        /// </summary>
        public PXSelect<RolesInGraph> Roles;
        /// <summary>
        /// Virtual list of importable records, sorted by insert rank, then table, then code, so
        /// prerequisites appear above the records that use them; rows are never persisted because
        /// RowPersisting cancels them.
        /// </summary>
        [PXVirtualDAC]
        public PXSelectOrderBy<IQPresetData, OrderBy<Asc<IQPresetData.sortOrder, Asc<IQPresetData.tableName, Asc<IQPresetData.recordCode>>>>> ImportList;

        /// <summary>
        /// Activation, import and bulk toggle commands; their handlers are the lower-case methods
        /// of the same names.
        /// </summary>
        public PXAction<IQReportActivation> ActivateProduct;
        public PXAction<IQReportActivation> ImportPresets;
        public PXAction<IQReportActivation> ToggleSelect;

        #region PresetData
        /// <summary>
        /// Reset after new role rows are saved, so directory-based role lookups pick up the new
        /// access rights.
        /// </summary>
        [InjectDependency, PXInternalUseOnly]
        public IActiveDirectoryProvider? ActiveDirectoryProvider { get; set; }
        /// <summary>
        /// Row sets are built from this list rather than from XML resources. Expand null means the
        /// row set keeps no data source, while "N" makes import create or update one with that
        /// Expand value. ImportPresetData looks each listed row set up by code with First, so every
        /// RowSet row shown must come from here.
        /// </summary>
        private List<RowSetValues> rowSetList = new List<RowSetValues>() { new RowSetValues { RowSetCode = "IQBSDT", Type = "GL", Description = "Balance Sheet Detail", ReportClassCode = "IQBS", Expand = null },
                                                                                    new RowSetValues { RowSetCode = "IQBSSM", Type = "GL", Description = "Balance Sheet Summary", ReportClassCode = "IQBS", Expand = "N" },
                                                                                    new RowSetValues { RowSetCode = "IQPLDT", Type = "GL", Description = "Profit & Loss Detail", ReportClassCode = "IQPL", Expand = null },
                                                                                    new RowSetValues { RowSetCode = "IQPLSM", Type = "GL", Description = "Profit & Loss Summary", ReportClassCode = "IQPL", Expand = "N" },
                                                                                    new RowSetValues { RowSetCode = "IQCFSM", Type = "GL", Description = "Cash Flow Summary", ReportClassCode = "IQCF", Expand = null } };
        /// <summary>
        /// Preset report classes; import inserts the object itself for a new class, or copies every
        /// field, NoteID included, onto an existing class.
        /// </summary>
        private List<IQReportClass> reportClassList = new List<IQReportClass>() { new IQReportClass { ReportClassCode = "IQBS", Description = "Balance Sheet", Type = "GL", AllowAsset = true, AllowLiability = true, AllowIncome = false, AllowExpense = false, AllowOffBalance = false, NoteID = new Guid("C141E003-6D0D-EC11-AF35-E0D55EA5B3BB") },
                                                                                           new IQReportClass { ReportClassCode = "IQCF", Description = "Cash Flow", Type = "GL", AllowAsset = true, AllowLiability = true, AllowIncome = false, AllowExpense = false, AllowOffBalance = false, NoteID = new Guid("E0B41954-AD0E-EC11-AF38-E0D55EA5B3BB") },
                                                                                           new IQReportClass { ReportClassCode = "IQPL", Description = "Profit & Loss", Type = "GL", AllowAsset = false, AllowLiability = false, AllowIncome = true, AllowExpense = true, AllowOffBalance = false, NoteID = new Guid("C441E003-6D0D-EC11-AF35-E0D55EA5B3BB") } };
        /// <summary>
        /// Role names granted Delete-level rights on each imported report screen that has no role
        /// rows yet.
        /// </summary>
        private List<string> rolesList = new List<string>() { "AcumaticaSupport", "Administrator", "GL Admin", "GL Clerk", "GL Viewer" };
        /// <summary>
        /// Data delegate for ImportList. The first call builds rows from resources, then row sets,
        /// then report classes, computing Exists by primary-key lookup and Selected through
        /// GetSelected. Later calls return the cached rows, so the user's ticks survive round
        /// trips.
        /// </summary>
        public IEnumerable importList()
        {
            if (ImportFilter.Current == null)
                yield break;

            // Any row in the cache, held or not, counts as built, so the list is rebuilt only
            // after the cache is cleared.
            if (ImportList.Cache.Cached.Count() != 0)
            {
                foreach (IQPresetData lItem in ImportList.Cache.Cached)
                {
                    yield return lItem;
                }
            }
            else
            {
                // Each manifest resource is read as an XML export: the main-table attribute of its
                // relations element names the table, and the first row element supplies the
                // record's attributes.
                Assembly myAssembly = Assembly.GetExecutingAssembly();
                foreach (string resource in myAssembly.GetManifestResourceNames())
                {
                    // The row is created through the cache so DAC defaults apply, but it is not
                    // inserted; Hold keeps it in the cache instead.
                    IQPresetData row = (IQPresetData)ImportList.Cache.CreateInstance();
                    // ResourceName is kept so ImportFromXML can reopen the same resource at import
                    // time.
                    row.ResourceName = resource;
                    using Stream resourceStream = myAssembly.GetManifestResourceStream(resource);
                    using XmlReader reader = XmlReader.Create(resourceStream);
                    reader.MoveToContent();
                    // If an element is missing, the reader ends up past it and GetAttribute
                    // returns null, so the table name falls to the default case and the resource
                    // is skipped.
                    reader.ReadToFollowing("relations");
                    row.TableName = reader.GetAttribute("main-table");
                    reader.ReadToFollowing("row");
                    // Each case reads the key attribute that the resource's table uses for its
                    // code; only the four table types stored as resources are handled here.
                    switch (row.TableName)
                    {
                        case IQTableName.ReportStyle:
                            row.RecordCode = reader.GetAttribute("ReportStyleCode");
                            row.Description = reader.GetAttribute("Description");
                            // Exists drives the default selection, the overwrite warning and
                            // whether import updates or creates the record.
                            row.Exists = IQReportStyle.PK.Find(this, row.RecordCode) != null;
                            row.SortOrder = GetInsertOrder(row.TableName);
                            row.Selected = GetSelected(row);
                            break;
                        case IQTableName.GroupSet:
                            row.RecordCode = reader.GetAttribute("ReportGroupSetCode");
                            row.Description = reader.GetAttribute("Description");
                            row.Exists = IQReportGroupSet.PK.Find(this, row.RecordCode) != null;
                            row.ReportClassCode = reader.GetAttribute("ReportClassCode");
                            row.SortOrder = GetInsertOrder(row.TableName);
                            row.Selected = GetSelected(row);
                            break;
                        case IQTableName.ColumnSet:
                            row.RecordCode = reader.GetAttribute("ColumnSetCode");
                            row.Description = reader.GetAttribute("Description");
                            row.Exists = RMColumnSet.PK.Find(this, row.RecordCode) != null;
                            row.ReportClassCode = reader.GetAttribute("ReportClassCode");
                            row.SortOrder = GetInsertOrder(row.TableName);
                            row.Selected = GetSelected(row);
                            break;
                        // Report definitions also carry their row set and column set codes, which
                        // the Selected handler uses to tick those prerequisites.
                        case IQTableName.ReportDefinition:
                            row.RecordCode = reader.GetAttribute("ReportCode");
                            row.Description = reader.GetAttribute("Description");
                            row.RowSetCode = reader.GetAttribute("RowSetCode");
                            row.ColumnSetCode = reader.GetAttribute("ColumnSetCode");
                            row.Exists = RMReport.PK.Find(this, row.RecordCode) != null;
                            row.ReportClassCode = reader.GetAttribute("ReportClassCode");
                            row.SortOrder = GetInsertOrder(row.TableName);
                            row.Selected = GetSelected(row);
                            break;
                        // continue skips to the next resource, and the using declarations still
                        // dispose the reader and stream.
                        default:
                            continue;
                    }

                    // Held rows stay in the cache without being inserted, which is what makes the
                    // Cached check above return them on later calls.
                    GraphHelper.Hold(ImportList.Cache, row);
                    yield return row;
                }
                // Row set rows get no ResourceName because ImportPresetData builds row sets from
                // rowSetList instead of importing XML.
                foreach (RowSetValues rowSet in rowSetList)
                {
                    IQPresetData row = (IQPresetData)ImportList.Cache.CreateInstance();
                    row.TableName = IQTableName.RowSet;
                    row.RecordCode = rowSet.RowSetCode;
                    row.Description = rowSet.Description;
                    row.Exists = RMRowSet.PK.Find(this, row.RecordCode) != null;
                    row.ReportClassCode = rowSet.ReportClassCode;
                    row.SortOrder = GetInsertOrder(row.TableName);
                    row.Selected = GetSelected(row);

                    GraphHelper.Hold(ImportList.Cache, row);
                    yield return row;
                }
                foreach (IQReportClass reportClass in reportClassList)
                {
                    IQPresetData row = (IQPresetData)ImportList.Cache.CreateInstance();
                    row.TableName = IQTableName.ReportClass;
                    row.RecordCode = reportClass.ReportClassCode;
                    row.Description = reportClass.Description;
                    row.Exists = IQReportClass.PK.Find(this, row.RecordCode) != null;
                    row.SortOrder = GetInsertOrder(row.TableName);
                    row.Selected = GetSelected(row);

                    GraphHelper.Hold(ImportList.Cache, row);
                    yield return row;
                }
            }
        }
        /// <summary>
        /// Gives a row's default tick. With UpdateExisting on, exactly the existing records are
        /// ticked. Otherwise only new records can be ticked: every type other than report
        /// definitions and row sets, all rows at level Both, codes ending "DT" at Detail, and codes
        /// ending "SM" at Summary. For example, at Summary a new IQPLSM row set is ticked, a new
        /// IQPLDT row set is not, and an existing IQPLSM row set is not.
        /// </summary>
        public bool GetSelected(IQPresetData Row)
        {
            if (ImportFilter.Current?.UpdateExisting == true)
                return Row.Exists == true;
            // The final clause ticks a new non-style row whose code equals the filter's report
            // style code, whatever the level.
            if ((Row.TableName != IQTableName.ReportDefinition && Row.TableName != IQTableName.RowSet) ||
                        (ImportFilter.Current?.Level == IQLevel.Both) ||
                        (ImportFilter.Current?.Level == IQLevel.Detail && Row.RecordCode.Trim().EndsWith("DT")) ||
                        (ImportFilter.Current?.Level == IQLevel.Summary && Row.RecordCode.Trim().EndsWith("SM")) ||
                        (Row.TableName != IQTableName.ReportStyle && Row.RecordCode == ImportFilter.Current?.ReportStyleCode))
                return (Row.Exists != true);
            else
                return false;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Recomputes the license on every read of the status field, so the text and warning follow
        /// the stored activation without a separate refresh; passing null as the warning clears it.
        /// </summary>
        protected virtual void _(Events.FieldSelecting<IQReportActivation, IQReportActivation.activationStatus> e)
        {
            if (IQReportSetupMaint.ProductLicensed(this))
            {
                e.ReturnValue = "EFR is Licensed";
                PXUIFieldAttribute.SetWarning<IQReportActivation.activationStatus>(e.Cache, e.Row, null);
            }
            else
            {
                e.ReturnValue = "EFR is not Licensed!";
                PXUIFieldAttribute.SetWarning<IQReportActivation.activationStatus>(e.Cache, e.Row, "EFR is not Licensed!");
            }
        }

        /// <summary>
        /// Preset rows exist only in memory; cancelling here stops Save from trying to write them
        /// to a table.
        /// </summary>
        protected virtual void _(Events.RowPersisting<IQPresetData> e)
        {
            e.Cancel = true;
        }
        /// <summary>
        /// Warns when a ticked row already exists, since importing it overwrites the record. The
        /// tick is locked only on a new, ticked row that another ticked row depends on, so a
        /// required prerequisite cannot be unticked while its dependants stay ticked.
        /// </summary>
        protected virtual void _(Events.RowSelected<IQPresetData> e)
        {
            if (e.Row == null)
                return;
            PXUIFieldAttribute.SetWarning<IQPresetData.selected>(e.Cache, e.Row, (e.Row.Selected == true && e.Row.Exists == true) ? IQMessages.ImportUpdateWarning : null);
            bool overwriteDisabled = e.Row.Exists == false && e.Row.Selected == true;
            switch (e.Row.TableName)
            {
                case IQTableName.ReportStyle:
                    // The filter's default style stays ticked because group sets and row sets are
                    // assigned that style on import.
                    PXUIFieldAttribute.SetReadOnly<IQPresetData.selected>(ImportList.Cache, e.Row, e.Row.RecordCode == ImportFilter.Current?.ReportStyleCode && overwriteDisabled);
                    break;
                case IQTableName.GroupSet:
                    // A group set is locked while a ticked row set of the same class exists and
                    // the set is the filter's P&L or balance sheet choice or shares its class's
                    // code, which are the group sets a row set can be linked to.
                    PXUIFieldAttribute.SetReadOnly<IQPresetData.selected>(ImportList.Cache, e.Row,
                        (ImportList.Select().RowCast<IQPresetData>().Where(r => r.Selected == true && r.ReportClassCode == e.Row.ReportClassCode && r.TableName == IQTableName.RowSet).Any() &&
                        (e.Row.RecordCode == ImportFilter.Current?.PLGroupSetCode ||
                        e.Row.RecordCode == ImportFilter.Current?.BSGroupSetCode ||
                        e.Row.RecordCode == e.Row.ReportClassCode)) && overwriteDisabled);
                    break;
                case IQTableName.ReportClass:
                    // A report class is locked while any ticked row of that class exists.
                    PXUIFieldAttribute.SetReadOnly<IQPresetData.selected>(ImportList.Cache, e.Row,
                        (ImportList.Select().RowCast<IQPresetData>().Where(r => r.Selected == true && r.ReportClassCode == e.Row.RecordCode).Any() && overwriteDisabled));
                    break;
                case IQTableName.RowSet:
                    // A row set is locked while a ticked report definition uses it; only report
                    // definition rows carry RowSetCode.
                    PXUIFieldAttribute.SetReadOnly<IQPresetData.selected>(ImportList.Cache, e.Row,
                        (ImportList.Select().RowCast<IQPresetData>().Where(r => r.Selected == true && r.RowSetCode == e.Row.RecordCode).Any() && overwriteDisabled));
                    break;
                case IQTableName.ColumnSet:
                    // A column set is locked while a ticked report definition uses it.
                    PXUIFieldAttribute.SetReadOnly<IQPresetData.selected>(ImportList.Cache, e.Row,
                        (ImportList.Select().RowCast<IQPresetData>().Where(r => r.Selected == true && r.ColumnSetCode == e.Row.RecordCode).Any() && overwriteDisabled));
                    break;
            }
        }
        /// <summary>
        /// The three dropdowns are declared with empty lists on the DAC and filled here on each
        /// render from the preset rows: every style, group sets of class IQPL, and group sets of
        /// class IQBS. Import is enabled only while the license check passes.
        /// </summary>
        protected virtual void _(Events.RowSelected<IQImportFilter> e)
        {
            PXStringListAttribute.SetList<IQImportFilter.reportStyleCode>(ImportFilter.Cache, null
                                                                         , ImportList
                                                                                .Select()
                                                                                .RowCast<IQPresetData>()
                                                                                .Where(l => l.TableName == IQTableName.ReportStyle)
                                                                                .Select(l => l.RecordCode)
                                                                                .ToArray()
                                                                         , ImportList
                                                                                .Select()
                                                                                .RowCast<IQPresetData>()
                                                                                .Where(l => l.TableName == IQTableName.ReportStyle)
                                                                                .Select(l => l.Description)
                                                                                .ToArray()
                                                                         );
            PXStringListAttribute.SetList<IQImportFilter.pLGroupSetCode>(ImportFilter.Cache, null
                                                                         , ImportList
                                                                                .Select()
                                                                                .RowCast<IQPresetData>()
                                                                                .Where(l => l.TableName == IQTableName.GroupSet && l.ReportClassCode == "IQPL")
                                                                                .Select(l => l.RecordCode)
                                                                                .ToArray()
                                                                         , ImportList
                                                                                .Select()
                                                                                .RowCast<IQPresetData>()
                                                                                .Where(l => l.TableName == IQTableName.GroupSet && l.ReportClassCode == "IQPL")
                                                                                .Select(l => l.Description)
                                                                                .ToArray()
                                                                         );
            PXStringListAttribute.SetList<IQImportFilter.bSGroupSetCode>(ImportFilter.Cache, null
                                                                         , ImportList
                                                                            .Select()
                                                                            .RowCast<IQPresetData>()
                                                                            .Where(l => l.TableName == IQTableName.GroupSet && l.ReportClassCode == "IQBS")
                                                                            .Select(l => l.RecordCode)
                                                                            .ToArray()
                                                                         , ImportList
                                                                            .Select()
                                                                            .RowCast<IQPresetData>()
                                                                            .Where(l => l.TableName == IQTableName.GroupSet && l.ReportClassCode == "IQBS")
                                                                            .Select(l => l.Description)
                                                                            .ToArray()
                                                                         );

            ImportPresets.SetEnabled(ProductLicensed(this));
        }
        /// <summary>
        /// Defaults to the style used by the most existing row sets: the join yields one style per
        /// row set, and grouping counts them. For example, three row sets on one style and one on
        /// another pick the first. The stable ordering keeps the first group on a tie, and with no
        /// linked row sets "IQ0001" is used.
        /// </summary>
        protected virtual void _(Events.FieldDefaulting<IQImportFilter, IQImportFilter.reportStyleCode> e)
        {
            // Only the joined style rows are cast, so row sets without a style drop out of the
            // inner join and are not counted.
            e.NewValue = PXSelectJoin<RMRowSet,
                                InnerJoin<IQReportStyle, On<IQRMRowSetExt.usrIQReportStyleCode, Equal<IQReportStyle.reportStyleCode>>>>
                    .Select(this)
                    .RowCast<IQReportStyle>()
                    .GroupBy(r => r.ReportStyleCode)
                    .Select(r => new
                            {
                                ReportStyleCode = r.Key,
                                Count = r.Count()
                            }
                    )
                    .OrderByDescending(r => r.Count)
                    .FirstOrDefault()?
                    .ReportStyleCode;
            if (e.NewValue == null)
            {
                e.NewValue = "IQ0001";
            }
        }
        /// <summary>
        /// Defaults to the P&amp;L group set behind the most existing reports: each report joins to
        /// its row set's group set of class IQPL, and the count is per report. Candidates are
        /// limited to group sets present in the preset list, falling back to "IQPLEB".
        /// </summary>
        protected virtual void _(Events.FieldDefaulting<IQImportFilter, IQImportFilter.pLGroupSetCode> e)
        {
            e.NewValue = PXSelectJoin<RMReport,
                                InnerJoin<RMRowSet, On<RMReport.rowSetCode, Equal<RMRowSet.rowSetCode>>,
                                InnerJoin<IQReportGroupSet, On<IQRMRowSetExt.usrIQReportGroupSetCode, Equal<IQReportGroupSet.reportGroupSetCode>>,
                                InnerJoin<IQReportClass, On<IQReportClass.reportClassCode, Equal<IQReportGroupSet.reportClassCode>>>>>,
                                Where<IQReportClass.reportClassCode, Equal<Required<IQReportClass.reportClassCode>>>>
                            .Select(this, "IQPL")
                            .RowCast<IQReportGroupSet>()
                            .GroupBy(r => r.ReportGroupSetCode)
                            .Select(r => new
                            {
                                ReportGroupSetCode = r.Key,
                                Count = r.Count()
                            }
                         )
                        .Where(r => r.ReportGroupSetCode.IsIn(ImportList
                                                                .Select()
                                                                .RowCast<IQPresetData>()
                                                                .Where(l => l.TableName == IQTableName.GroupSet && l.ReportClassCode == "IQPL")
                                                                .Select(l => l.RecordCode)
                                                                .ToArray())
                        )
                        .OrderByDescending(r => r.Count)
                        .FirstOrDefault()?
                        .ReportGroupSetCode;
            if (e.NewValue == null)
            {
                e.NewValue = "IQPLEB";
            }
        }
        /// <summary>
        /// Same rule as the P&amp;L default but for class IQBS, falling back to "IQBSLE".
        /// </summary>
        protected virtual void _(Events.FieldDefaulting<IQImportFilter, IQImportFilter.bSGroupSetCode> e)
        {
            e.NewValue = PXSelectJoin<RMReport,
                                InnerJoin<RMRowSet, On<RMReport.rowSetCode, Equal<RMRowSet.rowSetCode>>,
                                InnerJoin<IQReportGroupSet, On<IQRMRowSetExt.usrIQReportGroupSetCode, Equal<IQReportGroupSet.reportGroupSetCode>>,
                                InnerJoin<IQReportClass, On<IQReportClass.reportClassCode, Equal<IQReportGroupSet.reportClassCode>>>>>,
                                Where<IQReportClass.reportClassCode, Equal<Required<IQReportClass.reportClassCode>>>>
                            .Select(this, "IQBS")
                            .RowCast<IQReportGroupSet>()
                            .GroupBy(r => r.ReportGroupSetCode)
                            .Select(r => new
                            {
                                ReportGroupSetCode = r.Key,
                                Count = r.Count()
                            }
                        )
                        .Where(r => r.ReportGroupSetCode.IsIn(ImportList
                                                                .Select()
                                                                .RowCast<IQPresetData>()
                                                                .Where(l => l.TableName == IQTableName.GroupSet && l.ReportClassCode == "IQBS")
                                                                .Select(l => l.RecordCode)
                                                                .ToArray())
                        )
                        .OrderByDescending(r => r.Count)
                        .FirstOrDefault()?
                        .ReportGroupSetCode;
            if (e.NewValue == null)
            {
                e.NewValue = "IQBSLE";
            }
        }
        /// <summary>
        /// Defaults the level from report definitions already installed: any code ending "DT" gives
        /// Detail, otherwise any ending "SM" gives Summary, otherwise Both. For example, if only
        /// IQPLSM exists, the level is Summary.
        /// </summary>
        protected virtual void _(Events.FieldDefaulting<IQImportFilter, IQImportFilter.level> e)
        {
            string defaultLevel = null;
            var level = ImportList.Select()
                                    .RowCast<IQPresetData>()
                                        .Where(l => l.TableName == IQTableName.ReportDefinition && l.Exists == true)
                                            .ToList();
            if (level.Any(r => (r.RecordCode.Trim().EndsWith("DT"))))
                defaultLevel = IQLevel.Detail;
            if (defaultLevel == null && level.Any(r => (r.RecordCode.Trim().EndsWith("SM"))))
                defaultLevel = IQLevel.Summary;
            if (defaultLevel == null)
                defaultLevel = IQLevel.Both;
            e.NewValue = defaultLevel;
        }
        /// <summary>
        /// Once the filter row exists with all defaults, every row's tick is recomputed;
        /// SetValueExt raises the Selected handler, so prerequisites of each ticked row are ticked
        /// too.
        /// </summary>
        protected virtual void _(Events.RowInserted<IQImportFilter> e)
        {
            // The list is first built while the filter's defaults are worked out, before the level is known.
            foreach (IQPresetData i in ImportList.Select().RowCast<IQPresetData>().ToList())
                ImportList.Cache.SetValueExt<IQPresetData.selected>(i, GetSelected(i));
        }
        /// <summary>
        /// Only the first changed field in this order is handled: UpdateExisting or Level
        /// recomputes every row, and then style, P&amp;L group set and balance sheet group set each
        /// touch a single row.
        /// </summary>
        protected virtual void _(Events.RowUpdated<IQImportFilter> e)
        {
            if (!ImportFilter.Cache.ObjectsEqual<IQImportFilter.updateExisting, IQImportFilter.level>(e.OldRow, e.Row))
            {
                foreach (PXResult<IQPresetData> item in ImportList.Select())
                {
                    IQPresetData i = (IQPresetData)item;
                    ImportList.Cache.SetValueExt<IQPresetData.selected>(i, GetSelected(i));
                }

            }
            else if (!ImportFilter.Cache.ObjectsEqual<IQImportFilter.reportStyleCode>(e.OldRow, e.Row))
            {
                // For the current filter row, the newly chosen style inherits the tick the old
                // style had, or true when the old style is not in the list; the old style's tick
                // is left unchanged.
                if (e.Row.ReportStyleCode == ImportFilter.Current.ReportStyleCode)
                {
                    IQPresetData row = ImportList.Select().RowCast<IQPresetData>()
                        .FirstOrDefault(r => r.TableName == IQTableName.ReportStyle && r.RecordCode == e.OldRow.ReportStyleCode);
                    IQPresetData record = ImportList.Select().RowCast<IQPresetData>()
                        .FirstOrDefault(r => r.TableName == IQTableName.ReportStyle && r.RecordCode == e.Row.ReportStyleCode);
                    // SetValueExt raises the Selected handler, so a newly ticked style can cascade
                    // like a manual tick.
                    ImportList.Cache.SetValueExt<IQPresetData.selected>(record, row?.Selected ?? true);
                }
                else
                {
                    // For any other filter row the new style's tick comes from the normal default
                    // rule.
                    IQPresetData row = ImportList.Select().RowCast<IQPresetData>()
                        .FirstOrDefault(r => r.TableName == IQTableName.ReportStyle && r.RecordCode == e.Row.ReportStyleCode);

                    ImportList.Cache.SetValueExt<IQPresetData.selected>(row, GetSelected(row));

                }
            }
            else if (!ImportFilter.Cache.ObjectsEqual<IQImportFilter.pLGroupSetCode>(e.OldRow, e.Row))
            {
                // Only the newly chosen group set is recomputed; the previously chosen one keeps
                // its tick.
                IQPresetData record = ImportList.Select().RowCast<IQPresetData>()
                    .FirstOrDefault(r => r.TableName == IQTableName.GroupSet && r.RecordCode == e.Row.PLGroupSetCode);
                ImportList.Cache.SetValueExt<IQPresetData.selected>(record, GetSelected(record));
            }
            else if (!ImportFilter.Cache.ObjectsEqual<IQImportFilter.bSGroupSetCode>(e.OldRow, e.Row))
            {
                IQPresetData record = ImportList.Select().RowCast<IQPresetData>()
                    .FirstOrDefault(r => r.TableName == IQTableName.GroupSet && r.RecordCode == e.Row.BSGroupSetCode);
                ImportList.Cache.SetValueExt<IQPresetData.selected>(record, GetSelected(record));
            }
        }



        /// <summary>
        /// Ticking a row ticks its prerequisites: its report class, its row set and column set for
        /// a report definition, the group set linked to a row set, and the filter's style for group
        /// sets and row sets. Each SetValueExt re-enters this handler, so the ticks chain; for
        /// example, a report definition ticks its row set, which in turn ticks the class, group set
        /// and style. Unticking cascades nothing.
        /// </summary>
        protected virtual void _(Events.FieldUpdated<IQPresetData, IQPresetData.selected> e)
        {

            if ((bool?)e.NewValue == true)
            {
                IQPresetData r = null;

                if (e.Row.ReportClassCode != null)
                {
                    r = ImportList.Select().RowCast<IQPresetData>()
                          .FirstOrDefault(v => v.TableName == IQTableName.ReportClass && v.RecordCode == e.Row.ReportClassCode);
                    // The Selected == false test avoids re-entering the handler for rows already
                    // ticked, which also ends the recursion.
                    if (r != null && r.Selected == false)
                    {
                        ImportList.Cache.SetValueExt<IQPresetData.selected>(r, true);
                    }
                    // special case for RMRowSet ReportClassCode stores only Report Group Set Code
                    if (e.Row.TableName == IQTableName.RowSet)
                    {
                        // A row set of class IQPL or IQBS links to the group set chosen in the
                        // filter; any other class links to a group set whose code equals the class
                        // code. For example, IQCFSM with class IQCF ticks the group set coded
                        // IQCF.
                        string recordCode = e.Row.ReportClassCode switch
                        {
                            "IQPL" => ImportFilter.Current?.PLGroupSetCode,
                            "IQBS" => ImportFilter.Current?.BSGroupSetCode,
                            _ => e.Row.ReportClassCode
                        };

                        r = ImportList.Select().RowCast<IQPresetData>()
                                  .FirstOrDefault(v => v.TableName == IQTableName.GroupSet && v.RecordCode == recordCode);
                        if (r != null && r.Selected == false)
                        {
                            ImportList.Cache.SetValueExt<IQPresetData.selected>(r, true);
                        }
                    }
                }
                if (e.Row.RowSetCode != null)
                {
                    r = ImportList.Select().RowCast<IQPresetData>()
                              .FirstOrDefault(v => v.TableName == IQTableName.RowSet && v.RecordCode == e.Row.RowSetCode);
                    if (r != null && r.Selected == false)
                    {
                        ImportList.Cache.SetValueExt<IQPresetData.selected>(r, true);
                    }
                }
                if (e.Row.ColumnSetCode != null)
                {
                    r = ImportList.Select().RowCast<IQPresetData>()
                              .FirstOrDefault(v => v.TableName == IQTableName.ColumnSet && v.RecordCode == e.Row.ColumnSetCode);
                    if (r != null && r.Selected == false)
                    {
                        ImportList.Cache.SetValueExt<IQPresetData.selected>(r, true);
                    }
                }
                if (e.Row.TableName == IQTableName.GroupSet || e.Row.TableName == IQTableName.RowSet)
                {
                    r = ImportList.Select().RowCast<IQPresetData>()
                            .FirstOrDefault(v => v.TableName == IQTableName.ReportStyle && v.RecordCode == ImportFilter.Current.ReportStyleCode);
                    if (r != null && r.Selected == false)
                    {
                        ImportList.Cache.SetValueExt<IQPresetData.selected>(r, true);
                    }
                }
            }
            // Re-holding keeps the edited row in the cache after SetValueExt may have marked it
            // updated.
            GraphHelper.Hold(ImportList.Cache, e.Row);
            // The list is virtual, so clearing IsDirty stops tick changes from counting as unsaved
            // data on the screen.
            ImportList.Cache.IsDirty = false;
            // Refresh redraws the grid so the cascaded ticks and the RowSelected read-only states
            // show at once.
            ImportList.View.RequestRefresh();
        }
        #endregion

        #region Actions

        /// <summary>
        /// Asks for an activation code, then decodes it from Base64 and decrypts it to text whose
        /// first eight characters are a yyyyMMdd expiry date and whose remainder must equal the
        /// site's host plus application path. At least nine characters are required, so the site
        /// part cannot be empty. A failure throws an error; a success stores the date and the raw
        /// code on the activation row.
        /// </summary>
        [PXUIField(DisplayName = "Activate Product", MapEnableRights = PXCacheRights.Insert, MapViewRights = PXCacheRights.Insert)]
        [PXButton]
        public virtual IEnumerable activateProduct(PXAdapter adapter)
        {
            if (Parameter.AskExt() == WebDialogResult.OK && !string.IsNullOrEmpty(Parameter.Current.ActivationCode))
            {
                // Malformed Base64 throws FormatException here; nothing in this method catches it.
                byte[] cryptedPassword = Convert.FromBase64String(Parameter.Current.ActivationCode);
                string password = (cryptedPassword == null) ? null : RSAExtensions.RSAPrivateEncryption.Decrypt(cryptedPassword);
                if (password == null || password.Length < 9)
                {
                    throw new PXException("Activation code is invalid!");
                }
                // The parse result is not checked: a failed parse leaves validDate at
                // DateTime.MinValue, which is earlier than today, so the date check below rejects
                // it.
                var Result = DateTime.TryParseExact(password.Substring(0, 8), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None,
                                        out var validDate);
                // A code that expires today is still accepted, because only dates strictly before
                // today fail.
                if (validDate < DateTime.Today)
                {
                    throw new PXException("Activation date {0} is less than today ({1})!", validDate, DateTime.Today);
                }

                var request = HttpContext.Current.Request;
                // The trailing slash is trimmed so that, for example, an application path of "/"
                // leaves just the host.
                string siteURL = request.Url.Host + request.ApplicationPath.TrimEnd('/');
                string actURL = password.Substring(8, password.Length - 8);
                if (siteURL != actURL)
                {
                    throw new PXException("Activation URL '{0}' is different from site URL '{1}'!", actURL, siteURL);
                }

                // The existing license row is reused, or one is inserted; Update changes only the
                // cache, so the values reach the database when Save is pressed.
                IQReportActivation Row = Activation.Current;
                if (Row == null)
                {
                    Row = Activation.Insert();
                }
                Row.ValidToDate = validDate;
                Row.ActivationString = Parameter.Current.ActivationCode;
                Activation.Update(Row);
            }
            return adapter.Get();
        }
        /// <summary>
        /// Convenience overload for callers without a graph; it creates a fresh instance just to
        /// read the activation row.
        /// </summary>
        public static bool ProductLicensed()
        {
            return ProductLicensed(CreateInstance<IQReportSetupMaint>());
        }
        /// <summary>
        /// Reads the first activation row; a missing row or a missing activation string counts as
        /// unlicensed.
        /// </summary>
        public static bool ProductLicensed(PXGraph graph)
        {
            IQReportActivation row = PXSelect<IQReportActivation>.Select(graph);
            if (row?.ActivationString == null)
            {
                return false;
            }
            return ProductLicensed(row.ActivationString);
        }
        /// <summary>
        /// Repeats activateProduct's checks on a stored code but returns false instead of throwing,
        /// and any exception from decoding or decrypting also yields false. When
        /// HttpContext.Current is null, as it is off a web request, the site comparison is skipped
        /// and only the date is checked.
        /// </summary>
        public static bool ProductLicensed(string code)
        {
            try
            {
                byte[] cryptedPassword = Convert.FromBase64String(code);
                string password = RSAExtensions.RSAPrivateEncryption.Decrypt(cryptedPassword);
                if (password == null || password.Length < 9)
                {
                    return false;
                }
                var Result = DateTime.TryParseExact(password.Substring(0, 8), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None,
                                        out var validDate);
                if (validDate < DateTime.Today)
                {
                    return false;
                }

                var request = HttpContext.Current?.Request;
                if (request != null)
                {
                    string siteURL = request?.Url?.Host + request?.ApplicationPath?.TrimEnd('/');
                    if (siteURL != password.Substring(8, password.Length - 8))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// After the import, opens a group set for review: first the ticked group set matching the
        /// filter's P&amp;L choice, then any ticked one whose code starts with "IQPL", then any
        /// ticked group set. The redirect happens only when the user answers OK to the warning.
        /// </summary>
        [PXUIField(DisplayName = "Import Data", MapEnableRights = PXCacheRights.Update, MapViewRights = PXCacheRights.Update)]
        [PXButton(CommitChanges = false)]
        public virtual IEnumerable importPresets(PXAdapter adapter)
        {
            // The import runs as a long operation, and the code waits for it to finish, so the
            // redirect prompt below can use its result. It runs on the first press only: the
            // answer to the prompt presses the action again.
            if (Activation.View.Answer == WebDialogResult.None)
            {
                PXLongOperation.StartOperation(this, () =>
                {
                    // Rows are read from the cache directly and sorted by insert rank, so classes,
                    // styles and group sets exist before the row sets and reports that reference
                    // them.
                    ImportPresetData(ImportList.Cache.Cached.RowCast<IQPresetData>()
                                                        .Where(r => r.Selected == true)
                                                        .OrderBy(r => GetInsertOrder(r.TableName)).ToList(),
                                                        ImportFilter.Current);
                });
                PXLongOperation.WaitCompletion(this.UID);
            }
            IQPresetData record = ImportList.Cache.Cached.RowCast<IQPresetData>()
                .Where(r => r.Selected == true && r.TableName == IQTableName.GroupSet && r.RecordCode == ImportFilter.Current.PLGroupSetCode).FirstOrDefault();
            if (record == null)
            {
                record = ImportList.Cache.Cached.RowCast<IQPresetData>()
                    .Where(r => r.Selected == true && r.TableName == IQTableName.GroupSet && r.RecordCode.Substring(0,4) == "IQPL").FirstOrDefault();
            }
            if (record == null)
            {
                record = ImportList.Cache.Cached.RowCast<IQPresetData>()
                    .Where(r => r.Selected == true && r.TableName == IQTableName.GroupSet).FirstOrDefault();
            }
            if (record != null)
            {
                // Ask ends the current request with a prompt; the answer comes back as a second
                // press, where Answer is no longer None and the import above is skipped.
                if (Activation.Ask(null, IQMessages.ImportWarning, MessageButtons.OK, MessageIcon.Warning) == WebDialogResult.OK)
                {
                    IQReportGroupSetMaint graph = CreateInstance<IQReportGroupSetMaint>();
                    graph.ReportGroupSet.Current = IQReportGroupSet.PK.Find(graph, record.RecordCode);
                    PXRedirectHelper.TryRedirect(graph);
                }
            }
            return adapter.Get();
        }
        /// <summary>
        /// Imports each row with a fresh maintenance graph of its type. The local Graph instance
        /// only supplies the preset lists and buffers role inserts for the final save. The filter's
        /// style is looked up once, lazily, and reused by every group set and row set.
        /// </summary>
        public static void ImportPresetData(List<IQPresetData>? DataList, IQImportFilter? Filter)
        {
            string ReportStyleCode = null;
            IQReportSetupMaint Graph = CreateInstance<IQReportSetupMaint>();
            foreach (IQPresetData row in DataList)
            {
                switch (row.TableName)
                {
                    // A replaced existing style has its dependent row sets regenerated; a new
                    // style has nothing to regenerate.
                    case IQTableName.ReportStyle:
                        IQReportStyleMaint ReportStyleGraph = CreateInstance<IQReportStyleMaint>();
                        ImportFromXML(ReportStyleGraph, row);
                        if (row.Exists == true)
                            IQReportStyleMaint.RegenerateRowSets(row.RecordCode);
                        break;
                    case IQTableName.GroupSet:
                        IQReportGroupSetMaint GroupSetGraph = CreateInstance<IQReportGroupSetMaint>();

                        // Looking the style up by key gives null when the filter's style is not in
                        // the database, so records are then left without a style.
                        if (ReportStyleCode == null)
                        {
                            ReportStyleCode = IQReportStyle.PK.Find(GroupSetGraph, Filter.ReportStyleCode)?.ReportStyleCode;
                        }
                        var GroupSetStyleCode = ReportStyleCode;
                        // An existing group set keeps its current style, read before the XML
                        // import can overwrite it.
                        if (row.Exists == true)
                        {
                            GroupSetStyleCode = IQReportGroupSet.PK.Find(GroupSetGraph, row.RecordCode)?.ReportStyleCode;
                        }

                        ImportFromXML(GroupSetGraph, row);

                        GroupSetGraph.ReportGroupSet.Current = IQReportGroupSet.PK.Find(GroupSetGraph, row.RecordCode);

                        bool cleared = false;
                        // The left join with an IsNull test finds group classes whose account
                        // class does not exist here, so imported links to unknown account classes
                        // are deleted.
                        foreach (IQReportGroupClass Row in PXSelectJoin<IQReportGroupClass,
                                                                    LeftJoin<AccountClass, On<AccountClass.accountClassID, Equal<IQReportGroupClass.accountClassID>>>,
                                                                    Where<IQReportGroupClass.reportGroupSetCode, Equal<Current<IQReportGroupSet.reportGroupSetCode>>,
                                                                        And<AccountClass.accountClassID, IsNull>>>
                                                                    .Select(GroupSetGraph))
                        {
                            GroupSetGraph.GroupClasses.Delete(Row);
                            cleared = true;
                        }
                        // Restores the style chosen before the import when the imported data set a
                        // different one.
                        if (GroupSetGraph.ReportGroupSet.Current.ReportStyleCode != GroupSetStyleCode)
                        {
                            GroupSetGraph.ReportGroupSet.Current.ReportStyleCode = GroupSetStyleCode;
                            GroupSetGraph.ReportGroupSet.Update(GroupSetGraph.ReportGroupSet.Current);
                            cleared = true;
                        }
                        // Any change is saved; when nothing changed, an existing set has its row
                        // sets regenerated instead.
                        if (cleared)
                        {
                            GroupSetGraph.Save.Press();
                        }
                        else
                        {
                            if (row.Exists == true)
                                IQReportGroupSetMaint.RegenerateRowSets(row.RecordCode);
                        }
                        break;
                    case IQTableName.ColumnSet:
                        RMColumnSetMaint ColumnSetGraph = CreateInstance<RMColumnSetMaint>();
                        ImportFromXML(ColumnSetGraph, row);
                        break;
                    // Row sets are assembled from the rowSetList plan, not XML: an existing row
                    // set is loaded, a new one is inserted, and the description and type are
                    // always overwritten from the plan.
                    case IQTableName.RowSet:
                        var plan = Graph.rowSetList.First(r => r.RowSetCode == row.RecordCode);
                        RMRowSetMaint RowSetGraph = CreateInstance<RMRowSetMaint>();
                        RMRowSet RowSetRow = null;
                        if (row.Exists == true)
                        {
                            RowSetGraph.RowSet.Current = RMRowSet.PK.Find(RowSetGraph, row.RecordCode);
                            RowSetRow = RowSetGraph.RowSet.Current;
                        }
                        else
                        {
                            RowSetRow = RowSetGraph.RowSet.Insert(new RMRowSet { RowSetCode = row.RecordCode });
                        }

                        IQRMRowSetExt rowExt = RowSetRow.GetExtension<IQRMRowSetExt>();

                        RowSetRow.Description = plan.Description;
                        RowSetRow.Type = plan.Type;
                        // P&L and balance sheet row sets take the group set chosen in the filter;
                        // any other class uses the group set coded like the class.
                        string GroupSetCode = "";
                        switch (plan.ReportClassCode)
                        {
                            case "IQPL":
                                GroupSetCode = Filter.PLGroupSetCode;
                                break;
                            case "IQBS":
                                GroupSetCode = Filter.BSGroupSetCode;
                                break;
                            default:
                                GroupSetCode = plan.ReportClassCode;
                                break;
                        }
                        // The group set must already exist; rank ordering imports ticked group
                        // sets before row sets.
                        rowExt.UsrIQReportGroupSetCode = IQReportGroupSet.PK.Find(RowSetGraph, GroupSetCode).ReportGroupSetCode;
                        // Class and style are set only when empty, so an existing row set keeps
                        // the values it already has.
                        rowExt.UsrIQReportClassCode = rowExt.UsrIQReportClassCode ?? IQReportClass.PK.Find(RowSetGraph, plan.ReportClassCode).ReportClassCode;
                        if (ReportStyleCode == null)
                        {
                            ReportStyleCode = IQReportStyle.PK.Find(RowSetGraph, Filter.ReportStyleCode)?.ReportStyleCode;
                        }
                        rowExt.UsrIQReportStyleCode = rowExt.UsrIQReportStyleCode ?? ReportStyleCode;
                        // Aligns the row set's data source with the plan: a linked one is deleted
                        // and unlinked when Expand is null, or updated when it is set; with none
                        // linked, one is inserted and linked when Expand is set. For example,
                        // IQBSSM ends with a data source whose Expand is "N", and IQBSDT ends with
                        // none.
                        RMDataSource ds = null;
                        if (rowExt.UsrIQDataSourceID != null)
                        {
                            ds = (RMDataSource)PXSelect<RMDataSource, Where<RMDataSource.dataSourceID, Equal<Required<IQReportGroup.dataSourceID>>>>.Select(RowSetGraph, rowExt.UsrIQDataSourceID);
                            if (plan.Expand == null)
                            {
                                RowSetGraph.Caches[typeof(RMDataSource)].Delete(ds);
                                rowExt.UsrIQDataSourceID = null;
                            }
                            else
                            {
                                ds.Expand = plan.Expand;
                                RowSetGraph.Caches[typeof(RMDataSource)].Update(ds);
                            }
                        }
                        else
                        {
                            if (plan.Expand != null)
                            {
                                ds = (RMDataSource)RowSetGraph.Caches[typeof(RMDataSource)].Insert(new RMDataSource { Expand = plan.Expand });
                                rowExt.UsrIQDataSourceID = ds.DataSourceID;
                            }
                        }

                        // The extension fields were set on the row object, so Update pushes them
                        // through the cache before Save writes everything.
                        RowSetGraph.RowSet.Update(RowSetRow);
                        RowSetGraph.Save.Press();
                        break;
                    // A report class's values come from reportClassList, so an existing class is
                    // fully overwritten with the preset values.
                    case IQTableName.ReportClass:
                        var presetClass = Graph.reportClassList.First(r => r.ReportClassCode == row.RecordCode);
                        IQReportClassMaint ReportClassGraph = CreateInstance<IQReportClassMaint>();
                        if (row.Exists == true)
                        {
                            IQReportClass reportClassRow = IQReportClass.PK.Find(ReportClassGraph, row.RecordCode);

                            reportClassRow.Description = presetClass.Description;
                            reportClassRow.Type = presetClass.Type;
                            reportClassRow.AllowAsset = presetClass.AllowAsset;
                            reportClassRow.AllowExpense = presetClass.AllowExpense;
                            reportClassRow.AllowIncome = presetClass.AllowIncome;
                            reportClassRow.AllowLiability = presetClass.AllowLiability;
                            reportClassRow.AllowOffBalance = presetClass.AllowOffBalance;
                            reportClassRow.NoteID = presetClass.NoteID;
                            ReportClassGraph.ReportClasses.Update(reportClassRow);
                        }
                        else
                        {
                            ReportClassGraph.ReportClasses.Insert(presetClass);
                        }
                        ReportClassGraph.Save.Press();
                        break;
                    case IQTableName.ReportDefinition:
                        RMReportMaint ReportGraph = CreateInstance<RMReportMaint>();
                        // After the report definition is imported, its launcher screen gets
                        // default role rows if it has none.
                        ImportFromXML(ReportGraph, row);
                        UpdateReportAccesRights(Graph, row);
                        break;
                    default:
                        continue;
                }
            }
            // Role rows are saved once for the whole import, then timestamps and the access, site
            // map, directory and page caches are refreshed so the new rights apply without a
            // restart.
            if (Graph.Roles.Cache.Inserted.Count() > 0)
            {
                Graph.Save.Press();
                PXDatabase.SelectTimeStamp();
                PXAccess.Clear();
                PXSiteMap.Provider.Clear();
                Graph.ActiveDirectoryProvider.Reset();
                PXPageCacheUtils.InvalidateCachedPages();
            }
        }

        /// <summary>
        /// Loads the row's embedded resource and imports it into the given graph in
        /// RecordDuplication mode. Clearing the graph while keeping its queries, then refreshing
        /// the timestamp, lets later lookups on the same graph see the imported records. A mismatch
        /// between the file and the table is rethrown as a PXException naming the table and record
        /// code.
        /// </summary>
        public static void ImportFromXML(PXGraph Graph, IQPresetData ImportRecord)
        {
            try
            {
                using Stream resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(ImportRecord.ResourceName);
                Graph.ImportEntitiesFromXml(streamToByteArray(resourceStream), RecordImportMode.RecordDuplication, out var uploaderProcessResult);
                Graph.Clear(PXClearOption.PreserveQueries);
                Graph.SelectTimeStamp();
            }
            catch (InvalidImportOperationException invalidImportOperationException)
            {
                throw new PXException(PXLocalizer.LocalizeFormat("Impossible to import selected file. Records in the file and in the database table {0} don't match.", invalidImportOperationException.TableName + " for " + ImportRecord.RecordCode));
            }
        }
        public static byte[] streamToByteArray(Stream input)
        {
            // The whole stream is buffered in memory, because ImportEntitiesFromXml takes a byte
            // array.
            MemoryStream mStream = new MemoryStream();
            input.CopyTo(mStream);
            return mStream.ToArray();
        }
        /// <summary>
        /// Ranks tables for import and display: report class 1, style 2, group set 3, row set 4,
        /// column set 5, report definition 6; anything else gets 100 and sorts last.
        /// </summary>
        public int GetInsertOrder(string TableName)
        {
            switch (TableName)
            {
                case IQTableName.ReportClass:
                    return 1;
                case IQTableName.ReportStyle:
                    return 2;
                case IQTableName.GroupSet:
                    return 3;
                case IQTableName.RowSet:
                    return 4;
                case IQTableName.ColumnSet:
                    return 5;
                case IQTableName.ReportDefinition:
                    return 6;
            }
            return 100;
        }

        /// <summary>
        /// Finds the screen ID of the report launcher page for this report code. If no role rows
        /// exist for that screen, one row per rolesList name is inserted with Delete rights into
        /// the Roles cache, to be saved later by ImportPresetData.
        /// </summary>
        public static void UpdateReportAccesRights(IQReportSetupMaint Graph, IQPresetData ImportRecord)
        {

            // Figure Report's Screen ID
            string pageUrl = "~/Frames/RmLauncher.aspx?ID=" + ImportRecord.RecordCode;
            string ScreenID = PXSelect<SiteMap, Where<SiteMap.url, Equal<Required<SiteMap.url>>>>
                                        .Select(Graph, pageUrl)
                                        .RowCast<SiteMap>()
                                        .Select(s => s.ScreenID)
                                        .FirstOrDefault();
            // Check if there are any roles registered for a Report. If not there, then add.
            if (!PXSelect<RolesInGraph, Where<RolesInGraph.screenID, Equal<Required<RolesInGraph.screenID>>>>
                                        .Select(Graph, ScreenID).Any())
            {
                foreach (string roleName in Graph.rolesList)
                {
                    Graph.Roles.Insert(new RolesInGraph { ScreenID = ScreenID, Rolename = roleName, ApplicationName = "/", Accessrights = (short)PXCacheRights.Delete });
                }
            }
        }
        [PXUIField(DisplayName = "Toggle Select", MapEnableRights = PXCacheRights.Insert, MapViewRights = PXCacheRights.Insert)]
        [PXButton]
        public virtual IEnumerable toggleSelect(PXAdapter adapter)
        {
            // Ticks everything when any row is unticked, and unticks everything otherwise; for
            // example, ten rows with one unticked all become ticked.
            bool NewValue = ImportList.Select().RowCast<IQPresetData>()
                                                .Any(r => r.Selected == false);
            IQPresetData record;
            foreach (PXResult<IQPresetData> presetData in ImportList.Select())
            {
                record = (IQPresetData)presetData;
                // SetValue raises no field events, so this bulk change skips the prerequisite
                // cascade and the Hold done by the Selected handler.
                ImportList.Cache.SetValue<IQPresetData.selected>(record, NewValue);
            }
            return adapter.Get();
        }
        #endregion

        #region IQParamFilter
        /// <summary>
        /// One-field dialog row that carries the activation code into activateProduct.
        /// </summary>
        [Serializable]
        [PXHidden]
        public class IQParamFilter : PXBqlTable, IBqlTable, IBqlTableSystemDataStorage
        {
            #region ActivationCode
            [PXDBString(IsUnicode = true)]
            [PXUIField(DisplayName = "Activation Code")]
            public virtual string? ActivationCode { get; set; }
            public abstract class activationCode : PX.Data.BQL.BqlString.Field<activationCode> { }
            #endregion
        }
        #endregion
        #region IQImportFilter
        /// <summary>
        /// Import options. PXDefault on each field makes the FieldDefaulting handlers run when the
        /// filter row is inserted, and the empty string lists are filled at runtime by the
        /// RowSelected handler.
        /// </summary>
        [Serializable]
        [PXHidden]
        public class IQImportFilter : PXBqlTable, IBqlTable, IBqlTableSystemDataStorage
        {
            [PXDBString(IsUnicode = true)]
            [PXDefault]
            [PXUIField(DisplayName = "Default Report Style")]
            [PXStringList(new string[] { }, new string[] { })]
            public virtual string? ReportStyleCode { get; set; }
            public abstract class reportStyleCode : PX.Data.BQL.BqlString.Field<reportStyleCode> { }

            [PXDBString(IsUnicode = true)]
            [PXDefault]
            [PXUIField(DisplayName = "Profit & Loss Group Set")]
            [PXStringList(new string[] { }, new string[] { })]
            public virtual string? PLGroupSetCode { get; set; }
            public abstract class pLGroupSetCode : PX.Data.BQL.BqlString.Field<pLGroupSetCode> { }

            [PXDBString(IsUnicode = true)]
            [PXDefault]
            [PXUIField(DisplayName = "Balance Sheet Group Set")]
            [PXStringList(new string[] { }, new string[] { })]
            public virtual string? BSGroupSetCode { get; set; }
            public abstract class bSGroupSetCode : PX.Data.BQL.BqlString.Field<bSGroupSetCode> { }

            [PXDBString(IsUnicode = true)]
            [PXDefault]
            [PXUIField(DisplayName = "Detail/Summary Reports")]
            [IQLevel.IQList()]
            public virtual string? Level { get; set; }
            public abstract class level : PX.Data.BQL.BqlString.Field<level> { }

            /// <summary>
            /// When true, GetSelected ticks exactly the records that already exist, so the import
            /// refreshes them.
            /// </summary>
            [PXDBBool]
            [PXDefault(false)]
            [PXUIField(DisplayName = "Update Existing")]
            public virtual bool? UpdateExisting { get; set; }
            public abstract class updateExisting : PX.Data.BQL.BqlBool.Field<updateExisting> { }

        }
        #endregion

        #region IQPresetData
        /// <summary>
        /// In-memory row describing one importable record. The key is table plus code, so the same
        /// code under two table types gives two separate rows.
        /// </summary>
        [Serializable]
        [PXVirtual]
        [PXHidden]
        public class IQPresetData : PXBqlTable, IBqlTable, IBqlTableSystemDataStorage
        {
            [PXDBString(IsUnicode = true)]
            public virtual string? ResourceName { get; set; }
            public abstract class resourceName : PX.Data.BQL.BqlString.Field<resourceName> { }

            [PXDBString(IsKey = true)]
            [PXDefault]
            [PXUIField(DisplayName = "Record Type", Enabled = false)]
            [IQTableName.IQList()]
            public virtual string? TableName { get; set; }
            public abstract class tableName : PX.Data.BQL.BqlString.Field<tableName> { }

            [PXDBString(10, IsKey = true)]
            [PXDefault]
            [PXUIField(DisplayName = "Code", Enabled = false)]
            public virtual string? RecordCode { get; set; }
            public abstract class recordCode : PX.Data.BQL.BqlString.Field<recordCode> { }

            [PXDBString]
            [PXUIField(DisplayName = "Description", Enabled = false)]
            public virtual string? Description { get; set; }
            public abstract class description : PX.Data.BQL.BqlString.Field<description> { }

            /// <summary>
            /// Set when a record with this code already exists; it decides between updating and
            /// inserting, and triggers the overwrite warning.
            /// </summary>
            [PXBool]
            [PXUnboundDefault(false)]
            [PXUIField(DisplayName = "Update", Enabled = false)]
            public virtual bool? Exists { get; set; }
            public abstract class exists : PX.Data.BQL.BqlBool.Field<exists> { }

            [PXBool]
            [PXUIField(DisplayName = "Selected")]
            public virtual bool? Selected { get; set; }
            public abstract class selected : PX.Data.BQL.BqlBool.Field<selected> { }

            [PXDBString]
            [PXUIField(DisplayName = "Row Set", Enabled = false)]
            public virtual string? RowSetCode { get; set; }
            public abstract class rowSetCode : PX.Data.BQL.BqlString.Field<rowSetCode> { }

            [PXDBString]
            [PXUIField(DisplayName = "Column Set", Enabled = false)]
            public virtual string? ColumnSetCode { get; set; }
            public abstract class columnSetCode : PX.Data.BQL.BqlString.Field<columnSetCode> { }

            [PXDBString]
            [PXUIField(DisplayName = "Report Class", Enabled = false)]
            public virtual string? ReportClassCode { get; set; }
            public abstract class reportClassCode : PX.Data.BQL.BqlString.Field<reportClassCode> { }

            /// <summary>
            /// Holds the insert rank from GetInsertOrder, so the grid order matches the import
            /// order.
            /// </summary>
            [PXDBInt]
            [PXDefault(0)]
            [PXUIField(DisplayName = "Order")]
            public virtual int? SortOrder { get; set; }
            public abstract class sortOrder : PX.Data.BQL.BqlInt.Field<sortOrder> { }

            /// <summary>
            /// Key lookup by table name and record code.
            /// </summary>
            public class PK : PrimaryKeyOf<IQPresetData>.By<tableName, recordCode>
            {
                public static IQPresetData Find(PXGraph graph, string? tableName, string? recordCode) => FindBy(graph, tableName, recordCode);
            }
            #endregion
        }
        /// <summary>
        /// Plain holder for one rowSetList entry; ReportClassCode chooses the group set, and Expand
        /// decides the data source.
        /// </summary>
        public class RowSetValues
        {
            public string? RowSetCode, Type, Description, ReportClassCode, Expand, RowDescription;
        }

        #region IQTableName
        /// <summary>
        /// The first six values must match the main-table attribute of the embedded resources and
        /// the case labels in this graph; the lower-case constants are their display labels.
        /// </summary>
        public static class IQTableName
        {
            public const string ReportStyle = "IQReportStyle";
            public const string GroupSet = "IQReportGroupSet";
            public const string ColumnSet = "RMColumnSet";
            public const string RowSet = "RMRowSet";
            public const string ReportClass = "IQReportClass";
            public const string ReportDefinition = "RMReport";

            public const string reportStyle = "Report Style";
            public const string groupSet = "Group Set";
            public const string columnSet = "Column Set";
            public const string rowSet = "Row Set";
            public const string reportClass = "Report Class";
            public const string reportDefinition = "Report Definition";

            public class IQListAttribute : PXStringListAttribute
            {
                public IQListAttribute()
                    : base(new[]
                    {
                        ReportStyle,
                        GroupSet,
                        ColumnSet,
                        RowSet,
                        ReportClass,
                        ReportDefinition,
                    },
                    new[]
                    {
                        reportStyle,
                        groupSet,
                        columnSet,
                        rowSet,
                        reportClass,
                        reportDefinition,
                    })
                { }
            }
        }
        #endregion
        #region IQLevel
        /// <summary>
        /// Stored codes and labels for the Detail/Summary filter; GetSelected matches Detail to
        /// codes ending "DT" and Summary to codes ending "SM".
        /// </summary>
        public static class IQLevel
        {
            public const string Both = "B";
            public const string Detail = "D";
            public const string Summary = "S";

            public const string both = "Both";
            public const string detail = "Detail";
            public const string summary = "Summary";

            public class IQListAttribute : PXStringListAttribute
            {
                public IQListAttribute()
                    : base(new[]
                    {
                        Both,
                        Detail,
                        Summary,
                    },
                    new[]
                    {
                        both,
                        detail,
                        summary,
                    })
                { }
            }
        }
        #endregion
    }
}
