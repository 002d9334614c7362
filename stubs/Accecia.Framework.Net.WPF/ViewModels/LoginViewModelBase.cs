// Stand-in for the in-house Accecia framework: the base of the sign-in view model (Accecia.Framework.Net.UI.Core.ViewModels).
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.Core.Model.Base;
using Accecia.Framework.Net.UI.Core.Services.Abstractions;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Accecia.Framework.Net.UI.Core.ViewModels
{
    /// <summary>The user name typed, the remember-me choice and the services a sign-in needs.</summary>
    public abstract partial class LoginViewModelBase<TUser> : ViewModelBase where TUser : AuthenticatedUserBase
    {
        protected readonly IUIService _uiService;
        protected readonly ISecurityService<TUser> _securityService;

        /// <summary>Each change re-evaluates the commands, so sign-in can require a name.</summary>
        [ObservableProperty]
        private string? username;

        [ObservableProperty]
        private bool rememberMe;

        protected LoginViewModelBase(IAppLogger logger, IUIService uiService, ISecurityService<TUser> securityService)
            : base(logger)
        {
            _uiService = uiService;
            _securityService = securityService;
        }

        partial void OnUsernameChanged(string? value) => RefreshCommandsState();
    }
}
