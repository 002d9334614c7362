/*
 * Drives the dialog that creates or edits a deal. InitializeAsync sets up address and customer
 * search providers and an observations child view model, loads the deal, copies its attachments
 * into an observable list, then loads the customers' addresses and the nearby deals. Saving sends
 * ItemToEdit and, when an id comes back, writes it into the deal and the dialog results and
 * re-evaluates the id-dependent commands. Actor selection and the selected actor's entity are kept
 * in step by the two partial change handlers, and each entity change reloads AvailableAddresses.
 * An integer version counter lets overlapping address reloads keep only the latest result.
 */
using System.Collections.ObjectModel;
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.WPF.Controls.Providers;
using Accecia.Framework.Net.UI.WPF.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HandyControl.Tools.Extension;
using Microsoft.Extensions.DependencyInjection;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;

namespace AlteRo.ERP.UI.Desktop.ViewModels;

/// <summary>
/// ViewModel de la vue d'édition d'une affaire
/// </summary>
internal partial class DealEditViewModel : ERPFormViewModelBase<BDealToEdit>, IDialogResultable<BDealToEdit>
{
    // --- Propriétés du titre contextuel ---

    public override string Title
        => ItemToEdit?.Id > 0
            ? $"Affaire : {ItemToEdit?.Caption}"
            : "Nouvelle affaire";

    public override string IconKey
        => "Pencil";

    /// <summary>
    /// A deal whose Id is null or not above zero counts as new, because the lifted comparison with
    /// a null Id gives false.
    /// </summary>
    public override string Subtitle
        => ItemToEdit?.Id > 0
            ? $"Code EBP : {ItemToEdit?.EbpId}"
            : "Renseigner la nouvelle affaire";

    // --- Résultat du dialog ---

    BDealToEdit IDialogResultable<BDealToEdit>.Result { get; set; }

    /// <summary>
    /// Forwards to the base CloseAction, so a host that sets the action through IDialogResultable
    /// closes the same form as the base class does.
    /// </summary>
    Action IDialogResultable<BDealToEdit>.CloseAction
    {
        get => base.CloseAction;
        set => base.CloseAction = value;
    }

    /// <summary>
    /// Null until InitializeAsync assigns it.
    /// </summary>
    [ObservableProperty]
    public partial IAsyncSuggestionProvider? AddressesProvider { get; set; }

    [ObservableProperty]
    public partial IAsyncSuggestionProvider? CustomersProvider { get; set; }

    /// <summary>
    /// Pièces jointes de l'affaire
    /// </summary>
    public ObservableCollection<AppFileInfoToList> Attachments { get; } = [];

    // --- Propriétés calculées pour l'affichage de la carte ---

    /// <summary>
    /// Indique si les coordonnées GPS du chantier sont disponibles
    /// </summary>
    public bool HasCoordinates
        => ItemToEdit?.SelectedAddress_Chantier?.Latitude is not null
        && ItemToEdit?.SelectedAddress_Chantier?.Longitude is not null;

    // --- Propriétés de sélection ---

    [ObservableProperty]
    public partial AppFileInfoToList? SelectedAttachment { get; set; }

    // --- Actors & Available Addresses ---

    [ObservableProperty]
    public partial ObservableCollection<BAddressToEdit> AvailableAddresses { get; set; } = [];

    /// <summary>
    /// Each change rebuilds SelectedActorEntity in OnSelectedActorChanged.
    /// </summary>
    [ObservableProperty]
    public partial DealActorToList? SelectedActor { get; set; }

    /// <summary>
    /// Bound both ways with SelectedActor: setting it writes Id and Name back into the selected
    /// actor and starts an address reload.
    /// </summary>
    [ObservableProperty]
    public partial EntityToList? SelectedActorEntity { get; set; }

    // --- ViewModels enfants Observations ---

    [ObservableProperty]
    public partial DealObservationsViewModel? ObservationsViewModel { get; set; }

    // --- Propriétés pour le radar de proximité ---

    [ObservableProperty]
    public partial double RadiusInKm { get; set; } = 50;

    /// <summary>
    /// Filled by SearchNearbyAsync and cleared at the start of every search.
    /// </summary>
    public ObservableCollection<AlteRo.ERP.Shared.Model.DealNearbyResult> NearbyDeals { get; } = [];

    /// <summary>
    /// Incremented at the start of each LoadAvailableAddressesAsync. A load whose captured value no
    /// longer matches after its awaits drops its results. Example: load A takes 1, load B takes 2
    /// before A ends; when A finishes, 1 != 2, so only B fills the list.
    /// </summary>
    private int availableAddressesLoadVersion;

    /// <summary>
    /// Constructeur
    /// </summary>
    public DealEditViewModel(
        IAppLogger appLogger,
        IDesktopUIService uiService,
        IERPService service,
        ERPAccountStore accountStore,
        BDealToEdit? instance
    )
        : base(appLogger, uiService, service, accountStore, instance)
    {
    }

    /// <summary>
    /// Appelé quand la propriété ItemToEdit change → invalider les états dépendants
    /// </summary>
    protected override void OnItemToEditPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
    {
        // The base handling runs before the dependent notifications below.
        base.OnItemToEditPropertyChanged(e);

        // Notifier les propriétés calculées qui dépendent de ItemToEdit
        if (e.PropertyName == nameof(BDealToEdit.Caption))
        {
            OnPropertyChanged(nameof(Title));
        }
        // Réagir aux changements de l'adresse chantier
        if (e.PropertyName == nameof(BDealToEdit.SelectedAddress_Chantier))
        {
            // HasCoordinates is computed from the chantier address, so bindings only see a new
            // address through this raise.
            OnPropertyChanged(nameof(HasCoordinates));
        }
    }

    /// <summary>
    /// Initialisation : charger les données en lookup
    /// </summary>
    protected override async Task InitializeAsync()
    {
        // The lambda reads the company at each search, so it follows the loaded deal. If there is
        // no deal company it uses the current account company, and 0 if that is missing too.
        AddressesProvider = new AsyncSuggestionProvider(async (filter) =>
        {
            ApiResult<AddressSearchResponse>? response = await _service.Address_SearchAsync(new AddressSearchRequest { CompanyId = ItemToEdit?.CompanyId ?? _accountStore.CurrentCompany?.Id ?? 0, SearchTerm = filter });
            return response?.Data?.Items ?? Enumerable.Empty<AddressToList>();
        });

        // Same company fallback as the address provider. A null response or null data gives an
        // empty sequence, not null.
        CustomersProvider = new AsyncSuggestionProvider(async (filter) =>
        {
            ApiResult<EntitySearchResponse>? response = await _service.Entity_SearchAsync(new EntitySearchRequest { CompanyId = ItemToEdit?.CompanyId ?? _accountStore.CurrentCompany?.Id ?? 0, SearchTerm = filter });
            return response?.Data?.Items ?? Enumerable.Empty<EntityToList>();
        });

        // Built through the application's service container, which supplies its constructor
        // dependencies.
        ObservationsViewModel = ActivatorUtilities.CreateInstance<DealObservationsViewModel>(App.CurrentApp.Services);

        // Attachments and the observations id are read after the load, once ItemToEdit holds the
        // loaded deal.
        await base.InitializeAsync();
        await LoadEntityAsync();

        // Après chargement de l'item, récupérer la liste des attachments
        if (ItemToEdit is not null)
        {
            // Cleared first so a repeated initialization does not duplicate entries. The list
            // holds the same instances as ItemToEdit.Attachments, which UnlinkFileAsync relies on
            // when it removes the selection from both.
            Attachments.Clear();
            foreach (AppFileInfoToList attachment in ItemToEdit.Attachments)
            {
                Attachments.Add(attachment);
            }
        }

        // Initialiser la VM d'observations avec l'ID (si en édition)
        if (ObservationsViewModel is not null)
        {
            // A new deal passes a null DealId.
            ObservationsViewModel.DealId = ItemToEdit?.Id;
            await ObservationsViewModel.InitializeCommand.ExecuteAsync(null);
        }

        // Lookups
        await LoadAvailableAddressesAsync();

        // Load Deal Radar
        if (ItemToEdit?.Id > 0)
        {
            // Only a saved deal has an id to search around.
            await SearchNearbyCommand.ExecuteAsync(null);
        }

        // These CanExecute checks read ItemToEdit.Id, which is only known after the load.
        AddFileCommand.NotifyCanExecuteChanged();
        SearchNearbyCommand.NotifyCanExecuteChanged();
        UnlinkFileCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Charge l'entité à éditer
    /// </summary>
    protected override async Task<BDealToEdit> LoadEntityCoreAsync()
    {
        // New deals (null or non-positive Id) skip the fetch and fall through to the final return.
        if (ItemToEdit?.Id > 0)
        {
            ApiResult<BDealToEdit> result = await _service.Deal_GetForEditAsync(ItemToEdit.Id.Value);
            // A failed call or missing data also falls through, returning the current ItemToEdit
            // unchanged.
            if (result != null && HandleApiResult(result) && result.Data != null)
            {
                BDealToEdit deal = result.Data;
                
                // Les IDs ne sont pas chargés automatiquement dans le ToEdit, il faut simuler la sélection pour l'affichage
                if (deal.AddressId_Chantier != null)
                {
                    // Each address id costs one extra call. A failed fetch leaves that selection
                    // as the deal came back from the server.
                    ApiResult<BAddressToEdit>? addrChantier = await _service.Address_GetForEditAsync(deal.AddressId_Chantier.Value);
                    if (addrChantier?.IsSuccess == true && addrChantier.Data != null)
                        deal.SelectedAddress_Chantier = addrChantier.Data;
                }

                if (deal.AddressId_Facturation != null)
                {
                    ApiResult<BAddressToEdit>? addrFacturation = await _service.Address_GetForEditAsync(deal.AddressId_Facturation.Value);
                    if (addrFacturation?.IsSuccess == true && addrFacturation.Data != null)
                        deal.SelectedAddress_Facturation = addrFacturation.Data;
                }

                if (deal.AddressId_DonneurOrdre != null)
                {
                    ApiResult<BAddressToEdit>? addrDonneurOrdre = await _service.Address_GetForEditAsync(deal.AddressId_DonneurOrdre.Value);
                    if (addrDonneurOrdre?.IsSuccess == true && addrDonneurOrdre.Data != null)
                        deal.SelectedAddress_DonneurOrdre = addrDonneurOrdre.Data;
                }

                return deal;
            }
        }

        // A new deal keeps the instance it was opened with, or gets an empty BDealToEdit when
        // there was none.
        return ItemToEdit ?? new BDealToEdit();
    }

    /// <summary>
    /// Sauvegarde l'entité
    /// </summary>
    protected override async Task<object?> SaveCoreAsync()
    {
        if (ItemToEdit != null)
        {
            ApiResult<int?> result = await _service.Deal_EditAsync(ItemToEdit);
            // Only a returned id value counts as saved. A successful call without a value still
            // returns null.
            if (result != null && HandleApiResult(result))
            {
                if (result.Data.HasValue)
                {
                    // Writing the id back makes the deal count as existing: Title, Subtitle and
                    // the file and nearby commands now see Id > 0.
                    ItemToEdit.Id = result.Data.Value;
                    ((IDialogResultable<BDealToEdit>)this).Result = ItemToEdit;
                    // The interface Result carries the deal object, while the base Result carries
                    // the numeric id.
                    Result = result.Data.Value;

                    // Mettre à jour l'ID dans le ViewModel des observations pour charger l'historique
                    if (ObservationsViewModel is not null)
                    {
                        // Only the id is updated here; the observations are not re-initialized.
                        ObservationsViewModel.DealId = result.Data.Value;
                    }

                    AddFileCommand.NotifyCanExecuteChanged(); // nécessite ID
                    SearchNearbyCommand.NotifyCanExecuteChanged(); // nécessite ID
                    return result.Data.Value;
                }
            }
        }
        // Reached when there is no item, the call fails, or no id is returned.
        return null;
    }

    /// <summary>
    /// Recalcule CanExecute de toutes les commandes
    /// </summary>
    protected override void RefreshCommandsState()
    {
        base.RefreshCommandsState();
        AddFileCommand.NotifyCanExecuteChanged();
        SearchNearbyCommand.NotifyCanExecuteChanged();
    }
    /// <summary>
    /// Mise à jour des commandes sur sélection PJ
    /// </summary>
    partial void OnSelectedAttachmentChanged(AppFileInfoToList? value)
    {
        // Both CanExecute checks read SelectedAttachment.
        DownloadFileCommand.NotifyCanExecuteChanged();
        UnlinkFileCommand.NotifyCanExecuteChanged();
    }
    /// <summary>
    /// Vérifie si le téléchargement de fichier est autorisé
    /// </summary>
    private bool CanDownloadFile()
        => SelectedAttachment != null;

    /// <summary>
    /// Télécharge le fichier sélectionné et l'ouvre
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanDownloadFile))]
    private async Task DownloadFileAsync()
    {
        // Repeats the CanExecute test, because ExecuteAsync can be called without it.
        if (SelectedAttachment == null) return;

        IsBusy = true;
        try
        {
            // A missing name becomes an empty string and a missing extension defaults to ".pdf".
            await _service.DownloadAndOpenFileAsync(
                SelectedAttachment.AppFileId,
                SelectedAttachment.Name ?? string.Empty,
                SelectedAttachment.Extension ?? ".pdf"
            );
        }
        catch (Exception ex)
        {
            NotifyError($"Erreur lors du téléchargement : {ex.Message}");
        }
        finally
        {
            // Reset in finally, so the busy flag clears even after an exception.
            IsBusy = false;
        }
    }

    /// <summary>
    /// Supprime le fichier sélectionné du serveur et le retire de la liste locale
    /// </summary>
    private bool CanUnlinkFile()
        => SelectedAttachment != null && ItemToEdit?.Id is > 0;

    /// <summary>
    /// Also needs a saved deal, because the unlink call takes the deal id.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanUnlinkFile))]
    private async Task UnlinkFileAsync()
    {
        if (SelectedAttachment == null || ItemToEdit?.Id == null) return;

        IsBusy = true;
        try
        {
            ApiResult<bool>? result = await _service.Deal_UnlinkFileAsync(ItemToEdit.Id.Value, SelectedAttachment.AppFileId);

            // A refusal is reported by HandleApiResult.
            if (result is not null && HandleApiResult(result))
            {
                // The local lists change only after the server accepts. Removal works because both
                // lists share the same instances.
                Attachments.Remove(SelectedAttachment);
                ItemToEdit.Attachments.Remove(SelectedAttachment);
            }
        }
        catch (Exception ex)
        {
            NotifyError($"Erreur lors de la suppression du fichier : {ex.Message}");
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Vérifie si l'ajout de fichier est autorisé
    /// </summary>
    private bool CanAddFile()
        => ItemToEdit?.Id is > 0;

    /// <summary>
    /// Ajouter un fichier joint
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanAddFile))]
    private async Task AddFileAsync()
    {
        // Returns when there is no id or the id is 0.
        if (ItemToEdit?.Id is null or 0) return;

        Microsoft.Win32.OpenFileDialog dialog = new()
        {
            Filter = "Tous les fichiers (*.*)|*.*",
            Title = "Sélectionner un fichier à joindre",
        };

        // Cancelling (false or null) returns before IsBusy is set, so nothing needs resetting.
        if (dialog.ShowDialog() != true) return;

        IsBusy = true;
        try
        {
            ApiResult<int?> result = await _service.Deal_AddFileAsync(
                ItemToEdit.Id.Value,
                dialog.FileName
            );

            if (result.IsSuccess && result.Data.HasValue)
            {
                // The whole deal is fetched again and only its attachment list is kept, so the
                // local list mirrors the server instead of guessing the new entry.
                ApiResult<BDealToEdit> reload
                    = await _service.Deal_GetForEditAsync(ItemToEdit.Id.Value);

                if (reload.IsSuccess && reload.Data != null)
                {
                    // Replaces the deal's collection reference, then rebuilds the observable copy
                    // from it.
                    ItemToEdit.Attachments = reload.Data.Attachments;
                    Attachments.Clear();
                    foreach (AppFileInfoToList attachment in ItemToEdit.Attachments)
                    {
                        Attachments.Add(attachment);
                    }
                }

                NotifyInfo("Fichier ajouté avec succès !");
            }
            else
            {
                // The server message is preferred, with a generic text as fallback.
                NotifyError(result.ErrorMessage ?? "Erreur lors de l'ajout du fichier.");
            }
        }
        catch (Exception ex)
        {
            NotifyError($"Erreur de communication : {ex.Message}");
        }
        finally
        {
            IsBusy = false;
        }
    }

    // ================================================================
    // ADRESSES DYNAMIQUES
    // ================================================================

    /// <summary>
    /// Load addresses of selected customers
    /// </summary>
    public async Task LoadAvailableAddressesAsync()
    {
        if (ItemToEdit == null) return;
        // Only the latest of overlapping reloads fills the list.
        int loadVersion = ++availableAddressesLoadVersion;

        // Only "Customer" actors with an entity count, and duplicates are removed. Example: actors
        // Customer 5, Customer 5 and Supplier 7 give [5]. A null Actors list gives an empty list.
        List<int> customerIds = ItemToEdit.Actors?
            .Where(a => a.EntityId.HasValue && a.ActorType == "Customer")
            .Select(a => a.EntityId!.Value)
            .Distinct()
            .ToList() ?? new List<int>();

        if (!customerIds.Any())
        {
            // With no customers the list is emptied, but the deal's three selected addresses are
            // kept.
            AvailableAddresses.Clear();
            OnPropertyChanged(nameof(HasCoordinates));
            return;
        }

        List<BAddressToEdit> aggregatedAddresses = new();
        
        foreach (int customerId in customerIds)
        {
            // One search per customer, then one more call per hit to get the full BAddressToEdit.
            // Failed calls are skipped without a message.
            var request = new AddressSearchRequest { CompanyId = ItemToEdit.CompanyId, EntityId = customerId };
            var response = await _service.Address_SearchAsync(request);
            if (response?.IsSuccess == true && response.Data?.Items != null)
            {
                foreach (var item in response.Data.Items)
                {
                    var addressEdit = await _service.Address_GetForEditAsync(item.Id);
                    if (addressEdit?.IsSuccess == true && addressEdit.Data != null)
                    {
                        aggregatedAddresses.Add(addressEdit.Data);
                    }
                }
            }
        }

        // A newer reload has started since this one, so these results are dropped.
        if (loadVersion != availableAddressesLoadVersion) return;
        AvailableAddresses.Clear();
        foreach (var addr in aggregatedAddresses)
        {
            AvailableAddresses.Add(addr);
        }

        // Si l'entité liaison est dans la liste déroulante
        if (ItemToEdit != null)
        {
            if (ItemToEdit.SelectedAddress_Chantier != null)
            {
                // Swaps the selection for the instance with the same Id from AvailableAddresses,
                // so the selection and the list hold the same object. Without a match the
                // selection is left as is.
                var match = AvailableAddresses.FirstOrDefault(a => a.Id == ItemToEdit.SelectedAddress_Chantier.Id);
                if (match != null) ItemToEdit.SelectedAddress_Chantier = match;
            }
            if (ItemToEdit.SelectedAddress_Facturation != null)
            {
                var match = AvailableAddresses.FirstOrDefault(a => a.Id == ItemToEdit.SelectedAddress_Facturation.Id);
                if (match != null) ItemToEdit.SelectedAddress_Facturation = match;
            }
            if (ItemToEdit.SelectedAddress_DonneurOrdre != null)
            {
                var match = AvailableAddresses.FirstOrDefault(a => a.Id == ItemToEdit.SelectedAddress_DonneurOrdre.Id);
                if (match != null) ItemToEdit.SelectedAddress_DonneurOrdre = match;
            }
            
            // With exactly one address, every empty selection takes it and filled selections are
            // kept. Example: a new deal whose only customer has one address gets it as chantier,
            // facturation and donneur d'ordre.
            if (AvailableAddresses.Count == 1)
            {
                var singleAddress = AvailableAddresses[0];
                if (ItemToEdit.SelectedAddress_Chantier == null) ItemToEdit.SelectedAddress_Chantier = singleAddress;
                if (ItemToEdit.SelectedAddress_Facturation == null) ItemToEdit.SelectedAddress_Facturation = singleAddress;
                if (ItemToEdit.SelectedAddress_DonneurOrdre == null) ItemToEdit.SelectedAddress_DonneurOrdre = singleAddress;
            }
        }
        
        // Mise à jour de l'UI
        OnPropertyChanged(nameof(HasCoordinates));
    }

    // ================================================================

    /// <summary>
    /// Déclenchement de la recherche d'affaires à proximité
    /// </summary>
    private bool CanSearchNearby()
        => ItemToEdit?.Id is > 0;

    /// <summary>
    /// Recherche
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanSearchNearby))]
    private async Task SearchNearbyAsync()
    {
        if (ItemToEdit?.Id is null or 0) return;

        IsBusy = true;
        try
        {
            // Uses the current RadiusInKm, 50 unless changed.
            var result = await _service.Deal_GetNearbyAsync(ItemToEdit.Id.Value, RadiusInKm);
            // Cleared before the success test, so a failed search leaves an empty list.
            NearbyDeals.Clear();
            if (result.IsSuccess && result.Data != null)
            {
                foreach (var item in result.Data) NearbyDeals.Add(item);
            }
        }
        catch (Exception ex)
        {
            NotifyError($"Erreur lors de la recherche des affaires à proximité : {ex.Message}");
        }
        finally
        {
            IsBusy = false;
            // Raised in finally, so bindings refresh after an error too.
            OnPropertyChanged(nameof(NearbyDeals));
        }
    }

    // ================================================================

    /// <summary>
    /// Ajoute un acteur (par défaut Customer)
    /// </summary>
    [RelayCommand]
    private void AddActor()
    {
        if (ItemToEdit is null) return;
        // A new actor has no entity, so it does not change the addresses until one is chosen.
        DealActorToList newActor = new DealActorToList
        {
            ActorType = "Customer"
        };
        ItemToEdit.Actors.Add(newActor);
        // Triggers OnSelectedActorChanged, which sets SelectedActorEntity to null; when that was
        // not already null, this also starts an address reload.
        SelectedActor = newActor;
    }

    /// <summary>
    /// Supprime l'acteur sélectionné
    /// </summary>
    [RelayCommand]
    private void DeleteActor()
    {
        if (ItemToEdit is null || SelectedActor is null) return;
        ItemToEdit.Actors.Remove(SelectedActor);
        // SelectedActor is cleared before the entity handler runs, so the removed actor gets no
        // write-back.
        SelectedActor = null;
        // Not awaited. The version counter lets only the latest of the overlapping reloads fill
        // the list.
        LoadAvailableAddressesAsync();
    }

    /// <summary>
    /// Builds a fresh EntityToList from the actor's id and name; an actor without an entity gives
    /// null.
    /// </summary>
    partial void OnSelectedActorChanged(DealActorToList? value)
    {
        if (value != null && value.EntityId.HasValue)
        {
            SelectedActorEntity = new EntityToList { Id = value.EntityId.Value, Name = value.EntityName };
        }
        else
        {
            SelectedActorEntity = null;
        }
    }

    /// <summary>
    /// Also runs when OnSelectedActorChanged sets the entity, which writes the same id and name
    /// back into the actor.
    /// </summary>
    partial void OnSelectedActorEntityChanged(EntityToList? value)
    {
        if (SelectedActor != null)
        {
            // Clearing the entity (null) clears EntityId and EntityName on the actor.
            SelectedActor.EntityId = value?.Id;
            SelectedActor.EntityName = value?.Name;
        }
        // Runs on every entity change, not awaited, so the actor's new customer is reflected in
        // AvailableAddresses.
        LoadAvailableAddressesAsync();
    }
}
