/*
 * Backs the list of user accounts, using the same pattern as the group list: the search sends the
 * active-only filter with the base request fields, and the edit windows opened by Add and Edit
 * broadcast EntityChangedMessage<BAppUserToEdit> when they close. This class receives that message
 * and runs the search again. Deletion acts on the single current user, not on a multi-selection,
 * and the list reloads only after a delete the server reports as Done.
 */
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.Core.Model.DTO;
using Accecia.Framework.Net.Core.Model.Service;
using Accecia.Framework.Net.UI.WPF.Configuration;
using Accecia.Framework.Net.UI.WPF.Services;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using HandyControl.Tools.Extension;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Desktop.Views;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;
using Microsoft.Extensions.DependencyInjection;
using Accecia.Framework.Net.UI.Core.Messages;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    internal partial class UsersViewModel : ERPListViewModelBase<AppUserToList, DesktopViewSettings>,
        IRecipient<EntityChangedMessage<BAppUserToEdit>>
    {
        public override string Title => "Utilisateurs";
        public override string Subtitle => "Gestion des comptes utilisateurs et de leurs droits d'accès";
        public override string IconKey => "AccountOutline";

        [ObservableProperty]
        bool? filterOnlyActiveItems = true;
        public UsersViewModel(IAppLogger logger, IDesktopUIService uiService, IERPService service, ILocalConfigService<DesktopViewSettings> settingsService)
            : base(logger, uiService, settingsService, service)
        {

        }

        partial void OnFilterOnlyActiveItemsChanged(bool? value)
        {
            // Fire-and-forget search, because the partial change hook cannot await.
            SearchCommand.Execute(null);
        }

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            await SearchCommand.ExecuteAsync(null);
        }

        protected override async Task<BaseSearchResponse<AppUserToList>?> SearchCoreAsync(CancellationToken cancelToken)
        {
            var request = BuildBaseRequest<UserSearchRequest>();
            // True becomes the server filter. False or null sends null, so both active and
            // inactive users are listed.
            request.IsActive = FilterOnlyActiveItems == true ? true : null;

            var result = await _service!.Users_Search(request, cancelToken);
            if (HandleApiResult(result))
                return result.Data;

            return null;
        }

        public override void OnSelectionChanged()
        {
            // Add is re-evaluated here too, although CanAdd only checks for the service.
            AddCommand.NotifyCanExecuteChanged();
            EditCommand.NotifyCanExecuteChanged();
            DeleteSelectionCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Uses the current item only, so it ignores how many rows are selected.
        /// </summary>
        private bool CanDeleteSelection() => SelectedItem is not null;
        [RelayCommand(CanExecute = nameof(CanDeleteSelection))]
        private async Task DeleteSelectionAsync()
        {
            if (SelectedItem is not null)
            {
                // The message names the user by LastName. New users are created with only
                // FirstName set.
                var msg = $"Êtes-vous sûr de vouloir supprimer l'utilisateur '{SelectedItem.LastName}' ?";
                if (await UI.ConfirmAsync<ValidationDialogView>(msg, vm =>
                {
                    vm.IconValidationKey = "DeleteAlertOutline";
                    // The dialog's confirm button is labelled "Supprimer !".
                    vm.LabelForValidation = "Supprimer !";
                }) is true)
                {
                    // IsBusy is reset in finally, also when the delete call throws.
                    IsBusy = true;
                    try
                    {
                        // A refused delete is reported; a done one reloads the list.
                        var result = await _service!.User_Delete(SelectedItem.Id);
                        // When HandleApiResult returns false, the method ends with no message of
                        // its own and no reload. The finally block still clears IsBusy.
                        if (!HandleApiResult(result))
                            return;
                        // Any result other than Done is reported as still in use, and the list is
                        // not reloaded.
                        if (result.Data != Accecia.Framework.Net.Core.Model.Enums.DeleteResult.Done)
                        {
                            this.NotifyError("Utilisateur non supprimé : encore utilisé.");
                            return;
                        }
                        this.NotifyInfo("Suppression effectuée !");
                        await SearchCommand.ExecuteAsync(null);
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                }
            }
        }

        private bool CanAdd() => _service is not null;

        [RelayCommand(CanExecute = nameof(CanAdd))]
        private void Add()
        {
            var newItem = new BAppUserToEdit
            {
                FirstName = "<Nouvel utilisateur>",
                IsActive = true
            };

            // newItem is passed explicitly to the edit view model. Its other constructor
            // parameters come from the application's services.
            var vm = ActivatorUtilities.CreateInstance<UserEditViewModel>(App.CurrentApp.Services, newItem);
            UI.OpenWindow<UserEditView, object>(vm, onClose: () =>
            {
                // Sent on every close of the window, so this list and the group list both reload.
                WeakReferenceMessenger.Default.Send(new EntityChangedMessage<BAppUserToEdit>());
            });
        }
        private bool CanEdit() => SelectedItem is not null;
        [RelayCommand(CanExecute = nameof(CanEdit))]
        private void Edit()
        {
            if (SelectedItem is not null)
            {
                // Only the Id of the selected row is passed to the edit view model.
                var item = new BAppUserToEdit { Id = SelectedItem.Id };

                var vm2 = ActivatorUtilities.CreateInstance<UserEditViewModel>(App.CurrentApp.Services, item);
                UI.OpenWindow<UserEditView, object>(vm2, onClose: () =>
                { 
                    WeakReferenceMessenger.Default.Send(new EntityChangedMessage<BAppUserToEdit>());
                });
            }
        }

        public void Receive(EntityChangedMessage<BAppUserToEdit> message)
        {
            // Reloads with the current filter and the base request settings.
            SearchCommand.Execute(null);
        }
    }
}
