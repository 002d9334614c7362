/*
 * Wraps any reference-type item together with an observable selection flag.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace AlteRo.ERP.UI.Shared.Model.ToEdit;

public partial class ModelBaseToSelect<T> : ObservableObject where T : class
{
    /// <summary>
    /// Plain property, so replacing the wrapped item raises no change notification.
    /// </summary>
    public T ItemToSelect { get; set; }

    [ObservableProperty] private bool isSelected;

    public ModelBaseToSelect(T item, bool isSelected = false)
    {
        this.ItemToSelect = item;
        this.IsSelected = isSelected;
    }
}
