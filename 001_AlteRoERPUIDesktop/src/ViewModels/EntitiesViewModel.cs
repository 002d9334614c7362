/*
 * Lists the customers and suppliers of the current company, filtered by type and active state. The
 * constructor builds both filter lists and picks the initial filters, and InitializeAsync then
 * runs the first search. SearchCoreAsync turns the filters and the current company into an
 * EntitySearchRequest sorted by name. A new search runs when a filter changes, when an
 * EntityChangedMessage reaches Receive, and after a successful delete. Add and Edit open
 * EntityEditView and send that message when the window reports success.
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
using HandyControl.Controls;
using Microsoft.Extensions.DependencyInjection;
using static AlteRo.ERP.Shared.Enums;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Enums;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Desktop.Views;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;

namespace AlteRo.ERP.UI.Desktop.ViewModels;

internal partial class EntitiesViewModel : ERPListViewModelBase<EntityToList, DesktopViewSettings>, IRecipient<EntityChangedMessage<BEntityToEdit>>
{
    #region Constructor

    public EntitiesViewModel(IAppLogger logger, IDesktopUIService uiService, IERPService service, ILocalConfigService<DesktopViewSettings> settingsService, ERPAccountStore accountStore)
        : base(logger, uiService, settingsService, service)
    {
        // The first item carries a null type, so choosing it sends a null EbpTypeId and no type
        // filter is applied.
        EntityTypeItems =
        [
            new EntityTypeFilterItem(null, "Tous les types"),
            new EntityTypeFilterItem(EntityType.Customer, "Clients"),
            new EntityTypeFilterItem(EntityType.Supplier, "Fournisseurs")
        ];

        // A null "all states" entry comes first, then one pair for each value returned by
        // EntityActiveState_GetAll, widened to a nullable state.
        ActiveStateItems =
        [
            new(null, "Tous les états"),
            ..EntityActiveState_GetAll().Select(t => new Tuple<EntityActiveState?, string>(t.Item1, t.Item2)),
        ];

        _accountStore = accountStore;
        // Backing fields are set directly, so the generated change handlers do not run and no
        // search starts here; the first search comes from InitializeAsync.
        _selectedEntityTypeItem = EntityTypeItems[0];
        // Index 1 preselects the first real state rather than "all states".
        // EntityActiveState_GetAll must return at least one item, or this index throws.
        _selectedActiveStateItem = ActiveStateItems[1];
    }
    #endregion

    #region Fields
    public static readonly string ViewTitle = "Tiers";

    private readonly ERPAccountStore _accountStore;
    #endregion

    #region Properties

    public override string Title => ViewTitle;
    public override string Subtitle => "Liste des clients et fournisseurs";
    public override string IconKey => "AccountMultipleOutline";

    public List<EntityTypeFilterItem> EntityTypeItems { get; }
    public List<Tuple<EntityActiveState?, string>> ActiveStateItems { get; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FilterEbpTypeId))]
    private EntityTypeFilterItem? _selectedEntityTypeItem;

    /// <summary>
    /// We choose to query all who are active or to archive
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FilterActiveState))]
    private Tuple<EntityActiveState?, string>? _selectedActiveStateItem;

    /// <summary>
    /// Null when nothing is selected or when the "all types" item is selected.
    /// </summary>
    public EntityType? FilterEbpTypeId => SelectedEntityTypeItem?.EbpTypeId;
    public EntityActiveState? FilterActiveState => SelectedActiveStateItem?.Item1;

    #endregion

    #region Initialization & Search

    protected override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        await SearchCommand.ExecuteAsync(null);
    }

    protected override async Task<BaseSearchResponse<EntityToList>?> SearchCoreAsync(CancellationToken cancelToken)
    {
        var request = BuildBaseRequest<EntitySearchRequest>();
        request.SortMember = nameof(EntityToList.Name);
        request.IsAscending = true;
        // With no current company, 0 is sent as the company id.
        request.CompanyId = _accountStore.CurrentCompany?.Id ?? 0;
        request.EbpTypeId = FilterEbpTypeId;
        request.ActiveState = FilterActiveState;

        var result = await _service.Entity_SearchAsync(request, cancelToken);
        // When HandleApiResult rejects the result, null is returned instead of data.
        if (HandleApiResult(result)) return result.Data;

        return null;
    }

    #endregion

    #region Selection

    /// <summary>
    /// AddCommand does not depend on the selection, but it is refreshed along with the two
    /// selection-based commands.
    /// </summary>
    public override void OnSelectionChanged()
    {
        AddCommand.NotifyCanExecuteChanged();
        EditCommand.NotifyCanExecuteChanged();
        DeleteSelectionCommand.NotifyCanExecuteChanged();
    }
    #endregion

    #region Actions (Add/Edit/Delete)

    /// <summary>
    /// Add stays enabled whenever a service was injected, whatever the selection.
    /// </summary>
    private bool CanAdd() => _service != null;
    [RelayCommand(CanExecute = nameof(CanAdd))]
    private void Add()
    {
        // On crée un nouvel objet à éditer le couplant avec la société actuelle
        var newObj = new BEntityToEdit
        {
            CompanyId = _accountStore.CurrentCompany?.Id ?? 0,
            Name = "<Nouveau tiers>"
        };

        // On utilise la méthode générique pour créer le ViewModel
        var vm = ActivatorUtilities.CreateInstance<EntityEditViewModel>(App.CurrentApp.Services, newObj);

        // On passe par UI pour ouvrir la fenêtre
        UI.OpenWindow<EntityEditView, object>(vm, onSuccess: () =>
        {
            WeakReferenceMessenger.Default.Send(
                new EntityChangedMessage<BEntityToEdit>());
        });
    }

    private bool CanEdit() => SelectedItem != null;
    [RelayCommand(CanExecute = nameof(CanEdit))]
    private void Edit()
    {
        if (SelectedItem != null)
        {
            // Only the Id of the selected row is copied; the other fields keep their defaults when
            // handed to EntityEditViewModel.
            var objToEdit = new BEntityToEdit { Id = SelectedItem.Id };
            var vm = ActivatorUtilities.CreateInstance<EntityEditViewModel>(App.CurrentApp.Services, objToEdit);
            UI.OpenWindow<EntityEditView, object>(vm, onSuccess: () =>
            {
                WeakReferenceMessenger.Default.Send(new EntityChangedMessage<BEntityToEdit>());
            });
        }
    }

    private bool CanDeleteSelection() => SelectedItem != null;
    [RelayCommand(CanExecute = nameof(CanDeleteSelection))]
    private async Task DeleteSelectionAsync()
    {
        // Repeats the CanExecute check, because the command can still be invoked with no
        // selection.
        if (SelectedItem == null) return;

        var msg = $"Êtes-vous sûr de vouloir supprimer le tiers '{SelectedItem.Name}' ?";

        // The callback sets a delete icon and label on the confirmation dialog's view model before
        // it is shown.
        var isConfirmed = await UI.ConfirmAsync<ValidationDialogView>(
                    msg,
                    vm =>
                    {
                        vm.IconValidationKey = "DeleteAlertOutline";
                        vm.LabelForValidation = "Supprimer !";
                    }
                );

        if (isConfirmed)
        {
            IsBusy = true;
            // SelectedItem is read again after the confirm dialog, so it is the selection at this
            // moment. IsBusy is reset in finally, also when the call throws.
            try
            {
                var result = await _service.Entity_DeleteAsync(SelectedItem.Id);

                // A failed call is reported by HandleApiResult.
                if (HandleApiResult(result))
                {
                    // Any DeleteResult other than Success is reported as the entity still being
                    // referenced by other records, and the list is left unchanged.
                    if (result.Data == DeleteResult.Success)
                    {
                        NotifySuccess("Tiers supprimé avec succès.");
                        // Reloads the list so the deleted row disappears.
                        await SearchCommand.ExecuteAsync(null);
                    }
                    else
                    {
                        // En cas d'échec, on notifie l'utilisateur
                        NotifyError("Impossible de supprimer ce tiers : il est référencé par d'autres éléments (contrats, affaires...).", showBalloon: false);
                    }
                }
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
    #endregion

    #region Messaging

    /// <summary>
    /// Message received when an object is modified.
    /// </summary>
    /// <param name="message"></param>
    public void Receive(EntityChangedMessage<BEntityToEdit> message)
    {
        // Execute starts the search without awaiting it, so Receive returns before the list is
        // reloaded.
        SearchCommand.Execute(null);
    }
    #endregion

    #region Partial (generated) methods
    // Cette méthode est automatiquement appelée quand SelectedEntityTypeItem change
    partial void OnSelectedEntityTypeItemChanged(EntityTypeFilterItem? value) => SearchCommand.Execute(null);
    /// <summary>
    /// Like the type filter, each change of the state filter starts a new search. The
    /// FilterActiveState notification itself comes from NotifyPropertyChangedFor on the field.
    /// </summary>
    partial void OnSelectedActiveStateItemChanged(Tuple<EntityActiveState?, string>? value) => SearchCommand.Execute(null);
    #endregion
}
