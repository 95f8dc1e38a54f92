using PX.Data;

namespace PX.CS.IQFR
{
    /// <summary>
    /// EFR Row Extension
    /// </summary>
    public class IQRMRowExt : PXCacheExtension<RMRow>
    {
        /// <summary>
        /// Indicates whether the extension is active
        /// </summary>
        public static bool IsActive()
        {
            // Always returns true, so the Manual field is always present on report rows.
            return true;
        }

        #region UsrIQManual
        [PXDBBool]
        [PXDefault(PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Manual")]
        public virtual bool? UsrIQManual { get; set; }
        public abstract class usrIQManual : PX.Data.BQL.BqlType<PX.Data.BQL.IBqlBool, bool>.Field<usrIQManual>
        {
        }
        #endregion
    }
}
