using Accecia.Framework.Net.UI.Core.Model;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AlteRo.ERP.UI.Shared.Model.ToEdit
{
    /// <summary>
    /// Screen model of a company's numbering pattern for one document type (shared AppNumbering).
    /// </summary>
    public partial class BAppNumberingToEdit : BObjectWithId
    {
        [ObservableProperty] private string? title;
        [ObservableProperty] private short? documentType;
        [ObservableProperty] private short? counterInitialisationMode;
        [ObservableProperty] private string? numberFormat;
        [ObservableProperty] private int? fiscalYearStartMonth;
        [ObservableProperty] private bool? isActive;
        [ObservableProperty] private int? appCompanyId;
    }
}
