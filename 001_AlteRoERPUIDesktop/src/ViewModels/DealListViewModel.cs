/*
 * Lists the deals of the current company and drives their creation, editing and deletion.
 * Initialization runs the first search, and each search is scoped by the company held in the
 * account store. Add and Edit open an edit window whose close callback broadcasts an
 * EntityChangedMessage, and the Receive handler reacts to that message by rerunning the search.
 * Delete asks for confirmation, calls the service and refreshes the list only when the deal was
 * actually removed. Selection changes re-query whether Edit and Delete can run, since both depend
 * on SelectedItem.
 */
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.Core.Model.Enums;
using Accecia.Framework.Net.UI.Core.Messages;
using Accecia.Framework.Net.UI.WPF.Services;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Desktop.Views;
using AlteRo.ERP.UI.Shared.Model;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    internal partial class DealListViewModel : ERPListViewModelBase<DealToList, DesktopViewSettings>, IRecipient<EntityChangedMessage<BDealToEdit>>
    {
        #region Variables + prop

        /// <summary>
        /// Supplies the current company, which scopes both the searches and newly created deals.
        /// </summary>
        private readonly ERPAccountStore _accountStore;

        public override string Title => "Affaires";
        public override string Subtitle => "Liste des affaires";
        public override string IconKey => "BriefcaseOutline";

        #endregion

        #region Constructor

        public DealListViewModel(IAppLogger logger,
                                 IDesktopUIService uiService,
                                 IERPService service,
                                 Accecia.Framework.Net.UI.WPF.Configuration.ILocalConfigService<DesktopViewSettings> settingsService,
                                 ERPAccountStore accountStore)
            : base(logger, uiService, settingsService, service)
        {
            _accountStore = accountStore;
        }

        #endregion

        #region Overrides

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            // Fills the list as soon as the view is initialized, after the base initialization has
            // completed.
            await SearchCommand.ExecuteAsync(null);
        }

        protected override async Task<Accecia.Framework.Net.Core.Model.Service.BaseSearchResponse<DealToList>?> SearchCoreAsync(CancellationToken cancelToken)
        {
            var request = BuildBaseRequest<DealSearchRequest>();
            // With no current company the request carries CompanyId 0 instead of failing on a null
            // company.
            request.CompanyId = _accountStore.CurrentCompany?.Id ?? 0;

            var result = await _service.Deal_SearchAsync(request, cancelToken);

            // A result that HandleApiResult rejects yields null rather than partial data.
            if (HandleApiResult(result)) return result.Data;
            else return null;
        }

        /// <summary>
        /// The CanExecute of Edit and Delete reads SelectedItem, so without these notifications the
        /// buttons would keep the state they had for the previous selection.
        /// </summary>
        public override void OnSelectionChanged()
        {
            EditCommand.NotifyCanExecuteChanged();
            DeleteSelectionCommand.NotifyCanExecuteChanged();
        }

        #endregion

        #region Command "Add"

        /// <summary>
        /// Add depends only on the service being present, not on any selection.
        /// </summary>
        private bool CanAdd() => _service is not null;

        [RelayCommand(CanExecute = nameof(CanAdd))]
        private void Add()
        {
            // A new deal starts attached to the current company, or to 0 when none is selected.
            var itemToEdit = new BDealToEdit
            {
                CompanyId = _accountStore.CurrentCompany?.Id ?? 0
            };

            // ActivatorUtilities resolves the remaining constructor arguments from the application
            // services and passes itemToEdit as the explicit argument.
            var viewModel = ActivatorUtilities.CreateInstance<DealEditViewModel>(App.CurrentApp.Services, itemToEdit);

            // The callback runs when the window closes and sends the change message, which reaches
            // Receive and reloads the list.
            UI.OpenWindow<DealEditView, object?>(viewModel, null, false, () =>
            {
                WeakReferenceMessenger.Default.Send(new EntityChangedMessage<BDealToEdit>());
            });
        }

        #endregion

        #region Command "Edit"

        private bool CanEdit() => SelectedItem is not null;

        [RelayCommand(CanExecute = nameof(CanEdit))]
        private void Edit()
        {
            if (SelectedItem is not null)
            {
                // Only the Id is taken from the list row; no other field is copied into the item
                // to edit.
                var itemToEdit = new BDealToEdit { Id = SelectedItem.Id };

                var viewModel = ActivatorUtilities.CreateInstance<DealEditViewModel>(App.CurrentApp.Services, itemToEdit);

                UI.OpenWindow<DealEditView, object?>(viewModel, null, false, () =>
                {
                    WeakReferenceMessenger.Default.Send(new EntityChangedMessage<BDealToEdit>());
                });
            }
        }

        #endregion

        #region Command "Delete"

        private bool CanDeleteSelection() => SelectedItem is not null;

        [RelayCommand(CanExecute = nameof(CanDeleteSelection))]
        private async Task DeleteSelectionAsync()
        {
            if (SelectedItem is not null)
            {
                // The dialog shows the deal's Caption and replaces the default icon and validation
                // label with delete-specific ones.
                bool result = await UI.ConfirmAsync<ValidationDialogView>($"Supprimer l'affaire '{SelectedItem.Caption}' ?", x =>
                {
                    x.IconValidationKey = "DeleteAlertOutline";
                    x.LabelForValidation = "Supprimer !";
                });

                if (result)
                {
                    // IsBusy is cleared in finally, also when the delete call throws.
                    IsBusy = true;
                    try
                    {
                        var response = await _service.Deal_DeleteAsync(SelectedItem.Id);

                        // An unsuccessful response is reported by HandleApiResult.
                        if (HandleApiResult(response))
                        {
                            // Any DeleteResult other than DeletedOk is reported as a referenced
                            // deal, and the list is left unchanged.
                            if (response.Data == DeleteResult.DeletedOk)
                            {
                                NotifySuccess("Affaire supprimée.");
                                // The refresh is awaited inside the try, so IsBusy stays true
                                // until the reloaded list has arrived.
                                await SearchCommand.ExecuteAsync(null);
                            }
                            else
                            {
                                NotifyError("Impossible de supprimer cette affaire : elle est référencée.");
                            }
                        }
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                }
            }
        }

        #endregion

        #region Receive message

        /// <summary>
        /// The message content is ignored; any change to a deal triggers a full search, started
        /// without awaiting it.
        /// </summary>
        public void Receive(EntityChangedMessage<BDealToEdit> _)
        {
            SearchCommand.Execute(null);
        }

        #endregion
    }
}
