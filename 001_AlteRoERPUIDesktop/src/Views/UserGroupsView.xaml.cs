using System.Windows.Controls;

namespace AlteRo.ERP.UI.Desktop.Views
{
    /// <summary>
    /// Logique d'interaction pour UserGroupsView.xaml
    /// </summary>
    public partial class UserGroupsView
    {
        /// <summary>
        /// The base class and DataContext are left to the XAML part of this partial class.
        /// </summary>
        public UserGroupsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Keeps the view model's SelectedItems in step with the grid's selection.
        /// </summary>
        private void UserGroupsGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is not ViewModels.UserGroupsViewModel vm) return;
            foreach (var item in e.RemovedItems) vm.SelectedItems.Remove(item);
            foreach (var item in e.AddedItems) vm.SelectedItems.Add(item);
        }
    }
}
