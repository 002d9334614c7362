/*
 * Edit form for a bank account record (RIB). On initialization it loads the record: it fetches a
 * fresh copy from the service when the supplied item has a positive Id, and otherwise keeps the
 * supplied item. It saves the record back through the service. Title and subtitle switch between
 * creation and modification wording using the same Id test.
 */
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.UI.WPF.Services;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;

namespace AlteRo.ERP.UI.Desktop.ViewModels;

/// <summary>
/// Onglet d'édition d'un RIB (compte bancaire) côté client lourd.
/// Charge le BAppCompanyRIBToEdit via Rib_GetForEdit (si Id > 0)
/// ou utilise l'item fourni. Sauvegarde via Rib_EditAsync.
/// </summary>
internal class RibEditViewModel : ERPFormViewModelBase<BAppCompanyRIBToEdit>
{
    /// <summary>
    /// A null item, or an Id that is null, zero or negative, counts as a new record.
    /// </summary>
    public override string Title
        => ItemToEdit?.Id is > 0 ? "Modification du RIB" : "Nouveau RIB";

    public override string IconKey => "WalletOutline";

    public override string Subtitle
        => ItemToEdit?.Id is > 0
            ? $"Modification du compte {ItemToEdit?.Name}"
            : "Renseignez les informations du nouveau compte bancaire";

    public RibEditViewModel(
        IAppLogger logger,
        IDesktopUIService uiService,
        IERPService service,
        ERPAccountStore accountStore,
        BAppCompanyRIBToEdit instance)
        : base(logger, uiService, service, accountStore, instance)
    {
    }

    protected override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        await LoadEntityAsync();
    }

    protected override async Task<BAppCompanyRIBToEdit?> LoadEntityCoreAsync()
    {
        if (ItemToEdit != null && ItemToEdit.Id is > 0)
        {
            // The null-forgiving access holds because the pattern test above proved the Id is
            // non-null.
            var response = await _service.Rib_GetForEditAsync(ItemToEdit.Id!.Value);
            // If the call is rejected or returns no data, control falls through to return the
            // supplied item unchanged.
            if (HandleApiResult(response) && response.Data != null)
                return response.Data;
        }
        return ItemToEdit;
    }

    protected override async Task<object?> SaveCoreAsync()
    {
        if (ItemToEdit == null)
            return null;

        var response = await _service.Rib_EditAsync(ItemToEdit);
        // The result is null when there is no item or the API result is not accepted; otherwise it
        // is the response data.
        return HandleApiResult(response) ? response.Data : null;
    }
}
