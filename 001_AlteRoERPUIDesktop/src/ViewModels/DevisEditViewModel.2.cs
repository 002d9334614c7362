using Accecia.Framework.Net.UI.Core;
using Accecia.Framework.Net.UI.Core.Messages;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.WPF.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using HandyControl.Tools;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Desktop.Views;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    internal partial class DevisEditViewModel : ERPFormViewModelBase<BDevisToEdit>
    {
        private void RecalculateTotals()
        {
            if (ItemToEdit == null) return;

            // Level texts are refreshed before the inclusion flags are recomputed.
            this.RefreshLevelsTexts();

            RefreshHierarchyAndInclusions();

            // These totals use IsIncludedInTotal, so the hierarchy pass must run first. The option
            // and without-options totals below use only IsOptional, ignore selection and zone
            // membership, and do not depend on that pass.
            ItemToEdit.TotalHT = Lignes.Where(l => l.IsIncludedInTotal).Sum(l => l.MontantHT);
            ItemToEdit.TotalTVA = Lignes.Where(l => l.IsIncludedInTotal).Sum(l => l.MontantTVA);
            ItemToEdit.TotalTTC = Lignes.Where(l => l.IsIncludedInTotal).Sum(l => l.MontantTTC);

            ItemToEdit.TotalHT_Options = Lignes.Where(l => l.IsOptional).Sum(l => l.MontantHT);
            ItemToEdit.TotalTVA_Options = Lignes.Where(l => l.IsOptional).Sum(l => l.MontantTVA);
            ItemToEdit.TotalTTC_Options = Lignes.Where(l => l.IsOptional).Sum(l => l.MontantTTC);

            ItemToEdit.TotalHT_SansOptions = Lignes.Where(l => !l.IsOptional).Sum(l => l.MontantHT);
            ItemToEdit.TotalTVA_SansOptions = Lignes.Where(l => !l.IsOptional).Sum(l => l.MontantTVA);
            ItemToEdit.TotalTTC_SansOptions = Lignes.Where(l => !l.IsOptional).Sum(l => l.MontantTTC);

            UpdateTableTva();
        }

        private void RefreshHierarchyAndInclusions()
        {
            bool isCurrentlyInOption = false;
            bool currentOptionChecked = true;
            int currentOptionLevel = -1;

            // Single forward pass over the flat list in display order: an optional line opens a
            // zone covering every following line with a deeper LineLevel. Line order and levels
            // must be final before this runs. Example: option at level 1, then lines at levels 2,
            // 2, 1: the two level-2 lines are in its zone and the second level-1 line ends it.
            foreach (var ligne in this.Lignes)
            {
                // FIN DE LA SECTION D'OPTION : Si le niveau actuel est inférieur ou égal au début de l'option, 
                // on sort définitivement de cette option et on réinitialise le cadenas.
                if (ligne.LineLevel <= currentOptionLevel)
                {
                    isCurrentlyInOption = false;
                    currentOptionChecked = true;
                    currentOptionLevel = -1;
                }

                // Set before the optional check below, so the optional line that opens a zone is
                // itself not marked as inside one.
                ligne.IsIncludedInOption = isCurrentlyInOption;

                // LOGIQUE ENFANTS D'OPTION : Verrou de sécurité absolu au niveau du modèle
                if (isCurrentlyInOption && !currentOptionChecked)
                {
                    ligne.IsIncludedInTotal = false;
                }
                else
                {
                    // Une ligne standard est en total. Une option respecte son IsOptionalSelected.
                    ligne.IsIncludedInTotal = !ligne.IsOptional || ligne.IsOptionalSelected;
                }

                // Zones do not nest: an optional line inside a zone replaces the current zone with
                // its own level and selection, so a deeper selected option under an unselected one
                // puts its children back in the total.
                if (ligne.IsOptional)
                {
                    isCurrentlyInOption = true;
                    currentOptionChecked = ligne.IsOptionalSelected;
                    currentOptionLevel = ligne.LineLevel;
                }
            }
        }

        private void UpdateTableTva()
        {
            // The summary is rebuilt from scratch on every recalculation, never patched.
            TableTva.Clear();
            // Only priced lines that count in the total feed the VAT summary. Titles, comments and
            // zero-amount lines create no rate group.
            var utilesPourTva = Lignes
                .Where(l => l.IsIncludedInTotal && !l.IsTitle && !l.IsComment && l.MontantHT != 0);

            // A missing rate is grouped as 0, so lines without a rate share one bucket with
            // explicit 0 % lines. Groups come out in ascending rate order, for example 0, 0.055,
            // 0.2.
            foreach (var group in utilesPourTva.GroupBy(l => l.TauxTva ?? 0).OrderBy(g => g.Key))
            {
                TableTva.Add(new BDevisTvaRecapToEdit
                {
                    Taux = group.Key,
                    BaseHT = group.Sum(l => l.MontantHT),
                    MontantTva = group.Sum(l => l.MontantTVA)
                });
            }
        }

        private void UpdateSelectedEntityName() => SelectedEntityContractantName = ItemToEdit?.SelectedEntity_Contractant?.Name;

        protected override async Task<object?> SaveCoreAsync()
        {
            if (ItemToEdit == null) return null;

            // The edited collections are copied onto the model before sending, because the service
            // receives only ItemToEdit.
            ItemToEdit.Lignes = [.. Lignes];
            ItemToEdit.TableTva = [.. TableTva];
            ItemToEdit.Attachments = [.. Attachments];

            var apiResult = await _service.Devis_EditAsync(ItemToEdit);
            // Anything other than a handled result carrying an id returns null. Callers such as
            // GenerateAsync treat null as failure.
            if (apiResult != null && HandleApiResult(apiResult))
            {
                if (apiResult.Data.HasValue)
                {
                    ItemToEdit.Id = apiResult.Data.Value;
                    // Once saved, the item stops being a duplicate and drops its source document
                    // link, so a later save updates this record instead of creating another one.
                    _isDuplicate = false;
                    if (ItemToEdit.SourceSaleDocumentId.HasValue) ItemToEdit.SourceSaleDocumentId = null;
                    WeakReferenceMessenger.Default.Send(new EntityChangedMessage<BDevisToEdit>(ItemToEdit));
                    return apiResult.Data.Value;
                }
            }

            return null;
        }

        protected override void RefreshCommandsState()
        {
            base.RefreshCommandsState();
            AddLigneCommand.NotifyCanExecuteChanged();
            DeleteLigneCommand.NotifyCanExecuteChanged();
            TransformToTitleLineCommand.NotifyCanExecuteChanged();
            GenerateCommand.NotifyCanExecuteChanged();
            PrintPreviewCommand.NotifyCanExecuteChanged();
            SelectEntityContractantCommand.NotifyCanExecuteChanged();
            CreateEntityContractantCommand.NotifyCanExecuteChanged();
            SelectAddressContractantCommand.NotifyCanExecuteChanged();

            SelectEntityFactureCommand.NotifyCanExecuteChanged();
            CreateEntityFactureCommand.NotifyCanExecuteChanged();
            SelectAddressFactureCommand.NotifyCanExecuteChanged();

            SelectEntityLivraisonCommand.NotifyCanExecuteChanged();
            CreateEntityLivraisonCommand.NotifyCanExecuteChanged();
            SelectAddressLivraisonCommand.NotifyCanExecuteChanged();
        }

        [RelayCommand]
        private async Task PrintPreviewAsync()
        {
            if (ItemToEdit == null) return;
            IsBusy = true;
            try
            {
                // The preview is built from the current unsaved lines, so they are copied as in
                // SaveCoreAsync. Nothing is persisted here.
                ItemToEdit.Lignes = [.. Lignes];
                ItemToEdit.TableTva = [.. TableTva];
                ItemToEdit.Attachments = [.. Attachments];

                var apiResult = await _service.Devis_PrintPreviewAsync(ItemToEdit);
                if (apiResult?.Data?.ReportData != null)
                    _service.OpenByteArrayAsPdf((ItemToEdit.NumeroDevis ?? "Devis") + "_Preview.pdf", apiResult.Data.ReportData);
            }
            finally { IsBusy = false; }
        }

        private bool CanGenerate() => ItemToEdit != null && !IsReadOnly;

        [RelayCommand(CanExecute = nameof(CanGenerate))]
        private async Task GenerateAsync(bool openEmail = false)
        {
            if (ItemToEdit == null) return;

            bool confirm = await UI.ConfirmAsync<ValidationDialogView>("Générer le devis définitif ?\nCela attribuera un numéro final et verrouillera le document.", vm =>
            {
                vm.IconValidationKey = "ProgressQuestion";
                vm.LabelForValidation = "Générer !";
            });

            if (!confirm) return;

            IsBusy = true;
            try
            {
                // Generation always saves first and stops if the save fails, so the server numbers
                // the quote from the latest edits.
                var success = await SaveCoreAsync();
                if (success != null)
                {
                    var apiResult = await _service.Devis_GenerateAsync(ItemToEdit);
                    if (apiResult?.IsSuccess == true && apiResult.Data != null)
                    {
                        NotifySuccess("Devis généré avec succès.");

                        // The generate call returns the id and final number. The entity is then
                        // reloaded to pick up the locked state.
                        ItemToEdit.Id = apiResult.Data.SavedItemId;
                        ItemToEdit.NumeroDevis = apiResult.Data.NewDevisNumber;

                        WeakReferenceMessenger.Default.Send(new EntityChangedMessage<BDevisToEdit>(ItemToEdit));

                        if (openEmail)
                        {
                            await PrepareDevisEmailAsync(apiResult.Data);
                        }

                        await LoadEntityCommand.ExecuteAsync(null);
                    }
                }
            }
            finally { IsBusy = false; }
        }

        private bool CanAddLigne() => ItemToEdit != null && !IsReadOnly;

        [RelayCommand(CanExecute = nameof(CanAddLigne))]
        private async Task AddLigneAsync()
        {
            // New lines start at quantity 1 and a fixed 0.2 VAT rate, whatever the article
            // carries.
            int prochainQte = 1;
            var vm = ActivatorUtilities.CreateInstance<ArticleSelectViewModel>(App.CurrentApp.Services);
            var selectedArticle = await UI.ShowDialogAsync<ArticleSelectView, ArticleToList>(vm);
            if (selectedArticle != null)
            {
                var newLigne = new BDevisLigneToEdit
                {
                    ArticleId = selectedArticle.Id,
                    DevisId = ItemToEdit?.Id,
                    LineIndex = Lignes.Count + 1,
                    DescomClear = selectedArticle.DescomClear ?? selectedArticle.Caption,
                    Quantite = prochainQte,
                    Unite = selectedArticle.UnitId ?? "",
                    PrixUnitaireHT = selectedArticle.SalePriceHt ?? 0,
                    TauxTva = 0.2m
                };

                // Each line is subscribed so its edits trigger recalculation. DeleteLigne
                // unsubscribes so a removed line no longer drives the totals.
                newLigne.PropertyChanged += OnLignePropertyChanged;

                // New lines go right after the selection, or at the end when nothing is selected.
                if (SelectedLigne != null)
                {
                    int index = Lignes.IndexOf(SelectedLigne);
                    Lignes.Insert(index + 1, newLigne);
                }
                else Lignes.Add(newLigne);

                SelectedLigne = newLigne;
            }
        }

        private bool CanDeleteLigne() => SelectedLigne != null && !IsReadOnly;

        [RelayCommand(CanExecute = nameof(CanDeleteLigne))]
        private void DeleteLigne()
        {
            if (SelectedLigne != null)
            {
                SelectedLigne.PropertyChanged -= OnLignePropertyChanged;
                Lignes.Remove(SelectedLigne);
            }
        }

        [RelayCommand(CanExecute = nameof(CanAddLigne))]
        private void AddTitleLine()
        {
            var sectionTitle = new BDevisLigneToEdit
            {
                DevisId = ItemToEdit?.Id,
                LineIndex = Lignes.Count + 1,
                DescomClear = "Nouveau Titre de Section",
                Descom = "Nouveau Titre de Section",
                Quantite = null,
                PrixUnitaireHT = null,
                Unite = "",
                TauxTva = null,
                LineLevel = SelectedLigne?.LineLevel ?? 0,
                IsTitle = true // FORCE le caractère Titre
            };

            sectionTitle.PropertyChanged += OnLignePropertyChanged;
            if (SelectedLigne != null)
            {
                int index = Lignes.IndexOf(SelectedLigne);
                Lignes.Insert(index + 1, sectionTitle);
            }
            else Lignes.Add(sectionTitle);

            SelectedLigne = sectionTitle;
        }

        private bool CanTransformToTitleLine() => SelectedLigne != null && !IsReadOnly;

        [RelayCommand(CanExecute = nameof(CanTransformToTitleLine))]
        private void TransformToTitleLine()
        {
            if (SelectedLigne != null)
            {
                // On nettoie les données chiffrées de la ligne sélectionnée
                SelectedLigne.Quantite = null;
                SelectedLigne.PrixUnitaireHT = null;
                SelectedLigne.Unite = "";
                SelectedLigne.TauxTva = null;
                SelectedLigne.TauxRemise = null;
                SelectedLigne.RemiseMontant = null;
                // On active le caractère Titre
                SelectedLigne.IsTitle = true;

                RecalculateTotals();
            }
        }

        /// <summary>
        /// LineLevel is kept within 0 to 5. The guard inside the method repeats the check in case
        /// the command runs while the state is stale.
        /// </summary>
        private bool CanPromoteLine() => SelectedLigne != null && !IsReadOnly && SelectedLigne.LineLevel > 0;
        [RelayCommand(CanExecute = nameof(CanPromoteLine))]
        private void PromoteLine()
        {
            if (SelectedLigne != null && SelectedLigne.LineLevel > 0)
            {
                SelectedLigne.LineLevel--;
                // A level change can open or close option zones, so inclusions and totals must be
                // recomputed.
                RecalculateTotals(); // Recalcule la hiérarchie
                // The level just changed, so promote and demote availability must be re-evaluated.
                NotifyHierarchyCommandsState();
            }
        }

        private bool CanDemoteLine() => SelectedLigne != null && !IsReadOnly && SelectedLigne.LineLevel < 5;
        [RelayCommand(CanExecute = nameof(CanDemoteLine))]
        private void DemoteLine()
        {
            if (SelectedLigne != null && SelectedLigne.LineLevel < 5)
            {
                SelectedLigne.LineLevel++;
                RecalculateTotals();
                NotifyHierarchyCommandsState();
            }
        }

        private bool CanToggleSubTotal() => SelectedLigne != null && !IsReadOnly;
        [RelayCommand(CanExecute = nameof(CanToggleSubTotal))]
        private void ToggleSubTotal()
        {
            if (SelectedLigne != null)
            {
                SelectedLigne.HasSubTotal = !SelectedLigne.HasSubTotal;
                RecalculateTotals();
            }
        }

        private void NotifyHierarchyCommandsState()
        {
            PromoteLineCommand.NotifyCanExecuteChanged();
            DemoteLineCommand.NotifyCanExecuteChanged();
            TransformToTitleLineCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Move commands compare positions only. Moving lines does not call RecalculateTotals, so
        /// option zones are not refreshed here.
        /// </summary>
        private bool CanMoveLineUp() => SelectedLigne != null && !IsReadOnly && Lignes.IndexOf(SelectedLigne) > 0;
        private bool CanMoveLineDown() => SelectedLigne != null && !IsReadOnly && Lignes.IndexOf(SelectedLigne) < Lignes.Count - 1;
        [RelayCommand(CanExecute = nameof(CanMoveLineUp))]
        private void MoveLineUp()
        {
            if (SelectedLigne == null) return;
            int index = Lignes.IndexOf(SelectedLigne);
            if (index > 0)
            {
                Lignes.Move(index, index - 1);
                // The line's position changed, so the up, down, top and bottom enablement is
                // refreshed.
                NotifyMoveCommandsState();
            }
        }

        [RelayCommand(CanExecute = nameof(CanMoveLineDown))]
        private void MoveLineDown()
        {
            if (SelectedLigne == null) return;
            int index = Lignes.IndexOf(SelectedLigne);
            if (index < Lignes.Count - 1)
            {
                Lignes.Move(index, index + 1);
                NotifyMoveCommandsState();
            }
        }

        [RelayCommand(CanExecute = nameof(CanMoveLineUp))]
        private void MoveLineToTop()
        {
            if (SelectedLigne == null) return;
            int index = Lignes.IndexOf(SelectedLigne);
            if (index > 0)
            {
                Lignes.Move(index, 0);
                NotifyMoveCommandsState();
            }
        }

        [RelayCommand(CanExecute = nameof(CanMoveLineDown))]
        private void MoveLineToBottom()
        {
            if (SelectedLigne == null) return;
            int index = Lignes.IndexOf(SelectedLigne);
            if (index < Lignes.Count - 1)
            {
                Lignes.Move(index, Lignes.Count - 1);
                NotifyMoveCommandsState();
            }
        }

        private void NotifyMoveCommandsState()
        {
            MoveLineUpCommand.NotifyCanExecuteChanged();
            MoveLineDownCommand.NotifyCanExecuteChanged();
            MoveLineToTopCommand.NotifyCanExecuteChanged();
            MoveLineToBottomCommand.NotifyCanExecuteChanged();
        }

        private bool CanDownloadFile() => SelectedAttachment != null;
    }
}
