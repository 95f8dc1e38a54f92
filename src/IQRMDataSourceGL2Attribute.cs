/*
 * This variant of the GL data-source attribute reads its data source ID from the current row of
 * its row cache. Its inherited row-inserted and row-selected handling does nothing, because both
 * are overridden with empty bodies.
 */
using PX.Common;

using PX.Data;


using PX.Objects;
using PX.Objects.GL;
using PX.Objects.CS;

namespace PX.CS.IQFR
{
[PXDBInt]
[PXDBChildIdentity(typeof(RMDataSource.dataSourceID))]
[PXUIField(DisplayName = "Data Source")]
public class IQRMDataSourceGL2Attribute : IQRMDataSourceGLAttribute
{
    protected override void GetDataSource([PXDBInt] ref int? DataSourceID)
    {
        if (DataSourceID != null)
        {
            return;
        }

        // With no current row, the ID stays null.
        if (_RowCache.Current != null)
        {
            DataSourceID = (int?)_RowCache.GetValue(_RowCache.Current, _FieldOrdinal);
        }
    }

    public override void RowInserted(PXCache sender, PXRowInsertedEventArgs e)
    {
    }

    public override void RowSelected(PXCache sender, PXRowSelectedEventArgs e)
    {
    }
}
}
