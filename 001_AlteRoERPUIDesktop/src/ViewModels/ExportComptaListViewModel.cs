/*
 * Shows the current company's accounting exports next to the invoices and credit notes not yet
 * exported. Each search reloads both lists, and each change of the selected export reloads its
 * Documents. Exporting selected invoices and deleting an export both send an invoice
 * EntityChangedMessage, which this class receives itself, so the search reruns and both lists
 * update together. The selected export's stored content can also be written to a temporary file
 * and opened.
 */
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.Core.Model.Enums;
using Accecia.Framework.Net.Core.Model.Service;
using Accecia.Framework.Net.UI.Core.Messages;
using Accecia.Framework.Net.UI.WPF.Configuration;
using Accecia.Framework.Net.UI.WPF.Helpers;
using Accecia.Framework.Net.UI.WPF.Services;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Desktop.Views;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;
using System.Collections;
using System.Collections.ObjectModel;
using System.IO;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    internal partial class ExportComptaListViewModel : ERPListViewModelBase<ExportComptaToList, DesktopViewSettings>, IRecipient<EntityChangedMessage<BFactureToEdit>>
    {
        /// <summary>
        /// Scopes the export list, the pending invoices and new exports to the current company;
        /// without one, 0 is sent.
        /// </summary>
        private readonly ERPAccountStore _accountStore;

        public override string Title => "Export comptable";
        public override string Subtitle => "Exports des factures et avoirs vers la comptabilité";
        public override string IconKey => "DatabaseExportOutline";

        /// <summary>
        /// Generated invoices and credit notes not yet exported, from which the user picks the ones
        /// to export.
        /// </summary>
        public ObservableCollection<FactureToList> FacturesToExport { get; } = [];

        /// <summary>
        /// Documents of the selected export.
        /// </summary>
        public ObservableCollection<ExportComptaDocumentToList> Documents { get; } = [];

        public ExportComptaListViewModel(IAppLogger logger, IDesktopUIService uiService, IERPService service, ILocalConfigService<DesktopViewSettings> settingsService, ERPAccountStore accountStore)
            : base(logger, uiService, settingsService, service)
        {
            _accountStore = accountStore;
        }

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            await SearchCommand.ExecuteAsync(null);
        }

        protected override async Task<BaseSearchResponse<ExportComptaToList>?> SearchCoreAsync(CancellationToken cancelToken)
        {
            var request = BuildBaseRequest<ExportComptaSearchRequest>();
            request.CompanyId = _accountStore.CurrentCompany?.Id ?? 0;

            // The export list is loaded first; if that call fails, the pending invoices are not
            // reloaded either and null is returned.
            var apiResult = await _service.ExportCompta_SearchAsync(request);
            if (!HandleApiResult(apiResult)) return null;

            // Reloaded on every search, so an export or a deletion updates the pending invoices
            // together with the exports.
            await LoadFacturesToExportAsync(cancelToken);
            return apiResult.Data;
        }

        private async Task LoadFacturesToExportAsync(CancellationToken cancelToken)
        {
            // Asks for the company's invoices with IsExported set to false.
            var request = new FactureSearchRequest
            {
                CompanyId = _accountStore.CurrentCompany?.Id ?? 0,
                IsExported = false
            };
            var apiResult = await _service.Facture_SearchAsync(request, cancelToken);
            if (HandleApiResult(apiResult) && apiResult.Data != null)
            {
                // The list is cleared only after a successful call, so a failed reload keeps the
                // previous entries.
                FacturesToExport.Clear();
                // Only generated documents (with a number) can be exported.
                foreach (var facture in apiResult.Data.Items.Where(f => !string.IsNullOrEmpty(f.NumeroDocument)))
                {
                    FacturesToExport.Add(facture);
                }
            }
        }

        /// <summary>
        /// Both commands need a selection, and the documents panel follows the selected export.
        /// </summary>
        public override void OnSelectionChanged()
        {
            DeleteSelectionCommand.NotifyCanExecuteChanged();
            OpenExportFileCommand.NotifyCanExecuteChanged();
            // Execute starts the asynchronous load without awaiting it.
            LoadDocumentsCommand.Execute(null);
        }

        [RelayCommand]
        private async Task LoadDocumentsAsync()
        {
            // Cleared first, so a null selection or a failed call leaves the panel empty instead
            // of showing the previous export's documents.
            Documents.Clear();
            if (SelectedItem == null) return;

            var apiResult = await _service.ExportCompta_GetDocumentsAsync(SelectedItem.Id);
            if (HandleApiResult(apiResult) && apiResult.Data != null)
            {
                foreach (var document in apiResult.Data)
                {
                    Documents.Add(document);
                }
            }
        }

        /// <summary>
        /// Exports the invoices selected in the list of documents not yet exported (the grid's
        /// SelectedItems, passed as command parameter).
        /// </summary>
        [RelayCommand]
        private async Task ExportFacturesAsync(IList? factures)
        {
            // The parameter is an untyped list; OfType keeps only FactureToList items and drops
            // anything else.
            var selected = factures?.OfType<FactureToList>().ToList();
            if (selected == null || selected.Count == 0)
            {
                NotifyWarning("Sélectionnez les factures à exporter.");
                return;
            }

            if (!await UI.ConfirmAsync<ValidationDialogView>($"Exporter {selected.Count} document(s) vers la comptabilité ?"))
                return;

            // Busy is set only after confirmation, and the finally block clears it even if the
            // call throws.
            IsBusy = true;
            try
            {
                var request = new ExportComptaExportFacturesRequest
                {
                    CompanyId = _accountStore.CurrentCompany?.Id ?? 0,
                    FactureIds = selected.Select(f => f.Id).ToList()
                };
                // All chosen invoice ids are sent in a single request for the current company.
                var apiResult = await _service.ExportCompta_ExportFacturesAsync(request);
                if (HandleApiResult(apiResult))
                {
                    NotifySuccess("Export comptable effectué.");
                    // This class receives the message itself and reruns the search, so the
                    // exported invoices leave FacturesToExport and the new export appears.
                    WeakReferenceMessenger.Default.Send(new EntityChangedMessage<BFactureToEdit>());
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Writes the selected export's content under its file name in the temp folder, over any
        /// earlier copy, and opens it with its program.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanDeleteSelection))]
        private async Task OpenExportFileAsync()
        {
            if (SelectedItem is null) return;

            // The file name comes from the export itself.
            string path = Path.Combine(Path.GetTempPath(), SelectedItem.ExportFileName);
            // WriteAllTextAsync replaces any existing file at that path.
            await File.WriteAllTextAsync(path, SelectedItem.Contenu);
            if (!ProcessHelper.TryOpenFileViaProcess(path))
                NotifyError($"Impossible d'ouvrir {SelectedItem.ExportFileName}.");
        }

        /// <summary>
        /// Also gates OpenExportFileCommand, which therefore needs only a selection.
        /// </summary>
        private bool CanDeleteSelection() => SelectedItem != null;

        [RelayCommand(CanExecute = nameof(CanDeleteSelection))]
        private async Task DeleteSelectionAsync()
        {
            if (SelectedItem is null) return;

            if (await UI.ConfirmAsync<ValidationDialogView>($"Supprimer l'export '{SelectedItem.ExportFileName}' ?",
                    vm => { vm.IconValidationKey = "DeleteAlertOutline"; vm.LabelForValidation = "Supprimer !"; }))
            {
                var apiResult = await _service.ExportCompta_DeleteAsync(SelectedItem.Id);
                // An unsuccessful call raises no message here; a successful call that reports
                // anything other than Success shows an error.
                if (apiResult?.IsSuccess == true)
                {
                    if (apiResult.Data == DeleteResult.Success)
                    {
                        NotifySuccess("Export supprimé.");
                        // The list refresh comes from this class's own Receive, not from a direct
                        // search.
                        WeakReferenceMessenger.Default.Send(new EntityChangedMessage<BFactureToEdit>());
                    }
                    else
                    {
                        NotifyError("Impossible de supprimer cet export.");
                    }
                }
            }
        }

        /// <summary>
        /// Exporting or deleting an export changes which invoices remain to export, as does any
        /// invoice change.
        /// </summary>
        public void Receive(EntityChangedMessage<BFactureToEdit> message)
        {
            SearchCommand.Execute(null);
        }
    }
}
