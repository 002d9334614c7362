using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using AlteRo.ERP.Shared.Model;
using AlteRo.ERP.UI.Desktop.ViewModels;

namespace AlteRo.ERP.UI.Desktop.Views
{
    public partial class ArticlesListView : UserControl
    {
        private bool _syncingFamilies;

        public ArticlesListView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is ArticlesListViewModel oldVm)
                oldVm.SelectedFamilies.CollectionChanged -= SelectedFamilies_CollectionChanged;
            if (e.NewValue is ArticlesListViewModel vm)
                vm.SelectedFamilies.CollectionChanged += SelectedFamilies_CollectionChanged;
        }

        /// <summary>
        /// Shows in the list the families the view model selects itself, as when it reloads them.
        /// </summary>
        private void SelectedFamilies_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (_syncingFamilies || sender is not IEnumerable families) return;
            _syncingFamilies = true;
            FamiliesList.SelectedItems.Clear();
            foreach (var family in families) FamiliesList.SelectedItems.Add(family);
            _syncingFamilies = false;
        }

        /// <summary>
        /// Keeps the view model's SelectedFamilies in step with the list's selection. Families
        /// dropped because the list was reloaded are left to the view model.
        /// </summary>
        private void FamiliesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_syncingFamilies || DataContext is not ArticlesListViewModel vm) return;
            _syncingFamilies = true;
            foreach (var item in e.RemovedItems)
                if (FamiliesList.Items.Contains(item) && item is ArticleFamilyToList family)
                    vm.SelectedFamilies.Remove(family);
            foreach (var item in e.AddedItems)
                if (item is ArticleFamilyToList family)
                    vm.SelectedFamilies.Add(family);
            _syncingFamilies = false;
        }
    }
}
