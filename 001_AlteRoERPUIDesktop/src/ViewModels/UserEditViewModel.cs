/*
 * Form for a user account. It loads the active groups and all companies, then loads the user, or
 * for a new user builds one membership row per company and group. It shows the memberships of the
 * selected company, can fill the names and login from a directory (LDAP) search, and saves through
 * the service. For an existing user it can also set a temporary password. DisplayedMemberships is
 * computed from ItemToEdit and SelectedCompany, so changing either one must raise its
 * notification.
 */
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.Core.Model.DTO;
using Accecia.Framework.Net.Core.Model.Service;
using Accecia.Framework.Net.UI.WPF.Services;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Shared.Model;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    internal partial class UserEditViewModel : ERPFormViewModelBase<BAppUserToEdit>
    {
        /// <summary>
        /// Companies sorted active first, then by name; the first one is selected after loading.
        /// </summary>
        [ObservableProperty]
        private List<AppCompanyToList>? companies;

        /// <summary>
        /// Active groups sorted by name, used to build a new user's membership rows.
        /// </summary>
        [ObservableProperty]
        private List<AppUserGroupToList>? activeUserGroups;

        /// <summary>
        /// Backing field of a hand-written property, so that setting it also raises the
        /// notification for DisplayedMemberships.
        /// </summary>
        private AppCompanyToList? selectedCompany;

        [ObservableProperty]
        private string? ldapSearchTerm;

        /// <summary>
        /// Result of the last directory search, replaced as a whole by each search.
        /// </summary>
        [ObservableProperty]
        private List<BUserLdap>? ldapUsers;

        [ObservableProperty]
        private BUserLdap? selectedLdapUser;

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(ResetPasswordCommand))]
        private string? tempPassword;

        // Métadonnées UI Shell
        public override string Title => ItemToEdit?.Id > 0
            ? $"Modification de l'utilisateur {ItemToEdit?.UserName}"
            : "Nouvel utilisateur";

        public override string IconKey => "AccountEditOutline";

        public override string Subtitle
        {
            get
            {
                // While busy, the subtitle shows the current status text instead.
                if (IsBusy)
                    return Status;
                else if (ItemToEdit?.Id > 0)
                    return $"Modifiez les informations ou les groupes de l'utilisateur {ItemToEdit?.UserName}";
                else
                    return $"Renseignez les informations du nouvel utilisateur";
            }
        }

        /// <summary>
        /// Group memberships of the user for the selected company, groups sorted by name.
        /// </summary>
        public List<BAppUserMembershipToEdit>? DisplayedMemberships
        {
            get
            {
                // Null when no company with a positive id is selected or when the user has no
                // memberships.
                if (SelectedCompany != null && SelectedCompany.Id > 0 && ItemToEdit != null && ItemToEdit.UserMemberships != null)
                {
                    // For example, with rows for companies 1 and 2, selecting company 2 keeps only
                    // its rows, ordered by group name.
                    return ItemToEdit.UserMemberships
                        .Where(o => o.CompanyId == SelectedCompany.Id)
                        .OrderBy(o => o.UserGroup.Name)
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
                // Only an actual change raises notifications, including the one for the derived
                // DisplayedMemberships.
                if (selectedCompany != value)
                {
                    SetProperty(ref selectedCompany, value);
                    OnPropertyChanged(nameof(DisplayedMemberships));
                }
            }
        }

        public UserEditViewModel(
            IAppLogger appLogger,
            IDesktopUIService uiService,
            IERPService service,
            ERPAccountStore accountStore,
            BAppUserToEdit? instance = null)
            : base(appLogger, uiService, service, accountStore, instance) { }

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            // Groups and companies are loaded before the entity: a new user's membership rows are
            // built from these two lists.
            await LoadActiveUserGroupsAsync();
            await LoadCompaniesAsync();
            await LoadEntityAsync();
            // Raised after loading because ItemToEdit may have been replaced; the reset command
            // depends on the loaded Id.
            this.OnPropertyChanged(nameof(DisplayedMemberships));
            // The loaded Id decides whether the reset command can run.
            ResetPasswordCommand.NotifyCanExecuteChanged();
        }

        protected override async Task<BAppUserToEdit?> LoadEntityCoreAsync()
        {
            // Modification
            if (ItemToEdit != null && ItemToEdit.Id > 0)
            {
                // For an existing user, a failed or empty response keeps the instance that was
                // passed in.
                var result = await _service.User_GetForEdit(ItemToEdit.Id.Value);
                if (result != null && result.Data != null)
                    if (HandleApiResult(result))
                        return result.Data;

                return ItemToEdit;
            }

            //Création
            ItemToEdit ??= new BAppUserToEdit();

            // One row per company and active group, all outside the group.
            var memberships = new List<BAppUserMembershipToEdit>();
            // If either list failed to load, the new user gets an empty membership list; two
            // companies and three groups give six rows.
            if (Companies != null && ActiveUserGroups != null)
                foreach (var company in Companies)
                    foreach (var group in ActiveUserGroups)
                        memberships.Add(new BAppUserMembershipToEdit()
                        {
                            CompanyId = company.Id,
                            IsInGroup = false,
                            UserGroup = group
                        });
            ItemToEdit.UserMemberships = memberships;

            return ItemToEdit;
        }

        protected async Task LoadActiveUserGroupsAsync()
        {
            // Only active groups are requested, then sorted by name.
            var result = await _service.UserGroups_Search(new UserGroupSearchRequest() { IsActive = true });

            if (result != null && result.Data != null)
                if (HandleApiResult(result))
                    ActiveUserGroups = result.Data.Items?.OrderBy(o => o.Name).ToList();
        }

        protected async Task LoadCompaniesAsync()
        {
            var result = await _service.Companies_SearchAsync(new CompanySearchRequest());

            if (result != null && result.Data != null)
                if (HandleApiResult(result))
                {
                    // Descending on IsActive puts active companies first, because true sorts after
                    // false, and each group is then sorted by name.
                    Companies = result.Data.Items?.OrderByDescending(o => o.IsActive).ThenBy(o => o.CompanyName).ToList();

                    // Preselects the first company, so its memberships show as soon as the form
                    // opens.
                    SelectedCompany = Companies?.FirstOrDefault();
                }
        }

        protected override bool CanSave()
        {
            // A user cannot be saved without a login.
            return base.CanSave()
                && ItemToEdit != null
                && !string.IsNullOrWhiteSpace(ItemToEdit.UserName);
        }

        protected override async Task<object?> SaveCoreAsync()
        {
            int? resultId = null;

            if (ItemToEdit != null)
            {
                // The id stays null when the call fails or returns no id.
                var result = await _service.User_Edit(ItemToEdit);

                if (result != null && HandleApiResult(result))
                {
                    if (result.Data != null)
                        resultId = result.Data.Value;
                }
            }

            return resultId;
        }

        // -------------------------------------------------------------------------
        // LDAP
        // -------------------------------------------------------------------------

        [RelayCommand]
        private async Task LdapSearchAsync()
        {
            // The term may be null or empty; the whole list is replaced, and the call cannot be
            // cancelled.
            LdapUsers = await _service.User_LdapSearchAsync(new LdapUsersSearchRequest { SearchTerm = LdapSearchTerm }, CancellationToken.None);
        }

        /// <summary>
        /// Picking a directory account copies its names and login into the user.
        /// </summary>
        partial void OnSelectedLdapUserChanged(BUserLdap? value)
        {
            if (value != null && ItemToEdit != null)
            {
                ItemToEdit.FirstName = value.FirstName!;
                ItemToEdit.LastName = value.Name!;
                ItemToEdit.UserName = value.Login!;
            }
        }

        // -------------------------------------------------------------------------
        // Mot de passe temporaire
        // -------------------------------------------------------------------------

        private bool CanResetPassword() => ItemToEdit?.Id > 0 && !string.IsNullOrWhiteSpace(TempPassword);

        [RelayCommand(CanExecute = nameof(CanResetPassword))]
        private async Task ResetPasswordAsync()
        {
            // The CanExecute conditions are checked again before calling the service.
            if (ItemToEdit?.Id > 0 && !string.IsNullOrWhiteSpace(TempPassword))
            {
                if (await _service.ResetPasswordForUser(ItemToEdit.Id.Value, TempPassword, CancellationToken.None))
                {
                    // Clearing the password also disables the command again, through the change
                    // notification on TempPassword.
                    TempPassword = null;
                    NotifySuccess("Mot de passe temporaire enregistré.");
                }
                else
                    NotifyError("Le mot de passe n'a pas pu être réinitialisé.", messageToken: MessageToken);
            }
        }
    }
}
