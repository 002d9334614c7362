using System.Windows.Controls;
using AlteRo.ERP.UI.Desktop.ViewModels;

namespace AlteRo.ERP.UI.Desktop.Views;

public partial class ContactsSelectView : UserControl
{
    /// <summary>
    /// Code-behind builds the XAML and passes the grid's multiple selection to the bound DataContext.
    /// </summary>
    public ContactsSelectView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Keeps the view model's SelectedItems in step with the grid's selection.
    /// </summary>
    private void ContactsGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (DataContext is not ContactsSelectViewModel vm) return;
        foreach (var item in e.RemovedItems) vm.SelectedItems.Remove(item);
        foreach (var item in e.AddedItems) vm.SelectedItems.Add(item);
    }
}
