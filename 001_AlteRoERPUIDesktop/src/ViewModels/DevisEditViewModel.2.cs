/*
 * Edits a quote and its lines: it works out the totals, builds the VAT summary, saves and
 * finalises the quote through the service, manages attachments and the parties for three roles,
 * and prepares an email. The observable collections Lignes, TableTva and Attachments are the
 * working state, and they are copied into ItemToEdit before each save or preview so the service
 * receives snapshots. RecalculateTotals runs in a fixed order: level texts, then the option pass
 * that sets each line's inclusion flags, then the sums and finally the VAT table, which reads
 * those flags. Most editing commands are gated on IsReadOnly and re-query their CanExecute
 * whenever the selection or a line's position or level changes. Address selection for each role
 * sets _isSelectingAddress while it reloads the parties.
 */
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
using static AlteRo.ERP.Shared.Enums;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Enums;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Desktop.Extensions;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Desktop.Views;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    internal partial class DevisEditViewModel : ERPFormViewModelBase<BDevisToEdit>
    {
        /// <summary>
        /// Recomputes every quote total from the current lines, and callers run it after any change
        /// to a line's type, level or subtotal flag. Nothing is computed while no quote is loaded.
        /// </summary>
        private void RecalculateTotals()
        {
            if (ItemToEdit == null) return;

            this.RefreshLevelsTexts();

            // This must run before the sums below, because it sets the IsIncludedInTotal flags
            // they filter on.
            RefreshHierarchyAndInclusions();

            // The main totals cover only the lines the option pass left included. A standard line
            // counts, and so does a selected option, but lines nested under an unselected option
            // do not.
            ItemToEdit.TotalHT = Lignes.Where(l => l.IsIncludedInTotal).Sum(l => l.MontantHT);
            ItemToEdit.TotalTVA = Lignes.Where(l => l.IsIncludedInTotal).Sum(l => l.MontantTVA);
            ItemToEdit.TotalTTC = Lignes.Where(l => l.IsIncludedInTotal).Sum(l => l.MontantTTC);

            // Option totals add up every optional line, whether or not it is selected. For
            // example, an unselected option of 100 HT gives TotalHT_Options = 100 while TotalHT
            // leaves it out.
            ItemToEdit.TotalHT_Options = Lignes.Where(l => l.IsOptional).Sum(l => l.MontantHT);
            ItemToEdit.TotalTVA_Options = Lignes.Where(l => l.IsOptional).Sum(l => l.MontantTVA);
            ItemToEdit.TotalTTC_Options = Lignes.Where(l => l.IsOptional).Sum(l => l.MontantTTC);

            // These totals are filtered only on the line's own IsOptional flag. A non-optional
            // child of 50 HT under an unselected option is therefore counted here, but not in
            // TotalHT.
            ItemToEdit.TotalHT_SansOptions = Lignes.Where(l => !l.IsOptional).Sum(l => l.MontantHT);
            ItemToEdit.TotalTVA_SansOptions = Lignes.Where(l => !l.IsOptional).Sum(l => l.MontantTVA);
            ItemToEdit.TotalTTC_SansOptions = Lignes.Where(l => !l.IsOptional).Sum(l => l.MontantTTC);

            // This runs last because the VAT table reads the same inclusion flags.
            UpdateTableTva();
        }

        /// <summary>
        /// Makes a single pass in display order and treats each optional line as the head of a
        /// section. The section covers the lines after it with a deeper LineLevel and ends at the
        /// first line whose level is the same or shallower. For example, take levels [0 option
        /// unselected, 1, 1, 0]: the option itself is excluded, the two level-1 lines are excluded
        /// as its children, and the last level-0 line resets the state and is included.
        /// </summary>
        private void RefreshHierarchyAndInclusions()
        {
            // This state describes the open option section. A level of -1 means none is open, and
            // since no line level is below 0, the reset test cannot fire.
            bool isCurrentlyInOption = false;
            bool currentOptionChecked = true;
            int currentOptionLevel = -1;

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

                // An optional line is marked with the state from before its own section opens, so
                // a top-level option gets false here. Only the lines after it get true.
                ligne.IsIncludedInOption = isCurrentlyInOption;

                // LOGIQUE ENFANTS D'OPTION : Verrou de sécurité absolu au niveau du modèle
                if (isCurrentlyInOption && !currentOptionChecked)
                {
                    // Inside an unselected option, a line is forced out of the totals whatever its
                    // own flags say.
                    ligne.IsIncludedInTotal = false;
                }
                else
                {
                    // Une ligne standard est en total. Une option respecte son IsOptionalSelected.
                    ligne.IsIncludedInTotal = !ligne.IsOptional || ligne.IsOptionalSelected;
                }

                // A nested optional line replaces the tracked section with its own level and
                // selection state, and the lines after it follow that state.
                if (ligne.IsOptional)
                {
                    isCurrentlyInOption = true;
                    currentOptionChecked = ligne.IsOptionalSelected;
                    currentOptionLevel = ligne.LineLevel;
                }
            }
        }

        /// <summary>
        /// Rebuilds the VAT summary from scratch on each call, with one row per rate ordered by
        /// ascending rate.
        /// </summary>
        private void UpdateTableTva()
        {
            TableTva.Clear();
            // Title and comment lines are left out, as are lines with a zero HT amount and lines
            // kept out of the totals by the option pass.
            var utilesPourTva = Lignes
                .Where(l => l.IsIncludedInTotal && !l.IsTitle && !l.IsComment && l.MontantHT != 0);

            // A line with no rate is grouped under rate 0. For example, lines at 0.2 with 100 HT
            // and 20 VAT, and at 0.2 with 50 HT and 10 VAT, give a single row: rate 0.2, base 150,
            // VAT 30.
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

        /// <summary>
        /// Copies the contractant's name into the bound property, and gives null when no quote or
        /// no contractant is set.
        /// </summary>
        private void UpdateSelectedEntityName() => SelectedEntityContractantName = ItemToEdit?.SelectedEntity_Contractant?.Name;

        /// <summary>
        /// Saves the quote and returns the new identifier, or null when there is no quote, no
        /// result, a rejected result or no identifier. GenerateAsync treats any non-null value as
        /// success.
        /// </summary>
        protected override async Task<object?> SaveCoreAsync()
        {
            if (ItemToEdit == null) return null;

            // The collection expressions build new collections from the observable ones, so the
            // object sent holds the current lines, VAT rows and attachments.
            ItemToEdit.Lignes = [.. Lignes];
            ItemToEdit.TableTva = [.. TableTva];
            ItemToEdit.Attachments = [.. Attachments];

            // The result counts only when HandleApiResult accepts it and it carries an identifier.
            var apiResult = await _service.Devis_EditAsync(ItemToEdit);
            if (apiResult != null && HandleApiResult(apiResult))
            {
                if (apiResult.Data.HasValue)
                {
                    ItemToEdit.Id = apiResult.Data.Value;
                    // Once the save has succeeded, the quote is no longer treated as a duplicate
                    // and loses its source sale document link, so later saves do not carry that
                    // link.
                    _isDuplicate = false;
                    if (ItemToEdit.SourceSaleDocumentId.HasValue) ItemToEdit.SourceSaleDocumentId = null;
                    // Recipients registered with the default weak messenger are told that this
                    // quote changed.
                    WeakReferenceMessenger.Default.Send(new EntityChangedMessage<BDevisToEdit>(ItemToEdit));
                    return apiResult.Data.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Asks each line, generation, preview and party command to re-evaluate CanExecute after
        /// the base class refreshes its own commands.
        /// </summary>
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

        /// <summary>
        /// Renders a preview of the unsaved current state, and the lines are sent as they stand,
        /// without a save.
        /// </summary>
        [RelayCommand]
        private async Task PrintPreviewAsync()
        {
            if (ItemToEdit == null) return;
            IsBusy = true;
            try
            {
                ItemToEdit.Lignes = [.. Lignes];
                ItemToEdit.TableTva = [.. TableTva];
                ItemToEdit.Attachments = [.. Attachments];

                var apiResult = await _service.Devis_PrintPreviewAsync(ItemToEdit);
                // The PDF is opened only when report bytes come back. A quote without a number
                // gets the name "Devis_Preview.pdf".
                if (apiResult?.Data?.ReportData != null)
                    _service.OpenByteArrayAsPdf((ItemToEdit.NumeroDevis ?? "Devis") + "_Preview.pdf", apiResult.Data.ReportData);
            }
            finally { IsBusy = false; }
        }

        /// <summary>
        /// Saving is also refused while the form is read-only.
        /// </summary>
        protected override bool CanSave() => base.CanSave() && !IsReadOnly;

        private bool CanGenerate() => ItemToEdit != null && !IsReadOnly;

        /// <summary>
        /// The bool parameter tells the command whether to open an email with the generated
        /// document afterwards.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanGenerate))]
        private async Task GenerateAsync(bool openEmail = false)
        {
            if (ItemToEdit == null) return;

            // Generation assigns a final number and locks the document, so the user must confirm
            // first. A declined dialog leaves everything unchanged.
            bool confirm = await UI.ConfirmAsync<ValidationDialogView>("Générer le devis définitif ?\nCela attribuera un numéro final et verrouillera le document.", vm =>
            {
                vm.IconValidationKey = "ProgressQuestion";
                vm.LabelForValidation = "Générer !";
            });

            if (!confirm) return;

            IsBusy = true;
            try
            {
                // The quote is saved first, and generation is requested only when that save
                // returns an identifier. A failed save ends the command silently here.
                var success = await SaveCoreAsync();
                if (success != null)
                {
                    var apiResult = await _service.Devis_GenerateAsync(ItemToEdit);
                    if (apiResult?.IsSuccess == true && apiResult.Data != null)
                    {
                        NotifySuccess("Devis généré avec succès.");

                        // The identifier and the final number are both taken from the generation
                        // response.
                        ItemToEdit.Id = apiResult.Data.SavedItemId;
                        ItemToEdit.NumeroDevis = apiResult.Data.NewDevisNumber;

                        WeakReferenceMessenger.Default.Send(new EntityChangedMessage<BDevisToEdit>(ItemToEdit));

                        if (openEmail)
                        {
                            await PrepareDevisEmailAsync(apiResult.Data);
                        }

                        // Reloading the entity after generation brings back the state the server
                        // now holds for the quote.
                        await LoadEntityCommand.ExecuteAsync(null);
                    }
                }
            }
            finally { IsBusy = false; }
        }

        private bool CanAddLigne() => ItemToEdit != null && !IsReadOnly;

        /// <summary>
        /// Opens the article picker and adds one line for the chosen article. A cancelled picker
        /// adds nothing.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanAddLigne))]
        private async Task AddLigneAsync()
        {
            int prochainQte = 1;
            var vm = ActivatorUtilities.CreateInstance<ArticleSelectViewModel>(App.CurrentApp.Services);
            var selectedArticle = await UI.ShowDialogAsync<ArticleSelectView, ArticleToList>(vm);
            if (selectedArticle != null)
            {
                // The new line starts with quantity 1, the article's sale price or 0, its unit or
                // an empty string, and a fixed VAT rate of 0.2. LineIndex is count + 1 even when
                // the line is inserted in the middle.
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

                // Subscribing here makes later edits to this line reach OnLignePropertyChanged
                // like the existing lines.
                newLigne.PropertyChanged += OnLignePropertyChanged;

                // The new line goes just after the selected line, or at the end when nothing is
                // selected. It then becomes the selection.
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

        /// <summary>
        /// Removes the selected line after unsubscribing from it, so the removed line no longer
        /// raises change handling.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanDeleteLigne))]
        private void DeleteLigne()
        {
            if (SelectedLigne != null)
            {
                SelectedLigne.PropertyChanged -= OnLignePropertyChanged;
                Lignes.Remove(SelectedLigne);
            }
        }

        /// <summary>
        /// Adds a section title that carries no amounts, inserted after the selected line or at the
        /// end.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanAddLigne))]
        private void AddTitleLine()
        {
            // The title takes the selected line's level, or 0 when nothing is selected, so it
            // opens a section at the same depth.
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

        /// <summary>
        /// Turns the selected line into a title by clearing its quantity, price, unit, rate and
        /// discounts. The totals are then recomputed so its amounts drop out.
        /// </summary>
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
        /// Levels run from 0 to 5. Promotion is offered only above 0 and demotion only below 5, so
        /// a level-5 line can only be promoted.
        /// </summary>
        private bool CanPromoteLine() => SelectedLigne != null && !IsReadOnly && SelectedLigne.LineLevel > 0;
        [RelayCommand(CanExecute = nameof(CanPromoteLine))]
        private void PromoteLine()
        {
            if (SelectedLigne != null && SelectedLigne.LineLevel > 0)
            {
                // A level change can move lines into or out of an option section, so the inclusion
                // flags and totals are recomputed and the level-based commands re-queried.
                SelectedLigne.LineLevel--;
                RecalculateTotals(); // Recalcule la hiérarchie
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

        /// <summary>
        /// Re-queries the commands whose availability depends on the selected line's level.
        /// </summary>
        private void NotifyHierarchyCommandsState()
        {
            PromoteLineCommand.NotifyCanExecuteChanged();
            DemoteLineCommand.NotifyCanExecuteChanged();
            TransformToTitleLineCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Moving up or to the top needs a line that is not first, and moving down or to the bottom
        /// needs one that is not last. With a single line, all four are disabled.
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
                // Move reorders within the same collection, so the selection and the line's
                // handlers stay in place. The commands are then re-queried because the line's
                // position has changed.
                Lignes.Move(index, index - 1);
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
                // Moving to the top or bottom shares the up and down guards, so it is offered
                // exactly when a one-step move would be.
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

        /// <summary>
        /// Re-queries all four move commands, whose CanExecute depends on the selected line's
        /// index.
        /// </summary>
        private void NotifyMoveCommandsState()
        {
            MoveLineUpCommand.NotifyCanExecuteChanged();
            MoveLineDownCommand.NotifyCanExecuteChanged();
            MoveLineToTopCommand.NotifyCanExecuteChanged();
            MoveLineToBottomCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Notifie les changements d'état pour toutes les commandes suite à une modification de sélection.
        /// </summary>
        partial void OnSelectedLigneChanged(BDevisLigneToEdit value)
        {
            DeleteLigneCommand.NotifyCanExecuteChanged();
            PromoteLineCommand.NotifyCanExecuteChanged();
            DemoteLineCommand.NotifyCanExecuteChanged();
            ToggleSubTotalCommand.NotifyCanExecuteChanged();
            TransformToTitleLineCommand.NotifyCanExecuteChanged();

            //Notify state changes for Up/Down movement commands using a centralized method
            NotifyMoveCommandsState();
        }

        #region attached
        /// <summary>
        /// Runs when SelectedAttachment changes and re-queries the two commands that depend on it.
        /// </summary>
        partial void OnSelectedAttachmentChanged(AppFileInfoToList value)
        {
            DownloadFileCommand.NotifyCanExecuteChanged();
            UnlinkFileCommand.NotifyCanExecuteChanged();
        }

        private bool CanDownloadFile() => SelectedAttachment != null;

        [RelayCommand(CanExecute = nameof(CanDownloadFile))]
        private async Task DownloadFileAsync()
        {
            if (SelectedAttachment is null) return;

            IsBusy = true;
            try
            {
                // A missing name becomes an empty string and a missing extension ".pdf". Any
                // exception is reported to the user instead of being thrown.
                await _service.DownloadAndOpenFileAsync(SelectedAttachment.AppFileId, SelectedAttachment.Name ?? string.Empty, SelectedAttachment.Extension ?? ".pdf");
            }
            catch (Exception ex)
            {
                NotifyError($"Erreur lors du téléchargement : {ex.Message}");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Unlinking also needs a quote that has already been saved, meaning an identifier above 0.
        /// </summary>
        private bool CanUnlinkFile() => SelectedAttachment is not null && ItemToEdit?.Id > 0 && !IsReadOnly;
        [RelayCommand(CanExecute = nameof(CanUnlinkFile))]
        private async Task UnlinkFileAsync()
        {
            if (SelectedAttachment is null) return;

            bool confirm = await UI.ConfirmAsync<ValidationDialogView>($"Voulez-vous dissocier le fichier '{SelectedAttachment.Name}' de ce devis ?");
            if (confirm)
            {
                // No service call unlinks a quote's file: the file leaves the attachment list that
                // the next save sends with the quote.
                Attachments.Remove(SelectedAttachment);
            }
        }

        #endregion

        #region entities/addresses
        private bool CanModify() => !IsReadOnly;

        /// <summary>
        /// Lets the user pick a party for the given role, then delegates the rest of the selection
        /// to SelectAddressForEntityAsync.
        /// </summary>
        private async Task SelectEntityAsync(BDevisToEdit.EntityInfoType entityInfoType)
        {
            if (ItemToEdit != null)
            {
                var selectionViewModel = ActivatorUtilities.CreateInstance<EntitySelectViewModel>(App.CurrentApp.Services);
                var result = await UI.ShowDialogAsync<EntitySelectView, EntityToList>(selectionViewModel);

                // A cancelled dialog returns null, and SelectAddressForEntityAsync then does nothing.
                await SelectAddressForEntityAsync(entityInfoType, result);
            }
        }

        /// <summary>
        /// Records the chosen party on the quote for the given role, then picks its address with
        /// that role's address command.
        /// </summary>
        private async Task SelectAddressForEntityAsync(BDevisToEdit.EntityInfoType entityInfoType,
                                                       EntityToList? selectedEntity)
        {
            // The party identifier is set before the role's address command runs, because that
            // command loads the party through this identifier.
            if (selectedEntity is null || ItemToEdit is null) return;

            switch (entityInfoType)
            {
                case BDevisToEdit.EntityInfoType.Contractant:
                    ItemToEdit.EntityId_Contractant = selectedEntity.Id;
                    await SelectAddressContractantAsync();
                    break;
                case BDevisToEdit.EntityInfoType.Facture:
                    ItemToEdit.EntityId_Facture = selectedEntity.Id;
                    await SelectAddressFactureAsync();
                    break;
                case BDevisToEdit.EntityInfoType.Livraison:
                    ItemToEdit.EntityId_Livraison = selectedEntity.Id;
                    await SelectAddressLivraisonAsync();
                    break;
            }
        }

        /// <summary>
        /// Opens a separate window on a new customer-type party for the current company. The
        /// quote's own parties are not changed here.
        /// </summary>
        private async Task CreateEntityAsync()
        {
            var entity = new BEntityToEdit
            {
                CompanyId = _accountStore.CurrentCompanyId,
                Name = "<Nouveau tiers>",
                EbpTypeId = EntityType.Customer,
            };

            var formEditViewModel = ActivatorUtilities.CreateInstance<EntityEditViewModel>(App.CurrentApp.Services, entity);
            // OpenWindow is called without being awaited, so the method finishes as soon as the
            // window is open.
            UI.OpenWindow<EntityEditView, BEntityToEdit>(formEditViewModel);
        }

        #region entityContractant
        [RelayCommand(CanExecute = nameof(CanModify))]
        private async Task SelectEntityContractantAsync()
        {
            await SelectEntityAsync(BDevisToEdit.EntityInfoType.Contractant);
        }

        [RelayCommand(CanExecute = nameof(CanModify))]
        private async Task CreateEntityContractantAsync()
        {
            await CreateEntityAsync();
        }

        /// <summary>
        /// Address selection needs a chosen contractant and an editable form.
        /// </summary>
        private bool CanSelectAddressContractant() => ItemToEdit?.EntityId_Contractant.HasValue == true && !IsReadOnly;

        /// <summary>
        /// Loads the contractant party and settles its address. With several addresses the user
        /// picks one, and if the dialog returns none, the address already stored on the quote is
        /// looked up instead. A single address is taken directly. Without an address, the quote's
        /// address and header are cleared.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanSelectAddressContractant))]
        private async Task SelectAddressContractantAsync()
        {
            if (this.ItemToEdit == null || this.ItemToEdit.EntityId_Contractant == null)
                return;

            try
            {
                // IsBusy and the selection flag are both reset in the finally block, including
                // when the load throws.
                this.IsBusy = true;
                // Reloading the parties below replaces the selected entities; the flag keeps that
                // from starting another address selection.
                _isSelectingAddress = true;

                // The failure case is silent: without a successful result the quote's address
                // fields keep their current values.
                var lResult = await this._service.Entity_GetForEditAsync(this.ItemToEdit.EntityId_Contractant.Value);

                if (lResult?.IsSuccess == true && lResult.Data is not null)
                {
                    var selectedEntity = lResult.Data;

                    BAddressToEdit? selectedAddress = null;

                    if (selectedEntity.Addresses?.Count > 1)
                    {
                        var dlg = ActivatorUtilities.CreateInstance<AdresseSelectViewModel>(App.CurrentApp.Services, new object[] { selectedEntity.Addresses });
                        selectedAddress = await this.UI.ShowDialogAsync<AdresseSelectView, BAddressToEdit>(dlg);

                        // If no address selected but entity has an AddressId stored, try to find it
                        if (selectedAddress == null && this.ItemToEdit.AddressId_Contractant.HasValue)
                        {
                            // The stored address is kept only if it still belongs to this party.
                            // Otherwise the address is cleared below.
                            selectedAddress = selectedEntity.Addresses.FirstOrDefault(o => o.Id == this.ItemToEdit.AddressId_Contractant.Value);
                        }
                    }
                    else if (selectedEntity.Addresses?.Count == 1)
                    {
                        // With exactly one address there is nothing to choose, so no dialog is
                        // shown.
                        selectedAddress = selectedEntity.Addresses.First();
                    }
                    else if (selectedEntity.Addresses?.Any() == true)
                    {
                        selectedAddress = selectedEntity.Addresses?.FirstOrDefault(o => o.IsMainContractor) ??
                                          selectedEntity.Addresses?.First();
                    }

                    if (selectedAddress is not null)
                    {
                        this.ItemToEdit.AddressId_Contractant = selectedAddress.Id;

                        // This view model is created only to reach GetFormattedAddress, which
                        // builds the header text for the chosen address. An empty list is enough
                        // for that.
                        var dlg = ActivatorUtilities.CreateInstance<AdresseSelectViewModel>(App.CurrentApp.Services, new object[] { new System.Collections.Generic.List<BAddressToEdit>() });

                        this.ItemToEdit.EntityEntete_Contractant = dlg.GetFormattedAddress(selectedAddress);
                    }
                    else
                    {
                        // When no address is chosen, both the identifier and the header text are
                        // cleared so they cannot disagree.
                        this.ItemToEdit.AddressId_Contractant = null;
                        this.ItemToEdit.EntityEntete_Contractant = null;
                    }

                    // The selected parties are reloaded from the quote, and the displayed
                    // contractant name is refreshed afterwards.
                    await this.LoadSelectedEntityAsync(this.ItemToEdit);

                    this.UpdateSelectedEntityName();
                }
            }
            finally
            {
                _isSelectingAddress = false;
                this.IsBusy = false;
            }
        }
        #endregion

        #region entityFacture
        [RelayCommand(CanExecute = nameof(CanModify))]
        private async Task SelectEntityFactureAsync()
        {
            await SelectEntityAsync(BDevisToEdit.EntityInfoType.Facture);
        }

        [RelayCommand(CanExecute = nameof(CanModify))]
        private async Task CreateEntityFactureAsync()
        {
            await CreateEntityAsync();
        }

        /// <summary>
        /// Follows the same rule as the contractant, but uses the invoicing party's identifier.
        /// </summary>
        private bool CanSelectAddressFacture() => ItemToEdit?.EntityId_Facture.HasValue == true && !IsReadOnly;

        /// <summary>
        /// Follows the contractant flow, but fills the invoicing address identifier and header.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanSelectAddressFacture))]
        private async Task SelectAddressFactureAsync()
        {
            if (this.ItemToEdit == null || this.ItemToEdit.EntityId_Facture == null)
                return;

            try
            {
                this.IsBusy = true;
                _isSelectingAddress = true;

                var lResult = await this._service.Entity_GetForEditAsync(this.ItemToEdit.EntityId_Facture.Value);

                if (lResult?.IsSuccess == true && lResult.Data is not null)
                {
                    var selectedEntity = lResult.Data;

                    BAddressToEdit? selectedAddress = null;

                    // Several addresses open the picker, and a closed picker falls back to the
                    // invoicing address already stored on the quote.
                    if (selectedEntity.Addresses?.Count > 1)
                    {
                        var dlg = ActivatorUtilities.CreateInstance<AdresseSelectViewModel>(App.CurrentApp.Services, new object[] { selectedEntity.Addresses });
                        selectedAddress = await this.UI.ShowDialogAsync<AdresseSelectView, BAddressToEdit>(dlg);

                        // If no address selected but entity has an AddressId stored, try to find it
                        if (selectedAddress == null && this.ItemToEdit.AddressId_Facture.HasValue)
                        {
                            selectedAddress = selectedEntity.Addresses.FirstOrDefault(o => o.Id == this.ItemToEdit.AddressId_Facture.Value);
                        }
                    }
                    else if (selectedEntity.Addresses?.Count == 1)
                    {
                        selectedAddress = selectedEntity.Addresses.First();
                    }
                    else if (selectedEntity.Addresses?.Any() == true)
                    {
                        selectedAddress = selectedEntity.Addresses?.FirstOrDefault(o => o.IsMainInvoicing) ??
                                          selectedEntity.Addresses?.First();
                    }

                    if (selectedAddress is not null)
                    {
                        this.ItemToEdit.AddressId_Facture = selectedAddress.Id;

                        var dlg = ActivatorUtilities.CreateInstance<AdresseSelectViewModel>(App.CurrentApp.Services, new object[] { new System.Collections.Generic.List<BAddressToEdit>() });

                        this.ItemToEdit.EntityEntete_Facture = dlg.GetFormattedAddress(selectedAddress);
                    }
                    else
                    {
                        this.ItemToEdit.AddressId_Facture = null;
                        this.ItemToEdit.EntityEntete_Facture = null;
                    }

                    await this.LoadSelectedEntityAsync(this.ItemToEdit);

                    this.UpdateSelectedEntityName();
                }
            }
            finally
            {
                _isSelectingAddress = false;
                this.IsBusy = false;
            }
        }
        #endregion

        #region entityLivraison
        [RelayCommand(CanExecute = nameof(CanModify))]
        private async Task SelectEntityLivraisonAsync()
        {
            await SelectEntityAsync(BDevisToEdit.EntityInfoType.Livraison);
        }

        [RelayCommand(CanExecute = nameof(CanModify))]
        private async Task CreateEntityLivraisonAsync()
        {
            await CreateEntityAsync();
        }

        private bool CanSelectAddressLivraison() => ItemToEdit?.EntityId_Livraison.HasValue == true && !IsReadOnly;

        [RelayCommand(CanExecute = nameof(CanSelectAddressLivraison))]
        private async Task SelectAddressLivraisonAsync()
        {
            // IsBusy and the flag are set before the try, but only after the guard, so an early
            // return leaves them unchanged.
            if (ItemToEdit?.EntityId_Livraison == null) return; // Impossible de choisir une adresse de livraison si le client n'est pas sélectionné

            IsBusy = true;
            _isSelectingAddress = true;

            try
            {
                // Charge le client
                BAddressToEdit? selectedAddressLivraison = null;

                // ConfigureAwait(true) resumes on the captured context, so the bound properties
                // below are updated from the UI thread.
                var resultSelectedEntity = await _service.Entity_GetForEditAsync(ItemToEdit.EntityId_Livraison.Value).ConfigureAwait(true);

                if (resultSelectedEntity?.IsSuccess == true && resultSelectedEntity.Data is not null)
                {
                    BEntityToEdit selectedEntity = resultSelectedEntity.Data;

                    //  Un peu de logique : dans certains cas, on affichera un dialog à l'utilisateur pour qu'il choisisse l'adresse.
                    //      Dans les autres cas, on choisit soit la seule adresse, soit l'adresse principale, soit l'adresse déjà indiquée dans le devis si elle existe.
                    if (selectedEntity.Addresses?.Count > 1)
                    {
                        // Plusieurs adresses, on affiche une vue à l'utilisateur pour qu'il choisisse l'adresse.
                        var vm = ActivatorUtilities.CreateInstance<AdresseSelectViewModel>(App.CurrentApp.Services
                                , selectedEntity.Addresses
                                );
                        selectedAddressLivraison = await UI.ShowDialogAsync<AdresseSelectView, BAddressToEdit>(vm).ConfigureAwait(true);
                        if (selectedAddressLivraison == null && ItemToEdit.AddressId_Livraison != null) //Utilisateur a cliqué sur x : on prend l'adresse courante qu'il y a déjà dans le bdevistoedit
                        {
                            selectedAddressLivraison = selectedEntity.Addresses.FirstOrDefault(o => o.Id == ItemToEdit.AddressId_Livraison.Value); // On prend l'adresse courante du devis.
                        }

                    }
                    else if (selectedEntity.Addresses?.Count == 1)
                    {
                        selectedAddressLivraison = selectedEntity.Addresses.First();
                    }
                    else if (selectedEntity.Addresses?.Any() == true)
                    {
                        selectedAddressLivraison = selectedEntity.Addresses.FirstOrDefault(o => o.IsMainDelivery == true) ?? selectedEntity.Addresses.First();
                    }

                    // The delivery identifier and its formatted header are always set or cleared
                    // together.
                    if (selectedAddressLivraison != null)
                    {
                        ItemToEdit.AddressId_Livraison = selectedAddressLivraison.Id;
                        var vm = ActivatorUtilities.CreateInstance<AdresseSelectViewModel>(App.CurrentApp.Services
                                , new List<BAddressToEdit>() // Pas besoin de liste vu qu'on utilise simplement GetFormattedAddress.
                                );
                        ItemToEdit.EntityEntete_Livraison = vm.GetFormattedAddress(selectedAddressLivraison);
                    }
                    else // Aucune adresse retenue : on efface l'adresse de livraison
                    {
                        ItemToEdit.AddressId_Livraison = null;
                        ItemToEdit.EntityEntete_Livraison = null;
                    }

                    // After the delivery address changes, the parties are reloaded and the
                    // contractant name is refreshed, as in the other two roles.
                    await LoadSelectedEntityAsync(ItemToEdit).ConfigureAwait(true);
                    UpdateSelectedEntityName();
                }
            }
            finally
            {
                _isSelectingAddress = false;
                IsBusy = false;
            }
        }
        #endregion
        #endregion

        #region deal
        /// <summary>
        /// Opens the linked deal in its own window and passes RefreshSelectedDeal as a callback so
        /// the quote's deal summary can be reloaded. Without a deal, nothing opens.
        /// </summary>
        [RelayCommand]
        private async Task OpenEditDeal()
        {
            if (ItemToEdit?.DealId == null) return;
            var dealViewModel = ActivatorUtilities.CreateInstance<DealEditViewModel>(App.CurrentApp.Services, new BDealToEdit() { Id = ItemToEdit.DealId });
            // The window is opened without awaiting, so this command finishes right after opening
            // it.
            UI.OpenWindow<DealEditView, BDealToEdit>(dealViewModel, null, false, async () => await RefreshSelectedDeal(), null);
        }

        /// <summary>
        /// Fetches the deal again and replaces the quote's deal summary with the values returned. A
        /// failed fetch keeps the old summary.
        /// </summary>
        [RelayCommand]
        private async Task RefreshSelectedDeal()
        {
            if (ItemToEdit?.DealId == null) return;

            IsBusy = true;
            try
            {
                var dealDto = await _service.Deal_GetForEditAsync(ItemToEdit.DealId.Value);
                if (dealDto?.IsSuccess == true && dealDto.Data != null)
                {
                    // A missing deal identifier becomes 0 in the summary.
                    ItemToEdit.SelectedDeal = new DealToList
                    {
                        Id = dealDto.Data.Id ?? 0,
                        CompanyId = dealDto.Data.CompanyId,
                        EbpId = dealDto.Data.EbpId,
                        Caption = dealDto.Data.Caption,
                        DealDate = dealDto.Data.DealDate,
                        PredictedCosts = dealDto.Data.PredictedCosts,
                        PredictedSales = dealDto.Data.PredictedSales
                    };
                }
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion

        /// <summary>
        /// Builds an email draft with the generated PDF attached. Nothing happens without report
        /// bytes, or when the company report settings return no data.
        /// </summary>
        private async Task PrepareDevisEmailAsync(DevisGenerateResponse data)
        {
            if (ItemToEdit == null || data.OriginalReportData == null) return;

            // Loads the company's email template for quotes. Its subject and body override the
            // built-in French defaults when set.
            var reportDto = await _service.CompanyReport_GetForEditAsync(ItemToEdit.CompanyId, (short)DocumentType.Devis);

            if (reportDto?.Data != null)
            {
                var rpt = reportDto.Data;
                // "[NUM_DOC]" is replaced with the quote number in both the subject and the body.
                // For example, number D42 gives the subject "Votre devis D42", and a missing
                // number gives an empty string.
                string subject = (rpt.EmailSubject ?? "Votre devis [NUM_DOC]")
                    .Replace("[NUM_DOC]", ItemToEdit.NumeroDevis ?? "");

                string body = (rpt.EmailBody ?? "Bonjour,\n\nVeuillez trouver ci-joint votre devis [NUM_DOC].\n\nCordialement,")
                    .Replace("[NUM_DOC]", ItemToEdit.NumeroDevis ?? "");

                string recipient = string.Empty;

                if (string.IsNullOrEmpty(recipient))
                {
                    // The recipient is the contractant's first contact with a non-empty email, or
                    // null when there is none. Identifier 0 is requested when no contractant is
                    // set.
                    var entityResult = await _service.Entity_GetForEditAsync(ItemToEdit.EntityId_Contractant ?? 0);
                    recipient = entityResult?.Data?.Contacts?.FirstOrDefault(c => !string.IsNullOrEmpty(c.Email))?.Email;
                }

                // The PDF goes to the temp folder under the quote number. The write happens
                // outside the try, so a write failure propagates to the caller, where
                // GenerateAsync's finally still resets IsBusy.
                string pdfPath = Path.Combine(Path.GetTempPath(), ItemToEdit.NumeroDevis + ".pdf");
                await File.WriteAllBytesAsync(pdfPath, data.OriginalReportData);

                try
                {
                    // Only a failure to open the mail client is caught, and it is shown to the
                    // user as an error.
                    MailHelper.OpenCleanEml(recipient, subject, body, new List<string> { pdfPath });
                }
                catch (Exception ex)
                {
                    NotifyError($"Erreur lors de l'ouverture du client mail : {ex.Message}");
                }
            }
        }
    }
}
