/*
 * Holds an editable article with caption, family references, unit, descom texts and sale and
 * purchase prices as change-notifying properties.
 */
using System.Collections.Generic;
using Accecia.Framework.Net.UI.Core.Model;
using CommunityToolkit.Mvvm.ComponentModel;
using AlteRo.ERP.Shared.Model;

namespace AlteRo.ERP.UI.Shared.Model.ToEdit;

public partial class BArticleToEdit : BObjectWithId
{
    [ObservableProperty]
    private string caption;
    [ObservableProperty]
    private string ebpFamilyId;
    [ObservableProperty]
    private int? articleFamilyId;
    [ObservableProperty]
    private decimal? salePriceHt;
    [ObservableProperty]
    private decimal? purchasePriceHt;
    [ObservableProperty]
    private string unitId;
    [ObservableProperty]
    private string descom;
    [ObservableProperty]
    private string descomClear;
    /// <summary>
    /// Starts as an empty list, so callers can add attachments without a null check; it and the two
    /// plain properties after it raise no change notifications.
    /// </summary>
    public List<AppFileInfoToList> Attachments { get; set; } = new();
    public int CompanyId { get; set; }
    public Guid? EbpUniqueArticleId { get; set; }
    [ObservableProperty]
    private string? ebpId;
}
