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

        /// <summary>
        /// Keeps the view model's SelectedItems in step with the grid's selection.
        /// </summary>
        private void CompaniesGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is not ViewModels.CompaniesViewModel vm) return;
            foreach (var item in e.RemovedItems) vm.SelectedItems.Remove(item);
            foreach (var item in e.AddedItems) vm.SelectedItems.Add(item);
        }
    }
}
