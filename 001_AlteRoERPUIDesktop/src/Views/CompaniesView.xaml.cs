using System.Windows;
using System.Windows.Controls;

namespace AlteRo.ERP.UI.Desktop.Views
{
    /// <summary>
    /// Logique d'interaction pour CompaniesView.xaml
    /// </summary>
    public partial class CompaniesView
    {
        /// <summary>
        /// The base class and DataContext are left to the XAML part of this partial class.
        /// </summary>
        public CompaniesView()
        {
            InitializeComponent();
        }
    }
}
