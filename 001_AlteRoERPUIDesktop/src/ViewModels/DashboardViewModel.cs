/*
 * Loads the dashboard's indicator lists for the account store's current company from the ERP
 * service and offers commands that open the matching list views. Loading runs on initialization
 * and again whenever a CompanyChangedMessage arrives. LoadDataAsync runs five searches one after
 * another: quotes awaiting an answer, unpaid invoices, interventions planned this week, unplanned
 * interventions, and contracts ending soon. Each search replaces its bound collection only when it
 * succeeds. The navigation commands switch the UI to a host view model and then select the wanted
 * tab inside it.
 */
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.UI.WPF.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using System.Collections.ObjectModel;
using AlteRo.ERP.Shared.Model.Service;
using AlteRo.ERP.UI.Shared.Messages;
using AlteRo.ERP.UI.Shared.Services;
using static AlteRo.ERP.Shared.Enums;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.UI.Shared.Model.ToPlan;

namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    internal partial class DashboardViewModel : ERPViewModelBase
    {
        public static readonly string ViewTitle = "Tableau de bord";
        public static readonly string ViewSubtitle = "Consultation des KPI et autres indicateurs décisionnels";
        /// <summary>
        /// Holds the same text as ViewSubtitle under a second spelling.
        /// </summary>
        public static readonly string ViewSubTitle = ViewSubtitle;
        public static readonly string ViewIcon = "MonitorDashboard";

        private readonly IERPService _erpService;
        private readonly ERPAccountStore _accountStore;
        private readonly IAppLogger<DashboardViewModel> _logger;

        public ERPAccountStore AccountStore => _accountStore;

        /// <summary>
        /// Built again on each read from DateTime.Today with the French culture. French day names
        /// come out lowercase, so the first character is upper-cased, turning "lundi …" into "Lundi
        /// …".
        /// </summary>
        public string CurrentDateDisplay
        {
            get
            {
                var culture = new System.Globalization.CultureInfo("fr-FR");
                var dateString = DateTime.Today.ToString("dddd d MMMM yyyy", culture);
                return !string.IsNullOrEmpty(dateString)
                    ? char.ToUpper(dateString[0]) + dateString.Substring(1) 
                    : dateString;
            }
        }

        /// <summary>
        /// Each [ObservableProperty] field generates a public property with change notification.
        /// LoadDataAsync replaces the whole collection, so the setter raises PropertyChanged for
        /// the view.
        /// </summary>
        [ObservableProperty]
        private global::System.Collections.ObjectModel.ObservableCollection<AlteRo.ERP.Shared.Model.DevisToList> _unansweredDevis = new();

        [ObservableProperty]
        private global::System.Collections.ObjectModel.ObservableCollection<AlteRo.ERP.Shared.Model.FactureToList> _unpaidFactures = new();

        [ObservableProperty]
        private global::System.Collections.ObjectModel.ObservableCollection<AlteRo.ERP.UI.Shared.Model.ToPlan.BInterventionToPlan> _plannedInterventionsThisWeek = new();

        [ObservableProperty]
        private global::System.Collections.ObjectModel.ObservableCollection<AlteRo.ERP.UI.Shared.Model.ToPlan.BInterventionToPlan> _unplannedInterventions = new();

        [ObservableProperty]
        private global::System.Collections.ObjectModel.ObservableCollection<AlteRo.ERP.Shared.Model.ContractToList> _expiringContracts = new();

        /// <summary>
        /// The messenger keeps only a weak reference to this instance, so the registration does not
        /// keep the view model alive.
        /// </summary>
        public DashboardViewModel(
            IAppLogger<DashboardViewModel> logger,
            IDesktopUIService uIService,
            IERPService erpService,
            ERPAccountStore accountStore) : base(logger, uIService)
        {
            Title = ViewTitle;
            Subtitle = ViewSubtitle;
            IconKey = ViewIcon;
            _erpService = erpService;
            _accountStore = accountStore;
            _logger = logger;
            // A company switch reloads the indicators for the new company.
            WeakReferenceMessenger.Default.Register<DashboardViewModel, CompanyChangedMessage>(this, (vm, _) => vm.LoadDataCommand.Execute(null));
        }

        protected override async System.Threading.Tasks.Task InitializeAsync()
        {
            await base.InitializeAsync();
            // Awaits the generated command, so initialization finishes only after the first load
            // has run.
            await LoadDataCommand.ExecuteAsync(null);
        }

        [RelayCommand]
        public async Task LoadDataAsync()
        {
            try
            {
                IsBusy = true;
                Status = "Chargement des indicateurs...";
                // A missing company and a company Id of 0 both become 0 and skip every search. The
                // finally block still clears IsBusy.
                var companyId = _accountStore.CurrentCompany?.Id ?? 0;
                if (companyId == 0)
                {
                    return;
                }

                // Only quotes in the Envoye status are counted as awaiting an answer. The list
                // holds at most 100 of them.
                var devisSearch = new DevisSearchRequest
                {
                    CompanyId = (int)companyId,
                    Statut = (Int16)StatutDevis.Envoye,
                    PageSize = 100
                };
                // Each search is awaited in turn. A failed result or null Items leaves the
                // previous collection in place. An exception skips the remaining searches and goes
                // to the catch block.
                var devisResult = await _erpService.Devis_SearchAsync(devisSearch);
                if (devisResult.IsSuccess && devisResult.Data?.Items != null)
                {
                    UnansweredDevis = new ObservableCollection<DevisToList>(devisResult.Data.Items);
                }

                // Four statuses count as unpaid: sent, late, pending and partly paid. The list is
                // capped at 100 invoices.
                var facturesSearch = new FactureSearchRequest
                {
                    CompanyId = (int)companyId,
                    StatutList = new List<StatutFacture> 
                    { 
                        StatutFacture.Envoye, 
                        StatutFacture.EnRetard, 
                        StatutFacture.EnAttente, 
                        StatutFacture.PartiellemendPayee 
                    },
                    PageSize = 100
                };
                var factureResult = await _erpService.Facture_SearchAsync(facturesSearch);
                if (factureResult.IsSuccess && factureResult.Data?.Items != null)
                {
                    UnpaidFactures = new ObservableCollection<FactureToList>(factureResult.Data.Items);
                }

                // The Monday-to-Sunday range of the current week bounds the planned-interventions
                // search.
                GetThisWeekRange(out var startOfWeek, out var endOfWeek);
                var plannedSearch = new InterventionToPlanSearchRequest
                {
                    CompanyId = (int)companyId,
                    IsPlaned = true,
                    StartDate = startOfWeek,
                    EndDate = endOfWeek,
                    PageSize = 100
                };
                var plannedResult = await _erpService.InterventionsToPlan_Search(plannedSearch);
                if (plannedResult.IsSuccess && plannedResult.Data?.Items != null)
                {
                    PlannedInterventionsThisWeek = new ObservableCollection<BInterventionToPlan>(plannedResult.Data.Items);
                }

                // No date range is given here, so every unplanned intervention of the company is
                // requested, up to 100.
                var unplannedSearch = new InterventionToPlanSearchRequest
                {
                    CompanyId = (int)companyId,
                    IsPlaned = false,
                    PageSize = 100
                };
                var unplannedResult = await _erpService.InterventionsToPlan_Search(unplannedSearch);
                if (unplannedResult.IsSuccess && unplannedResult.Data?.Items != null)
                {
                    UnplannedInterventions = new ObservableCollection<BInterventionToPlan>(unplannedResult.Data.Items);
                }

                // Up to 1000 contracts are fetched and the expiry filter is applied locally.
                var contractSearch = new ContractSearchRequest
                {
                    CompanyId = (int)companyId,
                    PageSize = 1000
                };
                var contractResult = await _erpService.Contract_SearchAsync(contractSearch);
                if (contractResult.IsSuccess && contractResult.Data?.Items != null)
                {
                    // A contract is kept if it has an EndDate on or before 90 days from today,
                    // which includes contracts that have already ended. The list is sorted by
                    // soonest end first. Contracts with no EndDate are dropped.
                    var limitDate = DateTime.Today.AddDays(90);
                    var filteredContracts = contractResult.Data.Items
                        .Where(c => c.EndDate.HasValue && c.EndDate.Value <= limitDate)
                        .OrderBy(c => c.EndDate.Value)
                        .ToList();
                    ExpiringContracts = new ObservableCollection<ContractToList>(filteredContracts);
                }

                // Reached only when no search threw an exception.
                Status = string.Empty;
            }
            catch (Exception ex)
            {
                // Logs the exception and shows the user a generic message. Collections already
                // replaced during this run keep their new contents.
                _logger.Error(ex, "Erreur de chargement du tableau de bord");
                NotifyError("Impossible de charger les données du tableau de bord.");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// DayOfWeek numbers Sunday as 0 and Monday as 1, so (7 + diff) % 7 gives the days back to
        /// Monday. For Wednesday, diff is 2 and start is two days earlier. For Sunday, diff is -1,
        /// (7 - 1) % 7 is 6, and start is six days earlier. End is start plus six days at midnight,
        /// the Sunday.
        /// </summary>
        private void GetThisWeekRange(out DateTime start, out DateTime end)
        {
            var today = DateTime.Today;
            var diff = (int)today.DayOfWeek - (int)DayOfWeek.Monday;
            var daysFromMonday = (7 + diff) % 7;
            start = today.AddDays(-1 * daysFromMonday).Date;
            end = start.AddDays(6).Date;
        }

        [RelayCommand]
        public void NavigateToDevis()
        {
            this.UI.NavigateTo<DevisListViewModel>();
        }

        [RelayCommand]
        public void NavigateToFactures()
        {
            // The tab is selected only if navigation left a FacturationViewModel as the current
            // view model. Its first FactureListViewModel tab is chosen, and if there is none, the
            // view keeps its current tab.
            UI.NavigateTo<FacturationViewModel>();
            if (UI.CurrentViewModel is FacturationViewModel facturationVm)
            {
                var listVm = facturationVm.Tabs.OfType<FactureListViewModel>().FirstOrDefault();
                if (listVm != null)
                {
                    facturationVm.SelectedTab = listVm;
                }
            }
        }

        [RelayCommand]
        public void NavigateToInterventions()
        {
            // Opens the same TechniqueViewModel as NavigateToContracts but selects its first
            // InterventionListViewModel tab.
            this.UI.NavigateTo<TechniqueViewModel>();
            if (UI.CurrentViewModel is TechniqueViewModel techniqueVm)
            {
                var listVm = techniqueVm.Tabs.OfType<InterventionListViewModel>().FirstOrDefault();
                if (listVm != null)
                {
                    techniqueVm.SelectedTab = listVm;
                }
            }
        }

        [RelayCommand]
        public void NavigateToContracts()
        {
            // Uses the same host as NavigateToInterventions but selects the first
            // ContractListViewModel tab. Nothing changes when no such tab exists.
            this.UI.NavigateTo<TechniqueViewModel>();
            if (UI.CurrentViewModel is TechniqueViewModel techniqueVm)
            {
                var listVm = techniqueVm.Tabs.OfType<ContractListViewModel>().FirstOrDefault();
                if (listVm != null)
                {
                    techniqueVm.SelectedTab = listVm;
                }
            }
        }
    }
}
