/*
 * Defines the stored two-character codes for report sections and a list attribute that shows each
 * code with its label, pairing the two arrays by position.
 */
using PX.Data;

namespace PX.CS.IQFR
{
    public static class IQReportSection
    {
        public const string Header = "00";
        public const string Data = "11";
        public const string Total = "98";
        public const string Subtotal = "99";

        public const string header = "Header";
        public const string data = "Data";
        public const string total = "Total";
        public const string subtotal = "Subtotal";

        public class IQListAttribute : PXStringListAttribute
        {
            /// <summary>
            /// Codes and labels must stay in the same order, because the base constructor matches
            /// them by index.
            /// </summary>
            public IQListAttribute() : base(
                new string[] { Header, Data, Total, Subtotal },
                new string[] { header, data, total, subtotal })
            { }
        }
    }
}
