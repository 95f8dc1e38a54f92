/*
 * Gives a read-only view that pairs each unit with its data source row and exposes the data
 * source's start and end branch values on the unit record. Persistent = false means records from
 * this view are not written back.
 */
using System;
using PX.Data;
using PX.Objects.CS;

namespace PX.CS.IQFR
{
    /// <summary>
    /// The inner join drops any unit whose data source ID has no matching data source row.
    /// </summary>
    [Serializable()]
    [PXCacheName("Unit with Data Source")]
    [PXProjection(typeof(
    Select2
        <RMUnit,
            InnerJoin<RMDataSource,
                On<
                    RMDataSource.dataSourceID,
                    Equal<RMUnit.dataSourceID>
                >
            >
        >
    ),
    Persistent = false)]
    public class IQRMUnitDataSource : RMUnit
    {
        #region Branches
        /// <summary>
        /// Both branch columns are read from RMDataSourceGL fields through BqlField, up to 255
        /// characters each.
        /// </summary>
        [PXDBString(255, BqlField = typeof(RMDataSourceGL.startBranch))]
        public virtual string StartBranch { get; set; }
        public abstract class startBranch : PX.Data.BQL.BqlType<PX.Data.BQL.IBqlString, string>.Field<startBranch> { }
        [PXDBString(255, BqlField = typeof(RMDataSourceGL.endBranch))]
        public virtual string EndBranch { get; set; }
        public abstract class endBranch : PX.Data.BQL.BqlType<PX.Data.BQL.IBqlString, string>.Field<endBranch> { }
        #endregion
    }
}
