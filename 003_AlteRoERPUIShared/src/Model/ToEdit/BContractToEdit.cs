/*
 * Holds the editable state of a contract for binding in the UI. The CommunityToolkit source
 * generator turns each [ObservableProperty] field into a public property that raises change
 * notifications and calls a partial On...Changed hook. Three such hooks copy the Id of the
 * selected entity, deal or address into the matching foreign-key property, so choosing an item
 * keeps the ids in step.
 */
using Accecia.Framework.Net.UI.Core.Model;
using CommunityToolkit.Mvvm.ComponentModel;
using AlteRo.ERP.Shared.Model;

namespace AlteRo.ERP.UI.Shared.Model.ToEdit;

public partial class BContractToEdit : BObjectWithId
{
    /// <summary>
    /// CompanyId and the two Ebp properties are plain auto-properties, so changing them raises no
    /// change notification.
    /// </summary>
    public int CompanyId { get; set; }

    public Guid? EbpUniqueContractId { get; set; }

    public string? EbpId { get; set; }

    [ObservableProperty]
    private int? entityId;

    [ObservableProperty]
    private int? addressId;

    [ObservableProperty]
    private string? caption;

    [ObservableProperty]
    private DateTime? startDate;

    [ObservableProperty]
    private DateTime? endDate;

    [ObservableProperty]
    private DateTime? nextInvoiceDate;

    [ObservableProperty]
    private int? dealId;

    [ObservableProperty]
    private string? warrantyLevel;

    [ObservableProperty]
    private string? clientType;

    [ObservableProperty]
    private decimal? puissanceCentrale;

    [ObservableProperty]
    private decimal? prixAnnuelHt;

    [ObservableProperty]
    private int? visitesParAn;

    [ObservableProperty]
    private DateTime? dateEffet;

    [ObservableProperty]
    private DateTime? dateSignature;

    [ObservableProperty]
    private string? versionContrat;

    [ObservableProperty]
    private string? billingPeriodicity;

    /// <summary>
    /// Both lists start empty; adding items raises no notification, only assigning a new list does.
    /// </summary>
    [ObservableProperty]
    private List<BContractLineToEdit> lines = new();

    [ObservableProperty]
    private List<AppFileInfoToList> attachments = new();

    [ObservableProperty]
    private EntityToList? selectedEntity;

    [ObservableProperty]
    private DealToList? selectedDeal;

    [ObservableProperty]
    private BAddressToEdit? selectedAddress;

    /// <summary>
    /// A null selection also clears EntityId, since value?.Id yields null.
    /// </summary>
    partial void OnSelectedEntityChanged(EntityToList? value)
    {
        EntityId = value?.Id;
    }

    partial void OnSelectedDealChanged(DealToList? value)
    {
        DealId = value?.Id;
    }

    partial void OnSelectedAddressChanged(BAddressToEdit? value)
    {
        AddressId = value?.Id;
    }
}
