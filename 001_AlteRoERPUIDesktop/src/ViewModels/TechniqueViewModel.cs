/*
 * Groups four list and planning view models into one tabbed technical follow-up screen. The
 * constructor receives them by injection, fixes their order in Tabs and selects the first one. On
 * initialization the base initialization runs first, then each tab that derives from
 * DesktopViewModelBase has its InitializeCommand awaited in turn. Static title, subtitle, icon key
 * and geometry describe the screen to whatever hosts it.
 */
using Microsoft.Extensions.DependencyInjection;
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.UI.Core.ViewModels;
using AlteRo.ERP.UI.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using Accecia.Framework.Net.UI.WPF.Extensions;
using Accecia.Framework.Net.UI.WPF.ViewModels;


namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    internal partial class TechniqueViewModel : ERPViewModelBase
    {
        public static readonly string ViewTitle = "Suivi Technique";
        public static readonly string ViewSubtitle = "Suivi des affaires, des contrats de maintenance et des interventions";
        public static readonly string ViewSubTitle = ViewSubtitle;
        public static readonly string ViewIcon = "Wrench";

        [ObservableProperty]
        private ObservableCollection<ViewModelBase> _tabs = new();

        [ObservableProperty]
        private ViewModelBase _selectedTab;

        /// <summary>
        /// The geometry is looked up again on each read of the property, not cached.
        /// </summary>
        public static Geometry ViewGeometry { get { return Accecia.Framework.Net.UI.WPF.Extensions.ApplicationExtensions.GetGeometry("Wrench", true); } }

        public TechniqueViewModel(
            IAppLogger<TechniqueViewModel> logger,
            ErpUIService uiService,
            DealListViewModel dealListViewModel,
            ContractListViewModel contractListViewModel,
            InterventionListViewModel interventionsListViewModel,
            InterventionPlanningViewModel interventionsPlanningViewModel
) : base(logger, uiService)
        {
            Title = ViewTitle;
            Subtitle = ViewSubtitle;
            IconKey = ViewIcon;
            // The order of this collection is the tab order, so the deal list comes first.
            Tabs = new ObservableCollection<ViewModelBase>() { dealListViewModel, contractListViewModel, interventionsListViewModel, interventionsPlanningViewModel };
            // First() cannot throw here because Tabs was just filled with four items.
            SelectedTab = Tabs.First();
        }

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            // The tabs are not shown through the UI service, so their first load is run here.
            foreach (var tab in Tabs.OfType<DesktopViewModelBase>())
            {
                // Tabs load one after another, so a slow tab delays the ones after it, and tabs of
                // another base type are skipped by OfType.
                await tab.InitializeCommand.ExecuteAsync(null);
            }
        }
    }
}
