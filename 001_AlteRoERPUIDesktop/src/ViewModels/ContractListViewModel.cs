/*
 * Shows the contracts of the current company as a searchable list and lets the user add, edit and
 * delete them. Each search sends the current company's Id, or 0 when no company is set, and the
 * list is filled once on initialization. Add and Edit open a contract editor window, and closing
 * that window sends a changed-contract message. Receiving that message re-runs the search, as does
 * a successful delete after the user confirms it.
 */
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.UI.WPF.Services;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Accecia.Framework.Net.UI.Core.Messages;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Desktop.Views;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Shared.Services;
using Microsoft.Extensions.DependencyInjection;
using HandyControl.Data;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    internal partial class ContractListViewModel : ERPListViewModelBase<ContractToList, DesktopViewSettings>, IRecipient<EntityChangedMessage<BContractToEdit>>
    {
        /// <summary>
        /// Supplies the current company, which scopes every search and every new contract.
        /// </summary>
        private readonly ERPAccountStore _accountStore;

        public override string Title => "Contrats";
        public override string Subtitle => "Contrats d'entretien, de maintenance etc...";
        public override string IconKey => "FileDocumentCheckOutline";

        public ContractListViewModel(
            IAppLogger logger,
            IDesktopUIService uiService,
            IERPService service,
            Accecia.Framework.Net.UI.WPF.Configuration.ILocalConfigService<DesktopViewSettings> settingsService,
            ERPAccountStore accountStore)
            : base(logger, uiService, settingsService, service)
        {
            _accountStore = accountStore;
        }

        protected override async Task InitializeAsync()
        {
            // The base initialization runs first, so the first search starts only after it has
            // finished.
            await base.InitializeAsync();
            await SearchCommand.ExecuteAsync(null);
        }

        protected override async Task<Accecia.Framework.Net.Core.Model.Service.BaseSearchResponse<ContractToList>?> SearchCoreAsync(CancellationToken cancelToken)
        {
            var req = BuildBaseRequest<ContractSearchRequest>();
            // With no current company, 0 is sent as the company filter.
            req.CompanyId = _accountStore.CurrentCompany?.Id ?? 0;
            var resp = await _service!.Contract_SearchAsync(req, cancelToken);
            // On a failed call this returns null rather than the response data.
            if (HandleApiResult(resp))
            {
                return resp.Data;
            }
            return null;
        }

        /// <summary>
        /// Edit and delete can run only while an item is selected, so both commands must re-check
        /// their CanExecute whenever the selection changes. Otherwise their buttons keep their old
        /// enabled state.
        /// </summary>
        public override void OnSelectionChanged()
        {
            EditCommand.NotifyCanExecuteChanged();
            DeleteSelectionCommand.NotifyCanExecuteChanged();
        }

        private bool CanAdd() => _service != null;

        [RelayCommand(CanExecute = nameof(CanAdd))]
        private void Add()
        {
            var edit = new BContractToEdit();
            // A new contract starts with the current company's Id, or 0 when none is set.
            edit.CompanyId = _accountStore.CurrentCompany?.Id ?? 0;
            var vm = ActivatorUtilities.CreateInstance<ContractEditViewModel>(App.CurrentApp.Services, edit);
            // The message is sent whenever the window closes, whether or not anything was saved.
            // It reaches Receive below, which refreshes the list.
            UI.OpenWindow<ContractEditView, object>(vm, onClose: () => WeakReferenceMessenger.Default.Send(new EntityChangedMessage<BContractToEdit>()));
        }

        private bool CanEdit() => SelectedItem != null;

        [RelayCommand(CanExecute = nameof(CanEdit))]
        private void Edit()
        {
            if (SelectedItem != null)
            {
                // Only the Id is copied from the selected row into the editor's model.
                var edit = new BContractToEdit { Id = SelectedItem!.Id };
                var vm = ActivatorUtilities.CreateInstance<ContractEditViewModel>(App.CurrentApp.Services, edit);
                UI.OpenWindow<ContractEditView, object>(vm, onClose: () => WeakReferenceMessenger.Default.Send(new EntityChangedMessage<BContractToEdit>()));
            }
        }

        private bool CanDeleteSelection() => SelectedItem != null;

        [RelayCommand(CanExecute = nameof(CanDeleteSelection))]
        private async Task DeleteSelectionAsync()
        {
            if (SelectedItem != null)
            {
                // The confirmation dialog uses a delete icon and button label instead of its
                // default ones.
                bool confirm = await UI.ConfirmAsync<ValidationDialogView>(
                    $"Supprimer le contrat '{SelectedItem.Caption}' ?",
                    vm => { vm.IconValidationKey = "DeleteAlertOutline"; vm.LabelForValidation = "Supprimer !"; });
                if (confirm)
                {
                    // IsBusy is reset in finally, also when the call throws.
                    IsBusy = true;
                    try
                    {
                        var result = await _service!.Contract_DeleteAsync(SelectedItem!.Id);
                        // A failed call is reported by HandleApiResult.
                        if (HandleApiResult(result))
                        {
                            var deletedModel = result.Data;
                            // Only DONE counts as a deletion. Any other result shows an error, and
                            // the list is left as it is.
                            if (deletedModel == Accecia.Framework.Net.Core.Model.Enums.DeleteResult.DONE)
                            {
                                NotifySuccess("Contrat supprimé.");
                                // The list is searched again so that the deleted contract
                                // disappears from it.
                                await SearchCommand.ExecuteAsync(null);
                            }
                            else
                            {
                                NotifyError("Impossible de supprimer ce contrat.");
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

        public void Receive(EntityChangedMessage<BContractToEdit> message)
        {
            // This starts the asynchronous search without awaiting it, so Receive returns before
            // the list is refreshed.
            SearchCommand.Execute(null);
        }
    }
}
