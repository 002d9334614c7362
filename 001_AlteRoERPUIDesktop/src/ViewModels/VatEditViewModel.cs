/*
 * Edits one VAT rate, either an existing record or a new one. The title and subtitle switch on
 * whether the item has a positive Id. Initialization runs the base setup first and then loads the
 * entity. Loading fetches the full record from the service for an existing Id. Otherwise it keeps
 * the instance it was given. Saving sends the item to the service and returns the integer the
 * service reports, or null when the call fails or returns nothing.
 */
using Accecia.Framework.Net.UI.Core.Messages;
using AlteRo.ERP.UI.Shared.Model.ToEdit;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    internal class VatEditViewModel : Base.ERPFormViewModelBase<BVatToEdit>
    {
        public override string Title
            => ItemToEdit?.Id > 0
            ? $"TVA : {ItemToEdit?.Description}"
            : "Nouveau taux TVA";

        public override string IconKey => "Pencil";

        public override string Subtitle
            => ItemToEdit?.Id > 0
            ? $"Modifier le taux {ItemToEdit?.Rate:P2}"
            : $"Renseigner le nouveau taux de TVA";


        public VatEditViewModel(Accecia.Framework.Net.Core.Logging.IAppLogger appLogger, Accecia.Framework.Net.UI.WPF.Services.IDesktopUIService uiService, UI.Shared.Services.IERPService service, UI.Shared.Services.ERPAccountStore accountStore, BVatToEdit instance) : base(appLogger, uiService, service, accountStore, instance)
        {
        }

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            await LoadEntityAsync();
        }

        protected override async Task<BVatToEdit> LoadEntityCoreAsync()
        {
            // The lifted comparison is false when ItemToEdit or its Id is null, so those cases
            // take the new-item branch.
            if (ItemToEdit?.Id > 0)
            {
                Accecia.Framework.Net.UI.Core.Model.ApiResult<BVatToEdit> apiRes = await _service.Vat_GetForEditAsync(ItemToEdit!.Id.Value);

                if (apiRes != null && HandleApiResult(apiRes) && apiRes.Data != null)
                {
                    return apiRes.Data;
                }
            }
            else
            {
                return ItemToEdit ?? new BVatToEdit();
            }
            // This is reached when the fetch fails or returns no data, so the caller gets back the
            // instance it passed, which may hold only an Id.
            return ItemToEdit ?? new BVatToEdit();
        }

        protected override async Task<object?> SaveCoreAsync()
        {
            if (ItemToEdit != null)
            {
                Accecia.Framework.Net.UI.Core.Model.ApiResult<int?> apiRes = await _service.Vat_EditAsync(ItemToEdit);

                if (apiRes != null && HandleApiResult(apiRes))
                {
                    // A successful response without data still yields null.
                    if (apiRes.Data != null)
                    {
                        return apiRes.Data.Value;
                    }
                }
            }
            return null;
        }
    }
}
