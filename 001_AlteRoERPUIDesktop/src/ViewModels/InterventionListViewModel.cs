/*
 * Drives a searchable list of interventions whose filters (active only, date range, deal) and the
 * current company from the account store are put into each search request sent to the intervention
 * search service. Changing the active or deal filter, or a change message from other screens,
 * re-runs the search. Add and Edit open an InterventionEditView window on a new or selected
 * intervention, and when that window's callback runs they broadcast an intervention change message
 * that this list itself receives and reloads on. Command availability is refreshed whenever the
 * selection changes.
 */
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.Core.Model.Base;
using Accecia.Framework.Net.Core.Model.Service;
using Accecia.Framework.Net.UI.Core.Model;
using Accecia.Framework.Net.UI.WPF.Configuration;
using Accecia.Framework.Net.UI.WPF.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Desktop.ViewModels.Base;
using AlteRo.ERP.UI.Desktop.Views;
using AlteRo.ERP.UI.Shared.Model.ToEdit;
using AlteRo.ERP.UI.Shared.Services;
using System;
using System.Threading;
using System.Threading.Tasks;
using HandyControl.Controls;

namespace AlteRo.ERP.UI.Desktop.ViewModels;

internal partial class InterventionListViewModel : ERPListViewModelBase<InterventionToList, DesktopViewSettings>,
    IRecipient<Accecia.Framework.Net.UI.Core.Messages.EntityChangedMessage<BInterventionToEdit>>,
    IRecipient<Accecia.Framework.Net.UI.Core.Messages.EntityChangedMessage<AlteRo.ERP.UI.Shared.Model.ToPlan.BInterventionToPlan>>
{
    /// <summary>
    /// Supplies the company id put on every search request.
    /// </summary>
    private readonly ERPAccountStore _accountStore;

    public override string Title => "Interventions";
    public override string Subtitle => "Liste des interventions";
    public override string IconKey => "Wrench";

    [ObservableProperty]
    private bool? filterOnlyActiveItems = true;

    /// <summary>
    /// Evaluated once per instance, so the default window runs from six months before to six months
    /// after the moment the view model was built.
    /// </summary>
    [ObservableProperty]
    private DateTime? filterStartDate = DateTime.Now.AddMonths(-6);

    [ObservableProperty]
    private DateTime? filterEndDate = DateTime.Now.AddMonths(6);

    [ObservableProperty]
    private int? dealId;

    public InterventionListViewModel(IAppLogger<InterventionListViewModel> logger, IDesktopUIService uIService, IERPService service, ILocalConfigService<DesktopViewSettings> settingsService, ERPAccountStore accountStore, int? dealId = null) : base(logger, uIService, settingsService, service)
    {
        _accountStore = accountStore;
        // The generated setter only raises its change hook when the value differs, so a null
        // dealId triggers nothing here, while a non-null one starts a search already during
        // construction.
        DealId = dealId;
    }

    partial void OnFilterOnlyActiveItemsChanged(bool? value)
    {
        SearchCommand.Execute(null);
    }

    partial void OnDealIdChanged(int? value)
    {
        SearchCommand.Execute(null);
        AddCommand.NotifyCanExecuteChanged();
    }

    protected override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        // Awaited so initialization completes only after the first load has run.
        await base.SearchCommand.ExecuteAsync(null);
    }

    protected override async Task<BaseSearchResponse<InterventionToList>?> SearchCoreAsync(CancellationToken cancelToken)
    {
        var request = BuildBaseRequest<InterventionSearchRequest>();
        request.DealId = DealId;
        // Only a true filter narrows the results: true sends IsActive true, while false or null
        // both send null, so the request leaves the active state unfiltered.
        request.IsActive = FilterOnlyActiveItems == true ? true : null;
        request.StartDate = FilterStartDate;
        request.EndDate = FilterEndDate;
        request.CompanyId = _accountStore.CurrentCompanyId;

        // The cancellation token from the search command is passed through, so a cancelled search
        // also cancels the service call.
        var resp = await _service.Interventions_Search(request, cancelToken);

        // A response not accepted by HandleApiResult yields null instead of data.
        if (HandleApiResult(resp))
            return resp.Data;
        return null;
    }

    public override void OnSelectionChanged()
    {
        base.OnSelectionChanged();
        // Edit and the deletion of a selection depend on SelectedItem, so their availability is
        // re-evaluated here.
        AddCommand.NotifyCanExecuteChanged();
        EditCommand.NotifyCanExecuteChanged();
        DeleteSelectionCommand.NotifyCanExecuteChanged();
    }

    #region DeleteSelection

    private bool CanDeleteSelection() => SelectedItem is not null;

    [RelayCommand(CanExecute = nameof(CanDeleteSelection))]
    private async Task DeleteSelectionAsync()
    {
        await Task.CompletedTask;
    }

    #endregion DeleteSelection

    #region Add

    private bool CanAdd() => _service is not null;

    [RelayCommand(CanExecute = nameof(CanAdd))]
    private void Add()
    {
        // A new intervention starts active, with today's date as its planned start.
        var toEdit = new BInterventionToEdit
        {
            Date_Planifiee_Debut = DateOnly.FromDateTime(DateTime.Now.Date),
            IsActive = true
        };
        // ActivatorUtilities resolves the remaining constructor parameters from the application
        // services and passes toEdit explicitly.
        var win = ActivatorUtilities.CreateInstance<InterventionEditViewModel>(App.CurrentApp.Services, toEdit);
        // After the dialog, the change is broadcast; this list and the other screens reload on
        // that message.
        UI.OpenWindow<InterventionEditView, object>(win, null, false, () =>
        {
            (WeakReferenceMessenger.Default).Send(new Accecia.Framework.Net.UI.Core.Messages.EntityChangedMessage<BInterventionToEdit>());
        });
    }

    #endregion Add

    #region Edit

    private bool CanEdit() => SelectedItem is not null;

    [RelayCommand(CanExecute = nameof(CanEdit))]
    private void Edit()
    {
        if (SelectedItem is not null)
        {
            // Only the Id is copied from the list row.
            var toEdit = new BInterventionToEdit
            {
                Id = SelectedItem.Id,
            };
            var win = ActivatorUtilities.CreateInstance<InterventionEditViewModel>(App.CurrentApp.Services, toEdit);
            UI.OpenWindow<InterventionEditView, object>(win, null, false, () =>
            {
                (WeakReferenceMessenger.Default).Send(new Accecia.Framework.Net.UI.Core.Messages.EntityChangedMessage<BInterventionToEdit>());
            });
        }
    }

    #endregion Edit

    #region Receive message

    /// <summary>
    /// Any intervention saved elsewhere (edit window, planning) reloads the list.
    /// </summary>
    public void Receive(Accecia.Framework.Net.UI.Core.Messages.EntityChangedMessage<BInterventionToEdit> message)
    {
        SearchCommand.Execute(null);
    }

    /// <summary>
    /// Planning changes are handled the same way, reloading the list with the current filters.
    /// </summary>
    public void Receive(Accecia.Framework.Net.UI.Core.Messages.EntityChangedMessage<AlteRo.ERP.UI.Shared.Model.ToPlan.BInterventionToPlan> message)
    {
        SearchCommand.Execute(null);
    }

    #endregion Receive message
}
