/*
 * Holds a stored report as bytes, an active flag that starts true, and an email subject and body.
 * AppCompanyId and ReportType are plain properties without notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace AlteRo.ERP.UI.Shared.Model.ToEdit
{

    public partial class BAppCompanyReportToEdit : ObservableObject
    {
        public int AppCompanyId { get; set; }

        public short ReportType { get; set; }

        [ObservableProperty]
        private byte[]? report_Data;
        /// <summary>
        /// HasReport is computed, so it is re-raised each time the bytes change. A null array and a
        /// zero-length array both count as no report.
        /// </summary>
        partial void OnReport_DataChanged(byte[]? value)
        {
            OnPropertyChanged(nameof(HasReport));
        }
        public bool HasReport => Report_Data != null && Report_Data.Length > 0;

        [ObservableProperty]
        private bool isActive = true;

        [ObservableProperty]
        private string? emailSubject;

        [ObservableProperty]
        private string? emailBody;




    }

}
