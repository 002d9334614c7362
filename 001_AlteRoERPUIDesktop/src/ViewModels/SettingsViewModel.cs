/*
 * Settings screen that groups four list view models, for user groups, users, companies and VAT, as
 * tabs and selects the first one. Its initialization runs each tab's InitializeCommand in turn, so
 * all tabs load their data together with the settings screen.
 */
using System.Collections.ObjectModel;
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.UI.Core.ViewModels;
using Accecia.Framework.Net.UI.WPF.Extensions;
using Accecia.Framework.Net.UI.WPF.Services;
using Accecia.Framework.Net.UI.WPF.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using ViewExtensions = Accecia.Framework.Net.UI.WPF.Extensions.ApplicationExtensions;

namespace AlteRo.ERP.UI.Desktop.ViewModels;

internal partial class SettingsViewModel : ERPViewModelBase
{
  #region CONSTRUCTOR + properties

  public SettingsViewModel(
    IAppLogger<SettingsViewModel> logger,
    IDesktopUIService uIService,
    UserGroupsViewModel userGroupsViewModel,
    UsersViewModel usersViewModel,
    CompaniesViewModel companiesViewModel,
    VatListViewModel vatListViewModel
  ) : base(logger, uIService)
  {
    Title = ViewTitle;
    Subtitle = ViewSubtitle;
    IconKey = ViewIcon;

    // The tab order is the order of this list, and the tab instances come from the constructor.
    Tabs = new ObservableCollection<ViewModelBase>([
      userGroupsViewModel,
      usersViewModel,
      companiesViewModel,
      vatListViewModel
    ]);
    // The user groups tab is selected by default.
    SelectedTab = Tabs.First();
  }

  protected override async Task InitializeAsync()
  {
    await base.InitializeAsync();
    // The tabs are not shown through the UI service, so their first load is run here.
    foreach (var tab in Tabs.OfType<DesktopViewModelBase>())
    {
      // Each tab is awaited in turn, so one tab's load ends before the next one begins.
      await tab.InitializeCommand.ExecuteAsync(null);
    }
  }

  #endregion

  #region Properties

  public static readonly string ViewTitle = "Paramètres";
  public static readonly string ViewSubtitle = "Différents réglages propres à votre activité";
  /// <summary>
  /// Holds the same text as ViewSubtitle under a second name.
  /// </summary>
  public static readonly string ViewSubTitle = ViewSubtitle;
  public static readonly string ViewIcon = "DatabaseSettingsOutline";

  [ObservableProperty] private ObservableCollection<ViewModelBase> tabs = [];
  [ObservableProperty] private ViewModelBase selectedTab;

  #endregion
}
