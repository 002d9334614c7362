using System.Windows.Controls;

namespace AlteRo.ERP.UI.Desktop.Views;

/// <summary>
/// Interaction logic for FacturationView.xaml
/// </summary>
public partial class FacturationView : UserControl
{
    /// <summary>
    /// Code-behind only builds the XAML; behaviour comes from the bound DataContext.
    /// </summary>
    public FacturationView()
    {
        InitializeComponent();
    }
}
