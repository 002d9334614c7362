/*
 * Form for planning an intervention: an existing intervention is reloaded from the server while
 * the planned dates passed in are kept, and saving sends the item to the service and broadcasts an
 * EntityChangedMessage carrying it. The constructor takes the instance and a read-only flag, and
 * InitializeAsync loads the entity after base initialization.
 */
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.UI.Core.Messages;
using Accecia.Framework.Net.UI.WPF.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Shared.Model.ToPlan;
using AlteRo.ERP.UI.Shared.Services;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    internal partial class InterventionToPlanEditViewModel : ERPFormViewModelBase<BInterventionToPlan>
    {
        [ObservableProperty]
        private bool? isReadOnly = false;

        /// <summary>
        /// A null Id gives the title for a new intervention; otherwise the deal's caption is shown,
        /// which may be empty when there is no deal.
        /// </summary>
        public override string Title => ItemToEdit?.Id == null ? "Nouvelle intervention" : $"Planification de l'intervention de l'affaire {ItemToEdit?.Deal?.Caption}";
        public override string IconKey => "Pencil";
        public override string Subtitle => ItemToEdit?.Deal?.MainCustomerName != null ? $"Affaire du client {ItemToEdit.Deal.MainCustomerName}" : "Renseignez les dates de l'intervention";

        public InterventionToPlanEditViewModel(
            IAppLogger appLogger,
            IDesktopUIService uiService,
            IERPService service,
            BInterventionToPlan instance,
            bool isReadOnly,
            ERPAccountStore accountStore)
            : base(appLogger, uiService, service, accountStore, instance)
        {
            IsReadOnly = isReadOnly;
        }

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            await LoadEntityAsync();
        }

        /// <summary>
        /// An existing intervention is reloaded from the server; the planned dates passed in (those
        /// of a drop on a day or a week) are kept over the stored ones. A failed reload yields null.
        /// </summary>
        protected override async Task<BInterventionToPlan?> LoadEntityCoreAsync()
        {
            // The pattern is false for a null Id and for 0 or negative ids; such items are
            // returned as they were passed in.
            if (ItemToEdit?.Id is > 0)
            {
                var result = await _service.InterventionToPlan_GetForEditAsync(ItemToEdit.Id.Value);
                if (result is not null && HandleApiResult(result) && result.Data is not null)
                {
                    result.Data.Date_Planifiee_Debut = ItemToEdit.Date_Planifiee_Debut;
                    result.Data.Date_Planifiee_Fin = ItemToEdit.Date_Planifiee_Fin;
                    return result.Data;
                }
                return null;
            }
            return ItemToEdit;
        }

        protected override async Task<object?> SaveCoreAsync()
        {
            int? resultId = null;

            if (ItemToEdit != null)
            {
                var apiResult = await _service.InterventionToPlan_EditAsync(ItemToEdit);

                // Only a successful call that returns an id counts as saved; otherwise the result
                // stays null and no message is sent.
                if (apiResult != null && HandleApiResult(apiResult) && apiResult.Data.HasValue)
                {
                    resultId = apiResult.Data.Value;
                    // The message carries the edited instance, so receivers can see which
                    // intervention changed.
                    WeakReferenceMessenger.Default.Send(new EntityChangedMessage<BInterventionToPlan>(ItemToEdit));
                }
            }

            return resultId;
        }
    }
}
