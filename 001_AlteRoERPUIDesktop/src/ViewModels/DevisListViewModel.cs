/*
 * Lists the current company's quotes, filtered by status and by a date range, and opens windows to
 * create, edit or change the status of quotes, and deletes draft quotes. SearchCoreAsync turns the
 * three filter fields into a DevisSearchRequest. The search is rerun after initialization, after
 * any filter change, after each editor window closes, and whenever an EntityChangedMessage for a
 * quote arrives. Selection changes re-evaluate the CanExecute of the edit, status and delete
 * commands, which read SelectedItem or SelectedItems.
 */
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.Core.Model.Enums;
using Accecia.Framework.Net.Core.Model.Service;
using Accecia.Framework.Net.UI.Core.Messages;
using Accecia.Framework.Net.UI.WPF.Configuration;
using Accecia.Framework.Net.UI.WPF.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using static AlteRo.ERP.Shared.Enums;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Desktop.Views;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;
using System.Collections.ObjectModel;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    internal partial class DevisListViewModel : ERPListViewModelBase<DevisToList, DesktopViewSettings>, IRecipient<EntityChangedMessage<BDevisToEdit>>
    {
        /// <summary>
        /// Supplies the company that scopes both the searches and new quotes; without a current
        /// company, 0 is sent.
        /// </summary>
        private readonly ERPAccountStore _accountStore;

        /// <summary>
        /// Aucun (-1) stands for every status, so the list opens unfiltered.
        /// </summary>
        [ObservableProperty] private short _filtreStatut = (short)StatutDevis.Aucun;
        /// <summary>
        /// Lower bound of the date filter; null leaves that side open, and the value goes to the
        /// request unchanged.
        /// </summary>
        [ObservableProperty] private DateTime? _filtreDateFrom;
        /// <summary>
        /// Upper bound of the date filter; null leaves that side open.
        /// </summary>
        [ObservableProperty] private DateTime? _filtreDateTo;

        public override string Title => "Devis";
        public override string Subtitle => "Gestion des devis clients";
        public override string IconKey => ErpIcons.Document;

        /// <summary>
        /// Items for the status picker: "(Tous)" mapped to Aucun comes first, then each status from
        /// StatutDevis_GetAll cast to short, so the selected value matches the short held in
        /// FiltreStatut.
        /// </summary>
        public List<Tuple<short, string>> StatutsDevis { get; } = [new((short)StatutDevis.Aucun, "(Tous)"), .. StatutDevis_GetAll().Select(t => new Tuple<short, string>((short)t.Item1, t.Item2))];

        public DevisListViewModel(IAppLogger logger, IDesktopUIService uiService, IERPService service, ILocalConfigService<DesktopViewSettings> settingsService, ERPAccountStore accountStore)
            : base(logger, uiService, settingsService, service)
        {
            _accountStore = accountStore;
        }

        /// <summary>
        /// The first search runs only after base initialization has completed, so the list is
        /// filled when the screen opens.
        /// </summary>
        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            await SearchCommand.ExecuteAsync(null);
        }

        protected override async Task<BaseSearchResponse<DevisToList>?> SearchCoreAsync(CancellationToken cancelToken)
        {
            // The base class fills the common request fields; the quote-specific filters are set
            // on top of them.
            var request = BuildBaseRequest<DevisSearchRequest>();
            request.CompanyId = _accountStore.CurrentCompany?.Id ?? 0;
            // Aucun becomes null, meaning no status filter: FiltreStatut = -1 sends Statut = null,
            // and any other value is sent as it is.
            request.Statut = FiltreStatut == (short)StatutDevis.Aucun ? null : FiltreStatut;
            request.DateFrom = FiltreDateFrom;
            request.DateTo = FiltreDateTo;

            var apiResult = await _service.Devis_SearchAsync(request, cancelToken);
            // When HandleApiResult reports a failure, null is returned instead of the data.
            if (HandleApiResult(apiResult)) return apiResult.Data;
            return null;
        }

        /// <summary>
        /// The three commands read the selection in their CanExecute, so they are re-evaluated
        /// here; otherwise their buttons would keep the state from the previous selection.
        /// </summary>
        public override void OnSelectionChanged()
        {
            EditCommand.NotifyCanExecuteChanged();
            ChangeStatutCommand.NotifyCanExecuteChanged();
            DeleteSelectionCommand.NotifyCanExecuteChanged();
        }

        [RelayCommand]
        private void Add()
        {
            // A new quote only needs its company.
            var b = new BDevisToEdit { CompanyId = _accountStore.CurrentCompany?.Id ?? 0 };
            // ActivatorUtilities resolves the view model's services from the application container
            // and passes b as the extra constructor argument.
            var vm = ActivatorUtilities.CreateInstance<DevisEditViewModel>(App.CurrentApp.Services, b);
            // The close callback reruns the search, so the list shows what was saved in the
            // window.
            UI.OpenWindow<DevisEditView, object>(vm, null, false, () =>
            {
                SearchCommand.Execute(null);
            });
        }

        private bool CanEdit() => SelectedItem != null;
        [RelayCommand(CanExecute = nameof(CanEdit))]
        private void Edit()
        {
            if (SelectedItem != null)
            {
                var b = new BDevisToEdit();
                // Archived quotes are opened through SourceSaleDocumentId, so the editor builds a
                // new quote from the archive.
                if (SelectedItem.IsEbpArchive)
                    b.SourceSaleDocumentId = SelectedItem.Id;
                else
                    b.Id = SelectedItem.Id;

                var vm = ActivatorUtilities.CreateInstance<DevisEditViewModel>(App.CurrentApp.Services, b);
                UI.OpenWindow<DevisEditView, object>(vm, null, false, () =>
                {
                    SearchCommand.Execute(null);
                });
            }
        }

        /// <summary>
        /// The status form takes every selected live quote, one row each.
        /// </summary>
        private bool CanChangeStatut() => SelectedItems.OfType<DevisToList>().Any(d => !d.IsEbpArchive);
        [RelayCommand(CanExecute = nameof(CanChangeStatut))]
        private void ChangeStatut()
        {
            // One row per selected live quote, with archives filtered out as in CanChangeStatut;
            // for example, two live quotes and one archived quote give two rows.
            var b = new BDevisChangementsStatutsToEdit
            {
                Items = new ObservableCollection<BDevisChangementStatut>(SelectedItems.OfType<DevisToList>().Where(d => !d.IsEbpArchive).Select(d => new BDevisChangementStatut(d)))
            };
            var vm = ActivatorUtilities.CreateInstance<DevisChangeStatutViewModel>(App.CurrentApp.Services, b);
            UI.OpenWindow<DevisChangeStatutView, object>(vm, null, false, () =>
            {
                SearchCommand.Execute(null);
            });
        }

        /// <summary>
        /// Only live draft quotes can be deleted.
        /// </summary>
        private bool CanDelete() => SelectedItem != null && !SelectedItem.IsEbpArchive && SelectedItem.Statut == StatutDevis.Brouillon;
        [RelayCommand(CanExecute = nameof(CanDelete))]
        private async Task DeleteSelectionAsync()
        {
            if (SelectedItem is null) return;
            // A draft may not have a number yet, so the prompt falls back to a fixed label.
            var numero = string.IsNullOrEmpty(SelectedItem.NumeroDevis) ? "Devis (Brouillon)" : SelectedItem.NumeroDevis;

            if (await UI.ConfirmAsync<ValidationDialogView>($"Supprimer le devis '{numero}' ?", x =>
            {
                x.IconValidationKey = ErpIcons.Delete;
                x.LabelForValidation = "Supprimer !";
            }))
            {
                var apiResult = await _service.Devis_DeleteAsync(SelectedItem.Id);
                // An unsuccessful call raises no message here; a successful call that reports
                // anything other than DeletedOk shows an error and leaves the list as it is.
                if (apiResult?.IsSuccess == true)
                {
                    if (apiResult.Data == DeleteResult.DeletedOk)
                        await SearchCommand.ExecuteAsync(null);
                    else
                        NotifyError("Impossible de supprimer ce devis.");
                }
            }
        }

        /// <summary>
        /// A change to any quote elsewhere triggers a full reload of the list.
        /// </summary>
        public void Receive(EntityChangedMessage<BDevisToEdit> message)
        {
            SearchCommand.Execute(null);
        }

        /// <summary>
        /// Each filter change reruns the search immediately; these partial hooks are called by the
        /// generated property setters.
        /// </summary>
        partial void OnFiltreStatutChanged(short value) => SearchCommand.Execute(null);
        partial void OnFiltreDateFromChanged(DateTime? value) => SearchCommand.Execute(null);
        partial void OnFiltreDateToChanged(DateTime? value) => SearchCommand.Execute(null);
    }
}
