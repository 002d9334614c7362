/*
 * Edits one intervention. InitializeAsync loads the intervention (fetched from the service when
 * its Id is positive), then loads every user as a selectable wrapper. That order matters because
 * the initial ticks are read from ItemToEdit.SelectedUserIds. UsersForResponsable mirrors the
 * ticked users and is resynced whenever a tick or SelectedUserIds changes. Saving rebuilds
 * SelectedUserIds from the ticks before calling the service. Deals are suggested by a search
 * scoped to the current company, and ShowDeal opens the deal editor for the chosen deal.
 */
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.Core.Model.DTO;
using Accecia.Framework.Net.Core.Model.Service;
using Accecia.Framework.Net.UI.Core.Extensions;
using Accecia.Framework.Net.UI.Core.Messages;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.WPF.Controls.Providers;
using Accecia.Framework.Net.UI.WPF.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Desktop.Views;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    internal partial class InterventionEditViewModel : ERPFormViewModelBase<BInterventionToEdit>
    {
        /// <summary>
        /// Kept to read CurrentCompany when building deal searches; the same store is also handed
        /// to the base class.
        /// </summary>
        private readonly ERPAccountStore _accountStore;

        [ObservableProperty]
        private ObservableCollection<ModelBaseToSelect<AppUserToList>> allUsersToSelect;
        [ObservableProperty]
        private ObservableCollection<AppUserToList> usersForResponsable;
        [ObservableProperty]
        private IAsyncSuggestionProvider dealsProvider;

        /// <summary>
        /// A null Id is taken as a new intervention; otherwise the deal caption is shown, and it is
        /// blank when Deal is null.
        /// </summary>
        public override string Title => ItemToEdit?.Id == null ? "Nouvelle intervention" : $"Modification de l'intervention de l'affaire {ItemToEdit?.Deal?.Caption}";
        public override string IconKey => "Pencil";
        public override string Subtitle => ItemToEdit?.Deal?.MainCustomerName != null ? $"Affaire du client {ItemToEdit.Deal.MainCustomerName}" : "Renseignez les informations de la nouvelle intervention";

        /// <summary>
        /// Proxies ItemToEdit.Deal. The setter does nothing without an ItemToEdit or when the same
        /// reference is assigned.
        /// </summary>
        public DealToList SelectedDeal
        {
            get => ItemToEdit?.Deal;
            set
            {
                if (ItemToEdit != null && ItemToEdit.Deal != value)
                {
                    ItemToEdit.Deal = value;
                    OnPropertyChanged(nameof(SelectedDeal));
                    // Title and Subtitle are computed from Deal, so bindings must be told they
                    // changed too.
                    OnPropertyChanged(nameof(Title));
                    OnPropertyChanged(nameof(Subtitle));
                    // ShowDeal is enabled only while a deal is set, so its CanExecute is
                    // re-evaluated.
                    ShowDealCommand.NotifyCanExecuteChanged();
                }
            }
        }

        [ObservableProperty]
        private bool? isReadOnly = false;

        public InterventionEditViewModel(
            IAppLogger appLogger,
            IDesktopUIService uiService,
            IERPService service,
            BInterventionToEdit instance,
            ERPAccountStore accountStore)
            : base(appLogger, uiService, service, accountStore, instance)
        {
            AllUsersToSelect = new ObservableCollection<ModelBaseToSelect<AppUserToList>>();
            UsersForResponsable = new ObservableCollection<AppUserToList>();
            _accountStore = accountStore;
            // The suggestion control calls GetDealsAsync with the typed text.
            DealsProvider = new AsyncSuggestionProvider(GetDealsAsync);
        }

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            await LoadEntityAsync();
            await LoadUsersAsync();
        }

        protected override void OnItemToEditPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnItemToEditPropertyChanged(e);

            // Only a change to SelectedUserIds triggers the resync; other property changes are
            // ignored here.
            if (e.PropertyName == "SelectedUserIds")
                RefreshUsersForResponsable();
        }

        protected override void OnItemToEditChanged()
        {
            base.OnItemToEditChanged();
            // A new ItemToEdit may carry a different deal, so the command state and the
            // SelectedDeal binding are refreshed.
            ShowDealCommand.NotifyCanExecuteChanged();
            OnPropertyChanged(nameof(SelectedDeal));
        }

        protected override async Task<BInterventionToEdit> LoadEntityCoreAsync()
        {
            // Null, zero or negative Ids skip the fetch and keep the current instance. For Id 12,
            // the service is queried, and a null or failed result yields null.
            if (ItemToEdit?.Id is > 0)
            {
                var result = await _service.Intervention_GetForEditAsync(ItemToEdit.Id.Value);
                return result is not null && HandleApiResult(result) ? result.Data : null;
            }
            return ItemToEdit;
        }

        private async Task LoadUsersAsync()
        {
            // An empty request with no cancellation fetches users without any filter.
            var result = await _service.Users_Search(new UserSearchRequest(), System.Threading.CancellationToken.None);

            if (result is not null && HandleApiResult(result))
            {
                var items = result.Data?.Items;
                if (items != null)
                {
                    // Replaced rather than cleared, so the generated property raises a change
                    // notification for the new collection.
                    AllUsersToSelect = new ObservableCollection<ModelBaseToSelect<AppUserToList>>();
                    foreach (var item in items)
                    {
                        var isSelected = false;
                        if (ItemToEdit != null && ItemToEdit.SelectedUserIds != null)
                        {
                            isSelected = ItemToEdit.SelectedUserIds.Contains(item.Id);
                        }
                        var modelBaseToSelect = new ModelBaseToSelect<AppUserToList>(item, isSelected);
                        AllUsersToSelect.Add(modelBaseToSelect);
                        // Any property change on a wrapper, such as toggling IsSelected, resyncs
                        // the responsable list.
                        modelBaseToSelect.PropertyChanged += AddedUser_PropertyChanged;
                    }
                }
                // Runs even when the result held no items, so the responsable list still matches
                // the current ticks.
                RefreshUsersForResponsable();
            }
        }

        private void AddedUser_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RefreshUsersForResponsable();
        }

        /// <summary>
        /// Syncs UsersForResponsable in place, keeping existing entries rather than rebuilding the
        /// list. Example: ticked A and B, list holding B and C; A is added and C removed, giving A,
        /// B sorted by last name. The list is emptied when there is no item or SelectedUserIds is
        /// null, even if users are ticked.
        /// </summary>
        private void RefreshUsersForResponsable()
        {
            if (ItemToEdit != null && ItemToEdit.SelectedUserIds != null)
            {
                // The query is lazy, so each candidate is checked against the list as it grows.
                // Two ticked wrappers with the same Id are therefore added once.
                var usersToAdd = AllUsersToSelect.Where(o => o.IsSelected && !UsersForResponsable.Any(u => u.Id == o.ItemToSelect.Id));

                if (usersToAdd.Any())
                {
                    foreach (var item in usersToAdd)
                    {
                        UsersForResponsable.Add(item.ItemToSelect);
                    }
                }

                // Materialised with ToList so that removing items does not modify the collection
                // being enumerated.
                var usersToRemove = UsersForResponsable.Where(o => !AllUsersToSelect.Any(u => u.IsSelected && u.ItemToSelect.Id == o.Id)).ToList();

                if (usersToRemove.Any())
                {
                    foreach (var item in usersToRemove)
                    {
                        UsersForResponsable.Remove(item);
                    }
                }
            }
            else
            {
                UsersForResponsable.Clear();
            }
            UsersForResponsable.Sort(o => o.LastName);
        }

        protected override async Task<object> SaveCoreAsync()
        {
            int? resultId = null;

            if (ItemToEdit != null)
            {
                // Captured before SelectedUserIds is replaced and written back afterwards, so the
                // value sent is the one held before the rebuild.
                var userId = ItemToEdit.ResponsableUserId;
                ItemToEdit.SelectedUserIds = new System.Collections.Generic.List<int>();
                var selectedUsers = AllUsersToSelect.Where(o => o.IsSelected);
                foreach (var user in selectedUsers)
                {
                    ItemToEdit.SelectedUserIds.Add(user.ItemToSelect.Id);
                }
                ItemToEdit.ResponsableUserId = userId;
                var apiResult = await _service.Intervention_EditAsync(ItemToEdit);

                if (apiResult != null && HandleApiResult(apiResult))
                {
                    if (apiResult.Data.HasValue)
                        resultId = apiResult.Data.Value;
                }
            }

            // Null when there is no item, the call fails, or the service returns no id.
            return resultId;
        }

        private async Task<IEnumerable> GetDealsAsync(string filter)
        {
            // Without a current company, the search uses CompanyId 0.
            var result = await _service.Deal_SearchAsync(new DealSearchRequest { SearchTerm = filter, CompanyId = _accountStore.CurrentCompany?.Id ?? default });
            var items = result?.Data?.Items;

            // A failed or empty search yields an empty sequence rather than null.
            return items ?? Enumerable.Empty<DealToList>();
        }

        private bool CanShowDeal()
            => ItemToEdit?.Deal != null;

        [RelayCommand(CanExecute = nameof(CanShowDeal))]
        private void ShowDeal()
        {
            if (ItemToEdit?.Deal != null)
            {
                // Only the Id is set on the edit object given to the deal editor.
                var dealToEdit = new BDealToEdit { Id = ItemToEdit.Deal.Id };
                var editVMLocal = ActivatorUtilities.CreateInstance<DealEditViewModel>(App.CurrentApp.Services, dealToEdit);
                // When the deal window completes, an EntityChangedMessage for deals is broadcast
                // on the default weak-reference messenger.
                UI.OpenWindow<DealEditView, object>(editVMLocal, onCompleted: () => WeakReferenceMessenger.Default.Send(new EntityChangedMessage<BDealToEdit>()));
            }
        }
    }
}
