/*
 * Lists the client or supplier entities of the current company, filtered by active state, and
 * hands the chosen one back through Result before calling CloseAction. Every search goes through
 * SearchCommand, which ends in SearchCoreAsync. A search runs once at initialization, again
 * whenever the state filter changes, and again after an add or edit window closes. Add and Edit
 * build an EntityEditViewModel from the application's service provider and open it in its own
 * window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.UI.WPF.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HandyControl.Tools.Extension;
using Microsoft.Extensions.DependencyInjection;
using static AlteRo.ERP.Shared.Enums;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Desktop.Views;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.WPF.Configuration;
using Accecia.Framework.Net.Core.Model.Service;


namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    // ERP.Desktop ViewModels/EntitySelectViewModel.cs
    // Fenêtre de sélection/création/modification d'un Client ou Fournisseur.
    // Hérite de ERPListViewModelBase<EntityToList>.

    internal partial class EntitySelectViewModel : ERPListViewModelBase<EntityToList, DesktopViewSettings>, IDialogResultable<EntityToList>
    {
        /// <summary>
        /// Supplies CurrentCompanyId, which is used both to filter the search and to prefill a new
        /// entity.
        /// </summary>
        private readonly ERPAccountStore _accountStore;

        // ---- Sélection ----

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(FilterActiveState))]
        private Tuple<EntityActiveState?,string>? _selectedActiveStateItem;

        /// <summary>
        /// Stays null until SelectItem sets it, so a cancelled dialog leaves it null unless it was
        /// set before.
        /// </summary>
        public EntityToList? Result { get; set; }
        /// <summary>
        /// A null value means no state filter, which is what the first entry of ActiveStateItems
        /// gives.
        /// </summary>
        public EntityActiveState? FilterActiveState => SelectedActiveStateItem?.Item1;

        /// <summary>
        /// Index 0 always has a null state and means all states; the other entries follow the order
        /// returned by EntityActiveState_GetAll.
        /// </summary>
        public List<Tuple<EntityActiveState?,string>> ActiveStateItems { get; } = [.. Enumerable.Concat(
                [new Tuple<EntityActiveState?, string>(null, "Tous les états")],
                [.. EntityActiveState_GetAll().Select(t => new Tuple<EntityActiveState?, string>(t.Item1, t.Item2))]
            )];

        public override string Title => "Sélection d'un client";
        public override string Subtitle => "Choisissez un tiers dans l'annuaire";
        public override string IconKey => "AccountMultipleOutline";
        /// <summary>
        /// The default is an empty delegate, so calling it before the host assigns one does nothing
        /// instead of throwing.
        /// </summary>
        public Action CloseAction { get; set; } = delegate { };

        public EntitySelectViewModel(
            IAppLogger logger,
            ERPAccountStore accountStore,
            IDesktopUIService uiService,
            IERPService service,
            ILocalConfigService<DesktopViewSettings> settingsService)
            : base(logger, uiService, settingsService, service)
        {
            _accountStore = accountStore;
            // Assigning the backing field rather than the property skips
            // OnSelectedActiveStateItemChanged, so the constructor starts no search and the first
            // search is left to InitializeAsync.
            _selectedActiveStateItem = ActiveStateItems[0];
        }

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            // The first search only starts once base initialization has finished.
            await SearchCommand.ExecuteAsync(null);
        }

        protected override async Task<BaseSearchResponse<EntityToList>?> SearchCoreAsync(CancellationToken cancelToken)
        {
            // The common part of the request comes from the base list view model, and the company
            // and state filters are added on top of it.
            var request = BuildBaseRequest<EntitySearchRequest>();
            request.CompanyId = _accountStore.CurrentCompanyId;
            request.ActiveState = FilterActiveState;
            var result = await _service.Entity_SearchAsync(request, cancelToken);
            // When HandleApiResult rejects the result, null is returned instead of the data.
            if (HandleApiResult(result))
                return result.Data;
            return null;
        }

        /// <summary>
        /// Runs on every change of the filter selection, including a change to null, and starts a
        /// search without awaiting it.
        /// </summary>
        partial void OnSelectedActiveStateItemChanged(Tuple<EntityActiveState?, string>? value) => SearchCommand.Execute(null);

        // ---- Commandes ----

        [RelayCommand]
        private void SelectItem(EntityToList? item)
        {
            // An item passed as the command parameter takes precedence over SelectedItem; if both
            // are null the dialog stays open.
            var selected = item ?? SelectedItem;
            if (selected is null) return;
            Result = selected;
            CloseAction();
        }

        [RelayCommand]
        private void Add()
        {
            // The new entity is prefilled only with the current company id.
            var vm = ActivatorUtilities.CreateInstance<EntityEditViewModel>(
                App.CurrentApp.Services,
                new BEntityToEdit { CompanyId = _accountStore.CurrentCompanyId });
            // The list is refreshed once the window closes so added or edited entries show up.
            UI.OpenWindow<EntityEditView, object>(
                vm,
                onClosed: () => SearchCommand.Execute(null));
        }

        [RelayCommand]
        private void Edit()
        {
            if (SelectedItem is null) return;
            // Only the Id is set here, unlike Add, which sets CompanyId.
            var vm = ActivatorUtilities.CreateInstance<EntityEditViewModel>(
                App.CurrentApp.Services,
                new BEntityToEdit { Id = SelectedItem.Id });
            UI.OpenWindow<EntityEditView, object>(
                vm,
                onClosed: () => SearchCommand.Execute(null));
        }

        /// <summary>
        /// Closes without touching Result.
        /// </summary>
        [RelayCommand]
        private void Cancel() => CloseAction();

        // ---- Override : mise à jour de la sélection ----

        public override void OnSelectionChanged() { }
    }
}
