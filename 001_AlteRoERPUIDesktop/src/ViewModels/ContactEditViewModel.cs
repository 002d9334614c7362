/*
 * Backs the form for creating or editing a contact, following the same load-and-save flow as the
 * address form but without a type selector. Initialization runs the base setup and then loads the
 * entity, fetching it by Id for an existing contact and otherwise using the supplied instance or a
 * new one. Saving sends ItemToEdit to the service and returns the value it reports, or null.
 */
using Accecia.Framework.Net.Core;
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.WPF.Services;
using CommunityToolkit.Mvvm.Input;
using HandyControl.Controls;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    internal class ContactEditViewModel : ERPFormViewModelBase<BContactToEdit>
    {
        // ✅ En-tête
        public override string Title => ItemToEdit?.Id > 0 ? "Modifier le contact" : "Nouveau contact";
        public override string IconKey => "AccountEditOutline";
        /// <summary>
        /// Id is read through ?., so a missing contact or a null Id counts as new and selects the
        /// creation wording.
        /// </summary>
        public override string Subtitle => ItemToEdit?.Id > 0
            ? "Modifiez les informations du contact"
            : "Renseignez les informations du nouveau contact";

        public ContactEditViewModel(
            IAppLogger appLogger,
            IDesktopUIService uiService,
            IERPService service,
            ERPAccountStore accountStore,
            BContactToEdit instance)
            : base(appLogger, uiService, service, accountStore, instance) { }

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            await LoadEntityAsync();
        }

        protected override async Task<BContactToEdit> LoadEntityCoreAsync()
        {
            // ✅ On charge depuis l'API si on est en modification (ID > 0)
            var result = ItemToEdit != null && ItemToEdit.Id > 0
                ? await _service.Contact_GetForEditAsync(ItemToEdit.Id.Value)
                : null;

            // Fetched data replaces the instance only when HandleApiResult accepts the response
            // and it carries data.
            if (result != null && HandleApiResult(result) && result.Data != null)
            {
                return result.Data;
            }

            // Covers new contacts and failed loads alike: the caller's instance is kept, or a
            // blank contact is created when there is none.
            return ItemToEdit ?? new BContactToEdit();
        }

        protected override async Task<object> SaveCoreAsync()
        {
            if (ItemToEdit != null)
            {
                var result = await _service.Contact_EditAsync(ItemToEdit);
                // Any rejection, missing value or absent ItemToEdit ends in null. Otherwise the
                // reported value is the save result.
                if (result != null && HandleApiResult(result) && result.Data.HasValue)
                    return result.Data.Value;
            }
            return null;
        }
    }
}
