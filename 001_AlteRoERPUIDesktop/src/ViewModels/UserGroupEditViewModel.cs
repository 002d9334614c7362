/*
 * Edits a user group and its per-company memberships. Initialization loads active users and
 * companies before the group itself, because a new group is built from both lists. When the group
 * already exists, its memberships come from the server. For a new group, one unchecked membership
 * is created for every company and user pair. DisplayedUsers is computed from ItemToEdit and
 * SelectedCompany, so every change to either must raise its notification by hand. Saving sends the
 * whole group and returns the id from the server.
 */
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.Core.Model.Service;
using Accecia.Framework.Net.UI.WPF.Services;
using AlteRo.ERP.Shared;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Shared;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;

using CommunityToolkit.Mvvm.ComponentModel;
using Accecia.Framework.Net.UI.Core.Model;
using System.Linq;
using Accecia.Framework.Net.Core.Model.DTO;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    internal partial class UserGroupEditViewModel : ERPFormViewModelBase<BAppUserGroupToEdit>
    {
        [ObservableProperty]
        private List<AppCompanyToList>? companies;

        [ObservableProperty]
        private List<AppUserToList>? activeUsers;

        /// <summary>
        /// Backing field written by hand rather than generated, so the setter can also notify
        /// DisplayedUsers.
        /// </summary>
        private AppCompanyToList? selectedCompany;

        // Métadonnées UI Shell
        public override string Title => ItemToEdit?.Id > 0
            ? $"Modification du groupe {ItemToEdit?.Name}"
            : "Nouveau groupe";

        public override string IconKey => "Pencil";

        public override string Subtitle
        {
            get
            {
                // While an operation runs, the subtitle shows the base status text instead of the
                // form hint.
                if (IsBusy)
                    return Status;
                else if (ItemToEdit?.Id > 0)
                    return $"Modifiez les informations ou les droits du groupe {ItemToEdit?.Name}";
                else
                    return $"Renseignez les informations du nouveau groupe";
            }
        }

        public List<BAppUserGroupMembershipToEdit>? DisplayedUsers
        {
            get
            {
                // Returns null when no company with a positive id is selected or there are no
                // memberships. Memberships with no User are dropped, which lets the sort keys use
                // the null-forgiving operator. Active users come first, then users sorted by full
                // name.
                if (SelectedCompany != null && SelectedCompany.Id > 0 && ItemToEdit != null && ItemToEdit.UserGroupMemberships != null)
                {
                    return ItemToEdit.UserGroupMemberships
                        .Where(o => o.CompanyId == SelectedCompany.Id && o.User != null)
                        .OrderByDescending(o => o.User!.IsActive)
                        .ThenBy(o => o.User!.FullName)
                        .ToList();
                }
                else
                    return null;
            }
        }

        public AppCompanyToList? SelectedCompany
        {
            get { return selectedCompany; }
            set
            {
                if (selectedCompany != value)
                {
                    SetProperty(ref selectedCompany, value);
                    // DisplayedUsers has no backing field, so the view only re-reads it when this
                    // notification is raised.
                    OnPropertyChanged(nameof(DisplayedUsers));
                }
            }
        }

        public UserGroupEditViewModel(
            IAppLogger appLogger,
            IDesktopUIService uiService,
            IERPService service,
            ERPAccountStore accountStore,
            BAppUserGroupToEdit? instance = null)
            : base(appLogger, uiService, service, accountStore, instance) { }

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            // The order matters: LoadEntityCoreAsync reads ActiveUsers and Companies when it
            // builds a new group, so both must load before LoadEntityAsync.
            await LoadActiveUsersAsync();
            await LoadCompaniesAsync();
            await LoadEntityAsync();
            // Loading replaces ItemToEdit without touching SelectedCompany, so the filtered list
            // must be refreshed here.
            this.OnPropertyChanged(nameof(DisplayedUsers));
        }

        /// <summary>
        /// A non-null Id takes the edit path. An Id of zero or less, a failed fetch, or a result
        /// with no data all return the current ItemToEdit unchanged.
        /// </summary>
        protected override async Task<BAppUserGroupToEdit?> LoadEntityCoreAsync()
        {
            // Modification
            if (ItemToEdit != null && ItemToEdit.Id != null)
            {
                if (ItemToEdit != null && ItemToEdit.Id > 0)
                {
                    var result = await _service.UserGroup_GetForEdit(ItemToEdit.Id.Value);
                    if (result != null && result.Data != null)
                        if (HandleApiResult(result))
                            return result.Data;
                }

                return ItemToEdit;
            }

            //Création
            ItemToEdit ??= new BAppUserGroupToEdit();
            // For a new group, 2 companies and 3 active users give 6 memberships. Each has
            // IsInGroup false and UserGroupId -1, since no group id exists yet.
            ItemToEdit.UserGroupMemberships ??= new List<BAppUserGroupMembershipToEdit>();

            if(Companies!=null && ActiveUsers!=null)
                foreach (var company in Companies)
                    foreach (var user in ActiveUsers)
                        ItemToEdit.UserGroupMemberships.Add(new BAppUserGroupMembershipToEdit()
                        {
                            CompanyId = company.Id,
                            IsInGroup = false,
                            UserGroupId = -1,
                            User = user
                        });

            // Valeurs par défaut
            ItemToEdit.RightCategories = Enums.RightCategoriesFromLong(0);

            return ItemToEdit;
        }

        protected async Task LoadActiveUsersAsync()
        {
            var result = await _service.Users_Search(new UserSearchRequest() { IsActive = true });

            if (result != null && result.Data != null)
                if (HandleApiResult(result))
                {
                    ActiveUsers = result.Data.Items?.OrderByDescending(o => o.FullName).ToList();

                    // Selects the first company when Companies is already loaded, otherwise sets
                    // the selection to null.
                    SelectedCompany = Companies?.FirstOrDefault();
                }
        }

        protected async Task LoadCompaniesAsync()
        {
            var result = await _service.Companies_SearchAsync(new CompanySearchRequest());

            if (result != null && result.Data != null)
                if (HandleApiResult(result))
                {
                    // Active companies are listed first, then companies sorted by name. The first
                    // of these becomes the default selection.
                    Companies = result.Data.Items?.OrderByDescending(o => o.IsActive).ThenBy(o => o.CompanyName).ToList();

                    SelectedCompany = Companies?.FirstOrDefault();
                }
        }

        protected override bool CanSave()
        {
            // Saving also requires a name that is not blank.
            return base.CanSave()
                && ItemToEdit != null
                && !string.IsNullOrWhiteSpace(ItemToEdit.Name);
        }

        protected override async Task<object?> SaveCoreAsync()
        {
            // Stays null when there is no item, when HandleApiResult rejects the result, or when
            // the response has no id.
            int? resultId = null;

            if (ItemToEdit != null)
            {
                var result = await _service.UserGroup_Edit(ItemToEdit);

                if (result != null && HandleApiResult(result))
                {
                    if (result.Data != null)
                        resultId = result.Data.Value;
                }
            }

            return resultId;
        }
    }
}
