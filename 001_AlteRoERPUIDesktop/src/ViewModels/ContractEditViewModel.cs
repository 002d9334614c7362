/*
 * Edits a contract in a dialog. When the instance already has an Id it is reloaded from the
 * service, and its lines and attachments are copied into observable collections that the UI edits.
 * Those collections are written back into the instance only before saving or previewing. Changing
 * the contract's client reloads the client's addresses and reselects the stored address. The
 * client commands open other windows and refresh the client once they close. A successful save
 * stores the returned Id on the instance and exposes it as the dialog result.
 */
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.WPF.Controls.Providers;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Desktop.Views;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace AlteRo.ERP.UI.Desktop.ViewModels;

internal partial class ContractEditViewModel : ERPFormViewModelBase<BContractToEdit>, HandyControl.Tools.Extension.IDialogResultable<BContractToEdit>
{
    #region Properties

    /// <summary>
    /// The lifted comparison on a nullable Id is false when ItemToEdit or its Id is null, so an
    /// unsaved contract shows the "new contract" caption.
    /// </summary>
    public override string? Title => ItemToEdit?.Id > 0 ? "Contrat : " + ItemToEdit?.Caption : "Nouveau contrat"!;
    public override string IconKey => "Pencil";
    public override string? Subtitle => ItemToEdit?.Id > 0 ? "N° EBP : " + ItemToEdit?.EbpId : "Renseigner le nouveau contrat";

    /// <summary>
    /// The generated SelectedLine property re-evaluates whether DeleteLine can run each time the
    /// selection changes.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(DeleteLineCommand))]
    private BContractLineToEdit? selectedLine;

    /// <summary>
    /// Selecting or clearing an attachment re-evaluates both the download and unlink commands.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(DownloadFileCommand))]
    [NotifyCanExecuteChangedFor(nameof(UnlinkFileCommand))]
    private AppFileInfoToList? selectedAttachment;

    /// <summary>
    /// These are working copies bound to the UI. ItemToEdit.Lines and ItemToEdit.Attachments
    /// receive their contents only in SaveCoreAsync and PrintPreviewAsync.
    /// </summary>
    public ObservableCollection<BContractLineToEdit> Lines { get; } = [];
    public ObservableCollection<AppFileInfoToList> Attachments { get; } = [];

    /// <summary>
    /// LoadAddressesAsync clears and refills this collection in place rather than replacing it.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<BAddressToEdit> clientAddresses = [];

    [ObservableProperty]
    private IAsyncSuggestionProvider? customersProvider;

    [ObservableProperty]
    private IAsyncSuggestionProvider? dealsProvider;

    /// <summary>
    /// Indique si les coordonnées géographiques du site sélectionné sont disponibles.
    /// </summary>
    public bool HasCoordinates =>
        ItemToEdit?.SelectedAddress?.Latitude != null &&
        ItemToEdit?.SelectedAddress?.Longitude != null;

    #endregion

    #region Constructors

    /// <summary>
    /// Constructeur de la classe <see cref="ContractEditViewModel"/> avec injection de dépendances.
    /// </summary>
    public ContractEditViewModel(Accecia.Framework.Net.Core.Logging.IAppLogger appLogger, Accecia.Framework.Net.UI.WPF.Services.IDesktopUIService uiService, IERPService service, ERPAccountStore accountStore, BContractToEdit instance) : base(appLogger, uiService, service, accountStore, instance)
    {
    }

    #endregion

    #region Overrides

    /// <inheritdoc />
    protected override async Task InitializeAsync() {
        // The providers are assigned before base initialization and loading run. Their lambdas
        // read ItemToEdit at query time, so they follow whatever instance is loaded later.
        InitializeProviders();
        await base.InitializeAsync();
        await LoadEntityAsync();
    }

    /// <inheritdoc />
    protected override void RefreshCommandsState() {
        base.RefreshCommandsState();
        // Les actions de manipulation de lignes requièrent que le contrat soit enregistré.
        AddLineCommand.NotifyCanExecuteChanged();
        PrintPreviewCommand.NotifyCanExecuteChanged();

        // Rafraîchir les commandes de gestion du client
        EditCustomerCommand.NotifyCanExecuteChanged();
        RefreshCustomerCommand.NotifyCanExecuteChanged();
    }

    /// <inheritdoc />
    protected override async Task<BContractToEdit?> LoadEntityCoreAsync() {
        // En mode édition (créé) : rafraîchir depuis le serveur
        if (ItemToEdit is not null && ItemToEdit.Id > 0) {
            // Edit mode: the server copy replaces the local instance only when the call succeeds
            // and returns data.
            var result = await _service.Contract_GetForEditAsync(ItemToEdit.Id.Value);
            // A failed response is reported. A failed or empty response falls through to add-mode
            // handling and returns the current instance unchanged.
            if (result is not null && HandleApiResult(result) && result.Data is { } data) {
                // The sub-lists are filled before the entity and deal are resolved, so the UI
                // collections match the returned data.
                RefreshSubLists(data);
                await LoadSelectedEntityAndDealAsync(data);
                return data;
            }
        }

        // Mode ajout : initialiser l'instance si nécessaire
        var item = ItemToEdit ?? new BContractToEdit();
        // A CompanyId of 0 is treated as unset. A freshly created contract therefore takes the
        // current company from the account store.
        if (item.CompanyId == 0) {
            item.CompanyId = _accountStore.CurrentCompanyId;
        }

        return item;
    }

    /// <summary>
    /// Copies the contract's lines and attachments into the bound collections, keeping the same
    /// collection instances the view is bound to.
    /// </summary>
    private void RefreshSubLists(BContractToEdit contract) {
        Lines.Clear();
        foreach (var line in contract.Lines) {
            Lines.Add(line);
        }

        Attachments.Clear();
        foreach (var attachment in contract.Attachments) {
            Attachments.Add(attachment);
        }

        // AddLine depends on the contract Id, which may have just changed through a reload.
        AddLineCommand.NotifyCanExecuteChanged();
        DownloadFileCommand.NotifyCanExecuteChanged();
    }

    /// <inheritdoc />
    protected override async Task<object?> SaveCoreAsync() {
        if (ItemToEdit is not null) {
            // Each spread builds a new list from the edited collection. Additions and removals
            // made in the UI reach the instance only here.
            ItemToEdit.Lines = [.. Lines];
            ItemToEdit.Attachments = [.. Attachments];

            var result = await _service.Contract_EditAsync(ItemToEdit);
            if (result is not null && HandleApiResult(result) && result.Data.HasValue) {
                // Storing the returned Id switches the contract to edit mode, so Title, CanAddLine
                // and CanUnlinkFile now see Id > 0.
                ItemToEdit.Id = result.Data.Value;
                ((HandyControl.Tools.Extension.IDialogResultable<BContractToEdit>)this).Result = ItemToEdit;
                return result.Data.Value;
            }
        }

        return null;
    }

    [RelayCommand]
    private async Task PrintPreviewAsync() {
        if (ItemToEdit is null) {
            return;
        }

        // IsBusy is reset in finally, so an exception from the service or from opening the PDF
        // does not leave the view busy.
        IsBusy = true;
        try {
            // On force la mise à jour des lignes pour la prévisualisation serveur si l'instance n'est pas rafraîchie depuis la base de données.
            ItemToEdit.Lines = [.. Lines];
            ItemToEdit.Attachments = [.. Attachments];

            var result = await _service.Contract_PrintPreviewAsync(ItemToEdit);
            if (result?.Data?.ReportData is not null) {
                // The file name falls back to "Contrat" when EbpId is null, for example
                // "Contrat_Preview.pdf".
                _service.OpenByteArrayAsPdf($"{ItemToEdit.EbpId ?? "Contrat"}_Preview.pdf", result.Data.ReportData);
            } else {
                // Reached both for a null response and for a response without report data.
                NotifyWarning("Le modèle d'impression pour ce contrat n'est pas disponible ou est inactif.");
            }
        } catch (Exception ex) {
            NotifyError("Erreur lors de la génération de l'aperçu : " + ex.Message);
        } finally {
            IsBusy = false;
        }
    }

    /// <summary>
    /// New lines carry the contract Id, so they can only be added once the contract is saved.
    /// </summary>
    private bool CanAddLine() => ItemToEdit?.Id > 0;

    [RelayCommand(CanExecute = nameof(CanAddLine))]
    private void AddLine() {
        // CompanyId falls back to 0 when ItemToEdit is null.
        Lines.Add(new BContractLineToEdit {
            ContractId = ItemToEdit?.Id,
            CompanyId = ItemToEdit?.CompanyId ?? 0
        });
    }

    private bool CanDeleteLine() => SelectedLine is not null;

    [RelayCommand(CanExecute = nameof(CanDeleteLine))]
    private void DeleteLine() {
        if (SelectedLine is not null) {
            // This removes the line locally. ItemToEdit sees the change only at the next save or
            // preview.
            Lines.Remove(SelectedLine);
        }
    }

    private bool CanDownloadFile() => SelectedAttachment is not null;

    [RelayCommand(CanExecute = nameof(CanDownloadFile))]
    private async Task DownloadFileAsync() {
        if (SelectedAttachment is not null) {
            IsBusy = true;
            try {
                // A missing name becomes an empty string, and a missing extension defaults to
                // ".pdf".
                await _service.DownloadAndOpenFileAsync(SelectedAttachment.AppFileId, SelectedAttachment.Name ?? string.Empty, SelectedAttachment.Extension ?? ".pdf");
            } catch (Exception ex) {
                NotifyError("Erreur lors du téléchargement : " + ex.Message);
            } finally {
                IsBusy = false;
            }
        }
    }

    /// <summary>
    /// Unlinking calls the server with the contract Id, so it needs a saved contract.
    /// </summary>
    private bool CanUnlinkFile() => SelectedAttachment is not null && ItemToEdit?.Id > 0;

    [RelayCommand(CanExecute = nameof(CanUnlinkFile))]
    private async Task UnlinkFileAsync() {
        if (SelectedAttachment is not null && ItemToEdit?.Id > 0) {
            // Unlike line removal, this takes effect on the server immediately.
            var response = await _service.Contract_UnlinkFileAsync(ItemToEdit.Id.Value, SelectedAttachment.AppFileId);
            if (response?.IsSuccess == true) {
                // The attachment is removed from the list only on success. On failure the list
                // stays as it was and no message is shown.
                Attachments.Remove(SelectedAttachment);
            }
        }
    }

    #endregion

    #region Providers & Field Changed

    private void InitializeProviders() {
        // Each query uses the contract's CompanyId, or the current company when there is no
        // instance. A null response yields an empty suggestion list.
        CustomersProvider = new AsyncSuggestionProvider(async filter =>
        {
            var result = await _service.Entity_SearchAsync(new EntitySearchRequest { CompanyId = ItemToEdit?.CompanyId ?? _accountStore.CurrentCompanyId, SearchTerm = filter });
            return result?.Data?.Items ?? Enumerable.Empty<EntityToList>();
        });

        DealsProvider = new AsyncSuggestionProvider(async filter =>
        {
            var result = await _service.Deal_SearchAsync(new DealSearchRequest { CompanyId = ItemToEdit?.CompanyId ?? _accountStore.CurrentCompanyId, SearchTerm = filter });
            return result?.Data?.Items ?? Enumerable.Empty<DealToList>();
        });
    }

    /// <summary>
    /// Turns the stored EntityId and DealId into display objects by searching for that exact Id and
    /// taking the first match, or null when nothing matches.
    /// </summary>
    private async Task LoadSelectedEntityAndDealAsync(BContractToEdit data) {
        if (data.EntityId is not null) {
            var result = await _service.Entity_SearchAsync(new EntitySearchRequest {
                CompanyId = data.CompanyId,
                EntityIdsToSearch = [data.EntityId.Value]
            });
            data.SelectedEntity = result?.Data?.Items?.FirstOrDefault();
            // The addresses must be loaded before the stored AddressId can be matched against
            // them.
            await LoadAddressesAsync(data.EntityId.Value);

            if (data.AddressId is not null) {
                // If no loaded address has this Id, SelectedAddress becomes null.
                data.SelectedAddress = ClientAddresses.FirstOrDefault(a => a.Id == data.AddressId.Value);
            }
        }

        if (data.DealId is not null) {
            var result = await _service.Deal_SearchAsync(new DealSearchRequest {
                CompanyId = data.CompanyId,
                DealIdsToSearch = [data.DealId.Value]
            });
            data.SelectedDeal = result?.Data?.Items?.FirstOrDefault();
        }
    }

    /// <summary>
    /// Refills ClientAddresses for a client and tries to keep the previously chosen address
    /// selected.
    /// </summary>
    private async Task LoadAddressesAsync(int? entityId) {
        // AddressId is captured before any await. For example, with AddressId 12 the address with
        // Id 12 is reselected in the new list, or SelectedAddress becomes null if the new client
        // has none with that Id.
        var previousAddressId = ItemToEdit?.AddressId;
        // Cleared right away so the previous client's addresses disappear while the request runs.
        // They stay empty when entityId is null or the call fails.
        ClientAddresses.Clear();
        if (entityId is not null) {
            var entityResult = await _service.Entity_GetForEditAsync(entityId.Value);
            if (entityResult?.IsSuccess == true) {
                if (entityResult.Data?.Addresses is not null) {
                    // Cleared again once the answer is in, so two loads that overlap leave one
                    // list, not both.
                    ClientAddresses.Clear();
                    foreach (var addr in entityResult.Data.Addresses) {
                        ClientAddresses.Add(addr);
                    }

                    var targetId = previousAddressId ?? ItemToEdit?.AddressId;
                    if (ItemToEdit is not null && targetId.HasValue) {
                        ItemToEdit.SelectedAddress = ClientAddresses.FirstOrDefault(a => a.Id == targetId.Value);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reacts to changes on the edited contract. The customer commands are re-evaluated only after
    /// the address load has been awaited.
    /// </summary>
    protected override async void OnItemToEditPropertyChanged(PropertyChangedEventArgs e) {
        base.OnItemToEditPropertyChanged(e);
        if (e.PropertyName == "Caption") {
            OnPropertyChanged(nameof(Title));
            OnPropertyChanged(nameof(Subtitle));
        }

        // Any change of client, whether from the selector, the create window or elsewhere, reloads
        // the address list.
        if (e.PropertyName == "EntityId") {
            await LoadAddressesAsync(ItemToEdit?.EntityId);

            // Rafraîchir les commandes de gestion du client
            EditCustomerCommand.NotifyCanExecuteChanged();
            RefreshCustomerCommand.NotifyCanExecuteChanged();
        }

        // HasCoordinates reads the selected address, so the view must be told to re-read it.
        if (e.PropertyName == "SelectedAddress") {
            OnPropertyChanged(nameof(HasCoordinates));
        }
    }

    #endregion Providers

    #region Client Management Commands

    /// <summary>
    /// The customer commands are refused while the view is busy.
    /// </summary>
    private bool CanModifyCustomer() => !IsBusy;

    [RelayCommand(CanExecute = nameof(CanModifyCustomer))]
    private async Task SelectCustomerAsync() {
        if (ItemToEdit is null) {
            return;
        }

        // The selector is built from the application's service container. A cancelled dialog
        // returns null, and the contract is then left unchanged.
        var vm = ActivatorUtilities.CreateInstance<EntitySelectViewModel>(App.CurrentApp.Services);
        if (await UI.ShowDialogAsync<EntitySelectView, EntityToList>(vm) is { } selected) {
            ItemToEdit.SelectedEntity = selected;
            await RefreshCustomerAsync(); // This will trigger LoadAddressesAsync
        }
    }

    [RelayCommand(CanExecute = nameof(CanModifyCustomer))]
    private void CreateCustomer() {
        // The placeholder customer belongs to the current company, or company 0 when there is no
        // account store.
        var newItem = new BEntityToEdit {
            CompanyId = _accountStore?.CurrentCompanyId ?? 0,
            Name = "<Nouveau client>",
            EbpTypeId = AlteRo.ERP.Shared.Model.Enums.EntityType.Customer
        };
        var vm = ActivatorUtilities.CreateInstance<EntityEditViewModel>(App.CurrentApp.Services, newItem);
        // The callback runs when the window closes. Only if newItem has gained an Id is the new
        // customer looked up and assigned, so a cancelled creation changes nothing.
        UI.OpenWindow<EntityEditView, BEntityToEdit>(vm, onClosed: async () => {
            if (newItem.Id > 0) {
                // Recherche par ID spécifique
                var response = await _service.Entity_SearchAsync(new EntitySearchRequest {
                    CompanyId = newItem.CompanyId,
                    EntityIdsToSearch = [newItem.Id.Value]
                });

                var newEntity = response?.Data?.Items?.FirstOrDefault();
                if (newEntity is not null && ItemToEdit is not null) {
                    ItemToEdit.SelectedEntity = newEntity;
                    await RefreshCustomerAsync();
                }
            }
        });
    }

    /// <summary>
    /// Editing and refreshing both need the contract to reference a stored customer.
    /// </summary>
    private bool CanEditCustomer() => ItemToEdit?.EntityId > 0;

    [RelayCommand(CanExecute = nameof(CanEditCustomer))]
    private void EditCustomer() {
        if (ItemToEdit?.EntityId is null) {
            return;
        }

        // The edit window receives only the customer Id.
        var editItem = new BEntityToEdit { Id = ItemToEdit.EntityId };
        var vm = ActivatorUtilities.CreateInstance<EntityEditViewModel>(App.CurrentApp.Services, editItem);
        // The customer is refreshed on close whether or not anything was saved, so the addresses
        // and display data reflect any edits.
        UI.OpenWindow<EntityEditView, BEntityToEdit>(vm, null, false, onClosed: async () => {
            await RefreshCustomerAsync();
        });
    }

    private bool CanRefreshCustomer() => ItemToEdit?.EntityId > 0;

    [RelayCommand(CanExecute = nameof(CanRefreshCustomer))]
    private async Task RefreshCustomerAsync() {
        // Also called directly after selection and creation, so it must tolerate a missing
        // instance or client.
        if (ItemToEdit is null || ItemToEdit.EntityId is null) {
            return;
        }

        // IsBusy is reset in finally, but exceptions from the service still propagate to the
        // caller.
        IsBusy = true;

        try {
            // The addresses are reloaded first. Then the selected entity is replaced with a fresh
            // search result, which is null if the customer is no longer found.
            await LoadAddressesAsync(ItemToEdit.EntityId.Value);

            // Refresh the selected entity object
            var entityResult = await _service.Entity_SearchAsync(new EntitySearchRequest {
                CompanyId = ItemToEdit.CompanyId,
                EntityIdsToSearch = [ItemToEdit.EntityId.Value]
            });
            ItemToEdit.SelectedEntity = entityResult?.Data?.Items?.FirstOrDefault();
        } finally {
            IsBusy = false;
        }
    }

    #endregion Client Management Commands

    #region IDialogResultable

    /// <summary>
    /// SaveCoreAsync is the only code here that sets this, and only after a successful save.
    /// Otherwise the dialog result stays null.
    /// </summary>
    BContractToEdit? HandyControl.Tools.Extension.IDialogResultable<BContractToEdit>.Result { get; set; }

    /// <summary>
    /// The interface's close action reads and writes the view model's own CloseAction.
    /// </summary>
    Action HandyControl.Tools.Extension.IDialogResultable<BContractToEdit>.CloseAction { get => CloseAction; set => CloseAction = value; }

    #endregion
}
