using Accecia.Framework.Net.Core.Login.Concrete;
using Accecia.Framework.Net.Core.Model.DTO;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.WPF;
using Accecia.Framework.Net.UI.WPF.Controls.Providers;
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HandyControl.Controls;
using Microsoft.Extensions.DependencyInjection;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Enums;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Desktop.Views;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using static Accecia.Framework.Net.Core.Constants.Constants;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    partial class DevisEditViewModel : ERPFormViewModelBase<BDevisToEdit>
    {
        #region properties
        [ObservableProperty]
        public IAsyncSuggestionProvider? customersProvider;

        [ObservableProperty]
        public IAsyncSuggestionProvider? itemsProvider;

        [ObservableProperty]
        public IAsyncSuggestionProvider? dealsProvider;

        [ObservableProperty]
        public IEnumerable<AppUserToList>? sellers;

        [ObservableProperty]
        public string? selectedEntityContractantName;

        [ObservableProperty]
        public string? selectedEntityFactureName;

        [ObservableProperty]
        public string? selectedEntityLivraisonName;

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(GenerateCommand))]
        public bool isReadOnly = false;

        [ObservableProperty]
        public BDevisLigneToEdit? selectedLigne;

        [ObservableProperty]
        public AppFileInfoToList? selectedAttachment;

        OfflineFileService _service = new OfflineFileService(App.CurrentApp.EbpService!);

        #endregion


        [RelayCommand]
        private async Task PrintPreviewAsync()
        {
            // Preview needs the accounting document's guid, which exists only after generation.
            if (ItemToEdit?.Guid is null) throw new Exception("BL guid is null");
            string reportName = "DEVIS";
            string? filePath = await App.CurrentApp.EbpService!.DownloadReportPdfAsync(ItemToEdit.Guid, reportName);
            this.UI.ShowPdfViewer(filePath!);
        }

        #region generate
        [RelayCommand(CanExecute = nameof(CanGenerate))]
        private async Task GenerateAsync(bool generateCde)
        {
            // Generation needs a saved quote with at least one line; both checks return with a
            // message rather than throwing.
            if (!HasId || ItemToEdit is null) { NotifyError("Le devis doit être sauvegardé avant la génération."); return; }
            if (ItemToEdit.Lignes is null || ItemToEdit.Lignes.Count() == 0) { NotifyError("Le devis ne contient aucune lignes."); return; }

            // IsBusy is reset in finally, so an error from the service or the database cannot
            // leave the screen busy.
            IsBusy = true;
            var result = false;
            try
            {
                var superId = "DEVIS";
                var remark = ItemToEdit.Remark;
                // HTVA quotes are ventilated as "Ht" and all others as "Ttc"; the same string
                // later picks the VentilType and the flag passed to BDevis.
                var strVentilations = ItemToEdit.IsHtva ? "Ht" : "Ttc";
                var devisToEdit = ItemToEdit;
                if (devisToEdit is not null)
                {
                    //Copy datas from screen to original item without overwriting id
                    devisToEdit.Remark = remark;
                    devisToEdit.VentilType = strVentilations == "Ht" ? VentilType.HT : VentilType.TTC;


                    //Insert into database
                    await devisToEdit.SaveToDatabaseAsync(useTransaction: true);


                    //build bdevis
                    BDevis bDevis = new BDevis(devisToEdit, strVentilations == "Ht");

                    //transform in json
                    var jsonDevis = JsonSerializer.Serialize(bDevis, SharedSerializerOptions.Default);
                    // The accounting service takes a JSON array, so the single quote is wrapped as
                    // a list of one: "[{...}]".
                    var jsonListOfOneToCreate = $"[{jsonDevis}]";

                    //generate devis and cde using webservice
                    result = await App.CurrentApp.EbpService!.DevisToDocAsync(superId, jsonListOfOneToCreate, CancellationToken);
                    //generate cde
                    if (result && generateCde) result = await App.CurrentApp.EbpService!.SalesOrderToDocAsync(superId, jsonListOfOneToCreate, CancellationToken);


                    //if ok -> toggle good flags sur devis
                    //      -> create pdf and attach them to database
                    if (result)
                    {
                        //toggle flags
                        devisToEdit.IsGenerated = true;
                        // IsCdeGenerated is set only when an order was asked for and succeeded.
                        if (generateCde) devisToEdit.IsCdeGenerated = true;
                        // The flags are saved in a second write, only after the accounting
                        // documents exist.
                        await devisToEdit.SaveToDatabaseAsync(useTransaction: true);


                        //create & attach pdf to database
                        await AttachAllPdfAsync(generateCde);

                        NotifySuccess("Obterio - Générer les documents Bl",
                                     $"Les documents Bl pour le devis '{ItemToEdit.Remark}'" +
                                     $"{(generateCde ? " et son bon de commande" : "")} ont été générés.");
                    }

                    //update item in list
                    _bDevis?.ReplaceInListOrAdd(devisToEdit, (x, y) => x.Id == y.Id);
                }
            }
            catch (Exception ex)
            {
                NotifyError(ex.Message);
            }
            finally { IsBusy = false; }
        }
        #endregion

        #region attached
        /// <summary>
        /// The download and unlink commands depend on the selection, so their enabled state is
        /// refreshed whenever it changes.
        /// </summary>
        partial void OnSelectedAttachmentChanged(AppFileInfoToList? value)
        {
            DownloadFileCommand.NotifyCanExecuteChanged();
            UnlinkFileCommand.NotifyCanExecuteChanged();
        }

        private bool CanDownloadFile()
        {
            return SelectedAttachment is not null;
        }

        [RelayCommand(CanExecute = nameof(CanDownloadFile))]
        private async Task DownloadFileAsync()
        {
            if (SelectedAttachment is null) return;

            IsBusy = true;
            try
            {
                // A missing name is passed as empty and a missing extension as ".pdf".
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
        /// Unlinking needs a saved quote and an editable form.
        /// </summary>
        private bool CanUnlinkFile() => SelectedAttachment is not null && ItemToEdit?.Id > 0 && !IsReadOnly;
        [RelayCommand(CanExecute = nameof(CanUnlinkFile))]
        private async Task UnlinkFileAsync()
        {
            if (SelectedAttachment is null) return;

            bool confirm = await this.UI.ShowMessageAsync("Confirmation",
                $"Voulez-vous dissocier le fichier '{SelectedAttachment.Name}' de ce devis ?", MessageBoxButton.YesNo);
            if (confirm)
            {
                IsBusy = true;
                await AppFileDatabase.EntityAttachedFullUnattachAsync(ItemToEdit!.Id,
                    EntityAttachedModuleType.WPFDocDevis, SelectedAttachment.AppFileId);

                // The file row is deleted only when no other entity still references it after this
                // link is removed.
                bool stillUsed = await AppFileDatabase.GetIsUsedAsync(SelectedAttachment.AppFileId);

                if (!stillUsed)
                    await AppFileDatabase.DeleteByIdAsync(SelectedAttachment.AppFileId);
                // The local list is updated only after the database changes, so the grid reflects
                // what was stored.
                ItemToEdit.ListAttached?.Remove(SelectedAttachment);
                IsBusy = false;
            }
        }

        #endregion

        #region entities/selleurs/addresses
        /// <summary>
        /// All selection and creation commands are disabled while the form is read-only.
        /// </summary>
        private bool CanModify() => !IsReadOnly;
        private async Task SelectEntityAsync(BDevisToEdit.EntityInfoType entityInfoType, EntityToList? selectedEntity = null)
        {
            if (ItemToEdit != null)
            {
                //If we have not specify the entity in parameter,
                //we open the selection window
                if (selectedEntity == null)
                {
                    var selectionViewModel = ActivatorUtilities.CreateInstance<EntitySelectViewModel>(App.CurrentApp.Services);
                    var result = await this.UI.ShowDialogAsync<EntitySelectView, EntityToList>(selectionViewModel);

                    //Pas d'find dans la bdd on ne fetch pas l'entite
                    if (result != null)
                    {
                        selectedEntity = result;
                    }
                }

                int? previousSelectedEntityFactureId = ItemToEdit.EntityId_Facture;

                await SelectAddressForEntityAsync(entityInfoType, selectedEntity);
            }
        }

        private async Task SelectAddressForEntityAsync(BDevisToEdit.EntityInfoType entityInfoType,
                                                       EntityToList? selectedEntity)
        {
            if (selectedEntity is null) return;

            // Taken before the switch so that the Facture case can compare the old billing entity
            // with the new one and decide whether the lines must be cleared.
            int? previousSelectedEntityFactureId = ItemToEdit.EntityId_Facture;

            //open the address selection view
            var selectionViewModel = ActivatorUtilities.CreateInstance<EntityAddressSelectViewModel>(App.CurrentApp.Services, selectedEntity!.Id);
            var result = await this.UI.ShowDialogAsync<EntityAddressSelectView, EntityAddressToList?>(selectionViewModel);

            //Update UI
            switch (entityInfoType)
            {
                case BDevisToEdit.EntityInfoType.Contractant:
                    ItemToEdit!.EntityId_Contractant = selectedEntity.Id;
                    ItemToEdit!.EntityId_Contractant_EbpCode = selectedEntity.Reference;
                    // When no address is chosen (result null) or its SiteNum is empty, the whole
                    // expression falls to true and the site number becomes "0"; for example,
                    // SiteNum "2" is kept, while null or "" gives "0".
                    ItemToEdit!.EntityId_Contractant_EbpAdr_SiteNum = !result?.EbpAdr_SiteNum?.Any() ?? true ? "0" : result?.EbpAdr_SiteNum;
                    ItemToEdit!.EntityId_Contractant_EbpAdr_Code = result?.Code;

                    SelectedEntityContractantName = selectedEntity.Name + " - " + result?.Street + " - " + result?.ZipCode + " - " + result?.City;
                    break;
                case BDevisToEdit.EntityInfoType.Facture:
                    ItemToEdit!.EntityId_Facture = selectedEntity.Id;
                    ItemToEdit!.EntityId_Facture_EbpCode = selectedEntity.Reference;
                    ItemToEdit!.EntityId_Facture_EbpAdr_SiteNum = !result?.EbpAdr_SiteNum?.Any() ?? true ? "0" : result?.EbpAdr_SiteNum;
                    ItemToEdit!.EntityId_Facture_EbpAdr_Code = result?.Code;

                    SelectedEntityFactureName = selectedEntity.Name + " - " + result?.Street + " - " + result?.ZipCode + " - " + result?.City;

                    int? inserted = ItemToEdit.EntityId_Facture; //mets à jour le EbpCode facturation en fonction de la nouvelle entité sélectionnée

                    // Lines are cleared only when the billing entity actually changed and the
                    // quote already has lines, because they depend on the selected customer.
                    if (previousSelectedEntityFactureId != inserted && ItemToEdit != null && ItemToEdit?.Lignes?.Any() == true)
                    {
                        // Answering No returns here, but the Facture fields and the displayed name
                        // set above have already been changed; only the lines are kept.
                        if (await this.UI.ShowMessageAsync("Confirmation",
                                                           "Vous avez changé de client. Les lignes du devis sont rafraichies." +
                                                           "\r\nVoulez-vous continuer ?", MessageBoxButton.YesNo) == false)
                        {
                            return;
                        }

                        // The lines are copied first so that removing them does not modify the
                        // collection being enumerated.
                        var tempList = new List<BDevisLigneToEdit>(ItemToEdit!.Lignes!);
                        foreach (var line in tempList)
                        {
                            ItemToEdit!.Lignes!.Remove(line);
                        }
                    }
                    break;
                case BDevisToEdit.EntityInfoType.Livraison:
                    ItemToEdit!.EntityId_Livraison = selectedEntity.Id;
                    ItemToEdit!.EntityId_Livraison_EbpCode = selectedEntity.Reference;
                    ItemToEdit!.EntityId_Livraison_EbpAdr_SiteNum = !result?.EbpAdr_SiteNum?.Any() ?? true ? "0" : result?.EbpAdr_SiteNum;
                    ItemToEdit!.EntityId_Livraison_EbpAdr_Code = result?.Code;


                    SelectedEntityLivraisonName = selectedEntity.Name + " - " + result?.Street + " - " + result?.ZipCode + " - " + result?.City;
                    break;

            }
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
            var entity = new BEntityToEdit
            {
                CompanyId = tw?.CurrentCompanyId ?? 0,
                Name = "<Nouveau tiers>",
                EbpTypeId = EntityType.Customer,
            };

            var formEditViewModel = ActivatorUtilities.CreateInstance<EntityEditViewModel>(App.CurrentApp.Services, entity);
            this.UI.OpenWindow<EntityEditView, BEntityToEdit>(formEditViewModel);
        }

        private bool CanSelectAddressContractant() => ItemToEdit?.EntityId_Contractant.HasValue == true && !IsReadOnly;
        [RelayCommand(CanExecute = nameof(CanSelectAddressContractant))]
        private async Task SelectAddressContractantAsync()
        {
            BEntityToEdit entityToEdit = new BEntityToEdit
            {
                Id = ItemToEdit?.EntityId_Contractant,
                EbpCode = ItemToEdit?.EntityId_Contractant_EbpCode,
                Name = SelectedEntityContractantName,
            };

            if (entityToEdit is not null)
            {
                //Open the address selection view
                var selectionViewModel = ActivatorUtilities.CreateInstance<EntityAddressSelectViewModel>(App.CurrentApp.Services, entityToEdit.Id!);
                var result = await this.UI.ShowDialogAsync<EntityAddressSelectView, EntityAddressToList?>(selectionViewModel);

                //Update UI
                ItemToEdit!.EntityId_Contractant_EbpAdr_SiteNum = !result?.EbpAdr_SiteNum?.Any() ?? true ? "0" : result?.EbpAdr_SiteNum;
                ItemToEdit!.EntityId_Contractant_EbpAdr_Code = result?.Code;
                SelectedEntityContractantName = entityToEdit.Name + " - " + result?.Street + " - " + result?.ZipCode + " - " + result?.City;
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
            var entity = new BEntityToEdit
            {
                CompanyId = tw?.CurrentCompanyId ?? 0,
                Name = "<Nouveau tiers>",
                EbpTypeId = EntityType.Customer,
            };

            var formEditViewModel = ActivatorUtilities.CreateInstance<EntityEditViewModel>(App.CurrentApp.Services, entity);
            this.UI.OpenWindow<EntityEditView, BEntityToEdit>(formEditViewModel);
        }


        private bool CanSelectAddressFacture() => ItemToEdit?.EntityId_Facture.HasValue == true && !IsReadOnly;

        [RelayCommand(CanExecute = nameof(CanSelectAddressFacture))]
        private async Task SelectAddressFactureAsync()
        {
            BEntityToEdit entityToEdit = new BEntityToEdit
            {
                Id = ItemToEdit?.EntityId_Facture,
                EbpCode = ItemToEdit?.EntityId_Facture_EbpCode,
                Name = SelectedEntityFactureName,
            };

            if (entityToEdit is not null)
            {
                //Open the address selection view
                var selectionViewModel = ActivatorUtilities.CreateInstance<EntityAddressSelectViewModel>(App.CurrentApp.Services, entityToEdit.Id!);
                var result = await this.UI.ShowDialogAsync<EntityAddressSelectView, EntityAddressToList?>(selectionViewModel);

                //Update UI
                ItemToEdit!.EntityId_Facture_EbpAdr_SiteNum = !result?.EbpAdr_SiteNum?.Any() ?? true ? "0" : result?.EbpAdr_SiteNum;
                ItemToEdit!.EntityId_Facture_EbpAdr_Code = result?.Code;
                SelectedEntityFactureName = entityToEdit.Name + " - " + result?.Street + " - " + result?.ZipCode + " - " + result?.City;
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
            var entity = new BEntityToEdit
            {
                CompanyId = tw?.CurrentCompanyId ?? 0,
                Name = "<Nouveau tiers>",
                EbpTypeId = EntityType.Customer,
            };

            var formEditViewModel = ActivatorUtilities.CreateInstance<EntityEditViewModel>(App.CurrentApp.Services, entity);
            this.UI.OpenWindow<EntityEditView, BEntityToEdit>(formEditViewModel);
        }

        private bool CanSelectAddressLivraison() => ItemToEdit?.EntityId_Livraison.HasValue == true && !IsReadOnly;

        [RelayCommand(CanExecute = nameof(CanSelectAddressLivraison))]
        private async Task SelectAddressLivraisonAsync()
        {
            BEntityToEdit entityToEdit = new BEntityToEdit
            {
                Id = ItemToEdit?.EntityId_Livraison,
                EbpCode = ItemToEdit?.EntityId_Livraison_EbpCode,
                Name = SelectedEntityLivraisonName,
            };

            if (entityToEdit is not null)
            {
                //Open the address selection view
                var selectionViewModel = ActivatorUtilities.CreateInstance<EntityAddressSelectViewModel>(App.CurrentApp.Services, entityToEdit.Id!);
                var result = await this.UI.ShowDialogAsync<EntityAddressSelectView, EntityAddressToList?>(selectionViewModel);

                //Update UI                
                ItemToEdit!.EntityId_Livraison_EbpAdr_SiteNum = !result?.EbpAdr_SiteNum?.Any() ?? true ? "0" : result?.EbpAdr_SiteNum;
                ItemToEdit!.EntityId_Livraison_EbpAdr_Code = result?.Code;
                SelectedEntityLivraisonName = entityToEdit.Name + " - " + result?.Street + " - " + result?.ZipCode + " - " + result?.City;
            }
        }
        #endregion
        #endregion

        #region deal
        [RelayCommand(CanExecute = nameof(CanModify))]
        private async Task CreateDealAsync()
        {
            var deal = new BDealToEdit
            {
                CompanyId = tw.CurrentCompany?.Id ?? 0,
            };

            var formEditViewModel = ActivatorUtilities.CreateInstance<DealEditViewModel>(App.CurrentApp.Services, deal);
            this.UI.OpenWindow<DealEditView, BDealToEdit>(formEditViewModel);
        }
        /// <summary>
        /// Editing a deal needs a linked deal with an id above zero and an editable form.
        /// </summary>
        private bool CanEditDeal() => ItemToEdit?.DealId is > 0 && !IsReadOnly;

        [RelayCommand(CanExecute = nameof(CanEditDeal))]
        private async Task EditDealAsync()
        {
            if (ItemToEdit?.DealId == null)
                return;

            var deal = new BDealToEdit
            {
                Id = ItemToEdit.DealId
            };

            // The edit window opens only when the deal could be loaded by its id.
            if (await deal.FilledById())
            {
                var formEditViewModel = ActivatorUtilities.CreateInstance<DealEditViewModel>(App.CurrentApp.Services, deal);
                this.UI.OpenWindow<DealEditView, BDealToEdit>(formEditViewModel);
            }
        }

        private bool CanRefreshDeal() => ItemToEdit?.DealId is > 0 && !IsReadOnly;
        [RelayCommand(CanExecute = nameof(CanRefreshDeal))]
        private async Task RefreshDealAsync()
        {
            if (ItemToEdit?.DealId == null)
                return;

            var deal = new BDealToEdit
            {
                Id = ItemToEdit.DealId
            };

            // Only the displayed deal name is refreshed from the database.
            if (await deal.FilledById())
            {
                ItemToEdit!.DealName = deal!.Name;
            }
        }
        #endregion


        #region lines
        /// <summary>
        /// Notifie les changements d'état pour toutes les commandes suite à une modification de sélection.
        /// </summary>
        partial void OnSelectedLigneChanged(BDevisLigneToEdit? value)
        {
            DeleteLigneCommand.NotifyCanExecuteChanged();
            PromoteLineCommand.NotifyCanExecuteChanged();
            DemoteLineCommand.NotifyCanExecuteChanged();
            ToggleSubTotalCommand.NotifyCanExecuteChanged();
            TransformToTitleLineCommand.NotifyCanExecuteChanged();

            //Notify state changes for Up/Down movement commands using a centralized method
            NotifyMoveCommandsState();
        }

        [RelayCommand(CanExecute = nameof(CanAddLigne))]
        private async Task AddLigneAsync()
        {
            // A line can only be added once a contracting party with a valid accounting code is
            // chosen.
            if (ItemToEdit is null || await ItemToEdit.EntityIdContractantAndEbpCodeIsGood() is false)
            {
                NotifyError("Impossible d'ajouter une ligne sans avoir sélectionné une contractant.");
                return;
            }

            if (ItemsProvider is not null)
            {
                var result = await this.UI.ShowDialogAsync<SearchSelectionItemView, BArticleToList?>(ActivatorUtilities.CreateInstance<SearchSelectionItemViewViewModel>(App.CurrentApp.Services, ItemsProvider));

                // The list is created even when the dialog is cancelled, so later code can rely on
                // it not being null.
                ItemToEdit!.Lignes ??= new();

                if (result is not null)
                {
                    var ligne = new BDevisLigneToEdit()
                    {
                        Devis = ItemToEdit,
                    };

                    switch (result.ArticleType!)
                    {
                        case BArticleToList.ARTICLE_TYPE.TITRE:
                            ligne = new BDevisLigneToEdit()
                            {
                                Devis = ItemToEdit,
                                LigneType = BDevisLigneToEdit.LINE_TYPE.TITRE,
                                Designation = result!.Description,
                                Qte1 = 0,
                                PUHT = 0,
                                EbpArtCode = result.EbpCode ?? "X", //Si un titre est créé, il est défini par défaut aussi comme un ARTICLE. Pratique quand une ligne existe avant un titre, il faut un article (non vide).
                            };
                            break;
                        default:
                            // Service articles need an extra confirmation; answering No adds
                            // nothing and skips the total refresh.
                            if (result.ArticleType == BArticleToList.ARTICLE_TYPE.SERVICE)
                            {
                                if (await this.UI.ShowMessageAsync("Confirmation", $"Un temps pour un devis ???" +
                                                                                   $"\r\nVoulez-vous vraiment continuer ?",
                                                                                   MessageBoxButton.YesNo) == false)
                                {
                                    return;
                                }
                            }

                            ligne = new BDevisLigneToEdit()
                            {
                                Devis = ItemToEdit,
                                EbpArtCode = result.EbpCode,
                                Designation = result!.Description,

                                Qte1 = 1,  //Si cliqué sur le + donc 1 ligne=1      

                                PU = result.BasePrice ?? 0,
                                PUHT = result.BasePrice ?? 0,

                                TVA = result.TVA,
                                TVA2 = result.TVA2,

                                DetailUp = result.ConfigUp,
                                DetailDown = result.ConfigDown,

                                LigneType = BDevisLigneToEdit.LINE_TYPE.ARTICLE,

                                EbpDescriptionComplementaire = result.DescriptionComplementaire,
                                EbpExterneProvenance = "DescArticle",
                            };

                            // The percentage price is copied only when it is above zero.
                            if (result.BasePriceN2Fid > 0)
                            {
                                ligne.PriceToPercent = result.BasePriceN2Fid;
                            }

                            break;
                    }

                    ItemToEdit!.Lignes.Add(ligne);
                    NotifySuccess("Contact ajouté !", $"un contact a été rajouté au devis", 1);

                    // ✅ SÉLECTION AUTOMATIQUE DE LA NOUVELLE LIGNE
                    SelectedLigne = ligne;

                    //✅ ALERTE SI STOCK NEGATIF
                    if (ligne.EbpArtCode?.Any() == true
                                && App.CurrentApp.EbpService is not null)
                    {
                        ArticleStockToList articleStockToList = new ArticleStockToList();
                        App.CurrentApp.EbpService.GetStockInfosByEbpCode(ligne.EbpArtCode, out articleStockToList);
                        if (articleStockToList.CalculatedStock is not null)
                        {
                            // The stock alert looks at DetailUp or DetailDown depending on PuIsUp,
                            // and is shown only when stock is zero or below and that detail is
                            // filled.
                            if (articleStockToList.CalculatedStock <= 0
                                && ligne.PuIsUp == false
                                && string.IsNullOrEmpty(ligne.DetailUp) == false)
                            {
                                await this.UI.ShowMessageAsync("Rupture de stock", $"Alerte stock négatif\r\n\r\n stock = {articleStockToList.CalculatedStock}", MessageBoxButton.OK);
                            }
                            else if (articleStockToList.CalculatedStock <= 0
                                && ligne.PuIsUp == true
                                && string.IsNullOrEmpty(ligne.DetailDown) == false)
                            {
                                await this.UI.ShowMessageAsync("Rupture de stock", $"Alerte stock négatif\r\n\r\n stock = {articleStockToList.CalculatedStock}", MessageBoxButton.OK);
                            }
                        }

                    }
                }
            }

            // The total window is rebuilt from the current lines after each add, including when no
            // line was added.
            if (ItemToEdit is not null) App.CurrentApp.tw!.CalculTotalWindow = new TotalWindow(ItemToEdit);

        }
        [RelayCommand(CanExecute = nameof(CanDeleteLigne))]
        private void DeleteLigne()
        {
            if (SelectedLigne is null || ItemToEdit?.Lignes is null) return;
            ItemToEdit.Lignes.Remove(SelectedLigne);

            var ebpArticle = SelectedLigne.EbpArtCode;

            if (ItemToEdit.Lignes.Any(l => l.EbpArtCode == ebpArticle))
            {
                // After the removal, the first remaining line with the same article code is
                // unselected.
                ItemToEdit.Lignes.Where(x => x.EbpArtCode == ebpArticle).First().IsSelected = false;
            }

            // Totals are recalculated because a line was removed.
            if (ItemToEdit is not null) App.CurrentApp.tw!.CalculTotalWindow = new TotalWindow(ItemToEdit);
        }

        [RelayCommand(CanExecute = nameof(CanAddLigne))]
        private void AddTitleLine()
        {
            if (ItemToEdit is null) return;
            ItemToEdit.Lignes ??= new();

            var ligne = new BDevisLigneToEdit()
            {
                Devis = ItemToEdit,
                LigneType = BDevisLigneToEdit.LINE_TYPE.TITRE,
                Designation = string.Empty,
                Qte1 = 0d,
                PUHT = 0,
                EbpArtCode = "X", //Si un titre est créé, il est défini par défaut aussi comme un ARTICLE. Utile quand une ligne existe avant un titre, il faut un article (non vide).
            };

            ItemToEdit.Lignes.Add(ligne);
            NotifySuccess("Contact ajouté !", $"un contact a été rajouté au devis", 1);
            SelectedLigne = ligne;
        }

        [RelayCommand(CanExecute = nameof(CanTransformToTitleLine))]
        /// <summary>
        /// Transforme un article en titre
        /// </summary>
        private void TransformToTitleLine()
        {
            if (ItemToEdit?.Lignes is null || SelectedLigne is null) return;

            SelectedLigne.LigneType = BDevisLigneToEdit.LINE_TYPE.TITRE;
            SelectedLigne.Qte1 = 0;
            SelectedLigne.PUHT = 0;
            // Set to zero even when it already is, so the total is recalculated when the quote is
            // saved.
            SelectedLigne.TotalHt = 0; //Forced to zero to trigger the calcul while saving ladatabase even if it's already zero

            // On sauvegarde l'ID de la ligne actuelle pour la retrouver après le réinitialisatiion de l'odre
            int? savedId = SelectedLigne.Id;

            // On réinitialise l'ordre
            ItemToEdit.EnsureOrder();

            // On trouve la ligne à sélectionner
            var index = ItemToEdit?.Lignes?.FindIndex(x => x.Id == savedId) ?? -1;

            //✅ Force le rafraîchissement de l'affichage du DataGrid
            SelectedLigne = null;

            //Replace the newly transaformed title in order 0
            //  The title line stay in place if not changed  
            //   but is moved to the first position in order if transformed into title. 
            if (ItemToEdit?.Lignes?.Count > 1 && index > 0)
            {
                ItemToEdit.Lignes.MoveItem(index, 0);
            }

            // ✅Sélémlection automatique de la nouvelle ligne
            SelectedLigne = ItemToEdit?.Lignes?[savedId == 0 ? 0 : index >= 0 ? index : 0];
        }

        private bool CanPromoteLine() => SelectedLigne is not null;
        [RelayCommand(CanExecute = nameof(CanPromoteLine))]
        private void PromoteLine()
        {
            if (ItemToEdit?.Lignes is null || SelectedLigne is null) return;

            var index = ItemToEdit?.Lignes?.FindIndex(x => x.Id == SelectedLigne.Id);
            // The first line is never moved up; a null index compares false and leaves the order
            // unchanged.
            if (index > 0) ItemToEdit!.Lignes!.MoveItem(index.Value, index.Value - 1);
            // EnsureOrder runs after every move so that the stored order follows the list
            // positions.
            ItemToEdit?.EnsureOrder();

            // ✅ Force rafraîchissement de l'affichage du DataGrid
            var movedLigne = SelectedLigne;
            // Assigning null and then the same line raises two changes, which forces the DataGrid
            // to redraw the moved row.
            SelectedLigne = null;
            SelectedLigne = movedLigne;

            //Notify state changes for Up/Down movement commands using a centralized method
            NotifyMoveCommandsState();
        }

        private bool CanDemoteLine() => SelectedLigne is not null;
        [RelayCommand(CanExecute = nameof(CanDemoteLine))]
        private void DemoteLine()
        {
            if (ItemToEdit?.Lignes is null || SelectedLigne is null) return;

            var index = ItemToEdit?.Lignes?.FindIndex(x => x.Id == SelectedLigne.Id);

            var count = ItemToEdit?.Lignes!.Count();

            // The last line is never moved down; with 5 lines an index of 4 is not below 4.
            if (index < count - 1)
            {
                ItemToEdit!.Lignes!.MoveItem(index.Value, index.Value + 1);

            }
            ItemToEdit?.EnsureOrder();

            // ✅ Force rafraîchissement de l'affichage du DataGrid
            var movedLigne = SelectedLigne;
            SelectedLigne = null;
            SelectedLigne = movedLigne;

            //Notify state changes for Up/Down movement commands using a centralized method
            NotifyMoveCommandsState();
        }

        /// <summary>
        /// Lines whose prices are hidden cannot be turned into a subtotal.
        /// </summary>
        private bool CanToggleSubTotal() => SelectedLigne is not null && string.IsNullOrWhiteSpace(SelectedLigne.EbpHidePrices);
        [RelayCommand(CanExecute = nameof(CanToggleSubTotal))]
        private void ToggleSubTotal()
        {
            if (SelectedLigne == null) return;

            if (SelectedLigne?.LigneType == BDevisLigneToEdit.LINE_TYPE.SOUSTOTAL)
            {
                // The previous type, designation and quantity are restored, with 0 used when no
                // type or quantity was stored.
                SelectedLigne.LigneType = SelectedLigne.PreviousLigneType ?? 0;
                SelectedLigne.PreviousLigneType = 0;
                SelectedLigne.Designation = SelectedLigne.DesignationBefore;
                SelectedLigne.DesignationBefore = string.Empty;
                SelectedLigne.Qte1 = SelectedLigne.Qte1Before ?? 0;
                SelectedLigne.Qte1Before = 0;
            }
            else
            {
                // The original designation, type and quantity are kept so that toggling the
                // subtotal again can restore them.
                SelectedLigne!.DesignationBefore = SelectedLigne.Designation;
                SelectedLigne.PreviousLigneType = SelectedLigne.LigneType;
                SelectedLigne.Designation = "SOUS-TOTAL";
                SelectedLigne.LigneType = BDevisLigneToEdit.LINE_TYPE.SOUSTOTAL;

                //Store last qty before and set to zero
                SelectedLigne.Qte1Before = SelectedLigne.Qte1;
                SelectedLigne.Qte1 = 0;
            }
        }

        #endregion

        #region TOOLS
        private void NotifyMoveCommandsState()
        {
            PromoteLineCommand.NotifyCanExecuteChanged();
            DemoteLineCommand.NotifyCanExecuteChanged();
        }

        #endregion


        #region Pdfs

        [RelayCommand]
        /// <summary>
        /// Crée un pdf pour le bon de commande puis l'attache en BDD à la cde.
        /// </summary>
        private async Task AttachAllPdfAsync(bool generateCde)
        {
            if (ItemToEdit?.Guid is null) throw new Exception("BL guid is null");

            // PDFs are attached in a fixed order: the quote, then the order if requested, then the
            // same two again through the old path when a billing entity with an id above zero is
            // set.
            await AttachPdfAsync(old: false, false);
            if (generateCde) await AttachPdfAsync(false, true);

            if (ItemToEdit.EntityId_Facture.HasValue && ItemToEdit.EntityId_Facture.Value > 0)
            {
                await AttachPdfAsync(true, false);
                if (generateCde) await AttachPdfAsync(true, true);
            }
        }

        private async Task AttachPdfAsync(bool old, bool isCde = false)
        {
            string reportName = isCde ? "CDE" : "DEVIS"; //✅ Utilisez le bon rapport
            if (ItemToEdit?.Guid is null)
            {
                NotifyError("ItemToEdit?.Guid is null");
                return;
            }

            if (old == false)
            {
                // Only the order PDF is checked against an existing link, so a repeated call
                // attaches the quote PDF again.
                if (isCde && await IsAlreadyLinkedAsync(isCde) == true)
                {
                    System.Diagnostics.Debug.WriteLine($"{reportName} fichier ne sera pas relié : déjà relié.");
                    return;
                }

                // 1. Télécharger le BL depuis EBP (création/téléchargement)
                string? localFilePath = await App.CurrentApp.EbpService!.DownloadReportPdfAsync(ItemToEdit.Guid, reportName);
                // An id of 0 means the quote has no database row to link the file to, so the
                // downloaded file is not attached.
                if (ItemToEdit?.Id == 0) return;

                // 2. Vérification que le fichier existe
                if (string.IsNullOrEmpty(localFilePath) || !File.Exists(localFilePath))
                {
                    NotifyError($"Le fichier PDF du {reportName} n'a pas été généré correctement.");
                    return;
                }

                // 3. Sauvegarde BLOB + liaison BDD
                await SaveBlobAttachmentAsync(localFilePath, ItemToEdit.Id, null, isCDE: isCde);
            }
            else if (ItemToEdit.EntityId_Facture_EbpCode?.Any() == true) //old
            {
                if (isCde && (await IsAlreadyLinkedAsync(isCde) == true))
                {
                    System.Diagnostics.Debug.WriteLine($"{reportName} fichier ne sera pas relié : déjà relié.");
                    return;
                }

                // 1. Télécharger le BL depuis EBP (création/téléchargement)
                string? localFilePath = await App.CurrentApp.EbpService!.DownloadReportPdfAsync(ItemToEdit.Guid, reportName);
                if (ItemToEdit?.Id == 0) return;

                // 2. Vérification que le fichier existe
                if (string.IsNullOrEmpty(localFilePath) || !File.Exists(localFilePath))
                {
                    NotifyError($"Le fichier PDF du {reportName} n'a pas été généré correctement.");
                    return;
                }

                // 3. Sauvegarde BLOB + liaison BDD
                await SaveBlobAttachmentAsync(localFilePath, ItemToEdit.Id, null, isCDE: isCde);
            }

        }

        /// <summary>
        /// Vérifie si la Cde est déjà liée dans la base de données pour éviter les doublons.
        /// </summary>
        private async Task<bool> IsAlreadyLinkedAsync(bool isCde)
        {
            // An unsaved quote cannot have links, so it reports false without querying.
            if (ItemToEdit == null || ItemToEdit.Id == 0) return false;

            // Vérification asynchrone en base (si le fichier est déjà lié)
            string tableName = isCde ? "AppCdeFileEntityBl" : "AppEdiFileEntityBl";
            return await _service.IsAlreadyLinkedAsync(tableName, ItemToEdit.Id, isCde);
        }
        /// <summary>
        /// Enregistre le PDF dans la BDD en BLOB et crée le lien dans la base
        /// </summary>
        private async Task SaveBlobAttachmentAsync(string localFilePath, int BlId, long? existingAppFileId = null, bool isCDE = false)
        {
            // Nothing is stored for an unsaved quote or a file that has disappeared.
            if (BlId <= 0 || !File.Exists(localFilePath)) return;

            // Progress is shown at 50 during the save and always reset to 0 in finally.
            App.CurrentApp.MainRoot!.Progress = 50;

            IsBusy = true;

            try
            {
                // The extension is stored without its dot and in lower case: "Devis.PDF" gives
                // "pdf".
                var ext = (Path.GetExtension(localFilePath) ?? ".pdf").Trim('.').ToLower();

                // 1. Préparation de l'objet AppFileInfo pour l'attachement (ajout ou mise à jour)
                var fileInfo = new AppFileToNew
                {
                    Name = Path.GetFileNameWithoutExtension(localFilePath),
                    Extension = ext,
                    Data = File.ReadAllBytes(localFilePath)
                };

                // Order PDFs and quote PDFs are linked through different tables and module types,
                // matching the tables checked in IsAlreadyLinkedAsync.
                if (isCDE)
                {
                    await AppFileCdeEntityBlDatabase.EntityAttachedAsync(BlId,
                                                                         EntityAttachedModuleType.WPFDocBlCde,
                                                                         new List<AppFileToNew>() { fileInfo },
                                                                         SyncState.LocalOut);
                }
                else
                {
                    await AppFileEdiEntityBlDatabase.EntityAttachedAsync(BlId,
                                                                         EntityAttachedModuleType.WPFDocBlEdi,
                                                                         new List<AppFileToNew>() { fileInfo },
                                                                         SyncState.LocalOut);
                }
            }
            catch (FileNotFoundException ex)
            {
                Debug.WriteLine($"Le fichier {localFilePath} disparue : {ex.Message}");
                // The finally block still runs, so the busy flag and the progress are reset.
                return; // Stoppe la procédure
            }
            catch (Exception ex)
            {
                // Other errors are only written to the debug output and are not rethrown, so the
                // caller carries on as if the file were attached.
                Debug.WriteLine($"Erreur FTP de {nameof(SaveBlobAttachmentAsync)} : {ex.Message}");
            }
            finally
            {
                IsBusy = false;

                App.CurrentApp.MainRoot!.Progress = 0;
            }
        }
        #endregion


    }
}
