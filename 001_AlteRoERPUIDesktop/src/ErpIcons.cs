/*
 * Gives one shared set of icon names to the screens and actions of the desktop client, so each
 * place refers to an icon by its purpose and not by the icon's own name.
 */
namespace AlteRo.ERP.UI.Desktop
{
    /// <summary>
    /// Several purposes map to one icon: UserGroupForm, CompanyForm and Edit all use "Pencil", Deal
    /// and Business share "BriefcaseOutline", and Cancel and EntityActive_IsNotActive share
    /// "Close". These are const fields, so their values are copied into each assembly that uses
    /// them, and a change only takes effect there after that assembly is recompiled.
    /// </summary>
    public static class ErpIcons
    {
        public const string Logout = "Logout";
        public const string Login = "Login";
        public const string Cancel = "Close";
        public const string Dashboard = "MonitorDashboard";
        public const string Settings = "DatabaseSettingsOutline";
        public const string Users = "AccountOutline";
        public const string UserForm = "AccountEditOutline";
        public const string UserGroups = "AccountGroupOutline";
        public const string UserGroupForm = "Pencil";

        public const string Companies = "Domain";
        public const string CompanyForm = "Pencil";

        public const string Entities = "AccountMultipleOutline";
        public const string EntityForm = "AccountEditOutline";

        public const string Contract = "FileDocumentCheckOutline";


        public const string Deal = "BriefcaseOutline";

        public const string Interventions = "Wrench";
        public const string InterventionPlanning = "CalendarClock";

        public const string Catalog = "TagOutline";


        public const string Business = "BriefcaseOutline";

        public const string Document = "FileDocumentOutline";

        public const string TVA = "TicketPercentOutline";


        public const string Refresh = "Refresh";
        public const string Add = "Plus";
        public const string Edit = "Pencil";
        public const string Delete = "DeleteAlertOutline";
        public const string Confirm = "ProgressQuestion";

        public const string Indent = "FormatIndentIncrease";
        public const string Outdent = "FormatIndentDecrease";

        public const string Download = "DownloadOutline";
        public const string Import = "FolderOpenOutline";

        public const string Wallet = "WalletOutline";
        public const string FilePdf = "FilePdfBox";


        public const string Email = "EmailOutline";
        public const string Copy = "ContentCopy";
        public const string Refund = "CashRefund";

        public const string Sigma = "Sigma";
        public const string CashPlus = "CashPlus";


        public const string CashCheck = "CashCheck";
        public const string CashSync = "CashSync";


        /// <summary>
        /// This pair shows an entity's active state, one icon for each value of the flag.
        /// </summary>
        public const string EntityActive_IsActive = "CheckBold";
        public const string EntityActive_IsNotActive = "Close";

        /// <summary>
        /// These four name the move up, move down, move to top and move to bottom actions.
        /// </summary>
        public const string ArrowUp = "ArrowUp";
        public const string ArrowDown = "ArrowDown";
        public const string ArrowToTop = "ChevronDoubleUp";
        public const string ArrowToBottom = "ChevronDoubleDown";

    }
}
