/*
 * Runs the login dialog. The login command reads the password from the control passed as its
 * parameter and authenticates through the security service. A successful result with an
 * expired-password status switches the dialog into change-password mode instead of finishing the
 * login. The password typed at that login is kept in a field, so the change command must follow a
 * login attempt: it sends that old password with the new one, then signs in again with the new
 * password. Each async path sets IsBusy around its service calls. The remember-me choice and user
 * name are saved to local config after every completed login.
 */
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.UI.Core.Helpers;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.Core.Services;
using Accecia.Framework.Net.UI.Core.Services.Abstractions;
using Accecia.Framework.Net.UI.Core.ViewModels;
using Accecia.Framework.Net.UI.WPF.Configuration;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HandyControl.Controls;
using AlteRo.ERP.UI.Desktop.Configuration;
using AlteRo.ERP.UI.Shared.Model;
using AlteRo.ERP.UI.Shared.Services;
using System;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    /// <summary>
    /// ViewModel de la boite de dialogue d'authentification / changement de mot de passe obligatoire.
    /// Collabore avec <see cref="ISecurityService{TModel}"/> pour l'auth, <see cref="IERPService"/> pour le changement
    /// de mot de passe et <see cref="ILocalConfigService{ERPUserConfig}"/> pour memoriser l'identifiant.
    /// </summary>
    public partial class LoginViewModel : LoginViewModelBase<BAuthenticatedUser>
    {
        private readonly ILocalConfigService<ERPUserConfig> _configService;
        private readonly AccountStoreBase<BAuthenticatedUser> _accountStore;
        private readonly IERPService _erpService;

        [ObservableProperty]
        private bool isChangePasswordMode;

        [ObservableProperty]
        private string newPassword = string.Empty;

        [ObservableProperty]
        private string confirmPassword = string.Empty;

        /// <summary>
        /// Holds the password from the last login attempt that passed the empty check.
        /// ConfirmChangePasswordAsync sends it as the current password, so it stays empty if that
        /// command runs before any login.
        /// </summary>
        private string _oldPassword = string.Empty;

        public LoginViewModel(
            IAppLogger<LoginViewModelBase<BAuthenticatedUser>> logger,
            AccountStoreBase<BAuthenticatedUser> accountStore,
            IUIService uiService,
            ISecurityService<BAuthenticatedUser> securityService,
            IERPService erpService,
            ILocalConfigService<ERPUserConfig> userConfig
        ) : base(logger, uiService, securityService)
        {
            this.Title = "Authentification";
            this.IconKey = "Login";
            _configService = userConfig;
            _accountStore = accountStore;
            _erpService = erpService;

            MessageToken = null;

            // The user name is pre-filled and the remember box checked only when a saved config
            // exists and is flagged as remembered. A null config leaves both at the base defaults.
            var savedConfig = _configService.Get();
            if (savedConfig != null && savedConfig.IsRemembered)
            {
                this.Username = savedConfig.LastUserName;
                this.RememberMe = true;
            }
        }

        /// <summary>
        /// Only LoginCommand is re-queried for its can-execute state here. The other generated
        /// commands are not notified.
        /// </summary>
        protected override void RefreshCommandsState() => LoginCommand.NotifyCanExecuteChanged();

        #region Commandes
        [RelayCommand]
        private async Task LoginAsync(object parameter)
        {
            // The password is taken from the control passed as the command parameter. Any other
            // parameter type, or null, leaves pwd empty, which the next check rejects.
            string pwd = string.Empty;
            if (parameter is System.Windows.Controls.PasswordBox pb) pwd = pb.Password;
            else if (parameter is HandyControl.Controls.PasswordBox hpb) pwd = hpb.Password;

            if (string.IsNullOrWhiteSpace(this.Username) || string.IsNullOrWhiteSpace(pwd))
            {
                NotifyError("Veuillez saisir un identifiant et un mot de passe.");
                return;
            }

            // The password is stored before the call so that an expired-password result can later
            // be renewed with it.
            _oldPassword = pwd;
            this.IsBusy = true;

            try
            {
                var result = await _securityService.AuthenticateAsync(this.Username, pwd);
                if (result.IsSuccess)
                {
                    // Interception de l'expiration du mot de passe
                    if (result.Data?.Status == Accecia.Framework.Net.Core.Model.Enums.AuthenticationStatus.ExpiredPassword)
                    {
                        this.IsChangePasswordMode = true;
                        NotifyInfo("Votre mot de passe a expiré ! Veuillez le renouveler...");
                    }
                    else
                    {
                        HandleAuthenticationSuccess(this.Username);
                    }
                }
                else
                {
                    NotifyError("Identifiants incorrects !");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Erreur login");
                NotifyError("Une erreur est survenue.");
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        [RelayCommand]
        public async Task AutoLoginAsync()
        {

            // When there is no SID, the method returns without showing a message and without
            // touching IsBusy.
            var sid = WindowsIdentityHelper.GetCurrentWindowsSid();
            if (string.IsNullOrEmpty(sid)) return;

            this.IsBusy = true;

            try
            {
                var result = await _securityService.AuthenticateBySecurityIdentifierAsync(sid);
                if (result.IsSuccess)
                {
                    // The name saved for remember-me is whatever Username already holds, because
                    // the SID lookup does not set it. The greeting uses the account store's
                    // display name.
                    HandleAuthenticationSuccess(this.Username ?? string.Empty, isSso: true);
                }
                else
                {
                    Log.Info("SSO non disponible pour ce SID.");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Échec SSO");
            }
            finally
            {
                this.IsBusy = false;
            }
        }
        #endregion

        #region Logique Métier Métier
        private void HandleAuthenticationSuccess(string username, bool isSso = false)
        {
            // A missing config is replaced by a fresh one. When RememberMe is unchecked, the
            // stored name is cleared so the constructor will not pre-fill it on the next launch.
            var config = _configService.Get() ?? new ERPUserConfig();
            if (this.RememberMe)
            {
                config.LastUserName = username;
                config.IsRemembered = true;
            }
            else
            {
                config.LastUserName = string.Empty;
                config.IsRemembered = false;
            }
            _configService.Save(null, config);

            // For a display name of "Dupont", SSO gives "Connexion automatique : Dupont" and a
            // password login gives "Bienvenue Dupont !".
            string message = isSso ? "Connexion automatique : " + _accountStore.CurrentUserDisplay : "Bienvenue " + _accountStore.CurrentUserDisplay + " !";
            NotifySuccess(message);
        }

        /// <summary>
        /// This method has no catch, so exceptions from the call reach ConfirmChangePasswordAsync's
        /// handler. A failed result shows no message.
        /// </summary>
        private async Task PerformDirectLoginAsync(string? user, string pwd)
        {
            this.IsBusy = true;
            try
            {
                var result = await _securityService.AuthenticateAsync(user, pwd);
                if (result.IsSuccess)
                {
                    HandleAuthenticationSuccess(user, false);
                }
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        [RelayCommand]
        private async Task ConfirmChangePasswordAsync(object parameter)
        {
            // Whitespace-only input and anything shorter than six characters are rejected. For
            // example, "abc12" (5 characters) fails and "abc123" passes.
            if (string.IsNullOrWhiteSpace(NewPassword) || NewPassword.Length < 6)
            {
                NotifyError("Le mot de passe doit contenir au moins 6 caractères.");
                return;
            }
            if (NewPassword != ConfirmPassword)
            {
                NotifyError("Les mots de passe ne correspondent pas.");
                return;
            }

            IsBusy = true;
            try
            {
                // The old password sent here is the one captured by the last LoginAsync.
                var success = await _erpService.CurrentUser_UpdatePasswordAsync(_oldPassword, NewPassword);
                if (success)
                {
                    // Change mode is left before the automatic re-login. The message that follows
                    // is shown before that login's result is known.
                    IsChangePasswordMode = false;
                    NotifySuccess("Mot de passe mis à jour ! Connectez-vous.");
                    // On relance une connexion avec le nouveau mdp
                    await PerformDirectLoginAsync(Username, NewPassword);
                }
                else
                {
                    NotifyError("Le mot de passe n'a pas été mis à jour.");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Erreur lors du changement de mot de passe !");
                NotifyError("Erreur lors du changement de mot de passe !");
            }
            finally
            {
                // The nested login has already cleared IsBusy in its own finally. This line covers
                // the validation-passed paths that end without a re-login.
                IsBusy = false;
            }
        }

        /// <summary>
        /// This switches the dialog between the login and change-password views. It does not clear
        /// the typed new or confirm values.
        /// </summary>
        [RelayCommand]
        private void ToggleChangeMode() => IsChangePasswordMode = !IsChangePasswordMode;
        #endregion
    }
}
