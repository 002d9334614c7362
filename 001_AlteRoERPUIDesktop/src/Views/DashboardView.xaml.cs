using System.Windows.Controls;

namespace AlteRo.ERP.UI.Desktop.Views
{
    public partial class DashboardView : UserControl
    {
        /// <summary>
        /// Code-behind only builds the XAML; the lists and navigation come from the bound DashboardViewModel.
        /// </summary>
        public DashboardView()
        {
            InitializeComponent();
        }
    }
}
