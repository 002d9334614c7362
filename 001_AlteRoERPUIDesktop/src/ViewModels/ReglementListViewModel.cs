/*
 * Lists the current company's payments of invoices and credit notes, opens the selected payment in
 * an edit window, and deletes the selected payment after confirmation. The list reloads after
 * initialization, when the edit window closes, after a successful deletion, and whenever a payment
 * EntityChangedMessage arrives. A deletion also announces an invoice change, because the invoices'
 * amounts due depend on their payments.
 */
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.Core.Model.Enums;
using Accecia.Framework.Net.Core.Model.Service;
using Accecia.Framework.Net.UI.Core.Messages;
using Accecia.Framework.Net.UI.WPF.Configuration;
using Accecia.Framework.Net.UI.WPF.Services;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Desktop.Views;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    internal partial class ReglementListViewModel : ERPListViewModelBase<ReglementToList, DesktopViewSettings>, IRecipient<EntityChangedMessage<BReglementToEdit>>
    {
        /// <summary>
        /// Scopes the search to the current company; without one, 0 is sent.
        /// </summary>
        private readonly ERPAccountStore _accountStore;

        public override string Title => "Règlements";
        public override string Subtitle => "Règlements des factures et avoirs clients";
        public override string IconKey => "WalletOutline";

        public ReglementListViewModel(IAppLogger logger, IDesktopUIService uiService, IERPService service, ILocalConfigService<DesktopViewSettings> settingsService, ERPAccountStore accountStore)
            : base(logger, uiService, settingsService, service)
        {
            _accountStore = accountStore;
        }

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            await SearchCommand.ExecuteAsync(null);
        }

        protected override async Task<BaseSearchResponse<ReglementToList>?> SearchCoreAsync(CancellationToken cancelToken)
        {
            var request = BuildBaseRequest<ReglementSearchRequest>();
            request.CompanyId = _accountStore.CurrentCompany?.Id ?? 0;

            // When HandleApiResult reports a failure, null is returned instead of the data.
            var apiResult = await _service.Reglement_SearchAsync(request, cancelToken);
            if (HandleApiResult(apiResult)) return apiResult.Data;
            return null;
        }

        /// <summary>
        /// Both commands read SelectedItem in their CanExecute, so they are re-evaluated on each
        /// selection change.
        /// </summary>
        public override void OnSelectionChanged()
        {
            EditCommand.NotifyCanExecuteChanged();
            DeleteSelectionCommand.NotifyCanExecuteChanged();
        }

        private bool CanEdit() => SelectedItem != null;

        [RelayCommand(CanExecute = nameof(CanEdit))]
        private void Edit()
        {
            if (SelectedItem != null)
            {
                // The row's company is passed along with its id, so the editor opens the payment
                // in the company it belongs to.
                var b = new BReglementToEdit { Id = SelectedItem.Id, CompanyId = SelectedItem.CompanyId };
                var vm = ActivatorUtilities.CreateInstance<ReglementEditViewModel>(App.CurrentApp.Services, b);
                // The close callback reruns the search.
                UI.OpenWindow<ReglementEditView, object>(vm, null, false, () =>
                {
                    SearchCommand.Execute(null);
                });
            }
        }

        private bool CanDeleteSelection() => SelectedItem != null;

        [RelayCommand(CanExecute = nameof(CanDeleteSelection))]
        private async Task DeleteSelectionAsync()
        {
            if (SelectedItem is null) return;

            // The date uses the dd/MM/yyyy pattern and the amount uses the currency format of the
            // current culture.
            if (await UI.ConfirmAsync<ValidationDialogView>($"Supprimer le règlement du {SelectedItem.DateReglement:dd/MM/yyyy} ({SelectedItem.Montant:C}) ?",
                    vm => { vm.IconValidationKey = "DeleteAlertOutline"; vm.LabelForValidation = "Supprimer !"; }))
            {
                var apiResult = await _service.Reglement_DeleteAsync(SelectedItem.Id);
                // An unsuccessful call raises no message here; a successful call that reports
                // anything other than Success shows an error and leaves the list as it is.
                if (apiResult?.IsSuccess == true)
                {
                    if (apiResult.Data == DeleteResult.Success)
                    {
                        NotifySuccess("Règlement supprimé.");
                        // The invoice's amount still due changes with its payments.
                        WeakReferenceMessenger.Default.Send(new EntityChangedMessage<BFactureToEdit>());
                        // The class does not receive invoice messages, so it refreshes its own
                        // list directly.
                        await SearchCommand.ExecuteAsync(null);
                    }
                    else
                    {
                        NotifyError("Impossible de supprimer ce règlement.");
                    }
                }
            }
        }

        /// <summary>
        /// Any payment change reported elsewhere reloads the list.
        /// </summary>
        public void Receive(EntityChangedMessage<BReglementToEdit> message)
        {
            SearchCommand.Execute(null);
        }
    }
}
