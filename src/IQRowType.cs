/*
 * Defines the integer codes for report row types and their display names, plus an integer list
 * attribute that binds codes to names for selection fields.
 */
using PX.Data;

namespace PX.CS.IQFR
{
    public static class IQRowType
    {
        public const int GL = 0;
        public const int Caption = 1;
        public const int Line = 2;
        public const int Total = 3;
        public const int Header = 4;
        public const int Sort = 5;
        /// <summary>
        /// Subtotal and Spacing use 33 and 44 instead of continuing from 5, so the codes do not
        /// form a dense range and cannot be used as array indexes without a lookup.
        /// </summary>
        public const int Subtotal = 33;
        public const int Spacing = 44;

        public const string gL = "GL";
        public const string caption = "Caption";
        public const string line = "Line";
        public const string total = "Total";
        public const string header = "Header";
        public const string sort = "Sort";
        public const string subtotal = "Subtotal";
        public const string spacing = "Spacing";

        public class IQListAttribute : PXIntListAttribute
        {
            /// <summary>
            /// The int and string arrays are paired by index, so adding a row type needs an entry
            /// at the same position in both.
            /// </summary>
            public IQListAttribute() : base(
                new int[] { GL, Caption, Line, Total, Header, Sort, Subtotal, Spacing },
                new string[] { gL, caption, line, total, header, sort, subtotal, spacing }
                )
            { }
        }
    }
}
