using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.Core.Model.DTO;
using Accecia.Framework.Net.UI.WPF.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AlteRo.ERP.UI.Desktop.View.Controls;
using AlteRo.ERP.UI.Desktop.Views;
using AlteRo.ERP.UI.Shared.Services;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    /// <summary>
    /// The shell of the main window. Its content (UI.CurrentViewModel) is first the update check,
    /// then the sign-in once the application is up to date, then the first menu entry (the
    /// dashboard) once signed in. It also shows the signed-in user, lets them switch company and
    /// opens About.
    /// </summary>
    public partial class MainViewModel : ERPViewModelBase
    {
        private readonly ERPAccountStore _accountStore;
        private readonly IERPService _erpService;
        /// <summary>The screen each menu entry's command opens.</summary>
        private readonly Dictionary<IRelayCommand, Type> _menuScreens = new();

        public ERPAccountStore AccountStore => _accountStore;

        /// <summary>
        /// Built from the entries the user's rights in the session's company allow.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<NavMenuItemModel> menuItems = new();

        /// <summary>
        /// The session's company; choosing another one from the user's AvailableCompanies switches
        /// the store to it and loads the user's rights there.
        /// </summary>
        public AppCompanyToList? CurrentCompany
        {
            get => _accountStore.CurrentCompany;
            set
            {
                if (value != null)
                {
                    _accountStore.SwitchCompany(value);
                    _ = SwitchCompanyRightsAsync();
                }
            }
        }

        public MainViewModel(IAppLogger<MainViewModel> logger, IDesktopUIService uiService, ERPAccountStore accountStore, IERPService erpService)
            : base(logger, uiService)
        {
            Title = App.AppName;
            _accountStore = accountStore;
            _erpService = erpService;
            _accountStore.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(ERPAccountStore.CurrentCompany))
                    OnPropertyChanged(nameof(CurrentCompany));
            };
        }

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            UI.NavigateTo<UpdateViewModel>();
            if (UI.CurrentViewModel is UpdateViewModel update)
            {
                // The check has ended when neither its first run nor a retry is running.
                update.InitializeCommand.PropertyChanged += (_, e) => OnUpdateCheckChanged(update, e);
                update.RetryCommand.PropertyChanged += (_, e) => OnUpdateCheckChanged(update, e);
            }
        }

        private void OnUpdateCheckChanged(UpdateViewModel update, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IAsyncRelayCommand.IsRunning) && UI.CurrentViewModel == update
                && !update.InitializeCommand.IsRunning && !update.RetryCommand.IsRunning && update.CanLogin)
                ShowLogin();
        }

        private void ShowLogin()
        {
            UI.NavigateTo<LoginViewModel>();
            if (UI.CurrentViewModel is LoginViewModel login)
                login.PropertyChanged += (_, e) => OnLoginChanged(login, e);
        }

        /// <summary>
        /// Every sign-in path ends by clearing IsBusy. The account store then holds the user unless
        /// it failed; an expired password also leaves the user there, with the form in its
        /// change-password mode, which keeps the sign-in on screen.
        /// </summary>
        private void OnLoginChanged(LoginViewModel login, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(LoginViewModel.IsBusy) && UI.CurrentViewModel == login
                && !login.IsBusy && _accountStore.IsAuthenticated && !login.IsChangePasswordMode)
                ShowSignedIn();
        }

        private async void ShowSignedIn()
        {
            if (_accountStore.CurrentUser?.AvailableCompanies.FirstOrDefault() is { } company)
                _accountStore.SwitchCompany(company);

            await LoadCompanyRightsAsync();
            ShowFirstEntry();
        }

        private void ShowFirstEntry()
        {
            if (MenuItems.FirstOrDefault() is { } home)
                home.Command.Execute(null);
            else
                UI.ClearCurrentViewModel();
        }

        /// <summary>
        /// After a switch the screen on show stays only while the new menu still has its entry.
        /// </summary>
        private async Task SwitchCompanyRightsAsync()
        {
            await LoadCompanyRightsAsync();
            if (UI.CurrentViewModel is { } screen && !MenuItems.Any(e => _menuScreens[e.Command] == screen.GetType()))
                ShowFirstEntry();
        }

        /// <summary>
        /// Sign-in gives the union of the user's rights over all companies; the user gets those
        /// of the session's company instead (none when the server gives no answer), then the menu
        /// is rebuilt from them.
        /// </summary>
        private async Task LoadCompanyRightsAsync()
        {
            if (_accountStore.CurrentUser is { } user && _accountStore.CurrentCompany is { } company)
                user.AccessRights = await _erpService.Security_GetUserRightsAsync(user.Id, company.Id) ?? 0;
            BuildMenu();
        }

        private void BuildMenu()
        {
            _menuScreens.Clear();
            var entries = new List<NavMenuItemModel>();
            entries.Add(new NavMenuItemModel(DashboardViewModel.ViewTitle, ErpIcons.Dashboard, Navigate<DashboardViewModel>()));
            entries.Add(new NavMenuItemModel(SettingsViewModel.ViewTitle, ErpIcons.Settings, Navigate<SettingsViewModel>(), AlteRo.ERP.Shared.Enums.AccessRights.UserGroups_Management | AlteRo.ERP.Shared.Enums.AccessRights.Users_Management | AlteRo.ERP.Shared.Enums.AccessRights.Companies_Management));
            entries.Add(new NavMenuItemModel(EntitiesViewModel.ViewTitle, ErpIcons.Entities, Navigate<EntitiesViewModel>(), AlteRo.ERP.Shared.Enums.AccessRights.Entities_Read));
            entries.Add(new NavMenuItemModel(ArticlesListViewModel.ViewTitle, ErpIcons.Catalog, Navigate<ArticlesListViewModel>(), AlteRo.ERP.Shared.Enums.AccessRights.Articles_Read));
            entries.Add(new NavMenuItemModel(TechniqueViewModel.ViewTitle, TechniqueViewModel.ViewIcon, Navigate<TechniqueViewModel>()));
            entries.Add(new NavMenuItemModel("Devis", ErpIcons.Document, Navigate<DevisListViewModel>(), AlteRo.ERP.Shared.Enums.AccessRights.Devis_Read));
            entries.Add(new NavMenuItemModel(FacturationViewModel.ViewTitle, FacturationViewModel.ViewIcon, Navigate<FacturationViewModel>(), AlteRo.ERP.Shared.Enums.AccessRights.Facturation_Read));
            MenuItems = new ObservableCollection<NavMenuItemModel>(entries.Where(e => _accountStore.HasRequiredPermission(e.RequiredPermission)));
        }

        /// <summary>
        /// AboutView binds only App's static values. It gets a bare data context: given the shell,
        /// the UI service would run the shell's initialization again.
        /// </summary>
        [RelayCommand]
        private Task ShowAboutAsync() => UI.ShowDialogAsync<AboutView, object>(new object());

        private IRelayCommand Navigate<TViewModel>() where TViewModel : class
        {
            var command = new RelayCommand(() => UI.NavigateTo<TViewModel>());
            _menuScreens[command] = typeof(TViewModel);
            return command;
        }
    }
}
