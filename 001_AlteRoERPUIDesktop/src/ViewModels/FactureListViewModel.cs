/*
 * Backs the invoice and credit-note list screen: filter properties feed a search request, the
 * selection decides which commands are enabled, and the commands open edit windows or call the ERP
 * service for deletes, previews, payments, reminders and email drafts. Each filter property has a
 * change handler that re-runs SearchCommand. Each edit or payment window re-runs it through its
 * close callback, and so does an incoming BFactureToEdit change message, so the list reloads after
 * every change. SearchCoreAsync turns the filters and current company into a FactureSearchRequest,
 * then raises change notices for the computed list totals. OnSelectionChanged is the hook that
 * refreshes command availability and selection totals. Rows from the EBP archive cannot be
 * deleted, previewed, duplicated, credited, paid or mailed, and are loaded through the archive
 * endpoint when their attachments are needed.
 */
using Accecia.Framework.Net.UI.Core.Messages;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.WPF.Configuration;
using Accecia.Framework.Net.UI.WPF.Services;
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.Core.Model.Service;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using static AlteRo.ERP.Shared.Enums;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Desktop.Extensions;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Desktop.Views;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;
using System.IO;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    internal partial class FactureListViewModel : ERPListViewModelBase<FactureToList, DesktopViewSettings>, IRecipient<EntityChangedMessage<BFactureToEdit>>
    {
        /// <summary>
        /// Supplies the current company, whose id goes into each search request and each new
        /// invoice or payment.
        /// </summary>
        private readonly ERPAccountStore _accountStore;

        /// <summary>
        /// Paid and cancelled states start unchecked, so they are left out of the status filter
        /// until the user ticks them.
        /// </summary>
        [ObservableProperty] private bool _isStatePayee;
        [ObservableProperty] private bool _isStateAnnulee;
        /// <summary>
        /// The two EBP history flags are kept consistent by their change handlers: turning on
        /// OnlyEbpHistory forces IncludeEbpHistory on, and turning off IncludeEbpHistory clears
        /// OnlyEbpHistory. Only therefore never stays true while Include is false.
        /// </summary>
        [ObservableProperty] private bool _isIncludeEbpHistory;
        [ObservableProperty] private bool _isOnlyEbpHistory;
        /// <summary>
        /// Null dates are copied into the request unchanged; nothing in this class fills a default
        /// range.
        /// </summary>
        [ObservableProperty] private DateTime? _filtreDateFrom;
        [ObservableProperty] private DateTime? _filtreDateTo;
        [ObservableProperty] private DateTime? _filtreEcheanceFrom;
        [ObservableProperty] private DateTime? _filtreEcheanceTo;

        public override string Title => "Factures & Avoirs";
        public override string Subtitle => "Gestion des factures et avoirs clients";
        public override string IconKey => "FileDocumentOutline";

        /// <summary>
        /// These four states start checked, so the first search run from InitializeAsync asks for
        /// them and leaves out paid and cancelled documents.
        /// </summary>
        [ObservableProperty] private bool _isStateEnAttente = true;
        [ObservableProperty] private bool _isStateEnvoyeeDeposee = true;
        [ObservableProperty] private bool _isStatePartiel = true;
        [ObservableProperty] private bool _isStateEnRetard = true;

        public FactureListViewModel(IAppLogger logger, IDesktopUIService uiService, IERPService service, ILocalConfigService<DesktopViewSettings> settingsService, ERPAccountStore accountStore)
            : base(logger, uiService, settingsService, service)
        {
            _accountStore = accountStore;
        }

        /// <summary>
        /// The base initialization runs first, then the first search is awaited, so the list is
        /// loaded before initialization completes.
        /// </summary>
        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            await SearchCommand.ExecuteAsync(null);
        }

        protected override async Task<BaseSearchResponse<FactureToList>?> SearchCoreAsync(CancellationToken cancelToken)
        {
            // The shared request fields come from the base class; only the invoice-specific
            // filters are set below.
            var request = BuildBaseRequest<FactureSearchRequest>();
            // With no current company the id falls back to 0, and the request is still sent.
            request.CompanyId = _accountStore.CurrentCompany?.Id ?? 0;
            request.DateFrom = FiltreDateFrom;
            request.DateTo = FiltreDateTo;
            request.DateEcheanceFrom = FiltreEcheanceFrom;
            request.DateEcheanceTo = FiltreEcheanceTo;
            request.IncludeEbpHistory = IsIncludeEbpHistory;
            request.OnlyEbpHistory = IsOnlyEbpHistory;

            // Only checked boxes add a status. With the defaults this gives EnAttente, Envoye,
            // PartiellemendPayee and EnRetard. With every box unchecked an empty list is sent as
            // it is.
            var selectedStates = new List<StatutFacture>();
            if (IsStateEnAttente) selectedStates.Add(StatutFacture.EnAttente);
            if (IsStateEnvoyeeDeposee) selectedStates.Add(StatutFacture.Envoye);
            if (IsStatePartiel) selectedStates.Add(StatutFacture.PartiellemendPayee);
            if (IsStatePayee) selectedStates.Add(StatutFacture.Payee);
            if (IsStateEnRetard) selectedStates.Add(StatutFacture.EnRetard);
            if (IsStateAnnulee) selectedStates.Add(StatutFacture.Annulee);
            
            request.StatutList = selectedStates;

            var apiResult = await _service.Facture_SearchAsync(request, cancelToken);
            // On failure null is returned and the totals are not re-notified.
            if (HandleApiResult(apiResult))
            {
                // The list totals are computed on each read and have no backing field. They raise
                // no change notice of their own, so bindings only re-read them when this method
                // notifies.
                OnPropertyChanged(nameof(ListTotalHT));
                OnPropertyChanged(nameof(ListTotalTTC));
                OnPropertyChanged(nameof(ListTotalNetAPayer));
                return apiResult.Data;
            }
            return null;
        }

        /// <summary>
        /// CommunityToolkit commands re-check CanExecute only when NotifyCanExecuteChanged is
        /// called. Every command whose predicate reads SelectedItem or SelectedItems is listed
        /// here. A new selection-dependent command must be added, or its button keeps its old
        /// enabled state.
        /// </summary>
        public override void OnSelectionChanged()
        {
            EditCommand.NotifyCanExecuteChanged();
            DeleteSelectionCommand.NotifyCanExecuteChanged();
            PrintPreviewCommand.NotifyCanExecuteChanged();
            OpenOriginalFileCommand.NotifyCanExecuteChanged();
            DuplicateCommand.NotifyCanExecuteChanged();
            CreateCreditNoteCommand.NotifyCanExecuteChanged();
            AddReglementCommand.NotifyCanExecuteChanged();
            AddRegulationWithCreditCommand.NotifyCanExecuteChanged();
            RegulateAutomaticallyCommand.NotifyCanExecuteChanged();
            PrepareMailCommand.NotifyCanExecuteChanged();
            
            // The selection totals are computed properties, so they are notified here for the same
            // reason.
            OnPropertyChanged(nameof(SelectionTotalHT));
            OnPropertyChanged(nameof(SelectionTotalTTC));
            OnPropertyChanged(nameof(SelectionTotalNetAPayer));
        }

        [RelayCommand]
        private void Add()
        {
            // A new invoice starts with only the company id set, which is 0 when no company is
            // current.
            var b = new BFactureToEdit();
            b.CompanyId = _accountStore.CurrentCompany?.Id ?? 0;
            var vm = ActivatorUtilities.CreateInstance<FactureEditViewModel>(App.CurrentApp.Services, b);
            // The callback given to OpenWindow re-runs the search, so the new document appears in
            // the list.
            UI.OpenWindow<FactureEditView, object>(vm, null, false, () =>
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
                var b = new BFactureToEdit();
                // An archived row passes its Id as SourceSaleDocumentId and leaves Id unset. A
                // regular row passes it as Id. FactureEditViewModel therefore receives the two
                // kinds of row through different fields.
                if (SelectedItem.IsEbpArchive)
                    b.SourceSaleDocumentId = SelectedItem.Id;
                else
                    b.Id = SelectedItem.Id;

                var vm = ActivatorUtilities.CreateInstance<FactureEditViewModel>(App.CurrentApp.Services, b);
                UI.OpenWindow<FactureEditView, object>(vm, null, false, () =>
                {
                    SearchCommand.Execute(null);
                });
            }
        }

        /// <summary>
        /// Deletion is limited to regular rows still in EnAttente. Archived rows and documents that
        /// have moved past that state keep the command disabled.
        /// </summary>
        private bool CanDelete() => SelectedItem != null && !SelectedItem.IsEbpArchive && SelectedItem.Statut == StatutFacture.EnAttente;
        [RelayCommand(CanExecute = nameof(CanDelete))]
        private async Task DeleteSelectionAsync()
        {
            if (SelectedItem is null) return;
            var typeLabel = SelectedItem.IsCredit ? "l'avoir" : "la facture";
            // A document without a number yet is named by its kind in the prompt, for example
            // "Facture (Brouillon)".
            var numero = string.IsNullOrEmpty(SelectedItem.NumeroDocument) 
                ? (SelectedItem.IsCredit ? "Avoir (Brouillon)" : "Facture (Brouillon)") 
                : SelectedItem.NumeroDocument;
                
            if (await UI.ConfirmAsync<ValidationDialogView>($"Supprimer {typeLabel} '{numero}' ?"))
            {
                var apiResult = await _service.Facture_DeleteAsync(SelectedItem.Id);
                // The list is only searched again when the service reports success; a failed or
                // null result leaves the list as it was.
                if (apiResult?.IsSuccess == true)
                {
                    await SearchCommand.ExecuteAsync(null);
                }
            }
        }

        /// <summary>
        /// Shared by print preview, duplicate, credit note and payment: any selected row that is
        /// not an archive.
        /// </summary>
        private bool CanExecuteOnSelection() => SelectedItem != null && !SelectedItem.IsEbpArchive;
        [RelayCommand(CanExecute = nameof(CanExecuteOnSelection))]
        private async Task PrintPreviewAsync()
        {
            IsBusy = true;
            try
            {
                // The full document is loaded first because the preview endpoint takes the edit
                // model, not the list row.
                var apiResult = await _service.Facture_GetForEditAsync(SelectedItem!.Id);
                if (apiResult?.Data != null)
                {
                    var previewResult = await _service.Facture_PrintPreviewAsync(apiResult.Data);
                    if (previewResult?.Data?.ReportData != null)
                    {
                        // The PDF is named after the document number, or "Avoir"/"Facture" when
                        // there is none, with "_Preview.pdf" appended.
                        var prefix = SelectedItem.NumeroDocument ?? (SelectedItem.IsCredit ? "Avoir" : "Facture");
                        _service.OpenByteArrayAsPdf($"{prefix}_Preview.pdf", previewResult.Data.ReportData);
                    }
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        private bool CanGenerate() => SelectedItem != null && !SelectedItem.IsEbpArchive && SelectedItem.Statut == StatutFacture.EnAttente;

        /// <summary>
        /// Archived rows are allowed here, unlike most commands; only a document number is
        /// required, since it names the attachment to look for.
        /// </summary>
        private bool CanOpenOriginalFile() => SelectedItem != null && !string.IsNullOrEmpty(SelectedItem.NumeroDocument);
        [RelayCommand(CanExecute = nameof(CanOpenOriginalFile))]
        private async Task OpenOriginalFileAsync()
        {
            if (SelectedItem == null || string.IsNullOrEmpty(SelectedItem.NumeroDocument)) return;

            IsBusy = true;
            try
            {
                // On doit récupérer l'élément complet pour accéder aux attachments
                var detailResult = SelectedItem.IsEbpArchive 
                    ? await _service.Facture_GetForArchiveAsync(SelectedItem.Id)
                    : await _service.Facture_GetForEditAsync(SelectedItem.Id);

                if (detailResult?.Data?.Attachments != null)
                {
                    // The attachment must be named exactly "<NumeroDocument>.pdf", for example
                    // "F0012.pdf". The == comparison is ordinal and case-sensitive, so "f0012.PDF"
                    // would not match.
                    var expectedFileName = SelectedItem.NumeroDocument + ".pdf";
                    var attachment = detailResult.Data.Attachments.FirstOrDefault(a => 
                        a.Name == expectedFileName);

                    if (attachment != null)
                    {
                        // A missing name or extension on the attachment falls back to an empty
                        // name and ".pdf".
                        await _service.DownloadAndOpenFileAsync(attachment.AppFileId, attachment.Name ?? string.Empty, attachment.Extension ?? ".pdf");
                    }
                    else
                    {
                        NotifyWarning("Le fichier PDF original n'a pas été trouvé dans les pièces jointes.");
                    }
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        [RelayCommand(CanExecute = nameof(CanExecuteOnSelection))]
        private void Duplicate()
        {
            // The copy is loaded from the selected document's Id; the view model is switched to
            // duplicate mode before the window opens.
            var b = new BFactureToEdit { Id = SelectedItem!.Id };
            var vm = ActivatorUtilities.CreateInstance<FactureEditViewModel>(App.CurrentApp.Services, b);
            vm.SetDuplicateMode();
            UI.OpenWindow<FactureEditView, object>(vm, null, false, () =>
            {
                SearchCommand.Execute(null);
            });
        }

        [RelayCommand(CanExecute = nameof(CanExecuteOnSelection))]
        private void CreateCreditNote()
        {
            // Same pattern as Duplicate, but the view model is put into credit-note mode so it
            // edits a credit note built from the selected invoice.
            var b = new BFactureToEdit { Id = SelectedItem!.Id };
            var vm = ActivatorUtilities.CreateInstance<FactureEditViewModel>(App.CurrentApp.Services, b);
            vm.SetCreditNoteMode();
            UI.OpenWindow<FactureEditView, object>(vm, null, false, () =>
            {
                SearchCommand.Execute(null);
            });
        }

        [RelayCommand(CanExecute = nameof(CanExecuteOnSelection))]
        private void AddReglement()
        {
            var b = new BReglementToEdit { CompanyId = _accountStore.CurrentCompanyId };
            // The selected row is passed to ReglementEditViewModel as the document the new payment
            // applies to.
            var vm = ActivatorUtilities.CreateInstance<ReglementEditViewModel>(App.CurrentApp.Services, b, SelectedItem!);
            UI.OpenWindow<ReglementEditView, object>(vm, null, false, () =>
            {
                SearchCommand.Execute(null);
            });
        }

        [RelayCommand(CanExecute = nameof(CanAddRegulationWithCredit))]
        private void AddRegulationWithCredit()
        {
            // Single throws unless there is exactly one match. CanAddRegulationWithCredit
            // guarantees exactly two rows, one invoice and one credit, so each Single finds one.
            var facture = SelectedItems.OfType<FactureToList>().Single(f => !f.IsCredit);
            var avoir = SelectedItems.OfType<FactureToList>().Single(f => f.IsCredit);

            var b = new BReglementToEdit { CompanyId = _accountStore.CurrentCompanyId };
            var vm = ActivatorUtilities.CreateInstance<ReglementEditViewModel>(App.CurrentApp.Services, b, facture);
            // The invoice is the document being settled and the credit note is attached as the
            // means of settlement.
            vm.SetCreditNote(avoir);
            
            UI.OpenWindow<ReglementEditView, object>(vm, null, false, () =>
            {
                SearchCommand.Execute(null);
            });
        }

        private bool CanAddRegulationWithCredit()
        {
            var selected = SelectedItems.OfType<FactureToList>().ToList();
            // Three rows, or two invoices, or two credit notes, all leave the command disabled.
            return selected.Count == 2 && selected.Any(f => f.IsCredit) && selected.Any(f => !f.IsCredit);
        }

        [RelayCommand(CanExecute = nameof(CanRegulateAutomatically))]
        private void RegulateAutomatically()
        {
            NotifyInfo("Règlement automatique non implémenté.");
        }

        private bool CanRegulateAutomatically() => SelectedItems.Count > 0;

        /// <summary>
        /// Creates the reminder of the level the invoice is due for (DunningLevelToApply) from the
        /// matching reminder parameter set, then opens its PDF.
        /// </summary>
        [RelayCommand]
        private async Task OpenNextDunningAsync(FactureToList facture)
        {
            NotifyInfo($"Ouverture de la relance pour {facture.NumeroDocument}...");
            IsBusy = true;
            try
            {
                var apiParametres = await _service.RelanceParametres_GetAllAsync();
                // The first parameter set whose Niveau equals the invoice's DunningLevelToApply is
                // used. A missing list, a missing level or a set without Id all end with the
                // warning below.
                var parametres = apiParametres?.Data?.FirstOrDefault(p => p.Niveau == facture.DunningLevelToApply);
                if (parametres?.Id == null)
                {
                    NotifyWarning("Aucun niveau de relance à appliquer pour cette facture.");
                    return;
                }

                // The service builds a reminder for this invoice and parameter set, and
                // Relance_EditAsync then saves it.
                var apiRelance = await _service.Relance_GetForEditAsync(facture.Id, parametres.Id.Value);
                // Any early return inside the try still resets IsBusy in the finally block, but it
                // exits the method, so the download and refresh below run only after a successful
                // save.
                if (!HandleApiResult(apiRelance) || apiRelance.Data == null) return;

                var apiEdit = await _service.Relance_EditAsync(apiRelance.Data);
                if (!HandleApiResult(apiEdit)) return;
            }
            finally
            {
                IsBusy = false;
            }

            // The download and refresh run after IsBusy has been reset, so they are not covered by
            // the busy state.
            await DownloadDunningAsync(facture);
            await SearchCommand.ExecuteAsync(null);
        }

        [RelayCommand]
        private async Task DownloadDunningAsync(FactureToList facture)
        {
            var apiRelances = await _service.Relance_SearchByFactureAsync(facture.Id);
            if (apiRelances?.Data != null && apiRelances.Data.Any())
            {
                // Only the reminder with the latest DateEnvoi is considered. If it has no file,
                // the warning is shown even when older reminders carry one.
                var lastRelance = apiRelances.Data.OrderByDescending(r => r.DateEnvoi).First();
                if (lastRelance.AppFileId.HasValue)
                {
                    // The name "Relance_<number>" and the ".pdf" extension are passed separately
                    // to the download helper.
                    await _service.DownloadAndOpenFileAsync(lastRelance.AppFileId.Value, $"Relance_{facture.NumeroDocument}", ".pdf");
                    return;
                }
            }

            NotifyWarning("Aucun fichier de relance trouvé pour cette facture.");
        }

        private bool CanPrepareMail()
        {
            var selected = SelectedItems.OfType<FactureToList>().ToList();
            // Exactly one regular row with a document number is required, because the attachment
            // is looked up by that number.
            return selected.Count == 1 && !selected[0].IsEbpArchive && !string.IsNullOrEmpty(selected[0].NumeroDocument);
        }

        [RelayCommand(CanExecute = nameof(CanPrepareMail))]
        private async Task PrepareMailAsync()
        {
            // SingleOrDefault would throw on several rows. CanPrepareMail keeps the command
            // disabled unless exactly one is selected.
            var selected = SelectedItems.OfType<FactureToList>().SingleOrDefault();
            if (selected == null) return;

            IsBusy = true;
            try
            {
                // 1. Récupérer la facture pour avoir la pièce jointe
                var detailResult = selected.IsEbpArchive 
                    ? await _service.Facture_GetForArchiveAsync(selected.Id)
                    : await _service.Facture_GetForEditAsync(selected.Id);
                if (detailResult?.Data?.Attachments == null)
                {
                    NotifyError("Impossible de charger les données du document.");
                    return;
                }

                // The attachment is matched with the same exact "<NumeroDocument>.pdf" rule as
                // OpenOriginalFileAsync.
                var expectedFileName = selected.NumeroDocument + ".pdf";
                var attachment = detailResult.Data.Attachments.FirstOrDefault(a => 
                    a.Name == expectedFileName);

                if (attachment == null)
                {
                    NotifyError("Le fichier PDF original n'a pas été trouvé dans les pièces jointes.");
                    return;
                }

                // 2. Télécharger le fichier dans un répertoire temporaire
                var fileDownloadApi = await _service.AppFile_DownloadByIdAsync(attachment.AppFileId);
                if (fileDownloadApi == null || !fileDownloadApi.IsSuccess || fileDownloadApi.Data == null)
                {
                    NotifyError("Erreur lors du téléchargement du document original.");
                    return;
                }
                
                // The temporary file takes the attachment's name. WriteAllBytesAsync overwrites
                // any file of that name already in the temp folder, so the same document mailed
                // twice reuses one path.
                var tempPdf = Path.Combine(Path.GetTempPath(), expectedFileName);
                await File.WriteAllBytesAsync(tempPdf, fileDownloadApi.Data);

                // 3. Récupérer les emails des contacts
                if (!selected.EntityId.HasValue)
                {
                    NotifyError("Ce document n'est pas associé à un tiers.");
                    return;
                }

                var entityResult = await _service.Entity_GetForEditAsync(selected.EntityId.Value);
                if (entityResult?.Data == null)
                {
                    NotifyError("Impossible de charger les contacts du tiers.");
                    return;
                }

                // Contacts flagged as main invoicing contacts with an email come first. When none
                // qualify, every contact with an email is used instead.
                var allContacts = entityResult.Data.Contacts.Where(c => c.IsMainInvoicing && !string.IsNullOrEmpty(c.Email)).ToList();
                if (!allContacts.Any())
                {
                    allContacts = entityResult.Data.Contacts.Where(c => !string.IsNullOrEmpty(c.Email)).ToList();
                }

                var recipientEmails = new List<string>();
                // With no contact the warning is shown but the draft is still opened, with an
                // empty recipient list.
                if (allContacts.Count == 0)
                {
                    NotifyWarning("Aucun contact avec une adresse email n'a été trouvé pour ce tiers.");
                }
                else if (allContacts.Count == 1)
                {
                    recipientEmails.Add(allContacts[0].Email);
                }
                else
                {
                    // Il y a plusieurs contacts, afficher la popup de sélection
                    var selectVm = ActivatorUtilities.CreateInstance<ContactsSelectViewModel>(App.CurrentApp.Services, allContacts);
                    // With several contacts the user picks recipients. A null or empty result
                    // cancels the draft before the temporary PDF is attached anywhere.
                    var selectedContacts = await UI.ShowDialogAsync<ContactsSelectView, List<BContactToEdit>>(selectVm);

                    if (selectedContacts == null || !selectedContacts.Any())
                    {
                        NotifyWarning("Envoi annulé : aucun destinataire sélectionné.");
                        return;
                    }

                    // Selected contacts without an email are dropped rather than producing an
                    // empty address.
                    recipientEmails.AddRange(selectedContacts.Select(c => c.Email).Where(e => !string.IsNullOrEmpty(e)));
                }

                // Récupérer les paramètres personnalisés
                var reportType = (short)(selected.IsCredit ? 3 : 2);
                var reportConfigResult = await _service.CompanyReport_GetForEditAsync(selected.CompanyId, reportType);
                var reportConfig = reportConfigResult?.Data;
                if (reportConfig == null && selected.IsCredit)
                    reportConfig = (await _service.CompanyReport_GetForEditAsync(selected.CompanyId, (short)2))?.Data;

                string subject = string.Empty;
                string body = string.Empty;

                if (reportConfig != null)
                {
                    // A configured subject or body may be null; each then uses the built-in text,
                    // and every "[NUM_DOC]" is replaced with the document number, or removed when
                    // there is none.
                    subject = (reportConfig.EmailSubject ?? "Votre document [NUM_DOC]").Replace("[NUM_DOC]", selected.NumeroDocument ?? "");
                    body = (reportConfig.EmailBody ?? "Bonjour,\n\nVeuillez trouver ci-joint votre document [NUM_DOC].\n\nCordialement,").Replace("[NUM_DOC]", selected.NumeroDocument ?? "");
                }
                else
                {
                    // Without any configuration, the subject and body are built directly from the
                    // document kind and number.
                    var typeLabel = selected.IsCredit ? "avoir" : "facture";
                    subject = $"Votre {typeLabel} {selected.NumeroDocument}";
                    body = $"Bonjour,\n\nVeuillez trouver ci-joint votre {typeLabel} {selected.NumeroDocument}.\n\nCordialement,";
                }

                // Recipients are joined with ";" into a single string, and the temporary PDF is
                // the only attachment.
                MailHelper.OpenCleanEml(string.Join(";", recipientEmails), subject, body, new List<string> { tempPdf });
                NotifySuccess("Email préparé avec succès.");
            }
            catch (Exception ex)
            {
                NotifyError("Erreur lors de la préparation de l'email : " + ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }



        /// <summary>
        /// Selection totals treat a credit note as negative whatever sign the server sends, so an
        /// invoice of 500 and a credit of 100 or -100 selected together give 400.
        /// </summary>
        public decimal SelectionTotalHT => SelectedItems.OfType<FactureToList>().Sum(f => f.IsCredit ? (f.TotalHT > 0 ? -f.TotalHT : f.TotalHT) : f.TotalHT);
        /// <summary>
        /// Same sign rule as SelectionTotalHT, applied to the all-taxes total.
        /// </summary>
        public decimal SelectionTotalTTC => SelectedItems.OfType<FactureToList>().Sum(f => f.IsCredit ? (f.TotalTTC > 0 ? -f.TotalTTC : f.TotalTTC) : f.TotalTTC);
        public decimal SelectionTotalNetAPayer => SelectedItems.OfType<FactureToList>().Sum(f => f.IsCredit ? (f.NetAPayer > 0 ? -f.NetAPayer : f.NetAPayer) : f.NetAPayer);

        /// <summary>
        /// List totals treat a credit note as negative whatever sign the server sends: a credit
        /// with TotalHT 100 or -100 both count as -100, so 500 invoice plus that credit gives 400.
        /// </summary>
        public decimal ListTotalHT => CurrentItems.Sum(f => f.IsCredit ? (f.TotalHT > 0 ? -f.TotalHT : f.TotalHT) : f.TotalHT);
        /// <summary>
        /// Same sign rule as ListTotalHT, applied to the all-taxes total over CurrentItems.
        /// </summary>
        public decimal ListTotalTTC => CurrentItems.Sum(f => f.IsCredit ? (f.TotalTTC > 0 ? -f.TotalTTC : f.TotalTTC) : f.TotalTTC);
        public decimal ListTotalNetAPayer => CurrentItems.Sum(f => f.IsCredit ? (f.NetAPayer > 0 ? -f.NetAPayer : f.NetAPayer) : f.NetAPayer);

        /// <summary>
        /// Any BFactureToEdit change message triggers a full new search with the current filters;
        /// the message content is not read.
        /// </summary>
        public void Receive(EntityChangedMessage<BFactureToEdit> message)
        {
            SearchCommand.Execute(null);
        }

        /// <summary>
        /// Each filter change runs a search at once, so ticking three boxes in a row sends three
        /// requests.
        /// </summary>
        partial void OnIsStateEnAttenteChanged(bool value) => SearchCommand.Execute(null);
        partial void OnIsStateEnvoyeeDeposeeChanged(bool value) => SearchCommand.Execute(null);
        partial void OnIsStatePartielChanged(bool value) => SearchCommand.Execute(null);
        partial void OnIsStateEnRetardChanged(bool value) => SearchCommand.Execute(null);
        partial void OnIsStatePayeeChanged(bool value) => SearchCommand.Execute(null);
        partial void OnIsStateAnnuleeChanged(bool value) => SearchCommand.Execute(null);

        partial void OnIsIncludeEbpHistoryChanged(bool value)
        {
            // Clearing Include also clears Only. That assignment fires OnIsOnlyEbpHistoryChanged,
            // which runs its own search before this one.
            if (!value)
                IsOnlyEbpHistory = false;
            SearchCommand.Execute(null);
        }

        partial void OnIsOnlyEbpHistoryChanged(bool value)
        {
            // Setting Only forces Include on. That assignment fires OnIsIncludeEbpHistoryChanged,
            // which searches too, so one click can start more than one search.
            if (value)
                IsIncludeEbpHistory = true;
            SearchCommand.Execute(null);
        }

        /// <summary>
        /// Date filters search on every change, including when a date is cleared back to null.
        /// </summary>
        partial void OnFiltreDateFromChanged(DateTime? value) => SearchCommand.Execute(null);
        partial void OnFiltreDateToChanged(DateTime? value) => SearchCommand.Execute(null);
        partial void OnFiltreEcheanceFromChanged(DateTime? value) => SearchCommand.Execute(null);
        partial void OnFiltreEcheanceToChanged(DateTime? value) => SearchCommand.Execute(null);
    }
}
