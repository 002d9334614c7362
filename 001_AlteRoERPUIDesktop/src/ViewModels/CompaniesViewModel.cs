/*
 * Companies list screen: searches companies through the ERP service, deletes the selected ones
 * after confirmation, and opens an editor window to add or edit one. Search results pass through
 * HandleApiResult, and a failed call yields no list. The editor window is opened with a callback
 * that sends an EntityChangedMessage for companies, and receiving that message reruns the search.
 * The search also reruns after a delete and whenever the active-only filter changes.
 */
using System.Windows;
using System.Windows.Media;
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.Core.Model.DTO;
using Accecia.Framework.Net.UI.Core.Messages;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.WPF.Configuration;
using Accecia.Framework.Net.UI.WPF.Extensions;
using Accecia.Framework.Net.UI.WPF.Services;
using Accecia.Framework.Net.UI.WPF.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using HandyControl.Data;
using Microsoft.Extensions.DependencyInjection;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Desktop.Views;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;

namespace AlteRo.ERP.UI.Desktop.ViewModels;

internal partial class CompaniesViewModel
  : ERPListViewModelBase<AppCompanyToList, DesktopViewSettings>, IRecipient<EntityChangedMessage<BAppCompanyToEdit>>
{
  #region CONSTRUCTOR + Properties

  public override string Title => "Sociétés";
  public override string Subtitle => $"Liste des sociétés et leurs paramètres";
  public override string IconKey => "Domain";

  public static Geometry ViewGeometry => "AccountOutline".GetGeometry();

  /// <summary>
  /// Starts as true, so the first search returns only active companies; each change reruns the
  /// search through OnFilterOnlyActiveItemsChanged.
  /// </summary>
  [ObservableProperty] private bool? filterOnlyActiveItems = true;

  #endregion

  #region CONSTRUCTOR

  public CompaniesViewModel(
    IAppLogger logger,
    IDesktopUIService uiService,
    IERPService service,
    ILocalConfigService<DesktopViewSettings> settingsService
  )
    : base(logger, uiService, settingsService, service)
  {
  }

  #endregion

  #region Initialize / search

  protected override async Task InitializeAsync()
  {
    await base.InitializeAsync();
    // The first list load runs only after the base initialization has finished.
    await SearchCommand.ExecuteAsync(null);
  }

  protected override async Task<Accecia.Framework.Net.Core.Model.Service.BaseSearchResponse<AppCompanyToList>?>
    SearchCoreAsync(CancellationToken token)
  {
    var request = BuildBaseRequest<Accecia.Framework.Net.Core.Model.Service.CompanySearchRequest>();

    // Only true restricts the search, sending IsActive = true; false and null both send null, so
    // unchecking the filter lists active and inactive companies rather than only inactive ones.
    request.IsActive = FilterOnlyActiveItems == true ? true : default(bool?);

    var result = await _service.Companies_SearchAsync(request, token);

    // A failed call, as judged by HandleApiResult, returns null instead of the response data.
    return this.HandleApiResult(result) ? result.Data : null;
  }

  #endregion

  #region Delete

  public override void OnSelectionChanged()
  {
    // Selection changes refresh the enabled state of the commands whose CanExecute reads the
    // selection.
    AddCommand.NotifyCanExecuteChanged();
    EditCommand.NotifyCanExecuteChanged();
    DeleteSelectionCommand.NotifyCanExecuteChanged();
  }

  /// <summary>
  /// Delete is available as soon as at least one row is selected.
  /// </summary>
  private bool CanDeleteSelection() => SelectedItems.Count > 0;

  [RelayCommand(CanExecute = nameof(CanDeleteSelection))]
  private async Task DeleteSelectionAsync()
  {
    // The company name is shown only when exactly one row is selected and SelectedItem is set;
    // otherwise the message gives the count, for example "les 3 sociétés".
    string sMessage = SelectedItems.Count == 1 && SelectedItem != null
      ? $"Êtes-vous sûr de vouloir supprimer la société'{SelectedItem.CompanyName}' ?"
      : $"Êtes-vous sûr de vouloir supprimer les {SelectedItems.Count} sociétés sélectionnées ?";

    if (await UI.ConfirmAsync<ValidationDialogView>(
          sMessage,
          vm =>
          {
            // The confirmation dialog is given a 10-second timer and a delete icon.
            vm.MessageTimerInSeconds = 10;
            vm.IconValidationKey = "DeleteAlertOutline";
          }
        ))
    {
      // Each selected company is deleted on the server, then the list is searched again; those
      // the server refuses are counted and reported.
      IsBusy = true;
      var notDeleted = 0;
      try
      {
        // The selection is copied to a list first, so the loop does not walk the live selection
        // across the awaited delete calls.
        foreach (var company in SelectedItems.OfType<AppCompanyToList>().ToList())
        {
          var result = await _service.Company_DeleteAsync(company.Id);
          // Only successful calls whose result is not Done are counted as refused; failed calls
          // are left to HandleApiResult and are not counted.
          if (HandleApiResult(result) && result.Data != Accecia.Framework.Net.Core.Model.Enums.DeleteResult.Done)
            notDeleted++;
        }
      }
      finally
      {
        // The busy flag is cleared in finally, so an exception thrown by a delete call does not
        // leave the view busy.
        IsBusy = false;
      }
      if (notDeleted > 0)
        NotifyError($"{notDeleted} société(s) non supprimée(s) : encore utilisée(s).");
      else
        NotifyInfo($"Suppression effectuée !");
      // The list is searched again whether or not every delete succeeded.
      await SearchCommand.ExecuteAsync(null);
    }
  }

  #endregion

  #region ADD / EDIT

  // ADD
  private bool CanAdd() => _service is not null;

  [RelayCommand(CanExecute = nameof(CanAdd))]
  private void Add()
  {
    // The new company has no Id yet, a placeholder name and IsActive set to true.
    var tempCompany = new BAppCompanyToEdit
    {
      CompanyName = "<Nouvelle société>",
      IsActive = true
    };

    // ActivatorUtilities takes the editor's remaining constructor arguments from the application
    // services and passes the draft company explicitly.
    var vm = ActivatorUtilities.CreateInstance<CompanyEditViewModel>(App.CurrentApp.Services, tempCompany);

    // The callback sends a company change message, which Receive turns into a new search.
    UI.OpenWindow<CompanyEditView, object>(vm, null, false,
                                           () =>
                                       WeakReferenceMessenger.Default
                                        .Send(new EntityChangedMessage<BAppCompanyToEdit>()));
  }

  // EDIT
  private bool CanEdit() => SelectedItem is not null;

  [RelayCommand(CanExecute = nameof(CanEdit))]
  private void Edit()
  {
    // The command may still be invoked directly, so a missing selection ends here without opening
    // an editor.
    if (SelectedItem is null)
      return;

    // Get the "original" company
    BAppCompanyToEdit tempCompany = new()
    {
      Id = SelectedItem.Id
    };

    // Open company editor
    var vm_result = ActivatorUtilities.CreateInstance<CompanyEditViewModel>(App.CurrentApp.Services, tempCompany);
    UI.OpenWindow<CompanyEditView, object>(vm_result, null, false,
                                           () =>
                                       WeakReferenceMessenger.Default
                                        .Send(new EntityChangedMessage<BAppCompanyToEdit>()));
  }

  #endregion

  #region IRecipient<>

  public void Receive(EntityChangedMessage<BAppCompanyToEdit> company)
  {
    // Execute starts the search without waiting for it to finish.
    SearchCommand.Execute(null);
  }

  #endregion

  #region OnPropertyChanged
  
  partial void OnFilterOnlyActiveItemsChanged(bool? value)
  {
    SearchCommand.Execute(null);
  }

  #endregion
}
