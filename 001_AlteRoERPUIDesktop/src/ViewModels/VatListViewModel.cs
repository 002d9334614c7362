/*
 * Lists the VAT rates of the current company and opens the edit window to add or change one. The
 * first search runs after base initialization, and every search is scoped by the company id from
 * the account store. Add and Edit both send an EntityChangedMessage when the edit window closes.
 * Receive handles that message by running the search again, so the list reloads after each edit.
 * Deleting asks for confirmation, calls the service, and searches again only when the service
 * reports the delete as done. Selection changes re-evaluate the Edit and Delete commands.
 */
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.UI.Core.Messages;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.WPF.Configuration;
using Accecia.Framework.Net.UI.WPF.Extensions;
using Accecia.Framework.Net.UI.WPF.Services;
using Accecia.Framework.Net.UI.WPF.ViewModels;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using HandyControl.Controls;
using HandyControl.Tools.Extension;
using Microsoft.Extensions.DependencyInjection;
using AlteRo.ERP.Shared.Model;
using Accecia.Framework.Net.Core.Model.Service;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Desktop.Views;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;
using System.Windows.Media;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    internal partial class VatListViewModel : Base.ERPListViewModelBase<VatToList, DesktopViewSettings>,
        CommunityToolkit.Mvvm.Messaging.IRecipient<EntityChangedMessage<BVatToEdit>>
    {
        /// <summary>
        /// Supplies the current company, which scopes searches and is stamped on new items.
        /// </summary>
        private readonly ERPAccountStore _accountStore;

        public override string Title => "TVA";

        public override string Subtitle => "Taux de TVA utilisables";

        public override string IconKey => "TicketPercentOutline";

        /// <summary>
        /// Static, so the geometry can be resolved without an instance.
        /// </summary>
        public static Geometry? ViewGeometry => "TicketPercentOutline".GetGeometry(true);

        public VatListViewModel(IAppLogger logger, IDesktopUIService uiService, IERPService service, ILocalConfigService<DesktopViewSettings> settingsService, ERPAccountStore accountStore)
            : base(logger, uiService, settingsService, service)
        {
            _accountStore = accountStore;
        }

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            // Fills the list as soon as the view model is ready.
            await SearchCommand.ExecuteAsync(null);
        }

        protected override async Task<BaseSearchResponse<VatToList>?> SearchCoreAsync(CancellationToken cancelToken)
        {
            var req = BuildBaseRequest<VatSearchRequest>();
            // With no current company the request carries 0.
            req.CompanyId = _accountStore.CurrentCompany?.Id ?? 0;
            var apiRes = await _service.Vat_SearchAsync(req, cancelToken);
            // Returns null when HandleApiResult rejects the response, so the caller receives no
            // result set.
            if (HandleApiResult(apiRes)) { return apiRes.Data; }
            return null;
        }

        public override void OnSelectionChanged()
        {
            // The CanExecute checks of both commands depend on SelectedItem, so they must be
            // re-evaluated here, or the buttons keep their old enabled state.
            EditCommand.NotifyCanExecuteChanged();
            DeleteSelectionCommand.NotifyCanExecuteChanged();
        }

        private bool CanAdd() => _service is not null;
        [RelayCommand(CanExecute = nameof(CanAdd))]
        private void Add()
        {
            // Id stays unset, so the edit view model treats the item as new and does not fetch it.
            var itemToEdit = new BVatToEdit { CompanyId = _accountStore.CurrentCompany?.Id ?? 0 };

            var vm = ActivatorUtilities.CreateInstance<VatEditViewModel>(App.CurrentApp.Services, itemToEdit);
            // The message is sent on every close, whether or not anything was saved.
            UI!.OpenWindow<VatEditView, object>(vm, onClosed: () => { WeakReferenceMessenger.Default.Send(new EntityChangedMessage<BVatToEdit>()); });
        }

        private bool CanEdit() => (SelectedItem is not null);
        [RelayCommand(CanExecute = nameof(CanEdit))]
        private void Edit()
        {
            // The command can still be invoked directly, so the selection is checked again here.
            if (SelectedItem is not null)
            {
                // Only the Id is passed, and the edit view model loads the full record itself.
                var itemToEdit = new BVatToEdit { Id = SelectedItem.Id };
                var vm = ActivatorUtilities.CreateInstance<VatEditViewModel>(App.CurrentApp.Services, itemToEdit);
                UI!.OpenWindow<VatEditView, object>(vm, onClosed: () => { WeakReferenceMessenger.Default.Send(new EntityChangedMessage<BVatToEdit>()); });
            }
        }

        private bool CanDeleteSelection() => SelectedItem != null;
        [RelayCommand(CanExecute = nameof(CanDeleteSelection))]
        private async Task DeleteSelectionAsync()
        {
            if (SelectedItem != null)
            {
                // Relabels the dialog's confirm button and icon for a deletion.
                bool isConfirmed = await UI.ConfirmAsync<ValidationDialogView>($"Supprimer le taux TVA '{SelectedItem.Description}' ?", vm =>
                {
                    vm.IconValidationKey = "DeleteAlertOutline";
                    vm.LabelForValidation = "Supprimer !";
                });
                if (isConfirmed)
                {
                    // IsBusy is reset in finally, also when the service throws.
                    IsBusy = true;
                    try
                    {
                        var apiRes = await _service.Vat_DeleteAsync(SelectedItem.Id);
                        // A failed call is reported by HandleApiResult; only a successful response
                        // is inspected further.
                        if (HandleApiResult(apiRes))
                        {
                            // Any result other than Done is treated as the rate still being
                            // referenced.
                            if (apiRes.Data == Accecia.Framework.Net.Core.Model.Enums.DeleteResult.Done)
                            {
                                NotifySuccess("Taux TVA supprimé.");
                                // Reloads the list so the deleted row disappears.
                                await SearchCommand.ExecuteAsync(null);
                            }
                            else
                            {
                                NotifyError("Impossible de supprimer ce taux : il est référencé.");
                            }
                        }
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                }
            }
        }

        public void Receive(EntityChangedMessage<BVatToEdit> message)
        {
            // Execute starts the async search without awaiting it, so Receive returns before the
            // list reloads.
            SearchCommand.Execute(null);
        }
    }
}
