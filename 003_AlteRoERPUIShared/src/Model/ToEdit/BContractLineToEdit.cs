/*
 * Holds one contract line being edited; the identifier properties are plain, while article,
 * description, quantity and unit price become generated properties that notify bound UI when
 * changed.
 */
using System;
using Accecia.Framework.Net.UI.Core.Model;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AlteRo.ERP.UI.Shared.Model.ToEdit;

public partial class BContractLineToEdit : BObjectWithId
{
    public int CompanyId { get; set; }
    public Guid? EbpUniqueContractLineId { get; set; }
    public int? ContractId { get; set; }

    [ObservableProperty]
    private int? articleId;

    [ObservableProperty]
    private string description;

    [ObservableProperty]
    private decimal quantity;

    [ObservableProperty]
    private decimal unitPriceHt;
}
