/*
 * Holds one editable observation on a deal, with change-notifying properties generated from its
 * fields.
 */
using Accecia.Framework.Net.UI.Core.Model;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AlteRo.ERP.UI.Shared.Model.ToEdit;

public partial class BDealObservationToEdit : BObjectWithId
{
    [ObservableProperty]
    private int? dealId;

    [ObservableProperty]
    private int userId;

    [ObservableProperty]
    private string? userFullName;

    [ObservableProperty]
    private string observation = string.Empty;

    /// <summary>
    /// DateObs defaults to the local time when the object is constructed.
    /// </summary>
    [ObservableProperty]
    private DateTime dateObs = DateTime.Now;
}
