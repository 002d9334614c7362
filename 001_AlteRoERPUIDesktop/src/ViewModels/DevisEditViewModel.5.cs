using System;
using System.Threading.Tasks;
using Accecia.Framework.Net.UI.Core.Messages;
using Accecia.Framework.Net.UI.Core.Model;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using static AlteRo.ERP.Shared.Enums;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Desktop.Views;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using ValidationDialogView = AlteRo.ERP.UI.Desktop.Views.ValidationDialogView;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    internal partial class DevisEditViewModel : ERPFormViewModelBase<BDevisToEdit>
    {
        #region Initialize
        protected override async Task InitializeAsync()
        {
            InitializeProviders();
            await LoadReferenceDataAsync();
            await LoadSellersAsync();
            await LoadEntityAsync();
        }
        #endregion

        #region Load

        protected override async Task<BDevisToEdit?> LoadItemAsync()
        {
            // Held true for the whole load and reset in finally, so it is cleared even when a call
            // throws.
            _isLoading = true;
            try
            {
                if (ItemToEdit?.Id != null || ItemToEdit?.SourceSaleDocumentId != null)
                {
                    ApiResult<BDevisToEdit>? apir = null;

                    // RESTAURATION : Si on clique sur une ligne d'historique (un ancien devis)
                    if (ItemToEdit.SourceSaleDocumentId.HasValue)
                    {
                        apir = await _service.Devis_GetFromArchiveAsync(ItemToEdit.SourceSaleDocumentId.Value);
                    }
                    // SÉCURITÉ : Si c'est un devis brouillon déjà sauvegardé en base
                    else if (ItemToEdit.Id.HasValue)
                    {
                        apir = await _service.Devis_GetForEditAsync(ItemToEdit.Id.Value);
                    }

                    if (apir != null && apir.Data != null && HandleApiResult(apir))
                    {
                        var data = apir.Data;

                        // 1. Recalcul des totaux
                        data.RefreshCalculs();

                        // 2. GESTION DU CLONAGE OU DU MODE DUPLICATION
                        if (ItemToEdit.SourceSaleDocumentId != null)
                        {
                            data.Id = null;
                            data.SourceSaleDocumentId = ItemToEdit.SourceSaleDocumentId;
                            foreach (var ligne in data.Lignes) ligne.Id = null;
                        }
                        // Sinon : en mode duplication,
                        // nous remettons à zéro les champs critiques
                        else if (_isDuplicate)
                        {
                            data.Id = null;
                            data.NumeroDevis = null;
                            data.Statut = StatutDevis.Brouillon;
                            data.DateDevis = DateTime.Today;
                            data.DateValidite = DateTime.Today.AddDays(30);
                            foreach (var ligne in data.Lignes) ligne.Id = null;
                        }

                        // 3. Synchronisation des collections internes
                        RefreshSubLists(data);

                        // 4. Initialisations auxiliaires
                        await LoadSelectedEntityAsync(data);
                        UpdateSelectedEntityName();
                        // Any status other than Brouillon locks the form, so a generated quote
                        // opens read-only.
                        IsReadOnly = (data.Statut != StatutDevis.Brouillon);

                        return data;
                    }
                }

                // Reached when there is nothing to fetch or the fetch failed, so the item passed
                // in, or an empty one, is edited as a new quote.
                var local = ItemToEdit ?? new BDevisToEdit();
                if (local.DateDevis == default) local.DateDevis = DateTime.Today;
                // New quotes default to one calendar month of validity, whereas duplicates get a
                // flat 30 days.
                if (!local.DateValidite.HasValue) local.DateValidite = DateTime.Today.AddMonths(1);

                // Auto-assignation du commercial si vierge
                if (!local.SellerUserId.HasValue)
                {
                    local.SellerUserId = _account.CurrentUser?.Id;
                }
                return local;
            }
            finally
            {
                _isLoading = false;
            }
        }

        #endregion

        #region Commands

        [RelayCommand]
        private async Task GenerateDevis(bool openEmail)
        {
            if (ItemToEdit == null) return;

            var confirmed = await UI.ConfirmAsync<ValidationDialogView>(
                "Générer le devis définitif ?\nCela attribuera un numéro final et verrouillera le document.",
                vm =>
                {
                    vm.IconValidationKey = "ProgressQuestion";
                    vm.LabelForValidation = "Générer !";
                });

            if (!confirmed) return;

            try
            {
                IsBusy = true;
                
                // 1. Sauvegarde préalable pour garantir l'état SQL
                var savedId = await SaveCoreAsync();
                if (savedId == null) return;

                // 2. Appel au service de génération
                var apir = await _service.Devis_GenerateAsync(ItemToEdit);
                
                // On failure nothing local changes and no reload occurs, so the user keeps the
                // current edits.
                if (apir?.IsSuccess == true && apir.Data != null)
                {
                    NotifySuccess("Devis généré avec succès.");
                    
                    // Mise à jour de l'affichage local
                    ItemToEdit.Id = apir.Data.SavedItemId;
                    ItemToEdit.NumeroDevis = apir.Data.NewDevisNumber;

                    // Lets other open screens refresh with the new id and number.
                    WeakReferenceMessenger.Default.Send(new EntityChangedMessage<BDevisToEdit>(ItemToEdit));

                    // 3. Gestion de l'envoi par mail si demandé
                    if (openEmail)
                    {
                        await PrepareDevisEmailAsync(apir.Data);
                    }

                    // Reloads from the server so the status and read-only lock reflect the
                    // generated quote.
                    await LoadEntityCommand.ExecuteAsync(null);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        [RelayCommand]
        private async Task OpenEditDeal()
        {
            // Only quotes linked to a deal can open it.
            if (ItemToEdit?.DealId == null) return;
            var dealViewModel = ActivatorUtilities.CreateInstance<DealEditViewModel>(App.CurrentApp.Services, new BDealToEdit() { Id = ItemToEdit.DealId });
            UI.OpenWindow<DealEditView, BDealToEdit>(dealViewModel, null, false, OnDealEditClosed, null);
        }

        #endregion
    }
}
