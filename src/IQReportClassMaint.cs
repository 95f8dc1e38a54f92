/*
 * Keeps the list of report classes in one editable grid with save, cancel, import and filtering.
 * When IQReportSetupMaint.ProductLicensed returns false, inserting, updating, deleting and saving
 * are switched off and the code field shows an error.
 */
using PX.Data;

namespace PX.CS.IQFR
{
  public class IQReportClassMaint : PXGraph<IQReportClassMaint>
  {
    public PXSave<IQReportClass> Save;
    public PXCancel<IQReportClass> Cancel;

    [PXImport(typeof(IQReportClass))]
    [PXFilterable]
    public PXSelect<IQReportClass> ReportClasses;

    protected virtual void _(Events.RowSelected<IQReportClass> e)
    {
      bool Licensed = IQReportSetupMaint.ProductLicensed(this);
      ReportClasses.AllowInsert = Licensed;
      ReportClasses.AllowUpdate = Licensed;
      ReportClasses.AllowDelete = Licensed;
      Save.SetEnabled(Licensed);
      PXUIFieldAttribute.SetError<IQReportClass.reportClassCode>(e.Cache, e.Row, Licensed ? null : "EFR is not Licensed!");
      // The code is editable only on rows not yet saved, so a stored class keeps its code.
      PXUIFieldAttribute.SetEnabled<IQReportClass.reportClassCode>(e.Cache, e.Row, e.Row != null && e.Cache.GetStatus(e.Row) == PXEntryStatus.Inserted);
    }
  }
}
