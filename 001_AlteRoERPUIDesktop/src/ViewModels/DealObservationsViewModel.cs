/*
 * Lists the observations of one deal and lets the user add, edit and delete them. Setting DealId
 * reruns the base class's SearchCommand, which calls SearchCoreAsync to fetch that deal's
 * observations from the ERP service; with no DealId the search yields null. Add and Edit build a
 * separate editable object and open it in a non-modal edit window, whose close callback reruns the
 * search only when the edit view model reports a Result. Command availability is refreshed on
 * selection and DealId changes, since CanAdd depends on DealId and the edit and delete checks
 * depend on SelectedItem.
 */
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.Core.Model.Service;
using Accecia.Framework.Net.UI.WPF.Configuration;
using Accecia.Framework.Net.UI.WPF.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HandyControl.Tools.Extension;
using Microsoft.Extensions.DependencyInjection;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Desktop.Views;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{

    internal partial class DealObservationsViewModel : ERPListViewModelBase<DealObservationToList, DesktopViewSettings>
    {
        public override string Title => "Observations affaire";

        public override string Subtitle => "Liste des observations de l'affaire";

        public override string IconKey => "BriefcaseOutline";

        [ObservableProperty]
        private int? dealId;

        public DealObservationsViewModel(IAppLogger logger
            , IDesktopUIService uIService
            , IERPService service
            , ILocalConfigService<DesktopViewSettings> settingsService) : base(logger, uIService, settingsService, service)
        {

        }

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            // The first load runs right after base initialization; if DealId is still null here,
            // the search returns null.
            await SearchCommand.ExecuteAsync(null);
        }

        protected override async Task<BaseSearchResponse<DealObservationToList>?> SearchCoreAsync(CancellationToken cancelToken)
        {
            if (DealId.HasValue)
            {
                var response = await _service.DealObservations_GetByDealIdAsync(DealId.Value);
                // Items are returned only when HandleApiResult accepts the response and Data is
                // non-null; otherwise control falls through to the null result.
                if (HandleApiResult(response) && response.Data != null)
                    return new DealObservationSearchResponse { Items = response.Data };
            }


            return null;
        }

        partial void OnDealIdChanged(int? value)
        {
            // Execute starts the search without awaiting it, so this handler returns before the
            // list reloads.
            SearchCommand.Execute(null);
            AddCommand.NotifyCanExecuteChanged();
        }

        public override void OnSelectionChanged()
        {
            base.OnSelectionChanged();
            AddCommand.NotifyCanExecuteChanged();
            EditCommand.NotifyCanExecuteChanged();
            // All three commands are refreshed because their CanExecute checks read state that may
            // have changed since they were last evaluated.
            DeleteSelectionCommand.NotifyCanExecuteChanged();
        }


        private bool CanDeleteSelection()
        {
            return SelectedItem != null;
        }

        [RelayCommand(CanExecute = nameof(CanDeleteSelection))]
        private async Task DeleteSelectionAsync()
        {
            if (SelectedItem != null)
            {
                string qu = $"Êtes-vous sûr de vouloir supprimer cette observation ?";
                // The configure callback restyles the confirmation dialog with a delete icon and
                // label before it is shown.
                if (await UI.ConfirmAsync<ValidationDialogView>(qu, vm =>
                {
                    vm.IconValidationKey = "DeleteAlertOutline";
                    vm.LabelForValidation = "Supprimer !";
                }))
                {
                    // IsBusy is raised only around the service call, not around the confirmation
                    // dialog.
                    IsBusy = true;
                    var deleteState = await _service.DealObservation_DeleteAsync(SelectedItem.Id);
                    IsBusy = false;

                    // Both checks must pass; if the call succeeds but Data is not true, no message
                    // is shown and the list is not reloaded.
                    if (HandleApiResult(deleteState) && deleteState.Data == true)
                    {
                        NotifyInfo("Suppression effectuée !");
                        SearchCommand.Execute(null);
                    }

                }

            }
        }


        private bool CanAdd()
        {
            return _service != null && DealId != null;
        }

        [RelayCommand(CanExecute = nameof(CanAdd))]
        private void Add()
        {
            // A new observation is preset to the current deal and the local current time.
            BDealObservationToEdit itemToEdit = new BDealObservationToEdit
            {
                DealId = DealId,
                DateObs = DateTime.Now,
            };
            // ActivatorUtilities resolves the edit view model's other constructor dependencies
            // from the app's services and supplies itemToEdit as the extra argument.
            var _vm = ActivatorUtilities.CreateInstance<DealObservationEditViewModel>(App.CurrentApp.Services, itemToEdit);
            // With inDialog false, this method returns while the window is still open; the refresh
            // runs later in the close callback.
            UI.OpenWindow<DealObservationEditView, object>(_vm, null, inDialog: false, realizeOnClosed: delegate
            {
                EditDealObservationClosedAction(_vm);
            });
        }

        private bool CanEdit()
        {
            return SelectedItem != null;
        }

        [RelayCommand(CanExecute = nameof(CanEdit))]
        private void Edit()
        {
            if (SelectedItem != null)
            {
                // Copies the selected row field by field into a new edit object that is passed to
                // the edit window instead of the list item.
                BDealObservationToEdit itemToEdit = new BDealObservationToEdit
                {
                    Id = SelectedItem.Id,
                    DealId = SelectedItem.DealId,
                    UserId = SelectedItem.UserId,
                    UserFullName = SelectedItem.UserFullName,
                    Observation = SelectedItem.Observation,
                    DateObs = SelectedItem.DateObs,
                };

                var _vm = ActivatorUtilities.CreateInstance<DealObservationEditViewModel>(App.CurrentApp.Services, itemToEdit);

                UI.OpenWindow<DealObservationEditView, object>(_vm, null, inDialog: false, realizeOnClosed: delegate
                {
                    EditDealObservationClosedAction(_vm);
                });

            }
        }

        private void EditDealObservationClosedAction(DealObservationEditViewModel vm)
        {
            // A null Result skips the reload; any non-null Result reruns the search.
            if (vm.Result != null)
                SearchCommand.Execute(null);
        }


    }
}
