/*
 * Edit form for a BReglementToEdit record: an item with an Id is reloaded from the service, while
 * a new item can be prefilled from an optional invoice and, through SetCreditNote, tied to a
 * credit note. After the item is loaded, the RIB list for its company is fetched. Saving sends the
 * item to the service and, on success, broadcasts change messages for both payment and invoice
 * entities.
 */
using Accecia.Framework.Net.Core.Model.DTO;
using Accecia.Framework.Net.UI.WPF.Services;
using Accecia.Framework.Net.Core.Logging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Shared.Services;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.Core.Messages;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Linq;

namespace AlteRo.ERP.UI.Desktop.ViewModels;

internal partial class ReglementEditViewModel
    : ERPFormViewModelBase<BReglementToEdit>
{
    /// <summary>
    /// Optional source invoice; when null, new items get no prefill and SetCreditNote does nothing.
    /// </summary>
    private readonly FactureToList? _invoiceToRegulate;

    [ObservableProperty]
    private ObservableCollection<AppCompanyRIBToList>? ribs;

    public override string Title => "Règlement";
    public override string IconKey => nameof(MaterialDesignIcons.WalletOutline);
    public override string Subtitle =>
          IsBusy
              ? Status
              : ItemToEdit?.Id > 0
                  ? $"Modification du règlement"
                  : "Renseignez les informations du nouveau règlement";

    public ReglementEditViewModel(
        IAppLogger logger,
        IDesktopUIService uiService,
        IERPService service,
        ERPAccountStore accountStore,
        BReglementToEdit instance,
        FactureToList? invoiceToRegulate = null)
        : base(logger, uiService, service, accountStore, instance)
    {
        _invoiceToRegulate = invoiceToRegulate;
    }

    public void SetCreditNote(FactureToList creditNote)
    {
        // The amount is the smaller of the two net amounts, e.g. invoice 120 and credit note 80
        // gives 80.
        if (_invoiceToRegulate != null && ItemToEdit != null)
        {
            ItemToEdit.AvoirId = creditNote.Id;
            // Par défaut on met ce qui reste à régler ou ce qui est possible de régler avec l'avoir
            ItemToEdit.Montant = Math.Min(_invoiceToRegulate.NetAPayer, creditNote.NetAPayer);
            ItemToEdit.DateReglement = DateTime.Today;
            ItemToEdit.Reference = creditNote.NumeroDocument;
            ItemToEdit.Commentaire = $"Annulation facture {_invoiceToRegulate.NumeroDocument} via avoir {creditNote.NumeroDocument}";
        }
    }

    protected override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        await LoadEntityAsync();
        // LoadRibsAsync reads the item's CompanyId, so it must run after the entity load.
        await LoadRibsAsync();
    }

    protected override async Task<BReglementToEdit?> LoadEntityCoreAsync()
    {
        // If the fetch fails or returns no data, control falls through and the current ItemToEdit
        // is returned unchanged.
        if (ItemToEdit != null && ItemToEdit.Id > 0)
        {
            var result = await _service.Reglement_GetForEditAsync(ItemToEdit.Id.Value);
            if (HandleApiResult(result) && result.Data != null)
            {
                return result.Data;
            }
        }
        else if (ItemToEdit != null && _invoiceToRegulate != null)
        {
            ItemToEdit.FactureId = _invoiceToRegulate.Id;
            ItemToEdit.Montant = _invoiceToRegulate.NetAPayer;
            ItemToEdit.DateReglement = DateTime.Today;
            // A net amount of zero or less gets the overpayment-refund text, so zero counts as a
            // refund.
            ItemToEdit.Commentaire = _invoiceToRegulate.NetAPayer > 0 
                ? $"Paiement de la facture {_invoiceToRegulate.NumeroDocument}" 
                : $"Remboursement trop versé facture {_invoiceToRegulate.NumeroDocument}";
            ItemToEdit.RibId = _invoiceToRegulate.RibId;
        }
        return ItemToEdit;
    }

    private async Task LoadRibsAsync()
    {
        // A missing item or CompanyId makes the search use company 0.
        var result = await _service.Rib_SearchAsync(ItemToEdit?.CompanyId ?? 0);
        if (HandleApiResult(result) && result.Data != null)
        {
            // On failure Ribs keeps its previous value.
            Ribs = new ObservableCollection<AppCompanyRIBToList>(result.Data);
        }
    }

    protected override async Task<object?> SaveCoreAsync()
    {
        if (ItemToEdit is null)
            return null;

        var result = await _service.Reglement_EditAsync(ItemToEdit);

        // A null return means the save failed; on success both messages are sent so that views of
        // payments and views of invoices can refresh.
        if (HandleApiResult(result) && result.Data.HasValue)
        {
            WeakReferenceMessenger.Default.Send(new EntityChangedMessage<BReglementToEdit>());
            WeakReferenceMessenger.Default.Send(new EntityChangedMessage<BFactureToEdit>()); 
            return result.Data.Value;
        }

        return null;
    }
}
