/*
 * Gathers the user-facing message texts for report groups, report styles, row sets and activation
 * as string constants in one class. The class-level localizable attribute marks these constants
 * for the framework's translation support, so callers should pass the constant rather than repeat
 * the literal. Texts with {0} or {1} placeholders are format strings whose arguments the caller
 * supplies.
 */
using PX.Common;

namespace PX.CS.IQFR
{
    /// <summary>
    /// The attribute argument equals the Prefix constant below, and the same text appears as the
    /// reserved code start in ReservedCode, so keep all three in step if one changes.
    /// </summary>
    [PXLocalizable("VELRATO")]
    public static class IQMessages
    {
        //FR messages:        
        public const string Prefix = "VELRATO";
        public const string ReportGroupIsInUse = "Report Group is in use and cannot be deleted.";
        public const string DublicateEmptyData = "Please enter group description first";
        /// <summary>
        /// {0} takes the level that is missing from the chosen Report Style.
        /// </summary>
        public const string MissingLevel = "Level {0} is not defined on the selected Report Style, add the level first on the Report Styles screen.";
        public const string OnlyLastLevelCanBeDeleted = "Only the last level can be deleted.";
        /// <summary>
        /// {0} takes the duplicated row code; uniqueness is checked per level, not across the whole
        /// row set.
        /// </summary>
        public const string RowcodeAlreadyExists = "RowCode {0} already exists for this level.";
        public const string MissingReportStyle = "No Report Style is selected.";
        public const string MissingGroupSet = "No Group Set is selected.";

        public const string AccountAndSub = "Account and Sub";
        /// <summary>
        /// These are label texts, not stored codes, unlike the one-letter Hidden constant in
        /// IQExpandType.
        /// </summary>
        public const string Hidden = "Hide Class";
        public const string Nothing = "Expand Nothing";

        /// <summary>
        /// Header text for the row set warnings that follow.
        /// </summary>
        public const string RowSetGenerateWarningUpdateHdr = "WARNING";
        public const string RowSetGenerateWarningUpdate = "Selecting a Report Group Set for this Row Set will overwrite all rows with generated rows on save and on any future changes to the Report Group Set or Report Style! Are you sure you want to set it?";
        public const string RowSetGenerateWarningSelect = "This Row Set has a Group Set selected and any changes made to non-manual rows will be overwriten on any future changes to the Report  Group Set or Report Style!";
        public const string GroupSetOrStyleMissing = "You cannot select a Report Group Set or a Report Style without selecting the other.";
        public const string MissingGroupClass = "Account Class has active Accounts but is not assigned to any Report Group.";
        /// <summary>
        /// Ends with a colon and a space, so the caller appends the list of unassigned account
        /// classes after it.
        /// </summary>
        public const string MissingGroupClasses = "Generated Row Set may be incomplete. Selected Report Group Set has unassigned Account Classes with active Accounts: ";
        public const string RestoreStyleWarning = "Reseting this report style to source style will remove all current rows and copy the rows from the source style. Are you sure?";
        public const string ReservedCode = "Codes starting with 'VELRATO' are reserved for default customization data. Please choose a code starting with different letters.";
        public const string ReplaceStyleWarning = "This will replace the current Report Style with the new copy on all Group Sets and Row Sets that reference the current Report Style!";
        public const string ReplaceGroupSetWarning = "This will replace the current Report Group with the new copy on all Row Sets that reference the current Report Group!";
        public const string ProductNotLicensed = "EFR is not Licensed!";
        public const string ProductLicensed = "EFR is Licensed";
        /// <summary>
        /// {0} is the activation date and {1} is today's date, in that order.
        /// </summary>
        public const string ActivationDateInvalid = "Activation date {0} is less than today ({1})!";
        public const string ActivationCodeInvalid = "Activation code is invalid!";
        /// <summary>
        /// {0} is the activation URL and {1} is the site URL.
        /// </summary>
        public const string ActivationURLInvalid = "Activation URL '{0}' is different from site URL '{1}'!";
        public const string ImportUpdateWarning = "Importing this record will overwrite existing data and may affect existing reports!";
        public const string ReportClassConflict = "Selected Group Set has a different Report Class!";
        public const string ImportWarning = "Preset Group Sets come with default Acumatica Account Classes pre-populated. If you have any other Account Classes you need to assign them on the Report Group Sets screen before using the reports! You will be taken to the Report Group Sets screen now, where you need to check/update all imported Group Sets.";
        /// <summary>
        /// Each of these three takes as {0} the name that failed to resolve.
        /// </summary>
        public const string FormulaGroupMissing = "No such Report Group defined in the Group Set for Formula: {0}";
        public const string BaseRowClassMissing = "No such Account Class for Base Row: {0}";
        public const string BaseRowGroupMissing = "No such Group Set for Base Row: {0}";
    }
}
