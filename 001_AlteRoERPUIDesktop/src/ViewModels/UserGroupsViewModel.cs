/*
 * Backs the list of user groups: each search sends the active-only filter and the paging or sort
 * fields built by the base class to the server and returns the page of groups. The Add and Edit
 * commands open an edit window for a group, and closing that window broadcasts an
 * EntityChangedMessage on the default WeakReferenceMessenger. This class implements IRecipient for
 * both group and user change messages, and each one it receives runs the search again, so the list
 * reloads after such edits. Deletion works on the whole multi-selection.
 */
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.Core.Model.DTO;
using Accecia.Framework.Net.Core.Model.Service;
using Accecia.Framework.Net.UI.Core.Messages;
using Accecia.Framework.Net.UI.WPF.Configuration;
using Accecia.Framework.Net.UI.WPF.Services;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using HandyControl.Tools.Extension;
using Microsoft.Extensions.DependencyInjection;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Desktop.Views;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    internal partial class UserGroupsViewModel : ERPListViewModelBase<AppUserGroupToList, DesktopViewSettings>,
        IRecipient<EntityChangedMessage<BAppUserGroupToEdit>>, IRecipient<EntityChangedMessage<BAppUserToEdit>>
    {
        public override string Title => "Groupes d'utilisateurs";
        public override string Subtitle => "Liste des groupes et des permissions associées";

        public override string IconKey => "AccountGroupOutline";

        [ObservableProperty]
        bool? filterOnlyActiveItems = true;
        public UserGroupsViewModel(IAppLogger logger, IDesktopUIService uiService, IERPService service, ILocalConfigService<DesktopViewSettings> settingsService) : base(logger, uiService, settingsService, service)
        {
            
        }

        partial void OnFilterOnlyActiveItemsChanged(bool? value)
        {
            // Execute starts the search without waiting for it, because a partial property-change
            // hook cannot await.
            SearchCommand.Execute(null);
        }

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            // The first search runs only after the base initialisation has finished, so the
            // request is built from state the base has set up.
            await SearchCommand.ExecuteAsync(null);
        }

        protected override async Task<BaseSearchResponse<AppUserGroupToList>?> SearchCoreAsync(CancellationToken token)
        {
            var request = BuildBaseRequest<UserGroupSearchRequest>();
            // Only true becomes a server filter. False and null both send null, which puts no
            // condition on IsActive. So unticking the filter lists active and inactive groups
            // together, not only inactive ones.
            request.IsActive = FilterOnlyActiveItems == true ? true : null;

            var result = await _service!.UserGroups_Search(request, token);
            // On a failed call the method returns null instead of a page.
            if(HandleApiResult(result))
                return result.Data;
            else
                return null;
        }

        public override void OnSelectionChanged()
        {
            // Edit and deletion depend on the selection; Add is not re-evaluated.
            EditCommand.NotifyCanExecuteChanged();
            DeleteSelectionCommand.NotifyCanExecuteChanged();
        }

        [RelayCommand(CanExecute = nameof(CanDeleteSelection))]
        private async Task DeleteSelectionAsync()
        {
            // With several groups selected, or no current item, the message counts the
            // multi-selection instead, so deleting several groups still asks with the count.
            var msg = SelectedItems.Count != 1 || SelectedItem is null ? $"Êtes-vous sûr de vouloir supprimer les {SelectedItems.Count} groupes sélectionnés ?" :
                $"Êtes-vous sûr de vouloir supprimer le groupe '{SelectedItem.Name}' ?";
            // Only an explicit true from the dialog deletes; false or null cancels and nothing is
            // sent to the server.
            if (await UI.ConfirmAsync<ValidationDialogView>(msg, vm =>
            {
                // This dialog gets a 10-second message timer and the delete icon.
                vm.MessageTimerInSeconds = 10;
                vm.IconValidationKey = "DeleteAlertOutline";
            }) is true)
            {
                // Each selected group is deleted on the server, then the list is searched again;
                // those the server refuses are counted and reported.
                IsBusy = true;
                var notDeleted = 0;
                try
                {
                    // ToList copies the selection before the first await, so a selection that
                    // changes during the deletes does not alter the loop.
                    foreach (var group in SelectedItems.OfType<AppUserGroupToList>().ToList())
                    {
                        var result = await _service!.UserGroup_Delete(group.Id);
                        // A group counts as not deleted only when HandleApiResult accepts the
                        // result and the server returns something other than Done. When
                        // HandleApiResult returns false, the group is not counted. Example: with
                        // three groups, one Done, one refused and one failed call, notDeleted is
                        // 1.
                        if (HandleApiResult(result) && result.Data != Accecia.Framework.Net.Core.Model.Enums.DeleteResult.Done)
                            notDeleted++;
                    }
                }
                finally
                {
                    IsBusy = false;
                }
                if (notDeleted > 0)
                    this.NotifyError($"{notDeleted} groupe(s) non supprimé(s) : encore utilisé(s).");
                else
                    this.NotifyInfo("Suppression effectuée !");
                // The list is searched again after every confirmed deletion, including one where
                // groups were left.
                await SearchCommand.ExecuteAsync(null);
            }
        }
        /// <summary>
        /// At least one group must be selected, even when there is no current item.
        /// </summary>
        private bool CanDeleteSelection() => SelectedItems.Count > 0;

        [RelayCommand(CanExecute = nameof(CanAdd))]
        private void Add()
        {
            var newItem = new BAppUserGroupToEdit
            {
                Name = "<Nouveau groupe>",
                IsActive = true
            };

            // ActivatorUtilities takes newItem as an explicit constructor argument and resolves
            // the other constructor parameters from the application's service provider.
            var vm = ActivatorUtilities.CreateInstance<UserGroupEditViewModel>(App.CurrentApp.Services, newItem);
            UI.OpenWindow<UserGroupEditView, object>(vm, onClose: () =>
            {
                // The message carries no entity, so each recipient simply reloads. It is sent on
                // every close, whether or not anything was saved.
                WeakReferenceMessenger.Default.Send(new EntityChangedMessage<BAppUserGroupToEdit>());
            });
        }
        private bool CanAdd() => _service is not null;

        [RelayCommand(CanExecute = nameof(CanEdit))]
        private void Edit()
        {
            if (SelectedItem is not null)
            {
                // Only the Id is carried over from the list row.
                var item = new BAppUserGroupToEdit { Id = SelectedItem.Id };

                var vm2 = ActivatorUtilities.CreateInstance<UserGroupEditViewModel>(App.CurrentApp.Services, item);
                UI.OpenWindow<UserGroupEditView, object>(vm2, onClose: () =>
                {
                    WeakReferenceMessenger.Default.Send(new EntityChangedMessage<BAppUserGroupToEdit>());
                });
            }
        }
        private bool CanEdit() => SelectedItem is not null;

        public void Receive(EntityChangedMessage<BAppUserGroupToEdit> message)
        {
            SearchCommand.Execute(null);
        }

        /// <summary>
        /// Changes to users also reload the group list.
        /// </summary>
        public void Receive(EntityChangedMessage<BAppUserToEdit> message)
        {
            SearchCommand.Execute(null);
        }
    }
}
