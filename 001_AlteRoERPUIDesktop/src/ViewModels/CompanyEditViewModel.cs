/*
 * Backs the WPF form that creates or edits a company, together with its separately stored EBP
 * configuration, its per-document-type numberings, its bank details (RIBs) and its
 * per-document-type report templates. InitializeAsync loads the company first, because every later
 * loader needs its saved Id and returns early when there is none. SelectedDocumentType drives the
 * rest of the form: changing it re-raises DisplayedNumbering, DisplayedReport and
 * DisplayedReportExists and re-evaluates the report commands. Numberings and report e-mail texts
 * each have an in-memory edit mode: an Enter command sets a flag, Save posts the change to the
 * service, and Cancel reloads from the service to drop local changes. Report templates are edited
 * in an external designer process through a temporary file.
 */
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.Core.Model.Enums;
using Accecia.Framework.Net.Core.Model.Service;
using Accecia.Framework.Net.Core.Services.PAPIs;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.WPF.Services;
using Accecia.Framework.Net.UI.WPF.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HandyControl.Data;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using static AlteRo.ERP.Shared.Enums;
using GongSolutions.Wpf.DragDrop;
using AlteRo.ERP.UI.Desktop.Extensions;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Desktop.Views;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using TextBox = System.Windows.Controls.TextBox;
using System.Text.RegularExpressions;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    internal partial class CompanyEditViewModel : ERPFormViewModelBase<BAppCompanyToEdit>, IDropTarget
    {
        /// <summary>
        /// Pairs of document type and display label. Item1 feeds the type selector, and Item2 is
        /// used as the label in the exported report file name.
        /// </summary>
        [ObservableProperty] private List<Tuple<DocumentType,string>>? documentTypes;
        private DocumentType? selectedDocumentType;
        /// <summary>
        /// Holds one entry per document type. It may also hold unsaved blank entries, because the
        /// DisplayedNumbering getter adds them.
        /// </summary>
        [ObservableProperty] private List<BAppNumberingToEdit>? numberings;
        /// <summary>
        /// EBP configuration, loaded and saved through its own service calls. SaveCoreAsync saves
        /// it only after the company is saved, because it needs the company's Id.
        /// </summary>
        [ObservableProperty] private BAppCompanyEbpConfig itemToEdit2 = new();
        [ObservableProperty] private ObservableCollection<BAppCompanyRIBToEdit>? companyRibs;

        /// <summary>
        /// Indique que le mode "Édition" est actif pour les numérotations.
        /// </summary>
        [ObservableProperty] private bool isEditingNumbering;

        private readonly IPAPICompanyService pAPICompanyService;

        /// <summary>
        /// A company counts as existing only when its Id is greater than zero. A null Id or 0 gives
        /// the "new company" title.
        /// </summary>
        public override string Title => ItemToEdit?.Id > 0 ? $"Modification de la société {ItemToEdit?.CompanyName}" : "Nouvelle société";

        public override string IconKey => "Pencil";

        public override string Subtitle
        {
            get
            {
                // While a long operation runs, such as the external report designer, the subtitle
                // shows the current Status text instead of the usual prompt.
                if (IsBusy) return Status;
                return ItemToEdit?.Id > 0 ? $"Modifiez les informations pour la société {ItemToEdit?.CompanyName}" : "Renseignez les informations de la nouvelle société";
            }
        }

        public DocumentType? SelectedDocumentType
        {
            get => selectedDocumentType;
            set
            {
                // The change check keeps the dependent notifications and command refresh from
                // firing when the same type is assigned again.
                if (selectedDocumentType != value)
                {
                    SetProperty(ref selectedDocumentType, value);
                    OnPropertyChanged(nameof(DisplayedNumbering));
                    OnPropertyChanged(nameof(DisplayedReport));
                    OnPropertyChanged(nameof(DisplayedReportExists));
                    // The report commands' CanExecute depends on the selected type and on whether
                    // a report exists for it, so they must be re-evaluated here.
                    RefreshReportCommandsState();
                }
            }
        }

        public BAppNumberingToEdit? DisplayedNumbering
        {
            get
            {
                // The getter has a side effect. When no numbering exists for the selected type, it
                // creates a blank one for that type and adds it to Numberings, so the form always
                // has an object to bind to. For a company not yet saved, AppCompanyId is null.
                if (SelectedDocumentType != null)
                {
                    Numberings ??= [];
                    var numbering = Numberings.FirstOrDefault(o => o.DocumentType == (short)SelectedDocumentType.Value);
                    if (numbering == null)
                    {
                        numbering = new BAppNumberingToEdit
                        {
                            DocumentType = (short)SelectedDocumentType.Value,
                            AppCompanyId = ItemToEdit?.Id
                        };
                        Numberings.Add(numbering);
                    }
                    return numbering;
                }
                return null;
            }
        }

        public CompanyEditViewModel(IAppLogger appLogger, IDesktopUIService uiService, AlteRo.ERP.UI.Shared.Services.IERPService service, AlteRo.ERP.UI.Shared.Services.ERPAccountStore accountStore, BAppCompanyToEdit instance, IPAPICompanyService pAPICompanyService) : base(appLogger, uiService, service, accountStore, instance)
        {
            this.pAPICompanyService = pAPICompanyService;
        }

        /// <summary>
        /// Adds this form's commands to the base refresh. It runs whenever the logo or SIRET
        /// changes, so ClearLogo and TryGetInfosEntreprise follow those fields.
        /// </summary>
        protected override void RefreshCommandsState()
        {
            base.RefreshCommandsState();
            SelectLogoCommand.NotifyCanExecuteChanged();
            ClearLogoCommand.NotifyCanExecuteChanged();
            TryGetInfosEntrepriseCommand.NotifyCanExecuteChanged();
            InsertChampFactureNumCommand.NotifyCanExecuteChanged();
            EnterEditEmailCommand.NotifyCanExecuteChanged();
            SaveEmailCommand.NotifyCanExecuteChanged();
            CancelEmailEditCommand.NotifyCanExecuteChanged();
        }

        private RelayCommand<TextBox>? insertChampFactureNumCommand;
        /// <summary>
        /// Has no CanExecute predicate, so it stays enabled. A null TextBox parameter does nothing.
        /// </summary>
        public RelayCommand<TextBox> InsertChampFactureNumCommand => insertChampFactureNumCommand ??= new RelayCommand<TextBox>(
            tbx =>
            {
                if (tbx != null)
                {
                    tbx.InsertText("[NUM_DOC]");
                }
            }
        );

        protected override void OnItemToEditPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnItemToEditPropertyChanged(e);
            // Only the logo and the SIRET feed command availability, so changes to other
            // properties skip the refresh.
            if (e.PropertyName == nameof(ItemToEdit.Logo_Data) || e.PropertyName == nameof(ItemToEdit.Siret))
                RefreshCommandsState();
        }

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            // The entity must be loaded before the numbering, report and RIB loaders, because each
            // of them reads ItemToEdit.Id and returns early when it is null.
            await LoadEntityAsync();
            // Runs synchronously. It sets SelectedDocumentType, whose DisplayedNumbering getter
            // may add a blank numbering that LoadNumberingsAsync then replaces with the loaded
            // list.
            LoadDocumentTypesAsync();
            await LoadNumberingsAsync();
            await LoadReportsAsync();
            await LoadRibsAsync();
        }

        protected override async Task<BAppCompanyToEdit?> LoadEntityCoreAsync()
        {
            // Only a saved company (Id > 0) is fetched from the service. A new one falls through
            // and keeps the instance passed to the constructor.
            var result = ItemToEdit != null && ItemToEdit.Id > 0 ? await _service.Company_GetForEditAsync(ItemToEdit.Id.Value) : null;
            if (result != null && HandleApiResult(result) && result.Data != null)
            {
                // The EBP configuration is kept in ItemToEdit2 only when data comes back.
                // Otherwise the empty default object stays.
                var resultEbp = await _service.Company_GetEbpConfigAsync(result.Data.Id!.Value);
                if (resultEbp != null && resultEbp.Data != null)
                {
                    ItemToEdit2 = resultEbp.Data;
                }

                return result.Data;
            }

            // Also reached when the fetch fails, so the form keeps its current data rather than
            // being cleared.
            return ItemToEdit;
        }
                
        protected void LoadDocumentTypesAsync()
        {
            // Picks the first type as the initial selection. Through the SelectedDocumentType
            // setter, this raises the dependent properties.
            DocumentTypes = DocumentType_GetAll();
            SelectedDocumentType = DocumentTypes?.FirstOrDefault()?.Item1;
        }

        protected async Task LoadNumberingsAsync()
        {
            if (ItemToEdit?.Id == null)
                return;

            // The search returns summaries only. Each one with an Id greater than zero is then
            // fetched one at a time for its editable form, and entries whose fetch fails are left
            // out.
            var resultSearch = await _service.Numbering_Search(new NumberingSearchRequest
            {
                CompanyId = ItemToEdit?.Id
            });
            if (resultSearch != null && HandleApiResult(resultSearch) && resultSearch.Data != null)
            {
                if (resultSearch.Data.Items != null)
                {
                    var numberings = new List<BAppNumberingToEdit>();
                    foreach (var item in resultSearch.Data.Items)
                    {
                        if (item.Id > 0)
                        {
                            var resultNumber = await _service.Numbering_GetForEdit(item.Id.Value);
                            if (resultNumber != null && HandleApiResult(resultNumber) && resultNumber.Data != null)
                            {
                                numberings.Add(resultNumber.Data);
                            }
                        }
                    }
                    // Replaces the whole list, including any blank entries the DisplayedNumbering
                    // getter added. This happens only when the search returned items.
                    Numberings = numberings;
                    OnPropertyChanged(nameof(DisplayedNumbering));
                }
            }
        }

        protected override async Task<object?> SaveCoreAsync()
        {
            if (ItemToEdit != null)
            {
                // Must be computed before saving, because the save assigns the Id that would make
                // the company look existing.
                bool isNew = !(ItemToEdit.Id > 0);
                var result = await _service.Company_EditAsync(ItemToEdit);
                if (result != null && HandleApiResult(result))
                {
                    if (result.Data != null)
                    {
                        ItemToEdit.Id = result.Data.Value;
                        // Links the EBP configuration to the company Id the server returned. For a
                        // new company, that Id did not exist before this save.
                        ItemToEdit2.CompanyId = result.Data.Value;
                        // The server made the new company's numberings; they replace the blank ones shown so far.
                        if (isNew)
                            await LoadNumberingsAsync();

                        var resultEbp = await _service.Company_SaveEbpConfigAsync(ItemToEdit2);
                        // The company's Id is returned only when the EBP configuration also saves.
                        // Otherwise the method returns null, even though the company itself was
                        // stored.
                        if (resultEbp.IsSuccess)
                        {
                            ItemToEdit2.Id = resultEbp.Data;
                            return result.Data.Value;   
                        }
                    }
                }
            }
            return null;
        }

        [RelayCommand]
        private void SelectLogo()
        {
            OpenFileDialog fileDialog = new()
            {
                Filter = "Images (*.jpg;*.png)|*.jpg;*.png",
                Title = "Sélectionner le logo de la société",
            };

            if (ItemToEdit != null)
            {
                // ShowDialog returns a nullable bool, and only an explicit true (user confirmed a
                // file) loads the file.
                if (fileDialog.ShowDialog() == true)
                {
                    // Assigning Logo_Data raises a property change, which
                    // OnItemToEditPropertyChanged turns into a command refresh.
                    ItemToEdit.Logo_Data = File.ReadAllBytes(fileDialog.FileName);
                }
            }
        }

        [RelayCommand(CanExecute = nameof(CanClearLogo))]
        private void ClearLogo()
        {
            if (ItemToEdit != null)
            {
                ItemToEdit.Logo_Data = null;
            }
        }

        private bool CanClearLogo()
        {
            // ClearLogo is enabled only while the company has a logo.
            return ItemToEdit != null && ItemToEdit.HasLogo;
        }

        public void DragOver(IDropInfo dropInfo)
        {
            // Only file drops get the Copy effect and the insert adorner. Other data leaves
            // dropInfo unchanged.
            if (dropInfo.Data is DataObject dataObject && dataObject.ContainsFileDropList())
            {
                dropInfo.Effects = DragDropEffects.Copy;
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
            }
        }

        public void Drop(IDropInfo dropInfo)
        {
            if (ItemToEdit != null)
            {
                if (dropInfo.Data is DataObject dataObject && dataObject.ContainsFileDropList())
                {
                    var files = dataObject.GetFileDropList();
                    if (files.Count > 0)
                    {
                        // Only the first dropped file is read, and the others are ignored. A path
                        // that no longer exists leaves the logo as it was.
                        var file = files[0];
                        if (file != null && File.Exists(file))
                        {
                            ItemToEdit.Logo_Data = File.ReadAllBytes(file);
                        }
                        // Runs whenever files were dropped, even if nothing was read.
                        ClearLogoCommand.NotifyCanExecuteChanged();
                    }
                }
            }
        }

        // ---------- ÉDITION NUMBERING (Enter/Save/Cancel en mémoire) ----------

        private bool CanEnterEditNumbering() => !IsEditingNumbering;

        [RelayCommand(CanExecute = nameof(CanEnterEditNumbering))]
        private void EnterEditNumbering()
        {
            // With no displayed numbering (no type selected), the flag stays false and the command
            // states are only refreshed.
            if (!IsEditingNumbering && DisplayedNumbering != null)
            {
                IsEditingNumbering = true;
            }

            // The three numbering commands are re-evaluated explicitly because their CanExecute
            // reads IsEditingNumbering.
            EnterEditNumberingCommand.NotifyCanExecuteChanged();
            SaveNumberingCommand.NotifyCanExecuteChanged();
            CancelNumberingEditCommand.NotifyCanExecuteChanged();
        }

        private bool CanSaveNumbering() => IsEditingNumbering;

        [RelayCommand(CanExecute = nameof(CanSaveNumbering))]
        private async Task SaveNumberingAsync()
        {
            if (IsEditingNumbering && DisplayedNumbering != null)
            {
                // Sends the numbering shown for the selected type. This may be a blank one created
                // by the DisplayedNumbering getter, in which case the server creates it.
                var result = await _service.Numbering_Edit(DisplayedNumbering);
                if (result != null && HandleApiResult(result))
                {
                    // Succès : on sort du mode édition global
                    if (result.Data.HasValue)
                    {
                        // The edit mode stays on if the server returns no Id, leaving the user's
                        // changes in place to retry. A new numbering keeps the Id it was given.
                        DisplayedNumbering.Id = result.Data.Value;
                        IsEditingNumbering = false;
                    }
                }
            }

            EnterEditNumberingCommand.NotifyCanExecuteChanged();
            SaveNumberingCommand.NotifyCanExecuteChanged();
            CancelNumberingEditCommand.NotifyCanExecuteChanged();
        }

        private bool CanCancelNumberingEdit() => IsEditingNumbering;

        [RelayCommand(CanExecute = nameof(CanCancelNumberingEdit))]
        private async Task CancelNumberingEdit()
        {
            if (IsEditingNumbering)
            {
                // Recharge pour annuler les modifications locales faites depuis Enter
                if (DisplayedNumbering != null && DisplayedNumbering.Id.HasValue)
                {
                    var result = await _service.Numbering_GetForEdit(DisplayedNumbering.Id.Value);
                    if (result != null && HandleApiResult(result) && result.Data != null && Numberings != null)
                    {
                        // The reloaded copy replaces the entry with the same Id. It is appended at
                        // the end, which is harmless because DisplayedNumbering looks entries up
                        // by DocumentType, not by position.
                        var numbering = Numberings.FirstOrDefault(o => o.Id == result.Data.Id);
                        if (numbering != null)
                            Numberings.Remove(numbering);
                        
                        Numberings.Add(result.Data);
                        // The list is changed in place rather than reassigned, so the bound
                        // numbering must be re-raised explicitly.
                        OnPropertyChanged(nameof(DisplayedNumbering));
                    }
                }

                // Edit mode ends even when the reload fails.
                IsEditingNumbering = false;
            }

            EnterEditNumberingCommand.NotifyCanExecuteChanged();
            SaveNumberingCommand.NotifyCanExecuteChanged();
            CancelNumberingEditCommand.NotifyCanExecuteChanged();
        }

        private RelayCommand<TextBox>? insertChampNumAutoCommand;
        public RelayCommand<TextBox> InsertChampNumAutoCommand => insertChampNumAutoCommand ??= new RelayCommand<TextBox>(
            tbx => { InsertText(tbx, "[N3]"); },
            CanInsertChampNumAuto
        );

        private bool CanInsertChampNumAuto(TextBox? textBox)
        {
            // Once the text contains any token from [N3] to [N9], the command is disabled. For
            // example, "FA-[A4]-[N5]" matches, so a second number token cannot be inserted.
            return textBox != null && !NumbersFromThreeToNineRegex().IsMatch(textBox.Text);
        }

        /// <summary>
        /// Matches a literal bracketed N followed by a single digit from 3 to 9.
        /// </summary>
        [GeneratedRegex(@"\[N[3-9]\]")]
        private static partial Regex NumbersFromThreeToNineRegex();

        private RelayCommand<TextBox>? insertChampAnnee2Command;
        public RelayCommand<TextBox> InsertChampAnnee2Command => insertChampAnnee2Command ??= new RelayCommand<TextBox>(
            tbx => { InsertText(tbx, "[A2]"); },
            CanInsertChampAnnee2
        );

        private bool CanInsertChampAnnee2(TextBox? textBox)
        {
            return textBox != null;
        }

        private RelayCommand<TextBox>? insertChampAnnee4Command;
        public RelayCommand<TextBox> InsertChampAnnee4Command => insertChampAnnee4Command ??= new RelayCommand<TextBox>(
            tbx => { InsertText(tbx, "[A4]"); },
            CanInsertChampAnnee4
        );

        private bool CanInsertChampAnnee4(TextBox? textBox)
        {
            return textBox != null;
        }

        private RelayCommand<TextBox>? insertChampMoisCommand;
        public RelayCommand<TextBox> InsertChampMoisCommand => insertChampMoisCommand ??= new RelayCommand<TextBox>(
            tbx => { InsertText(tbx, "[M2]"); },
            CanInsertChampMois
        );

        private bool CanInsertChampMois(TextBox? textBox)
        {
            return textBox != null;
        }

        /// <summary>
        /// After inserting, the four token commands are re-evaluated, so InsertChampNumAuto
        /// disables itself as soon as a number token is present.
        /// </summary>
        private void InsertText(TextBox? textBox, string textToInsert)
        {
            textBox?.InsertText(textToInsert);
            NotifyActionsCanExecuteChanged();
        }

        private RelayCommand? _numFormatTextChangedCommand;
        /// <summary>
        /// Lets the view report typing in the format text box. Its only effect is to re-evaluate
        /// the token commands, so hand-typed tokens also disable InsertChampNumAuto.
        /// </summary>
        public RelayCommand NumFormatTextChangedCommand => _numFormatTextChangedCommand ??= new RelayCommand(
            NotifyActionsCanExecuteChanged, CanNotifyActions);

        private bool CanNotifyActions()
        {
            return true;
        }

        private void NotifyActionsCanExecuteChanged()
        {
            InsertChampAnnee4Command?.NotifyCanExecuteChanged();
            InsertChampAnnee2Command?.NotifyCanExecuteChanged();
            InsertChampMoisCommand?.NotifyCanExecuteChanged();
            InsertChampNumAutoCommand?.NotifyCanExecuteChanged();
        }

        [ObservableProperty] private BAppCompanyRIBToEdit? selectedRib;

        // -------------------------------------------------------------------------
        // PAPI / Siret
        // -------------------------------------------------------------------------

        private bool CanGetInfosEntreprise()
        {
            // Requires a non-blank SIRET. This is re-checked on every SIRET change through
            // OnItemToEditPropertyChanged.
            return ItemToEdit != null
                   && !string.IsNullOrWhiteSpace(ItemToEdit.Siret);
        }

        [RelayCommand(CanExecute = nameof(CanGetInfosEntreprise))]
        private async Task TryGetInfosEntrepriseAsync()
        {
            if (ItemToEdit != null && !string.IsNullOrWhiteSpace(ItemToEdit.Siret))
            {
                // The result is mapped onto the company being edited only when found. A null
                // result leaves the form untouched.
                var compagnyInfos = await pAPICompanyService.GetBySiretAsync(ItemToEdit.Siret);
                if (compagnyInfos != null)
                {
                    BAppCompanyToEdit.MapPapiToEntity(compagnyInfos, ItemToEdit);
                }
            }
        }

        protected async Task LoadRibsAsync()
        {
            if (ItemToEdit?.Id == null)
                return;

            // Needs a saved company. The result list is mapped and then wrapped in a new
            // collection that replaces the bound one.
            var result = await _service.Rib_SearchAsync(ItemToEdit.Id.Value);
            if (HandleApiResult(result) && result.Data != null)
            {
                var ribs = _service.TryMapRibsList(result.Data);
                CompanyRibs = new ObservableCollection<BAppCompanyRIBToEdit>(ribs);
            }
        }

        [RelayCommand]
        private async Task DeleteRibAsync(BAppCompanyRIBToEdit rib)
        {
            // A RIB without an Id was never saved, so there is nothing to delete on the server.
            if (rib.Id == null)
                return;

            // The delete is sent only after the user confirms, and the list is reloaded only when
            // the service reports success.
            if (await UI.ConfirmAsync<ValidationDialogView>($"Supprimer le RIB '{rib.Name}' ?"))
            {
                var result = await _service.Rib_DeleteAsync(rib.Id.Value);
                if (HandleApiResult(result))
                {
                    await LoadRibsAsync();
                }
            }
        }

        /// <summary>
        /// Commande pour ouvrir le dialogue d'ajout d'un nouveau RIB
        /// </summary>
        [RelayCommand]
        private void AddRib()
        {
            // RIBs belong to a saved company, so the command does nothing until the company has an
            // Id.
            if (ItemToEdit?.Id == null)
                return;

            // Créer un nouveau RIB vide lié à l'entreprise actuelle
            var newRib = new BAppCompanyRIBToEdit
            {
                AppCompanyId = ItemToEdit.Id.Value
            };

            // Ouvrir le dialogue d'édition (même fenêtre que RibEdit.xaml)
            var viewModel = ActivatorUtilities.CreateInstance<RibEditViewModel>(App.CurrentApp.Services, newRib);
            // The list is reloaded only through the onSuccess callback, that is, when the dialog
            // reports a successful save.
            UI.OpenWindow<RibEditView>(viewModel, initSize: false, onSuccess: async () =>
            {
                // Recharger la liste des RIBs après ajout réussi
                await LoadRibsAsync();
            });
        }

        /// <summary>
        /// Commande pour ouvrir le dialogue d'édition d'un RIB existant
        /// </summary>
        [RelayCommand]
        private void EditRib(BAppCompanyRIBToEdit rib)
        {
            // The existing RIB object is handed to the dialog as is, and the list is reloaded
            // afterwards on success.
            var viewModel = ActivatorUtilities.CreateInstance<RibEditViewModel>(App.CurrentApp.Services, rib);
            UI.OpenWindow<RibEditView>(viewModel, initSize: false, onSuccess: async () =>
            {
                // Recharger la liste des RIBs après modifications
                await LoadRibsAsync();
            });
        }

        // -------------------------------------------------------------------------
        // Rapports DevExpress .repx (Company_Reports)
        // -------------------------------------------------------------------------

        /// <summary>
        /// Liste des rapports personnalisés de la société. Chargée dans InitializeAsync.
        /// </summary>
        [ObservableProperty] private List<BAppCompanyReportToEdit> reports = [];

        /// <summary>
        /// Generated hook that runs when Reports is assigned a new list. It does not run for
        /// in-place changes such as the ones made by CancelEmailEdit.
        /// </summary>
        partial void OnReportsChanged(List<BAppCompanyReportToEdit> value)
        {
            OnPropertyChanged(nameof(DisplayedReport));
            OnPropertyChanged(nameof(DisplayedReportExists));
        }

        /// <summary>
        /// Rapport correspondant au type de document sélectionné dans la liste déroulante.
        /// </summary>
        public BAppCompanyReportToEdit? DisplayedReport
        {
            get
            {
                if (SelectedDocumentType == null)
                    return null;

                // Matches by type only, so the first report with the selected type's numeric value
                // is shown.
                return Reports.FirstOrDefault(r => r.ReportType == (short)SelectedDocumentType.Value);
            }
        }

        /// <summary>
        /// Indique si un rapport existe pour le type de document courant.
        /// </summary>
        public bool DisplayedReportExists => DisplayedReport != null;

        /// <summary>
        /// Charge la liste des rapports de la société courante.
        /// </summary>
        protected async Task LoadReportsAsync()
        {
            if (ItemToEdit?.Id == null)
                return;

            // Like the other loaders, this one returns early while the company has no Id.
            var result = await _service.CompanyReports_SearchAsync(new CompanyReportSearchRequest
            {
                CompanyId = ItemToEdit.Id.Value
            });

            // A failed search yields an empty list, so reports from an earlier load never stay on
            // display.
            Reports = result.IsSuccess && result.Data != null
                ? result.Data
                : [];

            OnPropertyChanged(nameof(DisplayedReport));
            OnPropertyChanged(nameof(DisplayedReportExists));
            RefreshReportCommandsState();
        }

        /// <summary>
        /// Includes the e-mail commands because their CanExecute depends on DisplayedReport and
        /// DisplayedReportExists.
        /// </summary>
        private void RefreshReportCommandsState()
        {
            EditReportInDesignerCommand.NotifyCanExecuteChanged();
            ImportReportCommand.NotifyCanExecuteChanged();
            ExportReportCommand.NotifyCanExecuteChanged();
            DeleteReportCommand.NotifyCanExecuteChanged();
            EnterEditEmailCommand.NotifyCanExecuteChanged();
            SaveEmailCommand.NotifyCanExecuteChanged();
        }

        private bool CanEditReportInDesigner()
        {
            // Disabled while IsBusy is set, which covers the whole time the external designer is
            // open.
            return ItemToEdit?.Id > 0 && SelectedDocumentType != null && !IsBusy;
        }

        [RelayCommand(CanExecute = nameof(CanEditReportInDesigner))]
        private async Task EditReportInDesignerAsync()
        {
            if (ItemToEdit?.Id == null || SelectedDocumentType == null)
                return;

            // Without the designer executable the user gets an info message and nothing else
            // happens.
            var exePath = FindDesignerExePath();
            if (exePath == null)
            {
                NotifyInfo("Le designer de rapport (Desktop.ReportDesigner.exe) est introuvable.", MessageToken);
                return;
            }

            // A new GUID per call gives each designer session its own temporary file.
            var tempPath = Path.Combine(Path.GetTempPath(), $"altero_report_{Guid.NewGuid()}.repx");
            DateTime? baseline = null;
            BAppCompanyReportToEdit? reportRecord = null;

            // For an existing report, the stored bytes are written to the temporary file, and its
            // write time is recorded as the baseline used to detect a save.
            if (DisplayedReportExists)
            {
                var result = await _service.CompanyReport_GetForEditAsync(ItemToEdit.Id.Value, (short)SelectedDocumentType.Value);
                if (result.IsSuccess && result.Data != null)
                {
                    reportRecord = result.Data;
                    if (reportRecord.Report_Data != null)
                    {
                        await File.WriteAllBytesAsync(tempPath, reportRecord.Report_Data);
                        baseline = File.GetLastWriteTimeUtc(tempPath);
                    }
                }
            }

            // The busy state is set before the designer starts, which disables the report commands
            // until the finally block clears it.
            IsBusy = true;
            Status = "Le designer de rapports est ouvert...";
            RefreshReportCommandsState();
            try
            {
                using var process = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = exePath,
                        Arguments = $"\"{tempPath}\" {(short)SelectedDocumentType.Value}",
                        UseShellExecute = true,
                    },
                    EnableRaisingEvents = true,
                };
                // Exited is raised only because EnableRaisingEvents is true. The completion source
                // turns it into an awaitable task, so the UI thread is not blocked while the
                // designer runs.
                var processCompletion = new TaskCompletionSource<bool>();
                process.Exited += (_, _) => processCompletion.TrySetResult(true);
                process.Start();
                await processCompletion.Task;

                // Only a changed file is saved. For example, with a baseline of 10:00 and a write
                // time of 10:05 after exit, the file is uploaded, and an unchanged 10:00 skips it.
                // With no baseline (new report), any file that exists after exit is uploaded.
                if (File.Exists(tempPath) && (baseline == null || File.GetLastWriteTimeUtc(tempPath) > baseline.Value))
                {
                    var data = await File.ReadAllBytesAsync(tempPath);
                    // The record fetched before the designer opened keeps its Id. When there was
                    // none, a new active record for this company and type is created.
                    reportRecord ??= new BAppCompanyReportToEdit
                    {
                        AppCompanyId = ItemToEdit.Id.Value,
                        ReportType = (short)SelectedDocumentType.Value,
                        IsActive = true,
                    };
                    reportRecord.Report_Data = data;
                    // The e-mail subject and body come from the displayed report, so unsaved
                    // e-mail edits in the form go out with the template.
                    if (DisplayedReport != null)
                    {
                        reportRecord.EmailSubject = DisplayedReport.EmailSubject;
                        reportRecord.EmailBody = DisplayedReport.EmailBody;
                    }

                    var resultEdit = await _service.CompanyReport_EditAsync(reportRecord);
                    if (HandleApiResult(resultEdit))
                    {
                        await LoadReportsAsync();
                    }
                }
            }
            finally
            {
                IsBusy = false;
                Status = null;
                // Deleting the temporary file may fail if the designer still holds it, and that
                // failure is swallowed.
                if (File.Exists(tempPath))
                {
                    try { File.Delete(tempPath); } catch { /* fichier verrouillé par le designer — sera nettoyé plus tard par le système */ }
                }
                RefreshReportCommandsState();
            }
        }

        private bool CanImportReport()
        {
            return ItemToEdit?.Id > 0 && SelectedDocumentType != null && !IsBusy;
        }

        [RelayCommand(CanExecute = nameof(CanImportReport))]
        private async Task ImportReportAsync()
        {
            if (ItemToEdit?.Id == null || SelectedDocumentType == null)
                return;

            var fileDlg = new OpenFileDialog
            {
                Filter = "Rapports DevExpress (*.repx)|*.repx",
                Title = "Importer un modèle de rapport",
            };
            if (fileDlg.ShowDialog() != true)
                return;

            var fileBytes = await File.ReadAllBytesAsync(fileDlg.FileName);

            BAppCompanyReportToEdit? reportRecord = null;
            // The existing record is fetched so that the import updates it rather than adding a
            // second report for the same type. A failed fetch falls back to a new active record.
            var resultExisting = await _service.CompanyReport_GetForEditAsync(ItemToEdit.Id.Value, (short)SelectedDocumentType.Value);
            if (resultExisting.IsSuccess && resultExisting.Data != null)
            {
                reportRecord = resultExisting.Data;
            }
            else
            {
                reportRecord = new BAppCompanyReportToEdit
                {
                    AppCompanyId = ItemToEdit.Id.Value,
                    ReportType = (short)SelectedDocumentType.Value,
                    IsActive = true,
                };
            }

            reportRecord.Report_Data = fileBytes;
            if (DisplayedReport != null)
            {
                reportRecord.EmailSubject = DisplayedReport.EmailSubject;
                reportRecord.EmailBody = DisplayedReport.EmailBody;
            }

            var resultEditReport = await _service.CompanyReport_EditAsync(reportRecord);
            if (HandleApiResult(resultEditReport))
            {
                await LoadReportsAsync();
            }
        }

        private bool CanExportReport()
        {
            return ItemToEdit?.Id > 0 && SelectedDocumentType != null && DisplayedReportExists && !IsBusy;
        }

        [RelayCommand(CanExecute = nameof(CanExportReport))]
        private async Task ExportReportAsync()
        {
            if (ItemToEdit?.Id == null || SelectedDocumentType == null)
                return;

            var result = await _service.CompanyReport_GetForEditAsync(ItemToEdit.Id.Value, (short)SelectedDocumentType.Value);
            // A failed call or a report without bytes is passed to HandleApiResult for feedback,
            // and no file dialog is shown.
            if (!result.IsSuccess || result.Data?.Report_Data == null)
            {
                HandleApiResult(result);
                return;
            }

            // The label comes from the DocumentTypes tuple for the selected type, falling back to
            // the enum's name. The suggested file name is "rapport_" plus that label plus ".repx".
            var documentTypeLabel = DocumentTypes?.FirstOrDefault(t => t.Item1 == SelectedDocumentType)?.Item2 ?? SelectedDocumentType.ToString();
            var fileDlg = new SaveFileDialog
            {
                Filter = "Rapports DevExpress (*.repx)|*.repx",
                FileName = $"rapport_{documentTypeLabel}.repx",
                Title = "Exporter le modèle de rapport",
            };
            var dialogResult = fileDlg.ShowDialog();
            if (dialogResult == true)
            {
                await File.WriteAllBytesAsync(fileDlg.FileName, result.Data.Report_Data);
            }
        }

        private bool CanDeleteReport()
        {
            return ItemToEdit?.Id > 0 && SelectedDocumentType != null && DisplayedReportExists && !IsBusy;
        }

        [RelayCommand(CanExecute = nameof(CanDeleteReport))]
        private async Task DeleteReportAsync()
        {
            if (ItemToEdit?.Id == null || SelectedDocumentType == null)
                return;

            // The report is identified by company Id and document type, not by a report Id.
            var result = await _service.CompanyReport_DeleteAsync(ItemToEdit.Id.Value, (short)SelectedDocumentType.Value);
            if (HandleApiResult(result))
            {
                await LoadReportsAsync();
            }
        }

        private static string? FindDesignerExePath()
        {
            // Looks in three places in order: a ReportDesigner subfolder of the application
            // folder, then the application folder itself, then a path four levels above it into
            // the designer project's build output. It returns null when none exists.
            var exeName = "Desktop.ReportDesigner.exe";

            var candidate = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReportDesigner", exeName);
            if (File.Exists(candidate))
                return candidate;

            candidate = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exeName);
            if (File.Exists(candidate))
                return candidate;

            var dev = Path.GetFullPath(Path.Combine(
                AppDomain.CurrentDomain.BaseDirectory,
                @"..\..\..\..\Desktop.ReportDesigner\bin\Debug\net8.0-windows\Desktop.ReportDesigner.exe"));
            if (File.Exists(dev))
                return dev;

            return null;
        }

        // -------------------------------------------------------------------------
        // Édition globale de l'Email du rapport (En-tête EBP)
        // -------------------------------------------------------------------------

        [ObservableProperty] private bool isEditingEmail;

        /// <summary>
        /// E-mail editing is offered only when a report exists for the selected type.
        /// </summary>
        private bool CanEnterEditEmail() => !IsEditingEmail && DisplayedReportExists;

        [RelayCommand(CanExecute = nameof(CanEnterEditEmail))]
        private void EnterEditEmail()
        {
            IsEditingEmail = true;
            // The e-mail commands are part of RefreshCommandsState, so their availability follows
            // the new flag.
            RefreshCommandsState();
        }

        private bool CanSaveEmail() => IsEditingEmail && DisplayedReport != null;

        [RelayCommand(CanExecute = nameof(CanSaveEmail))]
        private async Task SaveEmailAsync()
        {
            if (DisplayedReport != null)
            {
                // On recharge depuis la BdD pour conserver les octets .repx non affichés ici
                var result = await _service.CompanyReport_GetForEditAsync(DisplayedReport.AppCompanyId, DisplayedReport.ReportType);
                if (result.IsSuccess && result.Data != null)
                {
                    var reportToSave = result.Data;
                    reportToSave.EmailSubject = DisplayedReport.EmailSubject;
                    reportToSave.EmailBody = DisplayedReport.EmailBody;

                    var resultEdit = await _service.CompanyReport_EditAsync(reportToSave);
                    // The flag is cleared only when the save succeeds. On failure, edit mode stays
                    // on with the user's text.
                    if (HandleApiResult(resultEdit))
                    {
                        IsEditingEmail = false;
                        RefreshCommandsState();
                        await LoadReportsAsync();
                    }
                }
            }
        }

        private bool CanCancelEmailEdit() => IsEditingEmail;

        [RelayCommand(CanExecute = nameof(CanCancelEmailEdit))]
        private async Task CancelEmailEdit()
        {
            if (DisplayedReport != null)
            {
                // On recharge depuis la BdD pour annuler les modifications locales
                var result = await _service.CompanyReport_GetForEditAsync(DisplayedReport.AppCompanyId, DisplayedReport.ReportType);
                if (result.IsSuccess && result.Data != null)
                {
                    // The reloaded report replaces the local one at the same position. Because the
                    // list itself is not reassigned, OnReportsChanged does not run, and the
                    // notifications below are raised by hand.
                    var idx = Reports.FindIndex(r => r.ReportType == result.Data.ReportType);
                    if (idx >= 0)
                    {
                        Reports[idx] = result.Data;
                        OnPropertyChanged(nameof(Reports));
                        OnPropertyChanged(nameof(DisplayedReport));
                    }
                }
            }
            // Edit mode ends even when the reload fails or no report is displayed, and in that
            // case local changes stay in the object.
            IsEditingEmail = false;
            RefreshCommandsState();
        }
    }
}
