/*
 * Hosts the billing screen as three tabs in a fixed order: invoices, payments and accounting
 * export, with the invoice tab selected first. The three list view models are injected and placed
 * directly into Tabs. Static title, subtitle and icon values can be read without an instance and
 * are copied onto the instance in the constructor. InitializeAsync first runs base initialization,
 * then runs each tab's own initialization.
 */
using Accecia.Framework.Net.UI.Core.ViewModels;
using Accecia.Framework.Net.UI.WPF.Extensions;
using CommunityToolkit.Mvvm.ComponentModel;
using AlteRo.ERP.UI.Desktop.Services;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using Accecia.Framework.Net.Core.Logging;
using Accecia.Framework.Net.UI.WPF.ViewModels;


namespace AlteRo.ERP.UI.Desktop.ViewModels
{
    // Desktop/ViewModels/FacturationViewModel.cs
    // TabControl avec 3 onglets : Factures (factures + avoirs), Règlements, Export comptable.

    internal partial class FacturationViewModel: ERPViewModelBase
    {
        public static readonly string ViewTitle    = "Facturation";
        public static readonly string ViewSubtitle = "Gestion des factures, avoirs et règlements";
        /// <summary>
        /// Holds the same value as ViewSubtitle under a second name.
        /// </summary>
        public static readonly string ViewSubTitle = ViewSubtitle;
        public static readonly string ViewIcon    = nameof(IconKeys.FileDocumentOutline);
        /// <summary>
        /// Computed on every access by resolving the icon key name to a geometry.
        /// </summary>
        public static Geometry ViewGeometry => nameof(IconKeys.FileDocumentOutline).GetGeometry();

        [ObservableProperty]
        private ObservableCollection<ViewModelBase> _tabs =[];

        /// <summary>
        /// Set in the constructor, so it is not null once construction has finished.
        /// </summary>
        [ObservableProperty]
        private ViewModelBase _selectedTab;

        public FacturationViewModel(
            IAppLogger<FacturationViewModel> logger, ErpUIService uiService,
            FactureListViewModel           factureListViewModel,
            ReglementListViewModel         reglementListViewModel,
            ExportComptaListViewModel      exportComptaListViewModel)
            : base(logger,  uiService )
        {
            this.Title    = ViewTitle;
            this.Subtitle = ViewSubtitle;
            this.IconKey  = ViewIcon;

            Tabs =
            [
                factureListViewModel,
                reglementListViewModel,
                exportComptaListViewModel
            ];


            // The first tab is the invoice list.
            SelectedTab = Tabs.First();
        }

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            // The tabs are not shown through the UI service, so their first load is run here.
            foreach (var tab in Tabs.OfType<DesktopViewModelBase>())
            {
                // Tabs are initialized one at a time, so a tab only starts after the previous one
                // has finished; tabs that are not DesktopViewModelBase are skipped.
                await tab.InitializeCommand.ExecuteAsync(null);
            }
        }
    }
}
