using System.Windows.Controls;
using AlteRo.ERP.UI.Desktop.ViewModels;

namespace AlteRo.ERP.UI.Desktop.Views
{
    /// <summary>
    /// Logique d'interaction pour DevisListView.xaml
    /// </summary>
    public partial class DevisListView : UserControl
    {
        public DevisListView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Keeps the view model's SelectedItems in step with the grid's selection.
        /// </summary>
        private void DevisGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is not DevisListViewModel vm) return;
            foreach (var item in e.RemovedItems) vm.SelectedItems.Remove(item);
            foreach (var item in e.AddedItems) vm.SelectedItems.Add(item);
        }
    }
}
