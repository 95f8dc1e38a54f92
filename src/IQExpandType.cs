/*
 * Holds the stored one-letter code for the hidden expand option.
 */
using PX.Data;
namespace PX.CS.IQFR
{
    public static class IQExpandType
    {
        public const string Hidden = "H";
    }
}
