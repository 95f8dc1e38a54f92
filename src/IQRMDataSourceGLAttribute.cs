/*
 * Extends the GL data-source field attribute for report-designer rows. It narrows the expand
 * choices, composes the read-only summary text shown for a data source, and shows GL or PM filter
 * fields depending on the parent row's report type. The expand and visibility hooks read the
 * parent from _RowParentCache and act only when its current record implements IRMType. The summary
 * builder instead loads the data source itself when the event row isn't one. Labels come from the
 * platform's localized messages, plus IQMessages for the nothing and hidden captions.
 */
using System;
using System.Text;

using PX.Common;

using PX.Data;


using PX.Objects;
using PX.Objects.GL;
using PX.Objects.GL.DAC;
using PX.Objects.CS;

namespace PX.CS.IQFR
{
[PXDBInt]
[PXDBChildIdentity(typeof(RMDataSource.dataSourceID))]
[PXUIField(DisplayName = "Data Source")]
public class IQRMDataSourceGLAttribute : RMDataSourceGLAttribute
{
    /// <summary>
    /// Replaces the field state so the expand drop-down offers an exclusive list of four codes: N,
    /// A, S and the IQExpandType.Hidden code, with length 1 and default N. With no IRMType parent,
    /// the state is left as earlier handlers set it. Codes such as G, I, P or T are not offered
    /// here, though the summary text below still labels them.
    /// </summary>
    protected override void DataSourceExpandSelecting(PXCache sender, PXFieldSelectingEventArgs e)
    {
        if (_RowParentCache != null && _RowParentCache.Current != null && _RowParentCache.Current is IRMType)
        {
            e.ReturnState = PXStringState.CreateInstance(e.ReturnState, 1, false, typeof(RMDataSource.expand).Name, false, 
                0, null, new string[] {"N", "A", "S", IQExpandType.Hidden}, new string[] {PX.Objects.CS.Messages.GetLocal("Nothing"), 
                PX.Objects.CS.Messages.GetLocal("Account"), PX.Objects.CS.Messages.GetLocal("Sub"), PXLocalizer.Localize(IQMessages.Hidden, typeof(IQMessages).FullName)}, true, "N", null);
        }
    }

    /// <summary>
    /// Builds the display text for the referenced data source as a comma-separated list of the
    /// filters that are set. A space and the expand label follow; unless expand is N or the hidden
    /// code, a slash and the row-description label come last. Example: organization "MAIN "
    /// (trimmed), ledger ACTUAL and start account 1000, with expand A and description CD, give
    /// "MAIN, ACTUAL, 1000 Account/Code-Description".
    /// </summary>
    public override void TextFieldSelecting(PXCache sender, PXFieldSelectingEventArgs e)
    {
        // A value supplied earlier wins and nothing is recomputed.
        if (e.ReturnValue != null)
            return;
        RMDataSource ds = e.Row as RMDataSource;
        // When the event row is not an RMDataSource, this field holds a data source ID, so the
        // record is loaded by that ID. A null ID leaves ds null and the return value untouched.
        if (ds == null)
        {
            object value = sender.GetValue(e.Row, _FieldOrdinal);

            if (value != null)
            {
                ds = PXSelect<RMDataSource, Where<RMDataSource.dataSourceID, Equal<Required<RMDataSource.dataSourceID>>>>.Select(sender.Graph, value);
            }
        }
        if (ds != null)
        {
            // The filter values live in the RMDataSourceGL extension of the record.
            RMDataSourceGL dsExt = PXCache<RMDataSource>.GetExtension<RMDataSourceGL>(ds);            
            StringBuilder sb = new StringBuilder();
            // Organization and ledger are stored as IDs and looked up to show their codes. An ID
            // whose record isn't found adds nothing.
            if (dsExt.OrganizationID != null)
            {
                Organization organization = PXSelect<Organization, Where<Organization.organizationID, Equal<Required<Organization.organizationID>>>>.Select(sender.Graph, dsExt.OrganizationID);
                if (organization != null)
                    sb.Append(organization.OrganizationCD?.Trim());
            }
            if (dsExt.LedgerID != null)
            {
                Ledger ledger = PXSelect<Ledger, Where<Ledger.ledgerID, Equal<Required<Ledger.ledgerID>>>>.Select(sender.Graph, dsExt.LedgerID);
                if (ledger != null)
                {
                    // Each append after the first is preceded by ", ", so unset filters leave no
                    // stray separators.
                    if (sb.Length > 0)
                    {
                        sb.Append(", ");
                    }
                    sb.Append(ledger.LedgerCD);
                }
            }
            if (!string.IsNullOrEmpty(dsExt.AccountClassID))
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }
                sb.Append(dsExt.AccountClassID);
            }
            if (!string.IsNullOrEmpty(dsExt.StartAccount))
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }
                sb.Append(dsExt.StartAccount);
            }
            if (!string.IsNullOrEmpty(dsExt.StartSub))
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }
                sb.Append(dsExt.StartSub);
            }
            if (!string.IsNullOrEmpty(dsExt.StartBranch))
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }
                sb.Append(dsExt.StartBranch);
            }
            if (!string.IsNullOrEmpty(dsExt.StartPeriod))
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }
                sb.Append(dsExt.StartPeriod);
            }
            // Offsets are shown only when non-zero. Null counts as zero, so an unset offset and a
            // zero offset produce the same text.
            if (dsExt.StartPeriodYearOffset.GetValueOrDefault() != 0)
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }
                sb.Append(dsExt.StartPeriodYearOffset.Value);
            }
            if (dsExt.StartPeriodOffset.GetValueOrDefault() != 0)
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }
                sb.Append(dsExt.StartPeriodOffset.Value);
            }

            // The end of the range is listed only when no start-side value was written. A data
            // source with start account 1000 and end account 1999 shows just 1000, while one with
            // only end account 1999 shows 1999.
            if (sb.Length == 0)
            {
                if (!string.IsNullOrEmpty(dsExt.EndAccount))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(", ");
                    }
                    sb.Append(dsExt.EndAccount);
                }
                if (!string.IsNullOrEmpty(dsExt.EndSub))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(", ");
                    }
                    sb.Append(dsExt.EndSub);
                }
                if (!string.IsNullOrEmpty(dsExt.EndBranch))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(", ");
                    }
                    sb.Append(dsExt.EndBranch);
                }
                if (!string.IsNullOrEmpty(dsExt.EndPeriod))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(", ");
                    }
                    sb.Append(dsExt.EndPeriod);
                }
                if (dsExt.EndPeriodYearOffset.GetValueOrDefault() != 0)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(", ");
                    }
                    sb.Append(dsExt.EndPeriodYearOffset.Value);
                }
                if (dsExt.EndPeriodOffset != null && dsExt.EndPeriodOffset != 0)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(", ");
                    }
                    sb.Append(dsExt.EndPeriodOffset.Value);
                }
            }

            // The amount-type label is a fallback used only when no filter produced text. Codes 1
            // to 5 and 21 to 25 have labels; any other code adds nothing.
            if (sb.Length == 0 && ds.AmountType != null)
            {
                switch (ds.AmountType)
                {
                    case 1:
                        sb.Append(PX.Objects.CS.Messages.GetLocal("Turnover")); break;
                    case 2:
                        sb.Append(PX.Objects.CS.Messages.GetLocal("Credit")); break;
                    case 3:
                        sb.Append(PX.Objects.CS.Messages.GetLocal("Debit")); break;
                    case 4:
                        sb.Append(PX.Objects.CS.Messages.GetLocal("Beg. Balance")); break;
                    case 5:
                        sb.Append(PX.Objects.CS.Messages.GetLocal("Ending Balance")); break;
                    case 21:
                        sb.Append(PX.Objects.CS.Messages.GetLocal("Curr. Turnover")); break;
                    case 22:
                        sb.Append(PX.Objects.CS.Messages.GetLocal("Curr. Credit")); break;
                    case 23:
                        sb.Append(PX.Objects.CS.Messages.GetLocal("Curr. Debit")); break;
                    case 24:
                        sb.Append(PX.Objects.CS.Messages.GetLocal("Curr. Beg. Balance")); break;
                    case 25:
                        sb.Append(PX.Objects.CS.Messages.GetLocal("Curr. Ending Balance")); break;
                }
            }
            // The space always separates the filter part from the expand label, even when the
            // filter part is empty.
            sb.Append(" ");
            // Expand is trimmed before matching, and a null or unknown code adds no label.
            switch (ds.Expand?.Trim())
            {
                case "A":
                    sb.Append(PX.Objects.CS.Messages.GetLocal("Account")); break;
                case "S":
                    sb.Append(PX.Objects.CS.Messages.GetLocal("Sub")); break;

                case "G":
                    sb.Append(PX.Objects.CS.Messages.GetLocal("Account Group")); break;
                case "N":
                    sb.Append(PXLocalizer.Localize(IQMessages.Nothing, typeof(IQMessages).FullName)); break;
                case "I":
                    sb.Append(PX.Objects.CS.Messages.GetLocal("Inventory")); break;
                case "P":
                    sb.Append(PX.Objects.CS.Messages.GetLocal("Project")); break;
                case "T":
                    sb.Append(PX.Objects.CS.Messages.GetLocal("Project Task")); break;
                case IQExpandType.Hidden:
                    sb.Append(PXLocalizer.Localize(IQMessages.Hidden, typeof(IQMessages).FullName)); break;
            }
            // Row description is skipped for N and the hidden code. A null or other expand code
            // still gets the slash, followed by whatever description label matches.
            if (ds.Expand?.Trim() != "N" && ds.Expand?.Trim() != IQExpandType.Hidden)
            {
                sb.Append("/");
                switch (ds.RowDescription?.Trim())
                {
                    case "C":
                        sb.Append(PX.Objects.CS.Messages.GetLocal("Code")); break;
                    case "D":
                        sb.Append(PX.Objects.CS.Messages.GetLocal("Description")); break;
                    case "CD":
                        sb.Append(PX.Objects.CS.Messages.GetLocal("Code-Description")); break;
                    case "DC":
                        sb.Append(PX.Objects.CS.Messages.GetLocal("Description-Code")); break;
                    case "N":
                        sb.Append(PX.Objects.CS.Messages.GetLocal("Not Set")); break;
                }
            }
            // Setting Cancel marks this composed text as the final result for the remaining
            // FieldSelecting handling of the field.
            e.ReturnValue = sb.Length > 0 ? sb.ToString() : "";
            e.Cancel = true;
        }
    }

    /// <summary>
    /// Shows the GL filter fields (ledger, account class, and account, sub, organization and branch
    /// ranges) only when the parent's RMType is GL. The PM fields (account group, project, task and
    /// inventory ranges) show only when it is PM, and any other type hides both sets. Nothing
    /// changes when no IRMType parent is current.
    /// </summary>
    public override void DataSourceSelected(PXCache sender, PXRowSelectedEventArgs e)
    {
        if (_RowParentCache != null && _RowParentCache.Current != null && _RowParentCache.Current is IRMType)
        {
            var parent = (IRMType)_RowParentCache.Current;
            RMDataSource ds = (RMDataSource)e.Row;
            PXUIFieldAttribute.SetVisible<RMDataSourceGL.ledgerID>(sender, ds, parent.RMType == "GL");
            PXUIFieldAttribute.SetVisible<RMDataSourceGL.accountClassID>(sender, ds, parent.RMType == "GL");
            PXUIFieldAttribute.SetVisible<RMDataSourceGL.startAccount>(sender, ds, parent.RMType == "GL");
            PXUIFieldAttribute.SetVisible<RMDataSourceGL.endAccount>(sender, ds, parent.RMType == "GL");
            PXUIFieldAttribute.SetVisible<RMDataSourceGL.startSub>(sender, ds, parent.RMType == "GL");
            PXUIFieldAttribute.SetVisible<RMDataSourceGL.endSub>(sender, ds, parent.RMType == "GL");
            PXUIFieldAttribute.SetVisible<RMDataSourceGL.organizationID>(sender, ds, parent.RMType == "GL");
            PXUIFieldAttribute.SetVisible<RMDataSourceGL.startBranch>(sender, ds, parent.RMType == "GL");
            PXUIFieldAttribute.SetVisible<RMDataSourceGL.endBranch>(sender, ds, parent.RMType == "GL");

            // The row-description field is visible only for GL or PM parents whose row expands by
            // something other than N or the hidden code, which matches the text built in
            // TextFieldSelecting. Its visibility is left alone when the row is null.
            if (ds != null)
            {
                PXUIFieldAttribute.SetVisible<RMDataSource.rowDescription>(sender, ds, (parent.RMType == "GL" || parent.RMType == "PM") && ds.Expand != "N" && ds.Expand != IQExpandType.Hidden);
            }

            PXUIFieldAttribute.SetVisible<RMDataSourcePM.startAccountGroup>(sender, ds, parent.RMType == "PM");
            PXUIFieldAttribute.SetVisible<RMDataSourcePM.endAccountGroup>(sender, ds, parent.RMType == "PM");
            PXUIFieldAttribute.SetVisible<RMDataSourcePM.startProject>(sender, ds, parent.RMType == "PM");
            PXUIFieldAttribute.SetVisible<RMDataSourcePM.endProject>(sender, ds, parent.RMType == "PM");
            PXUIFieldAttribute.SetVisible<RMDataSourcePM.startProjectTask>(sender, ds, parent.RMType == "PM");
            PXUIFieldAttribute.SetVisible<RMDataSourcePM.endProjectTask>(sender, ds, parent.RMType == "PM");
            PXUIFieldAttribute.SetVisible<RMDataSourcePM.startInventory>(sender, ds, parent.RMType == "PM");
            PXUIFieldAttribute.SetVisible<RMDataSourcePM.endInventory>(sender, ds, parent.RMType == "PM");

        }
    }
}
}
