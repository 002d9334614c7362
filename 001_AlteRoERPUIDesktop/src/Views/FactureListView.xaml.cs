/*
 * List control whose code-behind copies each grid selection change into the view model's
 * SelectedItems, one removal or addition at a time.
 */
using System.Windows.Controls;
using AlteRo.ERP.UI.Desktop.ViewModels;

namespace AlteRo.ERP.UI.Desktop.Views
{
    public partial class FactureListView : UserControl
    {
        public FactureListView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Keeps the view model's SelectedItems in step with the grid's selection.
        /// </summary>
        private void FacturesGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With any other DataContext, the grid's selection is not copied anywhere.
            if (DataContext is not FactureListViewModel vm) return;
            // Each change carries only its difference, so SelectedItems stays equal to the grid's
            // selection.
            foreach (var item in e.RemovedItems) vm.SelectedItems.Remove(item);
            foreach (var item in e.AddedItems) vm.SelectedItems.Add(item);
        }
    }
}
